/*
 * Declares a flags enum of search sources and content kinds, and the two kinds of result
 * thumbnail.
 */
using System;

namespace Search.Provider.Model
{
    /// <summary>
    /// Each value is a distinct bit, so types combine with bitwise OR; for example Local | Music is
    /// 0x401.
    /// </summary>
    [Flags]
    public enum SearchTypes
    {
        None = 0x0
        , Local = 0x1
        , Web = 0x2

        , SonyWeb = 0x4
        , MicrosoftWeb = 0x8      

        , AllFiles = 0x100
        , Documents = 0x200
        , Music = 0x400
        , Photo = 0x800
        , Video = 0x1000
        , Applications = 0x2000
        , Favorites = 0x4000
        , Folders = 0x8000
        , RelatedSearches = 0x10000
        , History = 0x20000
        , Start = 0x40000

        , GeneralInfo = 0x2000000
    }

    public enum ThumbnailType
    {
        Icon
        , Thumbnail
    }
}
