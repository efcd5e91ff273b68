/*
 * Search result contract that adds a settable FullName to ISearchResult.
 */
using System.ComponentModel;


namespace Search.Provider.Model
{
    public interface IMetroAppSearchResult : ISearchResult, INotifyPropertyChanged
    {
        string FullName { get; set; }
    }
}
