/*
 * Carries one search request: its type selector, keyword text and result limit.
 */
namespace Search.UI.Common
{
    public class SearchParameters
    {
        /// <summary>
        /// Stores the three values as given, with no checks on them.
        /// </summary>
        public SearchParameters(int searchTypes, string keyword, int maxResults)
        {
            SearchTypes = searchTypes;
            Keyword = keyword;
            MaxResults = maxResults;
        }

        public int SearchTypes { get; set; }

        public string Keyword { get; set; }

        public int MaxResults { get; set; }
    }
}
