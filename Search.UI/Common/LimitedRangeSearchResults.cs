using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Search.Provider.Model;

namespace Search.UI.Common
{
    /// <summary>
    /// The items [StartIndex, end) of a SearchResults, as the list a category shows. Every change
    /// of range raises CollectionChanged (Reset), so a bound list redraws.
    /// </summary>
    public class LimitedRangeSearchResults : IEnumerable<SearchResult>, INotifyCollectionChanged
    {
        private SearchResults _searchResults;
        private int _startIndex;
        private int _endIndex;

        public LimitedRangeSearchResults(SearchResults searchResults, int startIndex, int endIndex)
        {
            _searchResults = searchResults;
            _startIndex = startIndex;
            _endIndex = endIndex;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The whole result set the range is taken from; null when there is none.
        /// </summary>
        public SearchResults SearchResults
        {
            get { return _searchResults; }
        }

        public int StartIndex
        {
            get { return _startIndex; }
        }

        /// <summary>
        /// The number of items in the whole result set.
        /// </summary>
        public int FullCount
        {
            get { return _searchResults == null ? 0 : _searchResults.Count; }
        }

        /// <summary>
        /// The number of items in the range; an end past the result set stops at its last item.
        /// </summary>
        public int Count
        {
            get
            {
                var end = _endIndex < FullCount ? _endIndex : FullCount;
                return end > _startIndex ? end - _startIndex : 0;
            }
        }

        public SearchResult this[int index]
        {
            get { return _searchResults[_startIndex + index]; }
        }

        public void SetSearchResults(SearchResults searchResults, int startIndex, int endIndex)
        {
            _searchResults = searchResults;
            _startIndex = startIndex;
            _endIndex = endIndex;
            OnCollectionChanged();
        }

        /// <summary>
        /// Shows another range of the result set that the given list is taken from.
        /// </summary>
        public void SetSearchResults(LimitedRangeSearchResults searchResults, int startIndex, int endIndex)
        {
            SetSearchResults(searchResults == null ? null : searchResults.SearchResults, startIndex, endIndex);
        }

        public void Clear()
        {
            SetSearchResults((SearchResults)null, 0, 0);
        }

        public IEnumerator<SearchResult> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnCollectionChanged()
        {
            var handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
