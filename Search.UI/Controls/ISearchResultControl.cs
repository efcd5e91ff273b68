/*
 * Contract for a control that shows a set of search results and reports to its host through
 * events. The host hears about searches starting, results arriving or missing, loading, and
 * external app launches. Width and height are sized differently: the control only exposes
 * DesiredWidth, while the host sets DesiredHeight and ControlHeight. The expand, restore and
 * collapse methods sit alongside the routed Expand and Collapse events.
 */
using System;
using System.Windows;
using Search.Provider.Model;
using Search.UI.Common;

namespace Search.UI.Controls
{
    public interface ISearchResultControl
    {
        event RoutedEventHandler Expand;
        event RoutedEventHandler Collapse;
        event EventHandler StartingSearch;
        event EventHandler NoResults;
        event EventHandler HasResults;
        event EventHandler HasLoaded;
        event EventHandler LaunchingExternalApp;
        /// <summary>
        /// Uses the same LaunchSearchEventArgs type as ISearchViewModelSupport.LaunchNewSearch, so
        /// one handler can serve both sources.
        /// </summary>
        event EventHandler<LaunchSearchEventArgs> LaunchNewSearch;
        event EventHandler HasDesiredWidth;

        double DesiredWidth { get; }
        double DesiredHeight { get; set; }
        LimitedRangeSearchResults Results { get; }
        /// <summary>
        /// Lets the host turn an available size into an item count before choosing a height.
        /// </summary>
        int GetMaxNumberOfItemsForSize(Size size);
        bool ShowExpansion { get; set; }
        bool EnableExpansion { get; set; }
        bool ShowTitle { get; set; }
        /// <summary>
        /// Takes one of the four fractional steps in ResultControlHeight, from a quarter to whole.
        /// </summary>
        ResultControlHeight ControlHeight { get; set; }
        void ExpandRight();
        void ExpandHeaderLineRight();
        void ExpandLeft();
        void ExpandHeaderLineLeft();
        void RestoreSize();
        void SetCollapsed();
        void ReadyForDisplay();
        bool ShowingUI { get; set; }
        void UIHidden();
    }
}
