/*
 * Contract for one search result: its type, display text, link and thumbnail, with property-change
 * notification and an Execute action gated by CanExecute.
 */
using System;
using System.ComponentModel;

namespace Search.Provider.Model
{
    public interface ISearchResult : INotifyPropertyChanged
    {   
        SearchTypes Type { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        string Link { get; set; }
        object Thumbnail { get; set; }
        bool CanExecute { get; set; }

        bool Execute();
    }
}
