using Search.Provider.Model;

namespace Search.Provider.Files
{
    /// <summary>
    /// Result type returned by the files provider for documents and folders.
    /// </summary>
    public class FilesSearchResult : SearchResult
    {
    }
}
