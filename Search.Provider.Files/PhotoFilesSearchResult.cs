namespace Search.Provider.Files
{
    /// <summary>
    /// Result for pictures and videos; Width and Height are -1 when the index has no size.
    /// </summary>
    public class PhotoFilesSearchResult : FilesSearchResult
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
