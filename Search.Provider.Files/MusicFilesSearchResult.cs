namespace Search.Provider.Files
{
    /// <summary>
    /// Result for music files, with the artist and album from the index.
    /// </summary>
    public class MusicFilesSearchResult : FilesSearchResult
    {
        public string Artist { get; set; }
        public string Album { get; set; }
    }
}
