using System;
using System.Collections.Generic;
using System.Threading;

namespace Search.Provider.Model
{
    /// <summary>
    /// The results of one search over several providers: starts each provider with the task id,
    /// gathers a provider's items when it reports that id complete, and raises SearchCompleted once
    /// all have, through the synchronization context it was given (inline when none).
    /// </summary>
    public class SearchResults : List<SearchResult>, ISearchResults
    {
        private readonly SynchronizationContext _synchronizationContext;
        private readonly List<ISearchProvider> _providers = new List<ISearchProvider>();
        private readonly List<ISearchProvider> _pendingProviders = new List<ISearchProvider>();
        private readonly SearchTypes _searchType;
        private readonly string _keyword;
        private readonly int _maxResults;

        public SearchResults(SynchronizationContext synchronizationContext, object taskId, IEnumerable<ISearchProvider> providers,
            SearchTypes searchType, string keyword, int maxResults)
        {
            _synchronizationContext = synchronizationContext;
            TaskId = taskId;
            _providers.AddRange(providers);
            _searchType = searchType;
            _keyword = keyword;
            _maxResults = maxResults;
        }

        /// <summary>
        /// The results of a search that could not start.
        /// </summary>
        public SearchResults(SynchronizationContext synchronizationContext, SearchResultsErrorStatus errorStatus, object taskId)
        {
            _synchronizationContext = synchronizationContext;
            ErrorStatus = errorStatus;
            TaskId = taskId;
        }

        public event EventHandler SearchCompleted;

        public object TaskId { get; private set; }

        public SearchResultsErrorStatus ErrorStatus { get; set; }

        public void StartSearchAsync()
        {
            lock (_pendingProviders)
            {
                _pendingProviders.AddRange(_providers);
            }

            foreach (var provider in _providers)
            {
                provider.SearchCompleted += OnProviderSearchCompleted;
                provider.StartSearchAsync(_searchType, _keyword, _maxResults, TaskId);
            }
        }

        /// <summary>
        /// Cancels the providers' searches; SearchCompleted is not raised after this.
        /// </summary>
        public void CancelSearchAsync()
        {
            lock (_pendingProviders)
            {
                _pendingProviders.Clear();
                ErrorStatus = SearchResultsErrorStatus.Canceled;
            }

            foreach (var provider in _providers)
            {
                provider.SearchCompleted -= OnProviderSearchCompleted;
                provider.CancelSearch(TaskId);
            }
        }

        private void OnProviderSearchCompleted(object sender, ProviderSearchEventArgs e)
        {
            var provider = sender as ISearchProvider;
            if (provider == null || !Equals(e.TaskId, TaskId))
            {
                return;
            }

            lock (_pendingProviders)
            {
                if (!_pendingProviders.Remove(provider))
                {
                    return;
                }

                provider.SearchCompleted -= OnProviderSearchCompleted;
                if (e.ErrorStatus != SearchResultsErrorStatus.None)
                {
                    ErrorStatus = e.ErrorStatus;
                }

                int count = provider.GetItemCount(TaskId);
                for (int i = 0; i < count; i++)
                {
                    Add(provider.GetResult(TaskId, i));
                }

                if (_pendingProviders.Count > 0)
                {
                    return;
                }
            }

            if (_synchronizationContext != null)
            {
                _synchronizationContext.Post(state => OnSearchCompleted(), null);
            }
            else
            {
                OnSearchCompleted();
            }
        }

        private void OnSearchCompleted()
        {
            SearchCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
