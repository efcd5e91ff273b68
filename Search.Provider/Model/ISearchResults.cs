/*
 * Declares a results contract that carries only an error status, plus the possible status values.
 */
using System.Diagnostics.CodeAnalysis;

namespace Search.Provider.Model
{
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface ISearchResults
    {
        SearchResultsErrorStatus ErrorStatus { get; set; }
    }

    public enum SearchResultsErrorStatus 
    { 
        /// <summary>
        /// None is zero, so a default-initialized status means no error.
        /// </summary>
        None = 0 
        , Canceled
        , BadSearchTypes
        , BadTaskId
        , ResultsUnavailable
    }
}
