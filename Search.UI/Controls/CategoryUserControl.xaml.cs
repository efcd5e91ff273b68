/*
 * A WPF control that runs one category of searches and shows the results, and can widen itself
 * over its neighbours' margins when asked. Setting RecognizedText leads to Search, which starts an
 * asynchronous query tagged with a numeric index. SearchEngineOnSearchCompleted accepts only
 * completions whose index is still active, refills _results, updates FullCount and the visual
 * state, and raises HasResults or NoResults. On each arrange, ArrangeOverride measures the first
 * result container to learn the item size, which GetMaxNumberOfItemsForSize uses to report a
 * capacity. The expand methods save the original margins once and then stretch LayoutRoot; calls
 * made while the control has no width are queued and replayed from LayoutUpdated, and RestoreSize
 * undoes the expansion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Win32;
using Search.Configuration.Model;
using Search.Provider.Model;
using Search.Toolkit;
using Search.Toolkit.BaseClasses;
using Search.Toolkit.Logger;
using Search.Toolkit.Metrics;
using Search.UI.Common;
using Search.UI.Views;

namespace Search.UI.Controls
{
    public partial class CategoryUserControl
                : UserControl, ISearchResultControl
    {
        /// <summary>
        /// Bubbling routed event raised by ExpanderButton_OnClick when the button ends up checked,
        /// so a parent container can react by widening this category.
        /// </summary>
        private static readonly RoutedEvent ExpandEvent = EventManager.RegisterRoutedEvent("Expand",
                                                                                     RoutingStrategy.Bubble,
                                                                                     typeof(RoutedEventHandler),
                                                                                     typeof(CategoryUserControl));

        /// <summary>
        /// Bubbling counterpart raised when the expander click leaves the button unchecked.
        /// </summary>
        private static readonly RoutedEvent CollapseEvent = EventManager.RegisterRoutedEvent("Collapse",
                                                                                     RoutingStrategy.Bubble,
                                                                                     typeof(RoutedEventHandler),
                                                                                     typeof(CategoryUserControl));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof (string),
                                        typeof (CategoryUserControl),
                                        new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty CategorySizeProperty =
            DependencyProperty.Register("CategorySize", typeof(DisplaySize),
                                        typeof(CategoryUserControl),
                                        new PropertyMetadata(DisplaySize.Large));

        /// <summary>
        /// Changing the style pushes it to the list box's template selector and may swap the items
        /// panel to a wrap panel (see OnCategoryStyleChanged).
        /// </summary>
        public static readonly DependencyProperty CategoryStyleProperty =
            DependencyProperty.Register("CategoryStyle", typeof (DisplayStyle),
                                        typeof (CategoryUserControl),
                                        new PropertyMetadata(DisplayStyle.Text, OnCategoryStyleChanged));
        public static readonly DependencyProperty SearchTypeProperty =
            DependencyProperty.Register("SearchType", typeof (SearchTypes),
                                        typeof (CategoryUserControl),
                                        new PropertyMetadata(SearchTypes.None));
        /// <summary>
        /// The change callback moves the SearchCompleted subscription from the old engine to the
        /// new one.
        /// </summary>
        public static readonly DependencyProperty SearchEngineProperty =
            DependencyProperty.Register("SearchEngine", typeof(ISearchEngine),
                                        typeof (CategoryUserControl), 
                                        new PropertyMetadata(null, OnSearchEngineChanged));
        public static readonly DependencyProperty CategoryDisplayAttributesProperty =
            DependencyProperty.Register("CategoryDisplayAttributes", typeof (DisplayAttributes),
                                        typeof(CategoryUserControl),
                                        new PropertyMetadata(DisplayAttributes.None));
        public static readonly DependencyProperty ScaleFactorProperty =
            DependencyProperty.Register("ScaleFactor", typeof (double),
                                        typeof(CategoryUserControl), new PropertyMetadata((double)1));
        public static readonly DependencyProperty ShowExpansionProperty =
            DependencyProperty.Register("ShowExpansion", typeof (bool),
                                        typeof(CategoryUserControl),
                                        new PropertyMetadata(false));
        public static readonly DependencyProperty EnableExpansionProperty =
            DependencyProperty.Register("EnableExpansion", typeof(bool),
                                        typeof(CategoryUserControl),
                                        new PropertyMetadata(true));
        public static readonly DependencyProperty ShowTitleProperty =
            DependencyProperty.Register("ShowTitle", typeof(bool),
                                        typeof(CategoryUserControl),
                                        new PropertyMetadata(false));
        public static readonly DependencyProperty FullCountProperty =
            DependencyProperty.Register("FullCount", typeof(string),
                                        typeof(CategoryUserControl),
                                        new PropertyMetadata(string.Empty));
        /// <summary>
        /// Used both as the result limit passed to the engine and to decide whether the shown count
        /// gets a "+" suffix.
        /// </summary>
        public static readonly DependencyProperty MaxItemsProperty =
            DependencyProperty.Register("MaxItems", typeof (int), typeof (CategoryUserControl), new PropertyMetadata(100));

        /// <summary>
        /// Static, so every instance draws from one counter and task ids stay distinct even when
        /// several controls share one engine and all receive its SearchCompleted events.
        /// </summary>
        private static int _uniqueSearchIndex;


        /// <summary>
        /// Localized format string loaded in the constructor and filled with the full result count
        /// when results arrive.
        /// </summary>
        private readonly string _resultsFound;
        /// <summary>
        /// Task ids whose completion will still be accepted; an id leaves this list only when its
        /// completion arrives.
        /// </summary>
        private readonly List<int> _activeSearchIndexes = new List<int>();

        /// <summary>
        /// Readonly and created here, so Results is never null; searches and SetExternalResults
        /// refill this one instance rather than replacing it.
        /// </summary>
        private readonly LimitedRangeSearchResults _results = new LimitedRangeSearchResults(null, 0, 0);

        public MainView MainView
        {
            get
            {
                return _mainView;
            }
            set
            {
                _mainView = value;
            }
        }
        

        /// <summary>
        /// Task ids not yet cancelled; CancelPreviousSearch cancels each of them with the engine
        /// and then empties the list.
        /// </summary>
        private readonly List<int> _uncancelledSearchIndexes = new List<int>();

        /// <summary>
        /// Last arranged width reported through HasDesiredWidth.
        /// </summary>
        private double _desiredWidth;

        /// <summary>
        /// Keeps the last positive width and height from ArrangeOverride, so a zero-size pass
        /// doesn't wipe out a known size.
        /// </summary>
        private Size _arrangedSize = new Size(0, 0);

        /// <summary>
        /// Desired size of the first measured result container; a width below 0.1 means nothing has
        /// been measured yet.
        /// </summary>
        private Size _itemSize = new Size(0, 0);

        private Thickness _expandButtonSavedMargins;

        private bool _expandedHeaderLineLeft;
        private bool _expandedHeaderLineRight;

        private bool _expandedLeft;

        private bool _expandedRight;

        private Thickness _headerLineSavedMargins;

        private Size _layoutRootSavedSize;

        /// <summary>
        /// -1 on every side marks "nothing saved yet": RestoreSize returns early while Left is
        /// below -0.5, and SaveOriginalSizes captures values while Left is below 0.1.
        /// </summary>
        private Thickness _layoutRootSavedMargins = new Thickness(-1, -1, -1, -1);

        private Thickness _listboxSavedMargins;

        /// <summary>
        /// Pending flags record expand requests made while ActualWidth was under 1;
        /// LayoutRootOnLayoutUpdated replays them.
        /// </summary>
        private bool _pendingExpansionHeaderLineLeft;
        private bool _pendingExpansionHeaderLineRight;

        private bool _pendingExpansionLeft;

        private bool _pendingExpansionRight;

        private string _recognizedText = string.Empty;

        private bool _uiVisible;

        /// <summary>
        /// Set by OnCategoryStyleChanged when a wrap panel is installed; this class never sets it
        /// back to false.
        /// </summary>
        private bool _usesWrapPanel;

        private MainView _mainView;

        /// <summary>
        /// Hooks LayoutUpdated so that expansions requested before the control had a width are
        /// retried once layout runs.
        /// </summary>
        public CategoryUserControl()
        {
            InitializeComponent();
            LayoutHelper.Instance.LoadCategoryControlDpiDependentResources(this);
            LayoutRoot.LayoutUpdated += LayoutRootOnLayoutUpdated;
            ResourceHelper.SetNamespace("Search.UI");
            _resultsFound = ResourceHelper.GetString("ResultsFound");
        }

        public event RoutedEventHandler Expand {
            add { AddHandler(ExpandEvent, value); }
            remove { RemoveHandler(ExpandEvent, value); }
        }

        public event RoutedEventHandler Collapse {
            add { AddHandler(CollapseEvent, value); }
            remove { RemoveHandler(CollapseEvent, value); }
        }

        public event EventHandler<LaunchSearchEventArgs> LaunchNewSearch;

        #region ISearchResultControl

        public event EventHandler HasDesiredWidth;

        public event EventHandler StartingSearch;

        public event EventHandler NoResults;

        public event EventHandler HasResults;

        public event EventHandler HasLoaded;

        public event EventHandler LaunchingExternalApp;

        /// <summary>
        /// Returns when SaveOriginalSizes never ran. Otherwise it puts back the button, list,
        /// separator and root margins and the root width, and clears every expanded flag so each
        /// expand method can run again. Height and pending flags are left as they are.
        /// </summary>
        public void RestoreSize()
        {
            if (_layoutRootSavedMargins.Left < -0.5)
            {
                return;
            }

            ExpanderButton.Margin = _expandButtonSavedMargins;
            SearchResultsListBox.Margin = _listboxSavedMargins;
            TitleSeparator.Margin = _headerLineSavedMargins;
            LayoutRoot.Margin = _layoutRootSavedMargins;
            _expandedRight = false;
            _expandedHeaderLineRight = false;
            _expandedLeft = false;
            _expandedHeaderLineLeft = false;
            LayoutRoot.Width = _layoutRootSavedSize.Width;
        }

        #endregion


        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public DisplaySize CategorySize
        {
            get { return (DisplaySize)GetValue(CategorySizeProperty); }
            set { SetValue(CategorySizeProperty, value); }
        }

        public DisplayStyle CategoryStyle
        {
            get { return (DisplayStyle)GetValue(CategoryStyleProperty); }
            set { SetValue(CategoryStyleProperty, value); }
        }

        public DisplayAttributes CategoryDisplayAttributes
        {
            get { return (DisplayAttributes)GetValue(CategoryDisplayAttributesProperty); }
            set { SetValue(CategoryDisplayAttributesProperty, value); }
        }

        public SearchTypes SearchType
        {
            get { return (SearchTypes)GetValue(SearchTypeProperty); }
            set { SetValue(SearchTypeProperty, value); }
        }

        public ISearchEngine SearchEngine
        {
            get { return (ISearchEngine)GetValue(SearchEngineProperty); }
            set { SetValue(SearchEngineProperty, value); }
        }

        public double ScaleFactor
        {
            get { return (double)GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        }

        public string FullCount
        {
            get { return (string)GetValue(FullCountProperty); }
            set { SetValue(FullCountProperty, value); }
        }

        public int MaxItems
        {
            get { return (int) GetValue(MaxItemsProperty); }
            set { SetValue(MaxItemsProperty, value); }
        }

        public bool ShowExpansion
        {
            get { return (bool)GetValue(ShowExpansionProperty); }
            set { SetValue(ShowExpansionProperty, value); }
        }

        public bool EnableExpansion
        {
            get { return (bool)GetValue(EnableExpansionProperty); }
            set { SetValue(EnableExpansionProperty, value); }
        }

        public bool ShowTitle
        {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }

        #region ISearchResultControl

        public LimitedRangeSearchResults Results
        {
            get { return _results; }
        }

        public double DesiredWidth
        {
            get {
                return _desiredWidth;
            }
        }

        public double DesiredHeight { get; set; }

        public ResultControlHeight ControlHeight { get; set; }

        /// <summary>
        /// The setter starts or clears a search through RecognizedTextChanged.
        /// </summary>
        public string RecognizedText
        {
            get
            {
                return _recognizedText;
            }

            set
            {
                // History searches run again even when the text is unchanged; other types search
                // only when the text actually changes.
                if (_recognizedText != value || ((SearchTypes.History & SearchType) != 0))
                {
                    _recognizedText = value;
                    RecognizedTextChanged();
                }
            }
        }

        /// <summary>
        /// Hiding the UI cancels outstanding searches and empties the results. Showing it only sets
        /// the flag, which completions check before touching the UI.
        /// </summary>
        public bool ShowingUI
        {
            get
            {
                return _uiVisible;
            }
            set
            {
                _uiVisible = value;
                if (!_uiVisible)
                {
                    ClearControl();
                }
            }
        }


        /// <summary>
        /// Returns 1 when there are no results or no item has been measured. Otherwise it subtracts
        /// the title panel height, its margins and the list box's top and bottom margins from the
        /// height and divides by the item height. Example: size 300x200, header total 40, list
        /// bottom margin 10 and item height 48 give floor(150/48) = 3 per column. With a wrap panel
        /// and list side margins of 10 each, floor(280/64) = 4 per row for 64-wide items, so the
        /// result is 12.
        /// </summary>
        public int GetMaxNumberOfItemsForSize(Size size)
        {
            if (Results == null || Results.Count == 0 || _itemSize.Width < 0.1)
            {
                return 1;
            }

            var headerHeight = Math.Max(TitlePanel.DesiredSize.Height, TitlePanel.ActualHeight) + TitlePanel.Margin.Top + TitlePanel.Margin.Bottom + SearchResultsListBox.Margin.Top;
            var height = size.Height - headerHeight - SearchResultsListBox.Margin.Bottom;
            var numItemsPerColumn = (int) Math.Floor(height/_itemSize.Height);
            if (_usesWrapPanel)
            {
                var width = (size.Width - SearchResultsListBox.Margin.Left - SearchResultsListBox.Margin.Right);
                var numItemsPerRow = (int) Math.Floor( width / _itemSize.Width);
                LogHelper.Log("Number of items for " + Title + " is numRows: " + numItemsPerColumn + "; numItemsPerRow: " + numItemsPerRow + "; child height: " + _itemSize.Height);
                return numItemsPerColumn * numItemsPerRow;
            }
            
            LogHelper.Log("Number of items for " + Title + " is " + numItemsPerColumn + "; child height: " + _itemSize.Height);
            return numItemsPerColumn;
        }

        public void UIHidden()
        {
        }

        #endregion

        #region Categories

        /// <summary>
        /// Does nothing if already expanded, and defers through _pendingExpansionRight while the
        /// width is under 1. Example: saved root margins of 10 on every side and a saved width of
        /// 200 give a width of 220 and a margin of (10, top, -10, bottom), so the root reaches 20
        /// further right. The button and list get 20 added to their right margins so their right
        /// edges stay where they were.
        /// </summary>
        public void ExpandRight()
        {
            if (_expandedRight)
            {
                return;
            }

            if (Math.Abs(ActualWidth) < 1)
            {
                // offscreen !?
                _pendingExpansionRight = true;
                return;
            }
            _expandedRight = true;
            SaveOriginalSizes();
            LayoutRoot.Width = _layoutRootSavedSize.Width + _layoutRootSavedMargins.Left + _layoutRootSavedMargins.Right;
            LayoutRoot.Margin = new Thickness(
                _layoutRootSavedMargins.Left,
                _layoutRootSavedMargins.Top,
                -_layoutRootSavedMargins.Left,
                _layoutRootSavedMargins.Bottom);
            ExpanderButton.Margin = new Thickness(
                _expandButtonSavedMargins.Left,
                _expandButtonSavedMargins.Top,
                _expandButtonSavedMargins.Right + _layoutRootSavedMargins.Right * 2,
                _expandButtonSavedMargins.Bottom);
            SearchResultsListBox.Margin = new Thickness(
                _listboxSavedMargins.Left,
                _listboxSavedMargins.Top,
                _listboxSavedMargins.Right + _layoutRootSavedMargins.Right * 2,
                _listboxSavedMargins.Bottom);
        }


        /// <summary>
        /// Being already expanded still triggers the header-line expansion, which has its own
        /// guard. With saved margins of 10 the root becomes 220 wide with margin (-10, top, 10,
        /// bottom), extending into the left neighbour's space. Inner margins are left alone here.
        /// </summary>
        public void ExpandLeft()
        {
            if (_expandedLeft)
            {
                ExpandHeaderLineLeft();
                return;
            }

            if (Math.Abs(ActualWidth) < 1)
            {
                // offscreen !?
                _pendingExpansionLeft = true;
                return;
            }
            _expandedLeft = true;
            SaveOriginalSizes();
            LayoutRoot.Width = _layoutRootSavedSize.Width + _layoutRootSavedMargins.Left + _layoutRootSavedMargins.Right;
            LayoutRoot.Margin = new Thickness(
                -_layoutRootSavedMargins.Right,
                _layoutRootSavedMargins.Top,
                _layoutRootSavedMargins.Right,
                _layoutRootSavedMargins.Bottom);
            
            ExpandHeaderLineLeft();
        }


        /// <summary>
        /// Marks itself done only when ControlHeight is Whole. For other heights the flag stays
        /// false and a later call tries again. The separator's right margin becomes negative by its
        /// saved right margin plus the root's current right margin, so the line reaches past the
        /// root's right edge.
        /// </summary>
        public void ExpandHeaderLineRight()
        {
            if (_expandedHeaderLineRight)
            {
                return;
            }

            if(Math.Abs(ActualWidth) < 1)
            {
                // offscreen !?
                _pendingExpansionHeaderLineRight = true;
                return;
            }
            SaveOriginalSizes();
            if(ControlHeight == ResultControlHeight.Whole)
            {
                _expandedHeaderLineRight = true;
                TitleSeparator.Margin = new Thickness(
                    TitleSeparator.Margin.Left,
                    _headerLineSavedMargins.Top,
                    -_headerLineSavedMargins.Right - LayoutRoot.Margin.Right,
                    _headerLineSavedMargins.Bottom);
            }
        }

        /// <summary>
        /// Uses LayoutRoot's current left margin, so the resulting separator offset depends on
        /// whether ExpandLeft has already moved the root.
        /// </summary>
        public void ExpandHeaderLineLeft()
        {
            if (_expandedHeaderLineLeft)
            {
                return;
            }

            if (Math.Abs(ActualWidth) < 1)
            {
                // offscreen !?
                _pendingExpansionHeaderLineLeft = true;
                return;
            }
            _expandedHeaderLineLeft = true;
            SaveOriginalSizes();
            TitleSeparator.Margin = new Thickness(
                -_headerLineSavedMargins.Left - LayoutRoot.Margin.Left,
                _headerLineSavedMargins.Top,
                TitleSeparator.Margin.Right,
                _headerLineSavedMargins.Bottom);
        }

        /// <summary>
        /// Setting IsChecked from code doesn't raise Click, so this unchecks the button without
        /// raising Collapse or changing EnableExpansion.
        /// </summary>
        public void SetCollapsed()
        {
            ExpanderButton.IsChecked = false;
        }

        #endregion

        /// <summary>
        /// With no results the control is cleared back to the Normal state instead of showing an
        /// empty list.
        /// </summary>
        public void ReadyForDisplay()
        {
            if (_results == null || _results.Count == 0)
            {
                ClearControl();
                return;
            }

            VisualStateManager.GoToElementState(LayoutRoot, "ShowResults", true);
        }

        /// <summary>
        /// Copies the given range into the control's own result set and cancels any engine searches
        /// still running. The visual state then follows the new count.
        /// </summary>
        public void SetExternalResults(LimitedRangeSearchResults searchResults, int startIndex, int endIndex)
        {
            if (_results != null)
            {
                _results.SetSearchResults(searchResults, startIndex, endIndex);
                CancelPreviousSearch();
                VisualStateManager.GoToElementState(LayoutRoot, _results.Count > 0 ? "ShowResults" : "Normal", true);
            }
        }

        /// <summary>
        /// On every arrange pass it re-measures the first item. HasDesiredWidth is raised when the
        /// item size changed or the arranged width moved by more than 1 pixel. Example: with a last
        /// reported width of 300, an arrange at 300.6 raises nothing and one at 302 raises the
        /// event.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var result = base.ArrangeOverride(arrangeBounds);
            if (result.Width > 0)
            {
                _arrangedSize.Width = result.Width;
            }
            if (result.Height > 0)
            {
                _arrangedSize.Height = result.Height;
            }
            
            var sizesChanged = CalculateItemSize();
            if (sizesChanged || Math.Abs(_arrangedSize.Width - _desiredWidth) > 1)
            {
                _desiredWidth = _arrangedSize.Width;
                var del = HasDesiredWidth;
                if (del != null)
                {
                    HasDesiredWidth(this, null);
                }
            }
            return result;
        }

        /// <summary>
        /// Realizes the container for item 0 through the generator, prepares it and measures it
        /// with unlimited space to get its natural size. Differences of 1 pixel or less count as
        /// unchanged. When the list is empty no container is produced and the method returns false.
        /// </summary>
        private bool CalculateItemSize()
        {
            bool sizeChanged = false;
            IItemContainerGenerator generator = SearchResultsListBox.ItemContainerGenerator;
            var position = generator.GeneratorPositionFromIndex(0);
            bool newlyRealized;
            using (generator.StartAt(position, GeneratorDirection.Forward, true))
            {
                var container = generator.GenerateNext(out newlyRealized) as UIElement;
                if (container != null)
                {
                    generator.PrepareItemContainer(container);
                    container.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    if (Math.Abs(container.DesiredSize.Width - _itemSize.Width) > 1 ||
                        Math.Abs(container.DesiredSize.Height - _itemSize.Height) > 1)
                    {
                        _itemSize = container.DesiredSize;
                        sizeChanged = true;
                    }
                }
            }
            return sizeChanged;
        }

        /// <summary>
        /// Cancels earlier searches before starting the next, so at most one of this control's
        /// searches is left uncancelled. Without an engine nothing starts and no event fires.
        /// </summary>
        private void Search(SearchTypes searchTypes, string keyword, int maxresults)
        {
            if (SearchEngine != null)
            {
                CancelPreviousSearch();
                int searchIndex = ++_uniqueSearchIndex;
                _activeSearchIndexes.Add(searchIndex);
                _uncancelledSearchIndexes.Add(searchIndex);
                SearchEngine.SearchAsync(searchTypes, keyword, maxresults, searchIndex);
            }
        }

        /// <summary>
        /// The list is cleared even when there is no engine, so stale ids are never cancelled later
        /// against a different engine.
        /// </summary>
        private void CancelPreviousSearch()
        {
            if (SearchEngine != null)
            {
                foreach (int index in _uncancelledSearchIndexes)
                {
                    SearchEngine.SearchAsyncCancel(index);
                }
            }
            _uncancelledSearchIndexes.Clear();
        }

        /// <summary>
        /// Completions whose TaskId is not a boxed int, or whose id is not active for this control
        /// (for example those started by another control on a shared engine), are ignored.
        /// </summary>
        private void SearchEngineOnSearchCompleted(object sender, GetSearchResultsEventArgs getSearchResultsEventArgs)
        {
            var indexObj = getSearchResultsEventArgs.TaskId as int?;
            if (indexObj == null)
            {
                return;
            }
            int index = (int) indexObj;
            if (_activeSearchIndexes.Contains(index))
            {
                _activeSearchIndexes.Remove(index);
                var searchResults = getSearchResultsEventArgs.Results;
                // An error status or an empty result set both count as no results.
                if (searchResults.ErrorStatus != SearchResultsErrorStatus.None || searchResults.Count == 0)
                {
                    _results.Clear();
                    var del = NoResults;
                    if (del != null)
                    {
                        del(this, null);
                    }
                }
                else
                {
                    // Only the range from 0 to 1 of the returned results is taken here.
                    _results.SetSearchResults(searchResults, 0, searchResults.Count == 0 ? 0 : 1);
                    if (_uiVisible) // make sure it always goes back to UI
                    {
                        // Invoke marshals the UI update onto the control's dispatcher and waits
                        // for it to finish before HasResults is raised.
                        Dispatcher.Invoke(() =>
                            {
                                var fullCount = Results.FullCount.ToString(CultureInfo.InvariantCulture);
                                // A full count equal to MaxItems means the engine hit the cap, so
                                // "+" is appended; for example, with MaxItems 100 and 100 results
                                // it shows "100+".
                                if (MaxItems == Results.FullCount)
                                {
                                    fullCount += "+";
                                }
                                FullCount = string.Format(_resultsFound, fullCount);
                                VisualStateManager.GoToElementState(LayoutRoot, "ShowResults", true);
                            });
                    }
                    var del = HasResults;
                    if (del != null)
                    {
                        del(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels pending searches, empties the results, collapses the expander and clears the
        /// selection, then returns to the Normal visual state.
        /// </summary>
        private void ClearControl()
        {
            CancelPreviousSearch();

            _results.Clear();
            ExpanderButton.IsChecked = false;
            SearchResultsListBox.SelectedIndex = -1;
            VisualStateManager.GoToElementState(LayoutRoot, "Normal", true);
        }

        /// <summary>
        /// Returns without applying anything when the list box doesn't exist yet. The five
        /// icon-like styles get a horizontal WrapPanel built with FrameworkElementFactory, which
        /// also switches GetMaxNumberOfItemsForSize to rows times columns. Other styles leave the
        /// current items panel in place.
        /// </summary>
        private static void OnCategoryStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CategoryUserControl;
            if (control == null || control.SearchResultsListBox == null)
            {
                return;
            }
            var templateSelector = control.SearchResultsListBox.ItemTemplateSelector as SearchResultTemplateSelector;
            if (templateSelector != null)
            {
                templateSelector.DisplayStyle = control.CategoryStyle;
            }
            if(control.CategoryStyle == DisplayStyle.Games ||
                control.CategoryStyle == DisplayStyle.LargeIcon ||
                control.CategoryStyle == DisplayStyle.Icons ||
                control.CategoryStyle == DisplayStyle.App || 
                control.CategoryStyle == DisplayStyle.Widgets)
            {
                control._usesWrapPanel = true;
                var factory = new FrameworkElementFactory(typeof(WrapPanel));
                factory.SetValue(Panel.IsItemsHostProperty, true);
                factory.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal);
                control.SearchResultsListBox.ItemsPanel = new ItemsPanelTemplate(factory);
            }
        }

        /// <summary>
        /// StartingSearch is always raised first. The method then either starts a search capped at
        /// MaxItems or clears the control and raises NoResults. The latter happens when the UI is
        /// hidden, or when the text is empty and History is not in the search type.
        /// </summary>
        private void RecognizedTextChanged()
        {
            var del = StartingSearch;
            if (del != null)
            {
                del(this, null);
            }
            if(ShowingUI)
            {
                // Empty text clears the control unless the search type includes History, which is
                // allowed to search with no keyword.
                if(!string.IsNullOrEmpty(_recognizedText) || ((SearchTypes.History & this.SearchType) != 0))
                {
                    Search(SearchType, _recognizedText, MaxItems);
                    return;
                }
            }
            ClearControl();
            del = NoResults;
            if (del != null)
            {
                del(this, null);
            }
        }

        /// <summary>
        /// Handles a selected result. A result that is not History is executed only when CanExecute
        /// is true: LaunchingExternalApp is raised first, then the item runs, then the process main
        /// window is minimized without being activated.
        /// </summary>
        private void SearchResultsListBox_OnItemSelected(object sender, EventArgs<ActionInputType> e)
        {
            LogHelper.Log(">> SearchResultsListBox_OnItemSelected()");
            var listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }
            var searchResult = listBox.SelectedItem as SearchResult;
            if (searchResult != null)
            {
                LogHelper.Log("Launch Search Result " + searchResult.Title);

                // A History result starts a new search with its title as the keyword instead of
                // being executed.
                if((searchResult.Type & SearchTypes.History) != 0)
                {
                    var handler = LaunchNewSearch;
                    if (handler != null)
                    {
                        handler(this, new LaunchSearchEventArgs() { Keyword = searchResult.Title });
                    }
                }
                else
                {
                    if (searchResult.CanExecute)
                    {
                        var del = LaunchingExternalApp;
                        if (del != null)
                        {
                            del(this, null);
                        }
                    
                        var item = listBox.SelectedItem as SearchResult;
                        if (item != null)
                        {
                            item.Execute();
                        }

                        NativeMethods.MinimizeNoActivate(Process.GetCurrentProcess().MainWindowHandle);
                        
                    }
                }

                // legacy log support: extern app + metro app.
                new ResultsActionReport() 
                { 
                    ClickMethod = e.Value, 
                    Category = this.Title, 
                    IndexInCategory = this.Results != null ? (listBox.SelectedIndex + this.Results.StartIndex) : -1,
                    AppType = (listBox.SelectedItem as SearchResult) is IMetroAppSearchResult ? ApplicationType.Metro : ApplicationType.Desktop
                }.Commit();
                LogHelper.Log("<< SearchResultsListBox_OnItemSelected()");
            }
        }

        /// <summary>
        /// Reads two values under a current-user registry key, each defaulting to 0. When
        /// MinimizeOnlyOnDesktop is 1, it returns true only for results that aren't Metro apps.
        /// Otherwise the result follows MinimizeOnLaunch == 1. A missing key or an IO, access or
        /// security error gives false.
        /// </summary>
        private static bool GetMinimizeOnLaunch(object item)
        {
            var searchResult = item as SearchResult;
            try
            {
                var mainKey = Registry.CurrentUser.OpenSubKey("Software\\Sony Corporation\\Search");
                if (mainKey != null)
                {
                    object minimizeOnLaunch = mainKey.GetValue("MinimizeOnLaunch", 0);
                    object minimizeOnlyDeskTop = mainKey.GetValue("MinimizeOnlyOnDesktop", 0);
                    mainKey.Close();
                    if ((int)minimizeOnlyDeskTop == 1)
                    {
                        return searchResult != null && !(searchResult is IMetroAppSearchResult);
                    }
                    return (int)minimizeOnLaunch == 1;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (SecurityException)
            {
            }
            return false;
            
        }

        /// <summary>
        /// Replays queued expansions in a fixed order: left, right, header right, then header left.
        /// Each flag is cleared after its call.
        /// </summary>
        private void LayoutRootOnLayoutUpdated(object sender, EventArgs eventArgs)
        {
            if (_pendingExpansionLeft)
            {
                ExpandLeft();
                _pendingExpansionLeft = false;
            }

            if (_pendingExpansionRight)
            {
                ExpandRight();
                _pendingExpansionRight = false;
            }

            if (_pendingExpansionHeaderLineRight)
            {
                ExpandHeaderLineRight();
                _pendingExpansionHeaderLineRight = false;
            }
            if (_pendingExpansionHeaderLineLeft)
            {
                ExpandHeaderLineLeft();
                _pendingExpansionHeaderLineLeft = false;
            }
        }

        private void SaveOriginalSizes()
        {
            if (_layoutRootSavedMargins.Left < 0.1)
            {
                // Capture sizes we will need to restore
                // Note, we don't use the resource since animations can always mess with the actual values
                // thus, we get the resource the first time through to capture the original values
                try
                {
                    // A positive left margin on LayoutRoot is taken as the real one; otherwise the
                    // PanelMargin resource supplies it. If the resource is missing, the exception
                    // is swallowed, nothing is saved and a later call tries again.
                    var margin = LayoutRoot.Margin.Left > 0 ? LayoutRoot.Margin : (Thickness)FindResource("PanelMargin");
                    _layoutRootSavedMargins =  margin;
                    // The saved size is the arranged size minus the margins; for example, an
                    // arranged size of 240x300 with margins of 10 gives 220x280.
                    _layoutRootSavedSize =
                        new Size(
                            _arrangedSize.Width - margin.Left - margin.Right,
                            _arrangedSize.Height - margin.Top - margin.Bottom);
                    _expandButtonSavedMargins = ExpanderButton.Margin;
                    _listboxSavedMargins = SearchResultsListBox.Margin;
                    _headerLineSavedMargins = TitleSeparator.Margin;
                }
                catch (ResourceReferenceKeyNotFoundException) { /* ignore */ }
            }
        }

        /// <summary>
        /// Raises Expand when the click leaves the button checked and Collapse otherwise. Either
        /// event bubbles to the containers that lay out the categories.
        /// </summary>
        private void ExpanderButton_OnClick(object sender, RoutedEventArgs e)
        {
            // disable expansion for the current search to avoid accidental extra presses
            EnableExpansion = false;
            bool? isChecked = ExpanderButton.IsChecked;
            if (isChecked.GetValueOrDefault() && isChecked != null)
            {
                RaiseEvent(new RoutedEventArgs(ExpandEvent));
            }
            else
            {
                RaiseEvent(new RoutedEventArgs(CollapseEvent));
            }
        }

        /// <summary>
        /// Forwards the list box's Loaded event as HasLoaded.
        /// </summary>
        private void SearchResultsListBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            var del = HasLoaded;
            if (del != null)
            {
                del(this, null);
            }
        }

        #region property changed event

        /// <summary>
        /// Detaches the handler from the old engine before attaching it to the new one, so
        /// completions from a replaced engine no longer reach this control. Setting the property to
        /// null only detaches.
        /// </summary>
        private static void OnSearchEngineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CategoryUserControl;
            if (control == null)
            {
                return;
            }
            if (e.OldValue != null)
            {
                ((SearchEngine)e.OldValue).SearchCompleted -= control.SearchEngineOnSearchCompleted;
            }
            if (control.SearchEngine != null)
            {
                control.SearchEngine.SearchCompleted += control.SearchEngineOnSearchCompleted;
            }
        }

        #endregion
        

    }
}
