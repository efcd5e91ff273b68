/*
 * Bundles a result control with its desired width and flags for expansion, loading, pending
 * searches and results.
 */
using Search.UI.Controls;

namespace Search.UI.Common
{
    public class ResultControlInfo
    {
        public ISearchResultControl Control { get; set; }
        public double DesiredWidth { get; set; }
        public bool AwaitingSearchResults { get; set; }
        public bool IsExpanded { get; set; }
        public bool HasResults { get; set; }
        public bool HasLoaded { get; set; }
    }
}
