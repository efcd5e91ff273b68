/*
 * Contract for a search provider whose searches start asynchronously and are keyed by a
 * caller-supplied task id. Completion, result count and individual results are then queried with
 * that id, or completion is signalled through SearchCompleted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Search.Provider.Model
{
    public interface ISearchProvider
    {
        SearchTypes SupportedSearchTypes { get; }

        IList<CultureInfo> SupportedLanguages { get; }

        string Id { get; }

        CultureInfo CultureInfo { get; set; }

        bool HasSearchCompleted(object taskId);

        int GetItemCount(object taskId);

        SearchResult GetResult(object taskId, int itemIndex);

        void Refresh();

        /// <summary>
        /// The same taskId object must be passed later to HasSearchCompleted, GetItemCount,
        /// GetResult and CancelSearch for this search.
        /// </summary>
        void StartSearchAsync(SearchTypes searchType, string keyword, int maxResults, object taskId);

        void CancelSearch(object taskId);

        event EventHandler<ProviderSearchEventArgs> SearchCompleted;
    }
}
