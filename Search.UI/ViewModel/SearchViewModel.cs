/*
 * View model behind a search page that holds the query text, runs searches through the page view
 * and mirrors button, busy and connectivity state for binding. Whenever InputText is set to a new
 * value, the button states are refreshed and a one-shot timer is re-armed; when it fires, the
 * search is marshalled to the UI dispatcher and StartSearch skips it if the trimmed text matches
 * the last search. Clearing and keywords launched from the page go through
 * SetRecognizedTextExplicitly, which cancels the timer and searches at once. The timer, the
 * _previousSearchText dedup value and the busy counter are shared by these paths. Dispose must run
 * to stop the timer and detach from the static network event.
 */
namespace Search.UI.ViewModel
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Web;
    using System.Windows;
    using System.Windows.Input;

    using Search.Provider;
    using Search.Toolkit.BaseClasses;
    using Search.Toolkit.Logger;
    using Search.Toolkit.Metrics;
    using Search.UI.Common;
    using Settings;

    /// <summary>
    /// Takes its DataContext role by assigning itself to the page view in the constructor; the page
    /// view owns the visible text, and this class reads and writes it through _pageView.
    /// </summary>
    public class SearchViewModel : BaseViewModel, IDisposable
    {
        private readonly IMainUIController _controller;
        private readonly ISearchViewModelSupport _pageView;
        private readonly ISearchEngine _searchEngine;
        private bool _animationComplete;
        private ICommand _backspaceCommand;
        private ICommand _clearCommand;
        /// <summary>
        /// One-shot System.Threading.Timer created disarmed; each re-arm restarts the countdown,
        /// and its callback runs off the UI thread, so DelayedSearchUpdateHandler dispatches back
        /// before searching.
        /// </summary>
        private Timer _delayedSearchTimer;

        private bool _hasResults;
        private bool _isBackspaceButtonEnabled;
        /// <summary>
        /// Count of outstanding busy increments; IsBusy is true while it is above zero, and
        /// StartingSearch forces it back to zero.
        /// </summary>
        private int _isBusyCounter;
        private bool _isClearButtonEnabled;
        private bool _isFullScreen;
        private bool _isSpaceButtonEnabled;
        private bool _isWaitingInput;
        private bool _isWriting;
        private ICommand _keyboardCommand;
        private ICommand _searchWebCommand;
        /// <summary>
        /// True only while InsertRecognizedText is running, so text changes caused by inserting
        /// recognized text do not arm the delay timer; that method calls StartSearch itself
        /// instead.
        /// </summary>
        private bool _settingRecognizedText;
        private ICommand _spaceCommand;
        private bool _uiVisible;

        private string _inputText = string.Empty;
        /// <summary>
        /// Trimmed text of the last search passed to the page view; StartSearch compares against it
        /// to avoid resubmitting the same query.
        /// </summary>
        private string _previousSearchText = string.Empty;

        /// <summary>
        /// All three dependencies are required; _pageView and _controller are assigned before
        /// ConfigureCategoryLayout because that call reads both, together with _searchEngine.
        /// </summary>
        public SearchViewModel(IMainUIController controller, ISearchViewModelSupport pageView, ISearchEngine searchEngine)
        {
            if (pageView == null)
            {
                throw new ArgumentNullException("pageView");
            }

            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            if (searchEngine == null)
            {
                throw new ArgumentNullException("searchEngine");
            }

            _pageView                          = pageView;
            _pageView.DataContext              = this;
            _pageView.State                    = "Normal";
            _pageView.LaunchNewSearch         += PageViewOnLaunchNewSearch;
            _pageView.LaunchingExternalApp    += PageViewOnLaunchingExternalApp;
            _controller                        = controller;
            _searchEngine                      = searchEngine;

            ConfigureCategoryLayout();

            // Initial connectivity snapshot; later changes arrive through
            // NetworkChange_NetworkAvailabilityChanged.
            ConnectedToInternet = NativeMethods.IsConnectedToInternet();
            try
            {
                // Subscribing to this static event can throw ConfigurationErrorsException here,
                // which is passed to the settings helper rather than failing construction.
                NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            }
            catch (ConfigurationErrorsException e)
            {
                SettingsHelper.HandleCorruptSettings(e);
            }
            // Created with Timeout.Infinite due time so nothing fires until
            // StartDelayedSearchTimer; the instance itself is the timer state that the static
            // callback casts back.
            _delayedSearchTimer                = new Timer(DelayedSearchUpdateHandler, this, Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SearchViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the disposing path does cleanup; the finalizer path does nothing. Detaching from
        /// the static NetworkChange event matters because the static event keeps a reference to
        /// this instance for as long as it is subscribed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_delayedSearchTimer != null)
                {
                    _delayedSearchTimer.Dispose();
                    _delayedSearchTimer = null;
                }

                if (_pageView != null)
                {
                    _pageView.Dispose();
                }

                NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            }
        }

        public bool ConnectedToInternet { get; set; }

        /// <summary>
        /// Pushes visibility to the page view; hiding also runs OnClear with this as sender, so the
        /// reset does not count as a Clear button press.
        /// </summary>
        public bool ShowingUI
        {
            get { return _uiVisible; }

            set
            {
                if (_uiVisible != value)
                {
                    _uiVisible = value;
                    if (_pageView != null)
                    {
                        _pageView.ShowingUI = value;
                    }

                    if (!value)
                    {
                        // dialog is closing: reset UI
                        OnClear(this);
                    }
                }
            }
        }

        public event EventHandler LaunchingExternalApp;

        /// <summary>
        /// Setting a distinct value restarts the delay timer, so a burst of changes produces a
        /// single search once input pauses for the configured timeout.
        /// </summary>
        public string InputText
        {
            get { return _inputText; }

            set
            {
                if (_inputText != value)
                {
                    _inputText = value;
                    UpdateButtonStates();
                    if (!_settingRecognizedText)
                    {
                        StartDelayedSearchTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Raises notifications on every set, even when unchanged, and forwards the value to the
        /// controller before notifying the dependent properties.
        /// </summary>
        public bool HasResults
        {
            get
            {
                return _hasResults;
            }

            set
            {
                _hasResults = value;
                _controller.HasResults = _hasResults;
                OnPropertyChanged(() => HasNoSearchKeyword);
                OnPropertyChanged(() => HasResults);
                OnPropertyChanged(() => HasSearchResults);
            }
        }

        public bool HasNoSearchKeyword
        {
            get
            {
                return string.IsNullOrEmpty(_inputText.Trim());
            }
        }

        /// <summary>
        /// False only when there is a non-blank keyword, no ink pending or being written, nothing
        /// busy and no results; e.g. text "   " trims to empty, so this returns true even with zero
        /// results.
        /// </summary>
        public bool HasSearchResults
        {
            get
            {
                if (HasNoSearchKeyword)
                {
                    return true;
                }

                if (IsInking())
                {
                    return true;
                }

                if (IsBusy)
                {
                    return true;
                }

                return HasResults;
            }
        }

        public bool IsWaitingInput
        {
            get { return _isWaitingInput; }

            set
            {
                _isWaitingInput = value;
                OnPropertyChanged(() => IsWaitingInput);
                OnPropertyChanged(() => HasSearchResults);
            }
        }

        /// <summary>
        /// Maps the flag to the page view's state string, "FullScreen" or "Normal".
        /// </summary>
        public bool IsFullScreen
        {
            get { return _isFullScreen; }

            set
            {
                _isFullScreen = value;
                _pageView.State = _isFullScreen ? "FullScreen" : "Normal";
                OnPropertyChanged(() => IsFullScreen);
            }
        }

        public UIElement ScrollContext
        {
            get { return _pageView.ScrollContext; }
        }

        /// <summary>
        /// Has no setter; change notifications for it come from the busy-counter methods below, and
        /// only while the UI is visible.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusyCounter > 0; }
        }

        public SearchInputTypes InputTypes
        {
            get { return _controller.InputTypes; }
        }

        public bool IsBackspaceButtonEnabled
        {
            get { return _isBackspaceButtonEnabled; }

            set
            {
                if (value != _isBackspaceButtonEnabled)
                {
                    _isBackspaceButtonEnabled = value;
                    OnPropertyChanged(() => IsBackspaceButtonEnabled);
                }
            }
        }

        public bool IsSpaceButtonEnabled
        {
            get { return _isSpaceButtonEnabled; }

            set
            {
                if (_isSpaceButtonEnabled != value)
                {
                    _isSpaceButtonEnabled = value;
                    OnPropertyChanged(() => IsSpaceButtonEnabled);
                }
            }
        }

        public bool IsClearButtonEnabled
        {
            get { return _isClearButtonEnabled; }

            set
            {
                if (_isClearButtonEnabled != value)
                {
                    _isClearButtonEnabled = value;
                    OnPropertyChanged(() => IsClearButtonEnabled);
                }
            }
        }

        /// <summary>
        /// When the animation finishes and no writing is in progress, waiting-for-input mode
        /// follows whether the trimmed input is blank.
        /// </summary>
        public bool AnimationComplete
        {
            get { return _animationComplete; }

            set
            {
                _animationComplete = value;
                if (_animationComplete && !_isWriting)
                {
                    IsWaitingInput = string.IsNullOrEmpty(_inputText.Trim());
                }
            }
        }

        /// <summary>
        /// Each command is created on first access and cached; the Clear command passes its
        /// parameter as OnClear's sender.
        /// </summary>
        public ICommand ClearCommand
        {
            get { return _clearCommand ?? (_clearCommand = new DelegateCommand<object>(OnClear)); }
        }

        public ICommand SpaceCommand
        {
            get { return _spaceCommand ?? (_spaceCommand = new DelegateCommand(OnSpace)); }
        }

        public ICommand KeyboardCommand
        {
            get { return _keyboardCommand ?? (_keyboardCommand = new DelegateCommand(OnKeyboard)); }
        }

        public ICommand BackspaceCommand
        {
            get { return _backspaceCommand ?? (_backspaceCommand = new DelegateCommand(OnBackspace)); }
        }

        public ICommand SearchWebCommand
        {
            get { return _searchWebCommand ?? (_searchWebCommand = new DelegateCommand<string>(OnSearchWeb)); }
        }
        
        /// <summary>
        /// True when the controller reports active writing or pending ink recognition; each call
        /// also logs both values.
        /// </summary>
        public bool IsInking()
        {
            LogHelper.Log(">> IsInking()");
            LogHelper.Log("_controller.IsWriting: " + _controller.IsWriting);
            LogHelper.Log("_controller.IsWaitingForInkResults(): " + _controller.IsWaitingForInkResults());
            LogHelper.Log("<< IsInking()");
            return _controller.IsWriting || _controller.IsWaitingForInkResults();
        }

        /// <summary>
        /// A Backspace key aimed at the keyword text box is first applied through BackspaceCommand,
        /// then focus is handed to the page view.
        /// </summary>
        public void SetFocus(FocusType focusType, KeyEventArgs key)
        {
            if (focusType == FocusType.InSearchKeywordTextBox &&
                key != null &&
                key.Key == Key.Back )
            {
                BackspaceCommand.Execute(null);
            }
            _pageView.SetFocus(focusType, key);
        }

        public void UIHidden()
        {
            if (_pageView != null)
            {
                _pageView.UIHidden();
            }
        }

        /// <summary>
        /// Starting to write clears the controller's ink data when the cursor moved, stops any
        /// pending delayed search and leaves waiting-input mode; stopping only records the flag.
        /// </summary>
        public void SetWritingState(bool writing)
        {
            _isWriting = writing;
            if (writing)
            {
                if (_pageView.HasCursorChanged())
                {
                    _controller.ClearInkData();
                }
                KillDelayedSearchTimer();
                IsWaitingInput = false;
            }
        }

        /// <summary>
        /// Empty text goes through SetRecognizedTextExplicitly, so it runs an immediate search for
        /// the empty string, which puts the view into waiting-input mode. A metric is logged only
        /// for a null sender, so the reset from ShowingUI is not counted.
        /// </summary>
        private void OnClear(object sender)
        {
            _controller.ClearInkData();
            SetRecognizedTextExplicitly(string.Empty);

            UpdateButtonStates();

            if (sender == null)
            {
                LogButtonMetric(ApplicationButtonType.Clear);
            }
            // Now that text has been cleared, reset InputTypes to indicate no input
            _controller.InputTypes = SearchInputTypes.None;
        }

        /// <summary>
        /// The space is inserted through the page view, not via InputText, and focus is put back in
        /// the keyword text box.
        /// </summary>
        private void OnSpace()
        {
            _controller.ClearInkData();
            _pageView.InsertNonInkText(" ");

            UpdateButtonStates();
            if(_pageView != null)
            {
                _pageView.SetFocus(FocusType.InSearchKeywordTextBox, null);
            }

            LogButtonMetric(ApplicationButtonType.Space);
        }

        /// <summary>
        /// Starts tabtip.exe from a fixed path; nothing is recorded if the launch fails, because
        /// the exception propagates before the metric.
        /// </summary>
        private void OnKeyboard()
        {
            Process.Start(@"C:\Program Files\Common Files\microsoft shared\ink\tabtip.exe");

            LogButtonMetric(ApplicationButtonType.Keyboard);
        }

        /// <summary>
        /// Unlike Clear, this does not search at once; it re-arms the delay timer so the search
        /// follows after the timeout.
        /// </summary>
        private void OnBackspace()
        {
            BackspaceSearchText();
            ClearInkData();
            UpdateButtonStates();
            StartDelayedSearchTimer();

            LogButtonMetric(ApplicationButtonType.Backspace);
        }

        /// <summary>
        /// Builds a button-press report for the given button and commits it straight away.
        /// </summary>
        private static void LogButtonMetric(ApplicationButtonType button)
        {
            var buttonReport = new ButtonPressedReport
                                   {
                                       ButtonType = button
                                   };
            buttonReport.Commit();
        }

        private void ClearInkData()
        {
            _controller.ClearInkData();
        }

        /// <summary>
        /// These can-execute helpers drive the button-enabled properties rather than the commands;
        /// any non-empty text, including only spaces, enables Backspace and Clear.
        /// </summary>
        private bool OnBackspaceCanExecute()
        {
            return !string.IsNullOrEmpty(_inputText);
        }

        private bool OnClearCanExecute()
        {
            return !string.IsNullOrEmpty(_inputText);
        }

        private static bool OnSpaceCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Connectivity is checked before the text; when offline it only updates
        /// ConnectedToInternet without raising a change notification. The text is URL-encoded into
        /// a Bing query, e.g. "red car" becomes q=red+car, then the app's main window is minimized
        /// without activation.
        /// </summary>
        private void OnSearchWeb(string searchText)
        {
            if (!NativeMethods.IsConnectedToInternet())
            {
                ConnectedToInternet = false;
                return;
            }
            if (string.IsNullOrEmpty(searchText))
            {
                return;
            }

            string searchString = @"http://www.bing.com/search?q=" + HttpUtility.UrlEncode(searchText);
            Process.Start(searchString);

            NativeMethods.MinimizeNoActivate(Process.GetCurrentProcess().MainWindowHandle);

            LogButtonMetric(ApplicationButtonType.WebSearch);
        }

        private void UpdateButtonStates()
        {
            LogHelper.Log("Updating Button states");
            IsBackspaceButtonEnabled = OnBackspaceCanExecute();
            IsSpaceButtonEnabled = OnSpaceCanExecute();
            IsClearButtonEnabled = OnClearCanExecute();
        }

        /// <summary>
        /// If the first check matches the previous value, it blocks the raising thread for 3 s and
        /// checks once more before notifying, so the bound value can still end up unchanged.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(
            object sender, NetworkAvailabilityEventArgs e)
        {
            var lastConnectedToInternetValue = ConnectedToInternet;
            ConnectedToInternet = NativeMethods.IsConnectedToInternet();
            if (ConnectedToInternet == lastConnectedToInternetValue)
            {
                Thread.Sleep(3000);
                ConnectedToInternet = NativeMethods.IsConnectedToInternet();
            }
            OnPropertyChanged(() => ConnectedToInternet);
        }

        /// <summary>
        /// Categories are passed to the page view only when the controller provides them.
        /// </summary>
        private void ConfigureCategoryLayout()
        {
            if (_controller.DisplayCategories != null)
            {
                _pageView.InsertCategories(
                    _controller.DisplayCategories.CategoryDisplayInformation, 
                    _searchEngine);
            }
        }

        /// <summary>
        /// Null event args are ignored; otherwise the keyword replaces the text and is searched
        /// immediately.
        /// </summary>
        private void PageViewOnLaunchNewSearch(object sender, LaunchSearchEventArgs launchSearchEventArgs)
        {
            if (launchSearchEventArgs == null)
            {
                return;
            }

            SetRecognizedTextExplicitly(launchSearchEventArgs.Keyword);
        }

        /// <summary>
        /// Re-raises the page event with this view model as sender; the handler is copied first so
        /// an unsubscribe between the null check and the call cannot cause a null invocation.
        /// </summary>
        private void PageViewOnLaunchingExternalApp(object sender, EventArgs args)
        {
            var handler = LaunchingExternalApp;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The timer is killed first so a pending delayed search cannot fire in addition to the
        /// immediate StartSearch at the end.
        /// </summary>
        private void SetRecognizedTextExplicitly(string text)
        {
            KillDelayedSearchTimer();
            ReplaceSearchText(text);
            _pageView.SetFocus(FocusType.InvisiblyFocused, null);
            UpdateButtonStates();
            _controller.ClearInkData();
            StartSearch();
        }

        /// <summary>
        /// Focus goes to the text box when the caret sits mid-text, otherwise to OutsideCaret;
        /// returns the page view's insert result, or null when there is no page view.
        /// </summary>
        internal string InsertRecognizedText(string newText)
        {
            _settingRecognizedText = true;
            if (_pageView == null)
            {
                return null;
            }
            var result = _pageView.InsertRecognizedText(newText);
            _pageView.SetFocus(_pageView.IsCaretInMiddle ? FocusType.InSearchKeywordTextBox : FocusType.OutsideCaret, null);
            _settingRecognizedText = false;
            StartSearch();
            return result;
        }

        internal void ReplaceSearchText(string newText)
        {
            if (_pageView != null)
            {
                _pageView.Text = newText;
            }
        }

        /// <summary>
        /// Returns whatever the page view reports for the backspace; callers here ignore it.
        /// </summary>
        internal string BackspaceSearchText()
        {
            return _pageView.PerformBackspace();
        }

        /// <summary>
        /// The due time comes from the watermark timeout setting and the period is Infinite, so
        /// each call schedules exactly one callback and cancels any earlier one.
        /// </summary>
        private void StartDelayedSearchTimer()
        {
            var timeoutInMs = SettingsHelper.WatermarkTimeout();
            _delayedSearchTimer.Change(timeoutInMs, Timeout.Infinite);
        }

        private void KillDelayedSearchTimer()
        {
            _delayedSearchTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Skips resubmission only for non-empty text equal to the previous search after trimming,
        /// e.g. previous "cat" and text " cat "; empty text is always resubmitted. Empty text sets
        /// _isWaitingInput directly, without a change notification for IsWaitingInput.
        /// </summary>
        private void StartSearch()
        {
            if (_previousSearchText != null && 
                _previousSearchText.Trim() == _pageView.Text.Trim() && 
                _previousSearchText.Trim().Length > 0)
            {
                // Search text has not changed, don't resubmit the same search
                return;
            }

            _previousSearchText = _pageView.Text.Trim();

            if (string.IsNullOrEmpty(_previousSearchText))
            {
                _isWaitingInput = true;
            }

            OnPropertyChanged(() => HasNoSearchKeyword);

            _pageView.Search(_previousSearchText);
            // Only when waiting for input is the scroll position reset to the top.
            if (IsWaitingInput && ScrollContext is System.Windows.Controls.ScrollViewer)
            {
                (ScrollContext as System.Windows.Controls.ScrollViewer).ScrollToHome();
            }

            // Metrics are sent for non-empty searches only; the word count splits on single
            // spaces, so "a  b" counts 3 words because the double space yields an empty entry.
            if (_previousSearchText.Length > 0)
            {
                var report = new SearchReport
                {
                    InputType = InputTypes,
                    KeywordLength = _previousSearchText.Length
                    
                };
                var words = _previousSearchText.Split(' ');
                report.Words = words.Count();
                report.Commit();
            }
        }

        /// <summary>
        /// Runs on a timer thread; when there is no application or dispatcher it drops the search,
        /// otherwise Dispatcher.Invoke runs StartSearch synchronously on the UI thread.
        /// </summary>
        private static void DelayedSearchUpdateHandler(object state)
        {
            if(Application.Current == null || 
                Application.Current.Dispatcher == null)
            {
                return;
            }

            var viewModel = state as SearchViewModel;
            if (viewModel != null)
            {
                Application.Current.Dispatcher.Invoke(viewModel.StartSearch);
            }
        }

        #region IsBusy

        /// <summary>
        /// Resets the counter to zero regardless of earlier increments, notifying only if it was
        /// non-zero and the UI is visible.
        /// </summary>
        public void StartingSearch()
        {
            if (_isBusyCounter != 0)
            {
                _isBusyCounter = 0;
                if (_uiVisible)
                {
                    OnPropertyChanged(() => IsBusy);
                }
            }
        }

        /// <summary>
        /// Each increment should be matched by DecrementIsBusy; notifications are suppressed while
        /// the UI is hidden.
        /// </summary>
        public void IncrementIsBusy()
        {
            _isBusyCounter++;
            if (_uiVisible)
            {
                OnPropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// The counter is never decremented below zero, so extra decrements after StartingSearch's
        /// reset are ignored.
        /// </summary>
        public void DecrementIsBusy()
        {
            if (_isBusyCounter > 0)
            {
                _isBusyCounter--;
                if (_uiVisible)
                {
                    OnPropertyChanged(() => IsBusy);
                }
            }
        }
        #endregion
    }
}
