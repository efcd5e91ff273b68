using System;

namespace Search.Provider.Model
{
    /// <summary>
    /// Class wraps nessary data for search has finished
    /// </summary>
    public class ProviderSearchEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets or set Search Error status
        /// </summary>
        public SearchResultsErrorStatus ErrorStatus
        {
            // Reported to subscribers once the search finishes.
            get;
            set;
        }

        /// <summary>
        /// ID for task which search is performed
        /// </summary>
        public object TaskId
        {
            // Left as object so the caller can match this event to whichever search task it
            // started; the value is only passed along.
            get;
            set;
        }
        #endregion
    }
}
