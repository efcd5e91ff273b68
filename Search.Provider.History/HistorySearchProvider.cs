/*
 * Searches a stored list of past search keywords and returns the matching keywords as history
 * results. StartSearchAsync checks the requested search types, records a per-task info object in
 * _currentSearches and queues PerformSearch on the thread pool. PerformSearch fills that object's
 * Results under _historyLock and raises SearchCompleted, after which callers read the results by
 * task id through GetItemCount and GetResult. The history is loaded from SettingsHelper on first
 * use. UpdateHistoryWithLatestKeyword pushes LastSearchKeyword to the front, rebuilds the derived
 * lists and writes the history back, while Clear empties everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using Search.Provider.Model;
using Search.Settings;
using Search.Toolkit.Logger;

namespace Search.Provider.History
{
    public class HistorySearchProvider : ISearchProvider
    {
        public const string HistoryProviderId = "Search.Provider.History";

        /// <summary>
        /// Cap on _fullHistoryList, enforced in UpdateHistoryWithLatestKeyword, which drops at most
        /// one entry from the end (the oldest) per insert.
        /// </summary>
        private const int MaxHistoryLength = 1000;
        // Guards the history lists, which searches read on pool threads while the caller's thread
        // updates or clears them.
        private readonly object _historyLock = new object();
        /// <summary>
        /// Keyed by the caller's task id. A new search with the same id replaces the entry, and a
        /// finished entry is removed only when CancelSearch is called for it.
        /// </summary>
        private readonly Dictionary<object, HistorySearchInternalInfo> _currentSearches = new Dictionary<object, HistorySearchInternalInfo> ();

        /// <summary>
        /// Starts as the UI culture of the thread that constructs the provider, and is copied onto
        /// each pool thread that runs a search.
        /// </summary>
        private CultureInfo _cultureInfo = Thread.CurrentThread.CurrentUICulture;
        /// <summary>
        /// Distinct keywords ordered by how often they occur in the full history, most frequent
        /// first.
        /// </summary>
        private List<string> _frequentlySearchedList;
        /// <summary>
        /// Newest first, because new keywords are inserted at index 0, and duplicates are kept so
        /// the frequency counts stay right. Null until LoadHistoryListIfNecessary runs.
        /// </summary>
        private List<string> _fullHistoryList;
        /// <summary>
        /// Distinct keywords, compared case-insensitively in the current culture, ordered by most
        /// recent use. Searches walk this list, so results come out newest first.
        /// </summary>
        private List<string> _recentlySearchedList;
        /// <summary>
        /// Holds a keyword until UpdateHistoryWithLatestKeyword commits it to the history and
        /// resets it to empty.
        /// </summary>
        public string LastSearchKeyword { get; set; }

        public string Id
        {
            get { return HistoryProviderId; }
        }

        public event EventHandler<ProviderSearchEventArgs> SearchCompleted;

        public SearchTypes SupportedSearchTypes
        {
            get { return SearchTypes.History | SearchTypes.Local; }
        }

        public IList<CultureInfo> SupportedLanguages
        {
            get { return null; }
        }

        public CultureInfo CultureInfo
        {
            get { return _cultureInfo; }
            // Besides storing the value, the setter also switches the calling thread's UI culture.
            // Setting an equal culture returns early and leaves the thread untouched.
            set
            {
                if (_cultureInfo.Equals(value))
                {
                    return;
                }
                _cultureInfo = value;
                Thread.CurrentThread.CurrentUICulture = _cultureInfo;
            }
        }

        /// <summary>
        /// False both for an unknown task id and for a search still running.
        /// </summary>
        public bool HasSearchCompleted(object taskId)
        {
            HistorySearchInternalInfo info = GetSearchInfoForTask(taskId);
            return info != null && !info.SearchRunning;
        }

        public int GetItemCount(object taskId)
        {
            HistorySearchInternalInfo info = GetSearchInfoForTask(taskId);
            List<SearchResult> results = info != null ? info.Results : null;
            return results != null ? results.Count : 0;
        }

        /// <summary>
        /// Returns null for an unknown task, for a cancelled search whose results were discarded,
        /// or for an index at or beyond the result count.
        /// </summary>
        public SearchResult GetResult(object taskId, int itemIndex)
        {
            HistorySearchInternalInfo info = GetSearchInfoForTask(taskId);
            List<SearchResult> results = info != null ? info.Results : null;
            return results != null
                && results.Count > itemIndex 
                ? results[itemIndex] 
                : null;
        }

        public void Refresh()
        {
        }

        /// <summary>
        /// A request must share at least one bit with SupportedSearchTypes within the location mask
        /// and also within the information mask. Otherwise SearchCompleted is raised synchronously
        /// on the caller's thread with BadSearchTypes, and nothing is recorded.
        /// </summary>
        public void StartSearchAsync(SearchTypes searchType, string keyword, int maxResults, object taskId)
        {
            // Abort with search results not supported if an unsupported search type is requested.
            if ((SupportedSearchTypes & searchType & CommonSearchTypes.SearchLocationMask) == 0
                || (SupportedSearchTypes & searchType & CommonSearchTypes.SearchInformationMask) == 0)
            {
                OnSearchCompleted(new ProviderSearchEventArgs
                    {
                        ErrorStatus = SearchResultsErrorStatus.BadSearchTypes, TaskId = taskId
                    });
                return;
            }

            var info = new HistorySearchInternalInfo
                {
                    TaskId = taskId,
                    SearchType = searchType,
                    Keyword = keyword,
                    MaxResults = maxResults,
                    SearchRunning = true,
                    CancelSearch = false
                };

            // The entry is stored before the work is queued, so HasSearchCompleted reports false
            // from this point until PerformSearch finishes.
            _currentSearches[taskId] = info;

            // Using background thread instead of creating task, as for this we don't need task execution time.
            ThreadPool.QueueUserWorkItem(PerformSearch, info);
        }

        /// <summary>
        /// A running search is only flagged; PerformSearch checks the flag on each loop pass and
        /// reports Canceled. A finished search is removed from _currentSearches, and an unknown id
        /// is ignored.
        /// </summary>
        public void CancelSearch(object taskId)
        {
            HistorySearchInternalInfo info = GetSearchInfoForTask(taskId);
            if (info == null)
            {
                return;
            }

            if (info.SearchRunning)
            {
                info.CancelSearch = true;
            }
            else
            {
                RemoveSearch(taskId);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", 
            MessageId = "System.String.Format(System.String,System.Object,System.Object,System.Object)")]
        private void PerformSearch(object state)
        {
            ThreadPriority priority = Thread.CurrentThread.Priority;
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            DateTime searchStart = DateTime.Now;
            // Pool threads do not inherit the provider's culture, and the case-insensitive
            // comparisons use the current culture, so it is set on each run and given back at
            // the end, with the priority.
            Thread.CurrentThread.CurrentUICulture = _cultureInfo;

            var info = state as HistorySearchInternalInfo;
            if (info == null)
            {
                throw new ArgumentException("Bad search parameters");
            }

            lock (_historyLock)
            {
                // The history is first read here or in UpdateHistoryWithLatestKeyword, whichever
                // runs first.
                LoadHistoryListIfNecessary();
                info.Results = new List<SearchResult>();
                var i = 0;
                // The keyword is split once, and each history entry is then tested against all of
                // its parts by SearchUtilities.
                var keywordParts = SearchUtilities.DivideStringIntoEscapedWords(info.Keyword).ToList();
                // Return results when they reach the maximum, or when the search is cancelled.
                while (info.Results.Count < info.MaxResults
                    && i < _recentlySearchedList.Count
                    && !info.CancelSearch)
                {
                    string searchWord = _recentlySearchedList[i];
                    // The recent list holds no case-insensitive duplicates, so no two results
                    // share a title. With MaxResults of 0 the loop never runs, and the search
                    // completes with an empty list.
                    if (SearchUtilities.SearchKeywordMatchesEscapedWords(searchWord, keywordParts))
                    {
                        info.Results.Add(new SearchResult
                                             {
                                                 Type = SearchTypes.History,
                                                 Title = searchWord
                                             });
                    }
                    i++;
                }
            }

            // Cleared before the event is raised, so a handler that calls HasSearchCompleted or
            // GetResult sees the search as finished.
            info.SearchRunning = false;

            if (info.CancelSearch)
            {
                // Results from a cancelled search are dropped, so GetItemCount returns 0 for it
                // afterwards.
                info.Results = null;
                OnSearchCompleted(new ProviderSearchEventArgs
                    {
                        ErrorStatus = SearchResultsErrorStatus.Canceled,
                        TaskId = info.TaskId
                    });
            }
            else
            {
                OnSearchCompleted(new ProviderSearchEventArgs
                                      {
                                          ErrorStatus = SearchResultsErrorStatus.None,
                                          TaskId = info.TaskId
                                      });
            }

            LogHelper.Log(string.Format("History search Task ID {0} {1}completed in {2}", 
                info.TaskId, info.CancelSearch ? "Cancel " : "", DateTime.Now.Subtract(searchStart).TotalMilliseconds));
            Thread.CurrentThread.Priority = priority;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        private HistorySearchInternalInfo GetSearchInfoForTask(object taskId)
        {
            // Returns null for a task id that was never started or has been removed.
            return _currentSearches.ContainsKey(taskId) ? _currentSearches[taskId] : null;
        }

        /// <summary>
        /// Copying the delegate to a local means an unsubscribe between the null check and the call
        /// cannot leave a null handler. Searches raise this on the pool thread.
        /// </summary>
        protected virtual void OnSearchCompleted(ProviderSearchEventArgs args)
        {
            EventHandler<ProviderSearchEventArgs> handler = SearchCompleted;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void RemoveSearch(object taskId)
        {
            if (_currentSearches.ContainsKey(taskId))
            {
                _currentSearches.Remove(taskId);
            }
        }

        /// <summary>
        /// Runs only while _fullHistoryList is null. After Clear the list is empty but not null, so
        /// the settings are not read again.
        /// </summary>
        private void LoadHistoryListIfNecessary()
        {
            if (_fullHistoryList != null)
            {
                return;
            }

            // Later updates change this list in place and assign it back to
            // SettingsHelper.SearchHistory.
            _fullHistoryList = SettingsHelper.SearchHistory;
            _recentlySearchedList = new List<string>();
            _frequentlySearchedList = new List<string>();
            UpdateMostRecentlySearchedList();
            UpdateMostFrequentlySearchedList();
        }

        private void UpdateMostFrequentlySearchedList()
        {
            _frequentlySearchedList.Clear();
            // Counts are case-insensitive. The key keeps the first spelling seen, which is the
            // most recent. For example, the history ["Foo", "bar", "foo"] gives Foo:2 and bar:1,
            // so the list becomes ["Foo", "bar"].
            var counts = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
            foreach (string word in _fullHistoryList)
            {
                if (counts.ContainsKey(word))
                {
                    counts[word] = counts[word] + 1;
                }
                else
                {
                    counts[word] = 1;
                }
            }

            IEnumerable<string> sortedWords = from entry in counts orderby entry.Value descending select entry.Key;
            foreach (string word in sortedWords)
            {
                _frequentlySearchedList.Add(word);
            }
        }

        /// <summary>
        /// Keeps only the first occurrence of each keyword, which is its newest use. For example,
        /// ["Foo", "bar", "foo"] becomes ["Foo", "bar"].
        /// </summary>
        private void UpdateMostRecentlySearchedList()
        {
            _recentlySearchedList.Clear();
            foreach (string word in _fullHistoryList)
            {
                if (!_recentlySearchedList.Any(searchWord => searchWord.Equals(word, StringComparison.CurrentCultureIgnoreCase)))
                {
                    _recentlySearchedList.Add(word);
                }
            }
        }

        /// <summary>
        /// A null or empty LastSearchKeyword does nothing. Otherwise the keyword is added even if
        /// it is already present, so that the frequency counts grow.
        /// </summary>
        public void UpdateHistoryWithLatestKeyword()
        {
            if (string.IsNullOrEmpty(LastSearchKeyword))
            {
                return;
            }

            lock (_historyLock)
            {
                LoadHistoryListIfNecessary();
                _fullHistoryList.Insert(0, LastSearchKeyword);
                LastSearchKeyword = string.Empty;
                if (_fullHistoryList.Count > MaxHistoryLength)
                {
                    _fullHistoryList.RemoveAt(_fullHistoryList.Count - 1);
                }
                // Both derived lists are rebuilt from the updated full list inside the lock, so a
                // search never sees them out of step with it.
                UpdateMostRecentlySearchedList();
                UpdateMostFrequentlySearchedList();
                SettingsHelper.SearchHistory = _fullHistoryList;
            }
        }

        public void Clear()
        {
            lock (_historyLock)
            {
                if (_fullHistoryList != null)
                {
                    _fullHistoryList.Clear();
                }

                if (_recentlySearchedList != null)
                {
                    _recentlySearchedList.Clear();
                }

                if (_frequentlySearchedList != null)
                {
                    _frequentlySearchedList.Clear();
                }

                LastSearchKeyword = string.Empty;
                // The settings value is set to null while any loaded lists stay as empty lists.
                SettingsHelper.SearchHistory = null;
            }
        }

        /// <summary>
        /// Shared between the caller's thread, which sets CancelSearch, and the pool thread, which
        /// fills Results and clears SearchRunning.
        /// </summary>
        private class HistorySearchInternalInfo
        {
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public SearchTypes SearchType { get; set; }
            public object TaskId { get; set; }
            public string Keyword { get; set; }
            public int MaxResults { get; set; }
            public List<SearchResult> Results { get; set; }
            public bool SearchRunning { get; set; }
            public bool CancelSearch { get; set; }
        }
    }
}
