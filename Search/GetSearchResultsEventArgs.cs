/*
 * Event data for SearchCompleted, pairing a finished or failed search's results with the task id
 * that started it.
 */
using System.Diagnostics.CodeAnalysis;
using Search.Provider.Model;

namespace Search
{
    using System;

    public class GetSearchResultsEventArgs : EventArgs
    {
        [SuppressMessage(
            "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public SearchResults Results { get; set; }

        public object TaskId { get; set; }
    }
}
