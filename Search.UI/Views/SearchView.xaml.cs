using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Search.Configuration.Model;
using Search.UI.Common;
using Search.UI.Controls;
using Search.UI.ViewModel;

namespace Search.UI.Views
{
    /// <summary>
    /// The search page: the query box with its buttons, and one category control per category
    /// side by side in a horizontally scrolling panel. Its DataContext is the SearchViewModel.
    /// </summary>
    public partial class SearchView : UserControl, ISearchViewModelSupport
    {
        private readonly List<ResultControlInfo> _controls = new List<ResultControlInfo>();
        private readonly ScrollingBehavior _scrollingBehavior = new ScrollingBehavior();
        private bool _showingUI;

        /// <summary>
        /// Where the text inserted from ink starts, its length, and the caret index right after it;
        /// -1 when the caret has moved since, so the next ink text is inserted anew.
        /// </summary>
        private int _inkStart;
        private int _inkLength;
        private int _inkCaretIndex = -1;

        public SearchView()
        {
            InitializeComponent();

            _scrollingBehavior.Attach(ResultsScrollViewer);
            // A new height fits another number of items in each category.
            SearchResultsPanel.SizeChanged += (sender, e) => _controls.ForEach(ShowFittingRange);
        }

        public event EventHandler<LaunchSearchEventArgs> LaunchNewSearch;

        public event EventHandler LaunchingExternalApp;

        public string State { get; set; }

        public UIElement ScrollContext
        {
            get { return ResultsScrollViewer; }
        }

        public bool ShowingUI
        {
            get { return _showingUI; }
            set
            {
                _showingUI = value;
                foreach (var info in _controls)
                {
                    info.Control.ShowingUI = value;
                }
            }
        }

        public int CaretIndex
        {
            get { return QueryTextBox.CaretIndex; }
        }

        public bool IsCaretInMiddle
        {
            get { return QueryTextBox.CaretIndex < QueryTextBox.Text.Length; }
        }

        public string Text
        {
            get { return QueryTextBox.Text; }
            set
            {
                QueryTextBox.Text = value;
                QueryTextBox.CaretIndex = QueryTextBox.Text.Length;
                _inkCaretIndex = -1;
            }
        }

        private SearchViewModel ViewModel
        {
            get { return DataContext as SearchViewModel; }
        }

        public void InsertCategories(IList<CategoryDisplayInfo> categories, ISearchEngine searchEngine)
        {
            foreach (var category in categories.OrderBy(c => c.DisplayPriority))
            {
                var control = new CategoryUserControl
                                  {
                                      Title = category.Title,
                                      CategoryStyle = category.DisplayStyle,
                                      CategorySize = category.DisplaySize,
                                      SearchType = category.SearchTypes,
                                      MaxItems = category.MaxItems,
                                      CategoryDisplayAttributes = category.DisplayAttributes,
                                      SearchEngine = searchEngine
                                  };
                control.SetResourceReference(MarginProperty, "PanelMargin");

                var info = new ResultControlInfo { Control = control };
                control.StartingSearch += (sender, e) => OnStartingSearch(info);
                control.HasResults += (sender, e) => OnSearchCompleted(info, true);
                control.NoResults += (sender, e) => OnSearchCompleted(info, false);
                control.HasDesiredWidth += (sender, e) =>
                    {
                        info.DesiredWidth = control.DesiredWidth;
                        ShowFittingRange(info);
                    };
                control.Expand += (sender, e) => OnExpand(info, true, e);
                control.Collapse += (sender, e) => OnExpand(info, false, e);
                control.LaunchNewSearch += (sender, e) => Raise(LaunchNewSearch, e);
                control.LaunchingExternalApp += (sender, e) => Raise(LaunchingExternalApp, e);

                _controls.Add(info);
                SearchResultsPanel.Children.Add(control);
            }
        }

        /// <summary>
        /// Each category searches the keyword; the busy count starts again from the categories that
        /// do.
        /// </summary>
        public void Search(string keyword)
        {
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                viewModel.StartingSearch();
            }

            foreach (var info in _controls)
            {
                ((CategoryUserControl)info.Control).RecognizedText = keyword;
            }
        }

        public void UIHidden()
        {
            foreach (var info in _controls)
            {
                info.Control.UIHidden();
            }
        }

