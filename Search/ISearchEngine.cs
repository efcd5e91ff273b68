/*
 * Defines the search engine contract: ink strokes are recognized into keywords, a keyword starts a
 * search tagged with a caller-supplied task id, and completion or failure is reported through
 * SearchCompleted.
 */
using System.Diagnostics.CodeAnalysis;

namespace Search
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;

    using Provider.Model;

    using Toolkit.BaseClasses;
    using Windows.UI.Input.Inking;

    public interface ISearchEngine
    {
        IServiceLocator ServiceLocator { get; set; }
        CultureInfo InputLanguage { get; set; }

        InkManager InkManagerCache { get; }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        Task<IList<string>> GetKeywordAsync(IList<object> strokes);

        /// <summary>
        /// In SearchEngine, a null or already-pending taskId returns null instead of starting a
        /// search; the same id comes back in SearchCompleted.
        /// </summary>
        SearchResults SearchAsync(SearchTypes searchType, string keyword, int maxResults, object taskId);

        void SearchAsyncCancel(object taskId);

        event EventHandler<GetSearchResultsEventArgs> SearchCompleted;

        void ClearCache();

        void AddSpaceCharacter();

        void RemoveSpaceCharacter();
        void ClearHistory();
    }
}
