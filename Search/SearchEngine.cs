namespace Search
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Input;
    using Input.Ink;
    using Provider;
    using Provider.History;
    using Provider.Model;

    using Toolkit.BaseClasses;
    using Toolkit.Logger;

    using SearchProviderManager = Search.Provider.SearchProviderManager;
    using InkRecognizer = Search.Input.Ink.InkRecognizer;

    using Windows.UI.Input.Inking;

    /// <summary>
    /// This is the main entry point of the Search SDK. It provides features to search over a set of different providers, and
    /// manages the recognition of the input used to pilot the search.
    /// </summary>
    /// <seealso cref="ISearchEngine" />
    public class SearchEngine : ISearchEngine
    {
        /// <summary>
        /// Keyed by the caller's task id; an entry is added when a search starts and removed only
        /// by SearchAsyncCancel, so a finished search still blocks reuse of its id until cancelled.
        /// </summary>
        private readonly Dictionary<object, SearchResults> _currentSearches = new Dictionary<object, SearchResults>();
        private readonly SynchronizationContext _synchronizationContext;
        private ISearchInputManager _inputmgr;
        private ISearchProviderManager _providermgr;
        private IServiceLocator _serviceLocator;

        /// <summary>
        /// Occurs when [search completed].
        /// </summary>
        public event EventHandler<GetSearchResultsEventArgs> SearchCompleted;

        public SearchEngine()
        {
            // Captured at construction so failure events and SearchResults callbacks are posted
            // back to the creating thread; null when built off a UI thread, in which case failure
            // events are raised inline.
            this._synchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Clears the cached input.
        /// </summary>
        public void ClearCache()
        {
            // Clears every recognizer's ink cache, then commits the last searched keyword to
            // history.
            LogHelper.Log(">> ClearCache()");
            var providers = _inputmgr.AvailableInputProviders;
            if (null != providers)
            {
                foreach (var inkRecognizer in providers.OfType<InkRecognizer>())
                {
                    LogHelper.Log(">> inkRecognizer.ClearCache()");
                    inkRecognizer.ClearCache();
                    LogHelper.Log("<< inkRecognizer.ClearCache()");
                }
            }
            UpdateHistory();
            LogHelper.Log("<< ClearCache()");
        }

        /// <summary>
        /// Adds the space character.
        /// </summary>
        public void AddSpaceCharacter()
        {
            var providers = _inputmgr.AvailableInputProviders;
            if (null != providers)
            {
                foreach (var inkRecognizer in providers.OfType<InkRecognizer>())
                {
                    inkRecognizer.AddSpace();
                }
            }
        }

        /// <summary>
        /// Removes the space character.
        /// </summary>
        public void RemoveSpaceCharacter()
        {
            var providers = _inputmgr.AvailableInputProviders;
            if (null != providers)
            {
                foreach (var inkRecognizer in providers.OfType<InkRecognizer>())
                {
                    inkRecognizer.RemoveSpace();
                }
            }
        }

        /// <summary>
        /// Gets the ink manager cache.
        /// </summary>
        /// <value>
        /// The ink manager cache.
        /// </value>
        /// <exception cref="System.InvalidOperationException">Input Manager is not initialized</exception>
        public InkManager InkManagerCache
        {
            get
            {
                if (null == _inputmgr)
                {
                    throw new InvalidOperationException("Input Manager is not initialized");
                }

                var providers = _inputmgr.AvailableInputProviders;
                if (null == providers)
                {
                    return null;
                }

                // Returns the cache of the first ink recognizer, or null when there is none.
                return providers.OfType<InkRecognizer>().Select(inkRecognizer => inkRecognizer.GetInkManagerCache()).FirstOrDefault();
            }
        }

        public IServiceLocator ServiceLocator
        {
            get
            {
                return _serviceLocator;
            }

            // Setting a locator registers and resolves the managers; until then the methods that
            // use _inputmgr or _providermgr fail. Setting null leaves the previous managers in
            // place.
            set
            {
                _serviceLocator = value;
                if (_serviceLocator != null)
                {
                    _serviceLocator.Register<ISearchProviderManager, SearchProviderManager>();
                    _serviceLocator.Register<ISearchInputManager, SearchInputManager>();

                    _providermgr = _serviceLocator.GetService<ISearchProviderManager>();
                    _inputmgr = _serviceLocator.GetService<ISearchInputManager>();
                }
            }
        }

        /// <summary>
        /// Gets or sets the input language.
        /// </summary>
        public CultureInfo InputLanguage { get; set; }

        /// <summary>
        /// Retrieves the keywords for a list of existing strokes.
        /// </summary>
        /// <param name="strokes">Strokes.</param>
        /// <returns>The keyword.</returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public async Task<IList<string>> GetKeywordAsync(IList<object> strokes)
        {
            // An empty ink cache means the user starts a new word, so the previous keyword is
            // committed to history before recognizing.
            if (null != InkManagerCache)
            {
                if (InkManagerCache.GetStrokes().Count == 0)
                {                    
                    UpdateHistory();
                }
            }

            var providers = _inputmgr.AvailableInputProviders;
            if (null != providers)
            {
                // Only ink recognizers are used, and the first one that returns non-null results
                // wins; later recognizers are not tried.
                foreach (var provider in providers)
                {
                    var recognizer = provider as InkRecognizer;
                    if (null == recognizer)
                    {
                        continue;
                    }

                    provider.CultureInfo = InputLanguage;                    
                    var inputData = new InkInput();
                    inputData.SetData(strokes);
                    provider.InputData = inputData;

                    var results = await provider.RecognizeAsync();
                    if (null != results)
                    {
                        return results.Results;
                    }
                }
            }

            // Null when there is no recognizer or none produced results.
            return null;
        }

        /// <summary>
        /// Performs a search wit the given keyword and parameters, asynchronously. The progress of the search can be tracked using the returned object, by using the SearchCompleted event, or typing directly in the results.
        /// </summary>
        /// <param name="searchType">Type of the search.</param>
        /// <param name="keyword">The keyword.</param>
        /// <param name="maxResults">The maximum number of results</param>
        /// <param name="taskId">The task id.</param>
        /// <returns>
        /// Returns a SearchResults object, containing all the search results, if the search succeeded. If the search could not be started, or if we are already waiting for a search using this taskId, the result will be null.
        /// </returns>
        public SearchResults SearchAsync(SearchTypes searchType, string keyword, int maxResults, object taskId)
        {
            LogHelper.Log(
                "SearchAsync: type: " + searchType + "; keyword: " + (keyword ?? string.Empty) + "; maxResults: " + maxResults + "; taskId: " + (taskId ?? "NULL"));

            // A null id cannot be tracked in the dictionary, so the search is refused without
            // raising any event.
            if (null == taskId)
            {
                return null;
            }

            if (_currentSearches.ContainsKey(taskId))
            {
                SendSearchFailureEvent(SearchResultsErrorStatus.BadTaskId, taskId);
                return null;
            }

            var providers = new List<ISearchProvider>();
            foreach (ISearchProvider searchProvider in this._providermgr.AvailableProviders)
            {
                // A provider qualifies only if it shares at least one bit with searchType in the
                // high part (above the low 8 bits, sign bit excluded) and at least one bit in the
                // low 8 bits. For example, searchType 0x0101 matches a provider with 0x0301 but
                // not one with 0x0100.
                if ((((((int)searchProvider.SupportedSearchTypes) & 0x7FFFFF00) & (int)searchType) != 0)
                    && ((((int)searchProvider.SupportedSearchTypes) & 255) & (int)searchType) != 0)
                {
                    providers.Add(searchProvider);
                }
            }

            // Failure is reported through SearchCompleted as well as by the null return, so
            // event-driven callers see it too.
            if (providers.Count == 0)
            {
                SendSearchFailureEvent(SearchResultsErrorStatus.BadSearchTypes, taskId);
                return null;
            }
            var results = new SearchResults(
                this._synchronizationContext, taskId, providers, searchType, keyword, maxResults);
            // Subscribe and register before starting, so a search that completes at once still
            // reaches the engine and its id is already taken.
            results.SearchCompleted += ResultsOnSearchCompleted;
            this._currentSearches[taskId] = results;
            // The history provider records the keyword of the latest search; UpdateHistory later
            // commits it.
            var hsp = _providermgr.GetProvider(typeof(HistorySearchProvider)) as HistorySearchProvider;
            if (null != hsp)
            {
                hsp.LastSearchKeyword = keyword;
            }

            results.StartSearchAsync();
            LogHelper.Log("Search Async return");
            return results;
        }

        /// <summary>
        /// Cancels a search launched using <see cref="SearchAsync" />.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        public void SearchAsyncCancel(object taskId)
        {
            // Unknown ids are ignored. Removing the entry frees the id for a new search.
            if (_currentSearches.ContainsKey(taskId))
            {
                SearchResults searchResults = this._currentSearches[taskId];
                searchResults.CancelSearchAsync();
                this._currentSearches.Remove(taskId);
            }
        }

        /// <summary>
        /// Clears the history.
        /// </summary>
        public void ClearHistory()
        {
            var hsp = _providermgr.GetProvider(typeof(HistorySearchProvider)) as HistorySearchProvider;
            if (null != hsp)
            {
                hsp.Clear();
            }
        }

        private void ResultsOnSearchCompleted(object sender, EventArgs args)
        {
            // Only SearchResults senders are forwarded; anything else is dropped.
            SearchResults results = sender as SearchResults;
            if (null == results)
            {
                return;
            }
            LogHelper.Log("SearchEngine ResultsOnSearchCompleted: " + results.TaskId);
            GetSearchResultsEventArgs searchResultsEventArgs = new GetSearchResultsEventArgs { Results = results, TaskId = results.TaskId };
            LogHelper.Log("SearchEngine ResultsOnSearchCompleted3: " + results.TaskId);
            this.OnSearchCompleted(searchResultsEventArgs);
        }

        [SuppressMessage(
            "Microsoft.Performance",
            "CA1800:DoNotCastUnnecessarily")]
        private void SendOnSearchCompleted(object state)
        {
            LogHelper.Log("SearchEngine SendOnSearchCompleted: " + ((GetSearchResultsEventArgs)state).TaskId);
            this.OnSearchCompleted(state as GetSearchResultsEventArgs);
        }

        /// <summary>
        /// Raises the <see cref="E:SearchCompleted" /> event.
        /// </summary>
        /// <param name="e">The <see cref="GetSearchResultsEventArgs" /> instance containing the event data.</param>
        protected virtual void OnSearchCompleted(GetSearchResultsEventArgs e)
        {
            // A null argument is ignored instead of raising the event with no data.
            if (null == e)
            {
                return;
            }
            EventHandler<GetSearchResultsEventArgs> handler = SearchCompleted;
            if (handler != null)
            {
                LogHelper.Log("SearchEngine OnSearchCompleted: " + e.TaskId);
                handler(this, e);
            }
        }

        [ExcludeFromCodeCoverage]
        private void SendSearchFailureEvent(SearchResultsErrorStatus status, object taskId)
        {
            GetSearchResultsEventArgs args = new GetSearchResultsEventArgs
                                                 {
                                                     Results = new SearchResults(this._synchronizationContext, status, taskId), 
                                                     TaskId = taskId
                                                 };

            // Send runs the handlers synchronously on the captured context, so this call blocks
            // until they return.
            if (_synchronizationContext != null)
                _synchronizationContext.Send(SendOnSearchCompleted, args);
            else
                OnSearchCompleted(args);
        }

        private void UpdateHistory()
        {
            var hsp = _providermgr.GetProvider(typeof(HistorySearchProvider)) as HistorySearchProvider;
            if (null != hsp)
                hsp.UpdateHistoryWithLatestKeyword();
        }
    }
}