        public void SetFocus(FocusType focusType, KeyEventArgs key)
        {
            switch (focusType)
            {
                case FocusType.InSearchKeywordTextBox:
                    QueryTextBox.Focus();
                    // The view model has already run Backspace for this key.
                    if (key != null && key.Key == Key.Back)
                    {
                        key.Handled = true;
                    }
                    break;
                case FocusType.OutsideCaret:
                    QueryTextBox.CaretIndex = QueryTextBox.Text.Length;
                    Focus();
                    break;
                default:
                    // InitialPosition and InvisiblyFocused: the page itself holds the focus, so no
                    // caret shows and keys still reach the window.
                    Focus();
                    break;
            }
        }

        /// <summary>
        /// The engine recognizes the whole ink line each time, so the text inserted from ink since
        /// the caret last moved is replaced by the new text.
        /// </summary>
        public string InsertRecognizedText(string newText)
        {
            if (HasCursorChanged())
            {
                _inkStart = QueryTextBox.CaretIndex;
                _inkLength = 0;
            }

            QueryTextBox.Text = QueryTextBox.Text.Remove(_inkStart, _inkLength).Insert(_inkStart, newText);
            _inkLength = newText.Length;
            _inkCaretIndex = _inkStart + _inkLength;
            QueryTextBox.CaretIndex = _inkCaretIndex;
            return QueryTextBox.Text;
        }

        public bool HasCursorChanged()
        {
            return QueryTextBox.CaretIndex != _inkCaretIndex;
        }

        public string PerformBackspace()
        {
            if (QueryTextBox.SelectionLength == 0 && QueryTextBox.CaretIndex > 0)
            {
                QueryTextBox.Select(QueryTextBox.CaretIndex - 1, 1);
            }

            InsertNonInkText(string.Empty);
            return QueryTextBox.Text;
        }

        public void InsertNonInkText(string newText)
        {
            var start = QueryTextBox.SelectionStart;
            QueryTextBox.SelectedText = newText;
            QueryTextBox.CaretIndex = start + newText.Length;
            _inkCaretIndex = -1;
        }

        public void Dispose()
        {
            _scrollingBehavior.Detach();
            foreach (var info in _controls)
            {
                // Hiding cancels the control's searches; the engine outlives the page, so the
                // control stops listening to it.
                info.Control.ShowingUI = false;
                ((CategoryUserControl)info.Control).SearchEngine = null;
            }
        }

        private void OnStartingSearch(ResultControlInfo info)
        {
            info.AwaitingSearchResults = true;
            info.HasResults = false;
            info.IsExpanded = false;
            info.Control.SetCollapsed();
            info.Control.ShowExpansion = false;
            info.Control.EnableExpansion = true;

            var viewModel = ViewModel;
            if (viewModel != null)
            {
                viewModel.IncrementIsBusy();
            }
        }

        private void OnSearchCompleted(ResultControlInfo info, bool hasResults)
        {
            info.AwaitingSearchResults = false;
            info.HasResults = hasResults;
            if (hasResults)
            {
                ShowFittingRange(info);
            }

            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.DecrementIsBusy();
            // The page has no results only once no category has any or still awaits some.
            if (hasResults)
            {
                viewModel.HasResults = true;
            }
            else if (!_controls.Any(c => c.HasResults || c.AwaitingSearchResults))
            {
                viewModel.HasResults = false;
            }
        }

        /// <summary>
        /// Shows the first items of the control's results that fit its height, and the expander
        /// when there are more. A control measures its items once it shows one.
        /// </summary>
        private void ShowFittingRange(ResultControlInfo info)
        {
            var control = (CategoryUserControl)info.Control;
            var results = control.Results;
            if (info.AwaitingSearchResults || info.IsExpanded || results.FullCount == 0)
            {
                return;
            }

            var size = new Size(control.ActualWidth, SearchResultsPanel.ActualHeight);
            var count = Math.Min(Math.Max(control.GetMaxNumberOfItemsForSize(size), 1), results.FullCount);
            control.ShowExpansion = results.FullCount > count;
            if (count != results.Count)
            {
                control.SetExternalResults(results, 0, count);
            }
        }

        private void OnExpand(ResultControlInfo info, bool expand, RoutedEventArgs e)
        {
            e.Handled = true;
            info.IsExpanded = expand;
            if (expand)
            {
                var control = (CategoryUserControl)info.Control;
                control.SetExternalResults(control.Results, 0, control.Results.FullCount);
            }
            else
            {
                ShowFittingRange(info);
            }

            // The control disables its expander on a press; it takes presses again once the new
            // range is laid out.
            Dispatcher.BeginInvoke(new Action(() => info.Control.EnableExpansion = true), DispatcherPriority.ContextIdle);
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void Raise(EventHandler handler, EventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
