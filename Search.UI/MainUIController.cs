namespace Search.UI
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using Search.Configuration;
    using Search.Settings;
    using Search.Toolkit.BaseClasses;
    using Search.Toolkit.Logger;
    using Search.Toolkit.Metrics;
    using Search.UI.Common;
    using Search.UI.ViewModel;
    using Search.UI.Views;

    /// <summary>
    /// Class that controls the core UI elements and data
    /// </summary>
    public class MainUIController : IMainUIController, IDisposable
    {
        #region -=[ Constants ]=-
        /// <summary>
        /// Name of the Charm Bar for ensuring we attach events properly
        /// </summary>
        private const string CharmBarTitle = "Charm bar";
        #endregion

        #region -=[ Private members ]=-
        /// <summary>
        /// IServiceLocator that contains configured services for use in the application
        /// </summary>
        private IServiceLocator _serviceLocator;

        /// <summary>
        /// Search Engine for handling the AppSearch
        /// </summary>
        private ISearchEngine _searchEngine;

        /// <summary>
        /// Configuration manager for accessing configuration-based settings in the system
        /// </summary>
        private IConfiguration _configurationManager;

        /// <summary>
        /// KeyboardListener for handling keyboard events that are not handled by default within our other 
        /// UI elements
        /// </summary>
        private KeyboardListener _keyboardListener;

        /// <summary>
        /// Current UI state enumeration based on all interactions and data within our UI space
        /// </summary>
        private MainUIState _currentState;

        /// <summary>
        /// The identifier of the current keyboard input language
        /// </summary>
        private CultureInfo _inputLanguage;

        /// <summary>
        /// The identifier for the display language of the system
        /// </summary>
        private CultureInfo _displayLanguage;

        /// <summary>
        /// InkData holding all the strokes that are captured with ink
        /// </summary>
        private InkData _strokesData;

        /// <summary>
        /// State variable for tracking whether we want to attach to the deactivated event on the Search.UI.Views.MainView
        /// </summary>
        private bool _attachedToDeactivatedEvent;

        /// <summary>
        /// Holds whether the charms are visible or not
        /// </summary>
        private bool _charmsVisible;

        /// <summary>
        /// Holds whether the application is in fullscreen or not
        /// </summary>
        private bool _isFullScreen;

        /// <summary>
        /// Holds whether the application is in writing/"capture ink" mode or not
        /// </summary>
        private bool _isWriting;

        /// <summary>
        /// Holds whether the searchview has any results to show up at all, or if it should show the
        /// no results state
        /// </summary>
        private bool _hasResults;

        /// <summary>
        /// Holds whether the Windows key is currently down or not
        /// </summary>
        private bool _windowsKeyDown;

        /// <summary>
        /// Holds whether we are going to the awaiting results state or not
        /// </summary>
        private bool _goingToAwaitingResults;

        /// <summary>
        /// Instance to the Search.UI.Views.MainView for our window controllability
        /// </summary>
        private MainView _mainView;

        /// <summary>
        /// Instance to the MainViewModel that contains a majority of the UI interaction
        /// </summary>
        private MainViewModel _mainViewModel;

        /// <summary>
        /// Holds whether we are waiting for any results from the InkEngine or not
        /// </summary>
        private bool _bWaitingForResults;

        /// <summary>
        /// Holds whether we are launching the application or not
        /// </summary>
        private bool _justOpened = true;
        #endregion
        
        #region -=[ Constructor ]
        /// <summary>
        /// Create the MainUIController in the listening-only state
        /// </summary>
        public MainUIController()
        {
            // No window exists in this state. It is created on the first transition that calls
            // ShowResultsWindow.
            this._currentState = MainUIState.ListeningOnly;
        }
        #endregion

        #region -=[ Public methods ]=-
        /// <summary>
        /// The dispose method for disposing objects managed by this objects
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer for the object
        /// </summary>
        ~MainUIController()
        {
            // The finalizer passes false, so it releases nothing; only Dispose() disposes the
            // search view model.
            Dispose(false);
        }

        /// <summary>
        /// Disposes this object
        /// </summary>
        /// <param name="disposing">
        /// The indication on whether it is disposing or not
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals true, dispose all managed 
            // and unmanaged resources.
            if (disposing)
            {
                if (this.ContentViewModel is SearchViewModel)
                {
                    ((SearchViewModel)this.ContentViewModel).Dispose();
                    // Setting the property to null makes a second Dispose call do nothing.
                    this.ContentViewModel = null;
                }
            }
        }

        /// <summary>
        /// Get the Current Content View Model, used for navigation of various pages.
        /// </summary>
        public BaseViewModel ContentViewModel { get; set; }

        /// <summary>
        /// Gets or sets the ContentViewModel, the base class for navigation of various pages.
        /// </summary>
        public BaseViewModel OverlayViewModel { get; set; }

        /// <summary>
        /// Set up callback from the environment.
        /// </summary>
        public IServiceLocator ServiceLocator
        {
            get
            {
                return this._serviceLocator;
            }

            set
            {
                this._serviceLocator = value;

                // Registration has to happen before GetService. Assigning null stores null and
                // skips all setup.
                if (this._serviceLocator != null)
                {
                    //Set up service locator (register and instantiate all of our components)
                    this._serviceLocator.Register<IConfiguration, Search.Configuration.ConfigurationManager>();
                    this._serviceLocator.Register<ISearchEngine, SearchEngine>();

                    // DisplayLanguage is still null if InitMainView has not run yet. The
                    // DisplayLanguage setter passes later changes on once _configurationManager
                    // exists.
                    this._configurationManager = this.ServiceLocator.GetService<IConfiguration>();

                    // Because of threading, culture info is not always correct. We need to get it from this class.
                    this._configurationManager.CultureInfo = this.DisplayLanguage;

                    // The engine gets the locator before NavigateToSearchPage, because the
                    // SearchViewModel created there is constructed with this engine.
                    this._searchEngine = this._serviceLocator.GetService<ISearchEngine>();
                    this._searchEngine.ServiceLocator = this._serviceLocator;
                    
                    // Hook up events right away and initialize ui
                    if (this._searchEngine != null)
                    {
                        // This catches up on any input language that was set before the engine
                        // existed. The InputLanguage setter skips forwarding while _searchEngine
                        // is null.
                        this._searchEngine.InputLanguage = this._inputLanguage;
                        // A page is created only if _mainViewModel already exists. Otherwise
                        // ShowResultsWindow navigates later, after InitMainView.
                        this.NavigateToSearchPage();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current keyboard input language
        /// </summary>
        public CultureInfo InputLanguage
        {
            get
            {
                return this._inputLanguage;
            }

            set
            {
                // If it's the first time this is being set or it's not the same identifier as what we pass through, set it and check on the data
                if (this._inputLanguage == null || (!this._inputLanguage.Equals(value)))
                {
                    // A null value stored over a non-null language is also treated as a change and
                    // forwarded, because Equals(null) is false.
                    this._inputLanguage = value;

                    // Pass the new language on to the search engine
                    if (this._searchEngine != null)
                    {
                        this._searchEngine.InputLanguage = this._inputLanguage;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current display language of the application
        /// </summary>
        public CultureInfo DisplayLanguage
        {
            get
            {
                return this._displayLanguage;
            }

            set
            {
                // If it's the first time this is being set or it's not the same identifier as what we pass through, set it and check on the data
                if (this._displayLanguage == null || (!this._displayLanguage.Equals(value)))
                {
                    // Same rule as InputLanguage: only the first value or a different one is
                    // stored. The configuration receives it only once it exists; before that, the
                    // ServiceLocator setter copies it across.
                    this._displayLanguage = value;

                    // Load only if it's different
                    if (this._configurationManager != null)
                    {
                        this._configurationManager.CultureInfo = this._displayLanguage;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the DisplaySettings for VGACapture devices
        /// </summary>
        public DisplayInfo DisplaySettings { get; set; }

        /// <summary>
        /// Gets or sets whether we should capture the inkdata to a file or use the default mechanism
        /// to clear the data and store it in the CacheManager
        /// </summary>
        public bool CaptureInputToFile { get; set; }

        /// <summary>
        /// Gets or sets the input file to load data from
        /// </summary>
        public string InputFileName { get; set; }

        /// <summary>
        /// Gets or sets the ink stroke collection
        /// </summary>
        public InkData InkStrokesData
        {
            get
            {
                // The getter never returns null. After null is assigned, the next read creates a
                // new empty InkData.
                return this._strokesData ?? (this._strokesData = new InkData());
            }

            set
            {
                this._strokesData = value;
            }
        }

        /// <summary>
        /// Gets or sets the DisplayCategories object for showing different categories based off of current user settings
        /// </summary>
        public Categories DisplayCategories
        {
            get
            {
                if (this._configurationManager == null)
                {
                    return null;
                }
                return this._configurationManager.UIConfiguration;
            }

            set
            {
                if (this._configurationManager == null)
                {
                    return;
                }

                // An assignment is ignored while no configuration is loaded or while
                // UIConfiguration is still null, so this setter can only replace an existing
                // value.
                if (this._configurationManager.UIConfiguration == null)
                {
                    return;
                }

                // Set the new display categories with the new object
                this._configurationManager.UIConfiguration = value;
            }
        }

        /// <summary>
        /// Gets or sets whether we are currently writing or not
        /// </summary>
        public bool IsWriting
        {
            get
            {
                return this._isWriting;
            }

            set
            {
                // Only a real change runs the transition and the log. Setting the same value again
                // does nothing.
                if (this._isWriting != value)
                {
                    this._isWriting = value;
                    if (this.ContentViewModel is SearchViewModel)
                    {
                        ((SearchViewModel)this.ContentViewModel).SetWritingState(value);
                    }
                    LogHelper.Log(this._isWriting ? "IsWriting changed: writing " + this.CurrentUIState : "IsWriting changed: not writing " + this.CurrentUIState);
                    // IsWritingChanged is async void, so the setter returns before the state
                    // transition has finished.
                    IsWritingChanged();
                }
            }
        }

        /// <summary>
        /// Set UI state based on writing activity
        /// </summary>
        private async void IsWritingChanged()
        {
            if (this._isWriting)
            {
                // Starting to write in ListeningOnly changes nothing, so ink alone never brings
                // the window up from that state. VisibleAwaitingResults is treated as if results
                // were already showing.
                switch (this.CurrentUIState)
                {
                    case MainUIState.ListeningOnly:
                        break;
                    case MainUIState.TransparentAwaitingWriting:
                        await this.GoToState(MainUIState.TransparentUserActivelyWriting);
                        break;
                    case MainUIState.VisibleWithNoResultsAwaitingWriting:
                        await this.GoToState(MainUIState.VisibleWithNoResultsUserActivelyWriting);
                        break;
                    case MainUIState.VisibleAwaitingResults:
                    case MainUIState.VisibleWithResultsAwaitingWriting:
                        await this.GoToState(MainUIState.VisibleWithResultsUserActivelyWriting);
                        break;
                    default:
                        Search.Toolkit.Logger.LogHelper.Log("IsWriting in unsupported state: " + this.CurrentUIState);
                        break;
                }

                // Passing false leaves the search view as it is, because SetWaitingInput clears
                // only when given true.
                this.SetWaitingInput(false);
            }
            else
            {
                switch (this.CurrentUIState)
                {
                    case MainUIState.TransparentUserActivelyWriting:
                    case MainUIState.VisibleWithNoResultsUserActivelyWriting:
                    case MainUIState.VisibleAwaitingResults:
                    case MainUIState.VisibleWithResultsUserActivelyWriting:
                        // When writing stops, every writing state and VisibleAwaitingResults
                        // itself go to VisibleAwaitingResults. That transition is what starts
                        // handwriting recognition.
                        await this.GoToState(MainUIState.VisibleAwaitingResults);
                        break;
                    case MainUIState.ListeningOnly:
                        // Do nothing
                        break;
                    default:
                        Search.Toolkit.Logger.LogHelper.Log("IsWriting in unsupported state: " + this.CurrentUIState);
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether we are currently waiting for ink or not
        /// </summary>
        public bool IsWaitingInk { get; set; }

        /// <summary>
        /// Gets or sets whether the controller currently has results within it
        /// </summary>
        public bool HasResults
        {
            get
            {
                return this._hasResults;
            }

            set
            {
                this._hasResults = value;
                // Unlike IsWriting, every assignment runs the transition logic, even if the value
                // is unchanged.
                this.HasResultsChanged();
            }
        }

        /// <summary>
        /// Changes the UI's view state based on whether we have results or not
        /// </summary>
        private async void HasResultsChanged()
        {
            if (this._hasResults)
            {
                // True moves only out of VisibleAwaitingResults. A result that arrives while the
                // user is writing leaves the state as it is.
                if (this.CurrentUIState == MainUIState.VisibleAwaitingResults)
                {
                    await this.GoToState(MainUIState.VisibleWithResultsAwaitingWriting);
                }
            }
            else
            {
                // False drops to the no-results state only from the awaiting, with-results and
                // explore states. Writing and transparent states stay as they are.
                switch (this.CurrentUIState)
                {
                    case MainUIState.VisibleAwaitingResults:
                    case MainUIState.VisibleWithResultsAwaitingWriting:
                    case MainUIState.VisibleWithResultsExploreMode:
                        await this.GoToState(MainUIState.VisibleWithNoResultsAwaitingWriting);
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the UI state
        /// </summary>
        public MainUIState CurrentUIState
        {
            get
            {
                return this._currentState;
            }
        }

        /// <summary>
        /// Gets or sets the content that the scrolling is bound to
        /// </summary>
        /// <remarks>
        /// Allows us to snap to the proper ItemTemplate
        /// </remarks>
        public UIElement ScrollContext
        {
            get
            {
                // The getter reads from the search view model but the setter writes to the main
                // view model. The getter returns null whenever no search page is loaded.
                if (this.ContentViewModel is SearchViewModel)
                {
                    return ((SearchViewModel)this.ContentViewModel).ScrollContext;
                }

                return null;
            }
            set
            {
                if (this._mainViewModel != null)
                {
                    this._mainViewModel.ScrollContext = value;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the Input Types Enum 
        /// </summary>
        public SearchInputTypes InputTypes
        {
            get
            {
                if (this._mainViewModel != null)
                {
                    return this._mainViewModel.InkInputTypes;
                }

                // Without a main view model, reads return None and writes are dropped.
                return SearchInputTypes.None;
            }

            set
            {
                if (this._mainViewModel != null)
                {
                    this._mainViewModel.InkInputTypes = value;
                }
            }
        }
        #endregion

        #region -=[ Private Members ]=-
        /// <summary>
        /// Set full screen.
        /// </summary>
        private bool IsMainWindowFullScreen
        {
            set
            {
                this._isFullScreen = value;

                // The value is pushed to both view models. ShowResultsWindow pushes it again
                // because the search view model may be created after this was set.
                if (this.ContentViewModel is SearchViewModel)
                {
                    ((SearchViewModel)this.ContentViewModel).IsFullScreen = this._isFullScreen;
                }

                if (this._mainViewModel != null)
                {
                    this._mainViewModel.IsFullScreen = this._isFullScreen;
                }
            }
        }
        #endregion

        #region -=[ Commonly Used Callbacks ]=-
        #region -= MainView Management/Initialization =-
        /// <summary>
        /// Instantiate and initialize main window and page if they do not already exist.
        /// </summary> 
        public void InitMainView()
        {
            // Running this again is harmless: the window, its handlers and the keyboard listener
            // are created and attached only once. Deactivated is not subscribed here.
            if (this._mainView == null)
            {
                LogHelper.Log("   _mainView is equal to NULL");

                // Language is needed before creating any search view model
                this.DisplayLanguage = CultureInfo.CurrentUICulture;

                LogHelper.Log("   _mainView constructor is called");
                this._mainView = new MainView();
                LogHelper.Log("   _mainView constructor returned");
                this._mainView.Activated += this.OnMainView_Activated;
                this._mainView.InputLanguageChanged += this.OnMainView_InputLanguageChanged;
                this._mainView.Closing += this.OnMainView_Closing;
                this._mainView.SettingsPanel.ClearHistoryBtn.Click += this.ClearHistoryBtnOnClick;
                this._mainView.SettingsPanel.ResetSettingsBtn.Click += this.ResetSettingsBtnOnClick;
                LogHelper.Log("   KeyboardListener constructor is called");
                this._keyboardListener = new KeyboardListener(this._mainView, this);
                LogHelper.Log("   KeyboardListener constructor returned");
                this._keyboardListener.StartListening();
                LogHelper.Log("   KeyboardListener.StartListening() returned");
            }

            if (this._mainViewModel == null)
            {
                // The main view model is tied to the window created above, so the window has to
                // exist first.
                this._mainViewModel = new MainViewModel(this, this._mainView);
            }
        }

        /// <summary>
        /// Change current state to VisibleWithNoResultsAwaitingWriting. 
        /// Show mainview and navigate to search page.
        /// </summary>
        public void BringUIForward()
        {
            // mainwindow meeds to be activated to get pointer events (has to be called from the UI thread)
            this.GoToState(MainUIState.VisibleWithNoResultsAwaitingWriting).Wait();

            // A minimized window is restored maximized. Any other window state is left alone.
            if (this._mainView.WindowState == WindowState.Minimized)
            {
                this._mainView.WindowState = WindowState.Maximized;
            }

            // The handle comes from the process's main window, not directly from _mainView.
            NativeMethods.BringWindowToFront(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);

            // change flow state
            ApplicationLaunchReport launchReport = new ApplicationLaunchReport()
                                                       {
                                                           StartType = LaunchInvokeMethod.Shortcut, 
                                                           Orientation = OrientationChangeReport.CurrentOrientation 
                                                       };
            // The launch report is committed on every call. The clear that follows runs only on
            // the first call after launch, because _justOpened is then set to false and never set
            // back.
            launchReport.Commit();

            // Restore if we were waiting for input
            this.SetWaitingInput(this._justOpened);

            // Finally diable the flag for the next time we activate
            this._justOpened = false;
        }

        /// <summary>
        /// Sets focus to the element within the UI based on the FocusType parameter
        /// </summary>
        /// <param name="focusType">
        /// The type of UI element to which to set focus
        /// </param>
        /// <param name="key">
        /// NextFocusKey for the element (e.g.: Key.Enter)
        /// </param>
        public void SetFocus(FocusType focusType, KeyEventArgs key)
        {
            if (this.ContentViewModel is SearchViewModel)
            {
                ((SearchViewModel)this.ContentViewModel).SetFocus(focusType, key);
            }

            if (focusType == FocusType.InSearchKeywordTextBox)
            {
                // The Keyboard flag is added with OR and this method never removes it, so it stays
                // set for later calls.
                this.InputTypes |= SearchInputTypes.Keyboard;
            }
        }

        /// <summary>
        /// Gets whether the UI is waiting for anything to occur, determined by state of ink engine, InkData state,
        /// and internal state (outside of BaseViewModel)
        /// </summary>
        /// <returns></returns>
        public bool IsWaitingForInkResults()
        {
            // True while any one of the three flags is set.
            return this.IsWaitingInk || this.IsWriting || this._bWaitingForResults;
        }

        /// <summary>
        /// Update UI state based on the charm bar's visibility.
        /// </summary>
        /// <param name="visible">
        /// Whether the charms are visible or not
        /// </param>
        public async void SetCharmsVisible(bool visible)
        {
            // Repeated notifications with the same visibility are ignored, so each report below is
            // committed once per change.
            if (visible == this._charmsVisible)
            {
                return;
            }

            Toolkit.Logger.LogHelper.Log("SetCharmsVisible currentUIState: " + this.CurrentUIState + " visible: " + visible);

            this._charmsVisible = visible;

            if (this._charmsVisible)
            {
                switch (this.CurrentUIState)
                {
                    case MainUIState.VisibleWithResultsExploreMode:
                    case MainUIState.VisibleWithNoResultsAwaitingWriting:
                    case MainUIState.VisibleWithNoResultsUserActivelyWriting:
                    case MainUIState.VisibleAwaitingResults:
                    case MainUIState.VisibleWithResultsAwaitingWriting:
                    case MainUIState.VisibleWithResultsUserActivelyWriting:
                        // Report charms on top based on current visible state.
                        //   - transparent just blocks content, user doesn't know, so no report.
                        CharmsOnTopReport charmsOnTopReport = new CharmsOnTopReport();
                        charmsOnTopReport.Commit();
                        break;

                    case MainUIState.ListeningOnly:
                        // When the charms appear while idle, the window becomes transparent and
                        // not full screen.
                        await this.GoToState(MainUIState.TransparentAwaitingWriting);
                        break;
                }
            }
            else
            {
                switch (this.CurrentUIState)
                {
                    case MainUIState.TransparentAwaitingWriting:
                        LogHelper.Log("IsWriting: " + this.IsWriting);
                        // If the user has already started writing, the ink is kept by switching to
                        // the transparent writing state instead of closing.
                        if (this.IsWriting)
                        {
                            await this.GoToState(MainUIState.TransparentUserActivelyWriting);
                        }
                        else
                        {
                            // Entering ListeningOnly ends the WPF application through
                            // DismissResultsWindow whenever Application.Current exists, so this is
                            // where hiding the charms while idle in the transparent state leads.
                            await this.GoToState(MainUIState.ListeningOnly);
                        }

                        break;

                    // All other states need no change when the charms go away
                    case MainUIState.TransparentUserActivelyWriting:
                    case MainUIState.VisibleWithNoResultsUserActivelyWriting:
                    case MainUIState.VisibleAwaitingResults:
                    case MainUIState.VisibleWithResultsUserActivelyWriting:
                    case MainUIState.VisibleWithResultsExploreMode:
                        break;
                }
            }
        }

        /// <summary>
        /// Instantiates and displays the settings page
        /// </summary>
        public void ShowSettings()
        {
            this.ShowSettingsPage();
        }

        /// <summary>
        /// Based on MainUIState, Show() and Hide() main ui windows. Sets _currentstate variable.
        /// </summary> 
        public async Task GoToState(MainUIState newState)
        {
            LogHelper.Log(">> GoToState()");
            LogHelper.Log("Transitioning from " + this._currentState + " to " + newState);

            // Re-entering the current state only logs. For example, writing ending while already
            // in VisibleAwaitingResults does not translate the same strokes a second time.
            if (this._currentState == newState)
            {
                LogHelper.Log("Transitioning to the same state: " + this._currentState + " -> " + newState);
            }
            else
            {
                var previousState = this._currentState;
                // The new state is stored before any transition work runs. Code reading
                // CurrentUIState during the awaited translation below sees the new state, and the
                // state stays changed even if the work throws.
                this._currentState = newState;

                // Only ConfigurationErrorsException is handled here. Any other exception reaches
                // whoever awaits the returned task, and by then _currentState already holds
                // newState.
                try
                {
                    switch (newState)
                    {
                        case MainUIState.VisibleWithNoResultsAwaitingWriting:
                            this.ShowResultsWindow(true);
                            // ShowResultsWindow first pushes the old _isFullScreen value, then
                            // this line sets full screen on both view models.
                            this.IsMainWindowFullScreen = true;
                            break;
                        case MainUIState.VisibleWithNoResultsUserActivelyWriting:
                            break;
                        case MainUIState.VisibleAwaitingResults:
                            // Asking to attach only records the flag, because
                            // AttachToDeactivateEvent never subscribes the handler.
                            this.ShowResultsWindow(true);
                            
                            LogHelper.Log("Starting VisibleAwaitingResults");
                            this._goingToAwaitingResults = true;
                            this._goingToAwaitingResults = false;
                            LogHelper.Log("Stopping VisibleAwaitingResults");


                            // Recognition runs only when there is at least one stroke, so entering
                            // this state with empty ink makes no engine call.
                            if (this.InkStrokesData != null && this.InkStrokesData.InkStrokes != null && this.InkStrokesData.InkStrokes.Count > 0)
                            {
                                // This is awaited, so the task from GoToState completes only after
                                // recognition has finished and any keyword has been inserted.
                                await this.TranslateStrokestoTextAsync(this.InkStrokesData);
                            }

                            break;
                        case MainUIState.VisibleWithResultsAwaitingWriting:
                            break;
                        case MainUIState.VisibleWithResultsUserActivelyWriting:
                            break;
                        case MainUIState.TransparentAwaitingWriting:
                            this.IsMainWindowFullScreen = false;
                            break;
                        case MainUIState.TransparentUserActivelyWriting:
                            this.IsMainWindowFullScreen = true;
                            // Full screen is set before showing, so the window first appears full
                            // screen. Passing false unsubscribes Deactivated.
                            this.ShowResultsWindow(false);
                            break;
                        case MainUIState.ListeningOnly:
                            if (previousState == MainUIState.TransparentAwaitingWriting)
                            {
                                // Spin for a bit while we close down any outstanding work
                                Thread.Sleep(100);
                            }

                            // ShowingUI is cleared and settings are hidden before the window is
                            // dismissed.
                            if (this.ContentViewModel is SearchViewModel)
                            {
                                ((SearchViewModel)this.ContentViewModel).ShowingUI = false;
                            }

                            this.HideSettingsPage();
                            this.DismissResultsWindow();
                            break;
                        case MainUIState.None:
                            if (this.ContentViewModel is SearchViewModel)
                            {
                                ((SearchViewModel)this.ContentViewModel).ShowingUI = false;
                            }

                            this.DismissResultsWindow();
                            break;
                        default:
                            // Unknown state transition
                            LogHelper.Log("Capture transition state that is not handled -> " + newState);
                            break;
                    }
                }
                catch (ConfigurationErrorsException exception)
                {
                    // Try to solve the problem. This is an infrequent scenario when settings are corrupted
                    // Basically it can happen only with developer tinkering with the file
                    SettingsHelper.HandleCorruptSettings(exception);
                }
            }

            LogHelper.Log("<< GoToState()");
        }

        /// <summary>
        /// Clear ink in the ink engine and in the view model
        /// </summary>
        public void ClearInkData()
        {
            if (this._mainViewModel != null && this._mainViewModel.StrokesCollection != null)
            {
                // Clearing affects both the ink shown in the view and the engine's cache.
                this._mainViewModel.StrokesCollection.ClearInkStrokes();
            }

            if (this._searchEngine != null)
            {
                this._searchEngine.ClearCache();
            }
        }

        /// <summary>
        /// Add space character after each ink stroke to simulate whole keywords instead of individual characters
        /// </summary>
        public void AddSpaceCharacterToInk()
        {
            if (this._searchEngine != null)
            {
                this._searchEngine.AddSpaceCharacter();
            }
        }

        /// <summary>
        /// Remove the space character from ink data stream
        /// </summary>
        public void RemoveSpaceCharacterFromInk()
        {
            if (this._searchEngine != null)
            {
                this._searchEngine.RemoveSpaceCharacter();
            }
        }

        /// <summary>
        /// Store the current status of the KeyData of the WindowsKey
        /// </summary>
        public void WindowsKeyDown(bool down)
        {
            // OnMainView_Deactivated reads this flag, and it is reset to false on every
            // activation.
            this._windowsKeyDown = down;
        }

        /// <summary>
        /// Show a window containing the Views.MainView reference which displays MainView's control.
        /// </summary>
        private void ShowResultsWindow(bool attach)
        {
            LogHelper.Log("ShowResultsWindow(" + attach + ")");

            // Instantiate MainView if it doesn't exist yet, set up callback from the environment. 
            this.InitMainView();

            this._mainViewModel.IsFullScreen = this._isFullScreen;
            // InitMainView guarantees _mainViewModel at this point, so the search page gets
            // created here if the ServiceLocator setter could not create it.
            this.NavigateToSearchPage();

            if (this.ContentViewModel is SearchViewModel)
            {
                ((SearchViewModel)this.ContentViewModel).IsFullScreen = this._isFullScreen;
            }

            this.AttachToDeactivateEvent(attach);

            // Everything in this block runs only when the window is hidden. Showing an already
            // visible window only refreshes full screen, the page and focus.
            if (!this._mainView.IsVisible)
            {
                if (this.ContentViewModel is SearchViewModel)
                {
                    ((SearchViewModel)this.ContentViewModel).ShowingUI = true;
                }

                this._mainView.Show();

                // For automation, try to load the data if we've been given a file to do so
                if (!string.IsNullOrEmpty(this.InputFileName))
                {
                    // LoadInkData reads InputFileName before its first await, so clearing the name
                    // on the next line does not affect the load already under way. It also means
                    // the automation file is loaded only once.
                    this.LoadInkData();
                    this.InputFileName = null;
                }
            }

            // Focus is moved to the invisible target on every call, even when the window was
            // already visible.
            this.SetFocus(FocusType.InvisiblyFocused, null);
        }

        /// <summary>
        /// Callback for when we are clicking the ResetSettings button
        /// </summary>
        /// <param name="sender">
        /// The object that sent this event
        /// </param>
        /// <param name="routedEventArgs">
        /// The args that were sent down
        /// </param>
        private void ResetSettingsBtnOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            SettingsHelper.ResetSettingsToDefault();
            // The panel is reloaded after the reset so it shows the default values.
            this._mainView.SettingsPanel.LoadValuesForSettings();

            // Report the user clicked this button
            SettingChangeResetToDefaultsReport report = new SettingChangeResetToDefaultsReport();
            report.Commit();
        }

        /// <summary>
        /// Clear history click handler
        /// </summary>
        /// <param name="sender">
        /// The object that sent this event
        /// </param>
        /// <param name="routedEventArgs">
        /// The args that were sent down
        /// </param>
        private void ClearHistoryBtnOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // History is cleared in the engine before the view is cleared.
            this._searchEngine.ClearHistory();

            if (this.ContentViewModel is SearchViewModel)
            {
                // Clear acrylic blocker
                ((SearchViewModel)this.ContentViewModel).ClearCommand.Execute(this);
            }

            // Report current data points
            SettingHistoryClearedReport report = new SettingHistoryClearedReport();
            report.Commit();
        }

        /// <summary>
        /// Hide from view. 
        /// </summary>
        private void DismissResultsWindow()
        {
            LogHelper.Log(">> DismissResultsWindow() ");

            // Shut the application down if it is available, otherwise close the main view
            if (Application.Current != null)
            {
                // Shutdown ends the whole application, not just this window. Closing the view is
                // only the fallback when there is no Application object.
                Application.Current.Shutdown();
            }
            else if (this._mainView != null)
            {
                this._mainView.Close();
            }

            LogHelper.Log("<< DismissResultsWindow()");
        }

        /// <summary>
        /// Attach Deactived event to our interactions
        /// </summary>
        /// <param name="attach">
        /// Whether to attach the event or not
        /// </param>
        private void AttachToDeactivateEvent(bool attach)
        {
            LogHelper.Log(">> AttachToDeactivateEvent()->attach: " + attach);

            // If the flag already matches, nothing is logged or changed.
            if (this._attachedToDeactivatedEvent == attach)
            {
                LogHelper.Log("   No changes to _attachedToDeactivatedEvent");
                return;
            }

            this._attachedToDeactivatedEvent = attach;

            if (this._mainView != null)
            {
                // Only detaching touches the event. Attaching only records the flag, for the
                // reason given below.
                if (!this._attachedToDeactivatedEvent)
                {
                    this._mainView.Deactivated -= this.OnMainView_Deactivated;
                }
                else
                {
                    // Do not attach back to the event, because that will re-trigger the UI show when a charm bar item bring up a custom UI 
                    // (think language bar or network connectivity) and they supersede Search UI. When they go away, Deactivated event will fire 
                    // for a 2nd time, at the wrong time.
                }
            }

            LogHelper.Log("<< AttachToDeactivateEvent()");
        }
        #endregion
        
        #region -= Views.SettingsPanel Handlers =-
        /// <summary>
        /// Show the settings page (blocker and settings panel)
        /// </summary>
        private void ShowSettingsPage()
        {
            LogHelper.Log(">> ShowSettingsPage()");

            if (this._mainView != null)
            {
                if (this._mainView.SettingsPanel != null)
                {
                    this._mainView.SettingsPanel.Visibility = Visibility.Visible;
                    this._mainView.SettingsPanel.ShowControl();

                    // Focus moves off the search controls whenever the panel opens.
                    this.SetFocus(FocusType.InvisiblyFocused, null);
                }

                if (this._mainView.SettingsPanelBlocker != null)
                {
                    this._mainView.SettingsPanelBlocker.Visibility = Visibility.Visible;
                }

                // Detach ink behavior, to ensure that clicking on the SettingsPanel will not put us in writing state
                this._mainView.DetachFromInkingBehavior();
            }

            LogHelper.Log("<< ShowSettingsPage()");
        }

        /// <summary>
        /// Use the functionality in Views.MainView to handle the hiding of the settings panel
        /// </summary>
        private void HideSettingsPage()
        {
            LogHelper.Log(">> HideSettingsPage()");

            if (this._mainView != null)
            {
                this._mainView.DoHideSettingsPanelWork();
            }

            LogHelper.Log("<< HideSettingsPage()");
        }
        #endregion
        
        #region -=ViewModel/Views/"Pages (WPF)" Management=-
        /// <summary>
        /// Reset all controls and data and clear any references to the pages that exist.
        /// </summary>
        private void UnloadCurrentPage()
        {
            // Only a SearchViewModel is disposed. Any other content is just dropped.
            if (this.ContentViewModel is SearchViewModel)
            {
                ((SearchViewModel)this.ContentViewModel).Dispose();
            }

            this.ContentViewModel = null;
        }

        /// <summary>
        /// Navigate to the SearchView (the default view for this version of the controller).
        /// </summary>
        private void NavigateToSearchPage()
        {
            // Navigating again while a search page is loaded keeps the existing view, view model
            // and handlers.
            if (this.ContentViewModel is SearchViewModel)
            {
                // Already on the right page
                return;
            }

            this.UnloadCurrentPage();

            // Without a main view model, the unload above leaves ContentViewModel null.
            if (this._mainViewModel != null)
            {
                // Every navigation builds a new SearchView. Handlers are attached before the view
                // model is created, so Loaded cannot fire before SearchPage_Loaded is subscribed.
                this._mainViewModel.CurrentView = new SearchView();

                ((SearchView)this._mainViewModel.CurrentView).SearchResultsPanel.MouseDown += this.SearchResultsPanel_MouseDown;
                ((SearchView)this._mainViewModel.CurrentView).PreviewMouseDown += this.SearchViewOnPreviewMouseDown;

                // OnLoaded will be called after the Visual Tree is constructed
                // So binding OnLoaded event is the only way to interact with the View.
                this._mainViewModel.CurrentView.Loaded += this.SearchPage_Loaded;
                this.ContentViewModel = new SearchViewModel(this, (SearchView)this._mainViewModel.CurrentView, this._searchEngine);
            }
        }

        /// <summary>
        /// Handle preview clicking on the search view
        /// </summary>
        private void SearchViewOnPreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            this.HideSettingsPage();
        }

        /// <summary>
        ///  Called after View is loaded (Visual Tree prepared)
        /// </summary>
        private void SearchPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ContentViewModel is SearchViewModel)
            {
                // This hands the search view's scroll target to the main view model through the
                // ScrollContext setter.
                this.ScrollContext = ((SearchViewModel)this.ContentViewModel).ScrollContext;
            }
        }

        /// <summary>
        /// Callback for clicking on the search results panel to close the settings panel
        /// </summary>
        /// <param name="sender">
        /// The object that is sending the mouse up event
        /// </param>
        /// <param name="e">
        /// The args that were sent down
        /// </param>
        private void SearchResultsPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.HideSettingsPage();
        }
        #endregion

        #region -= Ink Capture |==| User Interaction Handling =-
        /// <summary>
        /// Translate the captured ink strokes into keywords
        /// </summary>
        private async Task TranslateStrokestoTextAsync(InkData inkData)
        {
            // Translate the Ink Data into keywords for the query
            this._bWaitingForResults = true;
            
            // _bWaitingForResults is already true at this point, so IsWaitingForInkResults reports
            // waiting for the whole time recognition is running.
            LogHelper.Log("TranslateStrokestoTextAsync");

            // Each stroke's SingleStroke is cloned and boxed as object to build the List<object>
            // handed to GetKeywordAsync.
            var strokes = inkData.InkStrokes.Select(inkLine => inkLine.SingleStroke.Clone()).Cast<object>().ToList();

            if (this._searchEngine != null)
            {
                var keywords = await this._searchEngine.GetKeywordAsync(strokes);

                if (this.ContentViewModel is SearchViewModel)
                {
                    // Only the first keyword is inserted. A null or empty list inserts nothing.
                    if (keywords != null && keywords.Count > 0)
                    {
                        ((SearchViewModel)this.ContentViewModel).InsertRecognizedText(keywords[0]);
                    }
                }

                if (this.CaptureInputToFile)
                {
                    // The file is written with the keywords exactly as returned, which may be null
                    // or empty.
                    await InkDataSerializer.SaveInkData(this._searchEngine.InkManagerCache, keywords, this._inputLanguage);
                }               
            }

            LogHelper.Log("TranslateStrokestoTextAsync Done");

            this._bWaitingForResults = false;
        }

        /// <summary>
        /// Clears the search view when we are waiting for input
        /// </summary>
        /// <param name="isWaiting"></param>
        private void SetWaitingInput(bool isWaiting)
        {
            // Getting the actual instance of a SearchViewModel.
            if (this.ContentViewModel is SearchViewModel)
            {
                // Only true clears the search view. False leaves it unchanged.
                if (isWaiting)
                {
                    ((SearchViewModel)this.ContentViewModel).ClearCommand.Execute(this);
                }
            }
        }
        #endregion

        #region -= Deserialization =-
        /// <summary>
        /// Used for loading xml telling us the ink that is drawn
        /// </summary>
        private async void LoadInkData()
        {
            // Load the ink.
            InkData initialStrokeData = await InkDataSerializer.LoadInkData(this.InputFileName, false);

            // If nothing went wrong, transform the strokes into the right keyword(s)
            if (initialStrokeData != null && initialStrokeData.InkStrokes != null)
            {
                // A result with no strokes (a missing file) skips display, translation and
                // clearing altogether.
                if (this._mainViewModel != null)
                {
                    // The loaded strokes are shown first, then translated, then cleared from both
                    // the view and the engine cache. Each load therefore leaves no ink behind.
                    this._mainViewModel.StrokesCollection = initialStrokeData;
                }

                await this.TranslateStrokestoTextAsync(initialStrokeData);

                this.ClearInkData();
            }
        }
        #endregion
        #endregion

        #region -=[ MainView Event Callbacks ]=-
        /// <summary>
        /// Cancel close - the window is put back to the listening state instead of being closed.
        /// </summary>
        private async void OnMainView_Closing(object sender, CancelEventArgs e)
        {
            LogHelper.Log("OnMainView_Closing");
            // The ListeningOnly path of GoToState contains no await, so the task is already
            // finished here and e.Cancel is set before Closing returns. An await that yielded
            // before the next line would set the cancel after the window had already decided to
            // close.
            await this.GoToState(MainUIState.ListeningOnly);

            // keep it running
            e.Cancel = true;
        }

        /// <summary>
        /// Handle the view activation when it was already shown in the background.
        /// </summary>
        private void OnMainView_Activated(object sender, EventArgs e)
        {
            LogHelper.Log(">>> OnMainViewActivated");

            // Languages are re-read on every activation. The setters ignore unchanged values.
            this.InputLanguage = InputLanguageManager.Current.CurrentInputLanguage;

            this.DisplayLanguage = CultureInfo.CurrentUICulture;

            // The Windows key is assumed to be up on activation, whatever was recorded before.
            this._windowsKeyDown = false;

            // Cover the whole primary screen
            this._mainView.Width = SystemParameters.PrimaryScreenWidth;
            // SystemParameters gives device-independent units. A primary screen of 1920 by 1080
            // units gives a window of 1920 by 1080 placed at 0,0.
            this._mainView.Height = SystemParameters.PrimaryScreenHeight;
            this._mainView.Left = 0;
            this._mainView.Top = 0;

            this._mainView.WindowStyle = WindowStyle.None;

            this._mainView.ResizeMode = ResizeMode.NoResize;

            LogHelper.Log("<<< OnMainViewActivated");
        }

        /// <summary>
        /// Report the dismissal when the main view loses activation.
        /// </summary>
        private void OnMainView_Deactivated(object sender, EventArgs e)
        {
            LogHelper.Log(">>> OnMainViewDeactivated");
            if (this._goingToAwaitingResults)
            {
                LogHelper.Log("Not deactivating");
            }

            // Give the charms a little time to appear and become active
            Thread.Sleep(200);

            LogHelper.Log("_charmsVisible: " + this._charmsVisible);
            LogHelper.Log("_windowsKeyDown: " + this._windowsKeyDown);

            // If the charms are not visible and we are really trying to go away...
            if ((!this._charmsVisible) && (!IsCharmBarEnabled()) && (!this._windowsKeyDown))
            {
                LogHelper.Log("    Charms are not visible");
                // Dismissal is reported only if the charms flag is false, the charm bar window is
                // not enabled, and the Windows key is not down.
                ApplicationDismissalReport report = new ApplicationDismissalReport
                                                        {
                                                            DismissalCause = DismissalCause.FocusAway
                                                        };
                report.Commit();
            }

            LogHelper.Log("<<< OnMainViewDeactivated");
        }

        /// <summary>
        /// Track changes of the keyboard input language
        /// </summary>
        private void OnMainView_InputLanguageChanged(object sender, InputLanguageChangedEventArgs e)
        {
            // Track the language identifier for input purposes
            this.InputLanguage = e.NewLanguage;
        }
        #endregion

        #region -=[ Light Dismiss Functionality ]=-
        /// <summary>
        /// Check whether the Charm Bar is open
        /// </summary>
        /// <returns>Returns whether the current Charm Bar is enabled</returns>
        private static bool IsCharmBarEnabled()
        {
            // Get the hwnd of the Charm Bar
            IntPtr charmBar = NativeMethods.FindWindow(null, CharmBarTitle);

            // Zero means no window has that title. The bar counts as open only if it exists and
            // accepts input.
            return charmBar != IntPtr.Zero && NativeMethods.IsWindowEnabled(charmBar);
        }
        #endregion
    }
}
