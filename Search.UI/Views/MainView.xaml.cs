using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Search.Toolkit.Logger;
using Search.Toolkit.Metrics;
using Search.UI.Common;
using Search.UI.ViewModel;

namespace Search.UI.Views
{
    /// <summary>
    ///   Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window, IViewModelSupport
    {
        private const int WM_INPUTLANGCHANGE = 0x0051;

        /// <summary>
        /// Each MainView window keeps its own. Both WndProc and CheckForLanguageChange
        /// compare against it and update it.
        /// </summary>
        private System.Globalization.CultureInfo _inputLanguage;

        private InkingBehavior _inkingBehavior;

        private DisplayOrientation _orientation;

        private string _state;

        private readonly Thread _updater;

        /// <summary>
        /// The delegates are kept in fields so they stay referenced while native code may still
        /// call them. A delegate held only by native code could be collected.
        /// </summary>
        VisibilityDelegate _visibilityDelegate;

        private delegate void ThreadIdDelegate(uint threadId);

        ThreadIdDelegate _threadIdDelegate;

        private delegate void VisibilityDelegate(bool bVisible);

        private uint threadId;

        /// <summary>
        ///   Initializes a new instance of the <see cref="MainView" /> class.
        /// </summary>
        public MainView()
        {
            InitializeComponent();

            LayoutHelper.Instance.LoadWindowDpiDependentResources(this);

            Loaded += MainView_Loaded;
            Unloaded += MainView_Unloaded;
            Closing += new CancelEventHandler(MainView_Closing);


            IsVisibleChanged += OnIsVisibleChanged;
            // A static system event. It is raised on a system thread, not necessarily the UI
            // thread.
            SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;

            _orientation = OrientationChangeReport.CurrentOrientation;

            _inputLanguage = System.Windows.Input.InputLanguageManager.Current.CurrentInputLanguage;

            this.SizeChanged += new SizeChangedEventHandler(MainView_SizeChanged);
            // Monitoring is started on its own thread so the constructor does not wait on it.
            _updater = new Thread(new ThreadStart(Update));
            _updater.Start();

        }

        void MainView_Closing(object sender, CancelEventArgs e)
        {

            // threadId is the value reported through OnMonitoringThreadId by the monitoring code.
            NativeMethods.StopMonitoringStartScreenVisibility(threadId);
            
        }

        private void Update()
        {
            _visibilityDelegate = new VisibilityDelegate(OnStartScreenVisibilityChange);
            _threadIdDelegate = new ThreadIdDelegate(OnMonitoringThreadId);
            NativeMethods.StartMonitoringStartScreenVisibility(_visibilityDelegate, _threadIdDelegate);
 
        }

        private void OnMonitoringThreadId(uint threadId)
        {
            this.threadId = threadId;
        }

        /// <summary>
        /// Callback for the win32 thread that monitors for the start screen appearing over this one.
        /// </summary>
        /// <param name="bVisible">true if the start screen has appeared</param>
        private void OnStartScreenVisibilityChange(bool bVisible)
        {
            if (bVisible)
            {
                LogHelper.Log("Start Screen is visible minimizing app");
                
                // The callback arrives on the monitoring thread, so the window is minimized on its
                // own dispatcher.
                Dispatcher.Invoke(new Action(() =>
                {
                    NativeMethods.MinimizeNoActivate(this);
                    
                }));
            }
        }

        void MainView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Console.WriteLine("The height is " + this.ActualHeight);
            Console.WriteLine("The width is " + this.ActualWidth);

            Console.WriteLine("The screen max width is " + SystemParameters.MaximizedPrimaryScreenWidth);
        }

        #region IViewModelSupport Members

        /// <summary>
        ///   Gets or sets the state of the view.
        /// </summary>
        /// <value> The state of the view. </value>
        public string State
        {
            get { return _state; }
            set
            {
                // Setting the same state again does nothing. The states must match the VisualState
                // names "Normal" and "FullScreen" in the XAML; any other value only sets _state
                // and tries GoToState.
                if (_state != value)
                {
                    _state = value;

                    switch (_state)
                    {
                        case "Normal":
                            LogHelper.Log("MainView: state -> normal");
                            // collapse writing pad to have full screen layout
                            WritingPad.Dismiss();
                            CancelButton.Visibility = Visibility.Collapsed;
                            SettingsButton.Visibility = Visibility.Collapsed;
                            break;

                        case "FullScreen":
                            LogHelper.Log("MainView: state -> FullScreen");
                            CancelButton.Visibility = Visibility.Visible;
                            SettingsButton.Visibility = Visibility.Visible;
                            break;
                    }

                    VisualStateManager.GoToState(this, _state, true);
                }
            }
        }

        /// <summary>
        ///   Gets or sets the input types.
        /// </summary>
        /// <value> The input types. </value>
        public SearchInputTypes InputTypes
        {
            // Reports None until the inking behavior has been created in Loaded or
            // AttachInkingBehavior.
            get { return _inkingBehavior != null ? _inkingBehavior.InputTypes : SearchInputTypes.None; }
            set
            {
                // Values set before the behavior exists are dropped.
                if (_inkingBehavior != null && _inkingBehavior.InputTypes != value)
                {
                    _inkingBehavior.InputTypes = value;
                }
            }
        }

        object IViewModelSupport.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion

        /// <summary>
        ///   Occurs when the system Input Language has changed.
        /// </summary>
        public event EventHandler<InputLanguageChangedEventArgs> InputLanguageChanged;

        #region Inking Interface

        /// <summary>
        ///   Attaches the ink monitoring.
        /// </summary>
        public void AttachInkingBehavior()
        {
            if (_inkingBehavior == null)
            {
                _inkingBehavior = new InkingBehavior(true);
            }
            // Guards against attaching twice, which would subscribe every input handler a second
            // time.
            if (!_inkingBehavior.IsAttached(LayoutRoot, WritingPad))
            {
                _inkingBehavior.Attach(LayoutRoot, WritingPad);
            }
        }

        public void DetachFromInkingBehavior()
        {
            if (_inkingBehavior != null)
            {
                _inkingBehavior.Detach();
            }
        }

        public void DoHideSettingsPanelWork()
        {
            // Does nothing when the panel is already hidden. Inking is reattached once the panel
            // closes.
            if (SettingsPanel.IsPanelVisible())
            {
                LogHelper.Log(">>DoHideSettingPanelWork()");
                if (SettingsPanelBlocker != null)
                    SettingsPanelBlocker.Visibility = Visibility.Hidden;
                if (SettingsPanel != null)
                    SettingsPanel.HideControl();

                AttachInkingBehavior();
                LogHelper.Log("<<DoHideSettingPanelWork()");
            }
        }

        #endregion

        #region Window Events

        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs in Loaded because the window handle needed for the message hook exists only
            // after the window has been created.
            MonitorForLanguageChanges();
            if (_inkingBehavior == null)
            {
                _inkingBehavior = new InkingBehavior(true);
            }
            AttachInkingBehavior();
        }


        private void MainView_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachFromInkingBehavior();
            // Unhooks its own handlers so a reload does not subscribe twice, and lets go of the
            // static DisplaySettingsChanged event. The WndProc hook is not removed here.
            Loaded -= MainView_Loaded;
            Unloaded -= MainView_Unloaded;
            IsVisibleChanged -= OnIsVisibleChanged;
            System.Windows.Input.InputLanguageManager.Current.InputLanguageChanged -= CurrentOnInputLanguageChanged;
            SystemEvents.DisplaySettingsChanged -= SystemEventsOnDisplaySettingsChanged;
        }

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            // detect orientation changes, especially on tablets with rotation lock
            if (_orientation != OrientationChangeReport.CurrentOrientation)
            {
                // A report is committed only on a real change. The new orientation is stored in
                // the same step so it is reported once.
                var report = new OrientationChangeReport
                {
                    NewOrientation = (_orientation = OrientationChangeReport.CurrentOrientation)
                };
                report.Commit();
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            CheckForLanguageChange();
        }

        #endregion

        #region InputLanguage Event

        private void MonitorForLanguageChanges()
        {
            System.Windows.Input.InputLanguageManager.Current.InputLanguageChanged += CurrentOnInputLanguageChanged;
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }

        /// <summary>
        ///   Callback for InputLanguageChanges
        /// </summary>
        /// <param name="hwnd"> </param>
        /// <param name="msg"> </param>
        /// <param name="wParam"> </param>
        /// <param name="lParam"> </param>
        /// <param name="handled"> </param>
        /// <returns> </returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_INPUTLANGCHANGE)
            {
                // Marks the message handled, so it is not passed on to the default window
                // handling.
                handled = true;
                var newInputLanguage = System.Windows.Input.InputLanguageManager.Current.CurrentInputLanguage;
                // The old language is reported from this window's value before it is
                // overwritten below.
                System.Windows.Input.InputLanguageManager.Current.ReportInputLanguageChanged(newInputLanguage, _inputLanguage);
                // re-post in all search windows
                foreach (var window in Application.Current.Windows)
                {
                    var view = window as MainView;
                    // Each window raises its own InputLanguageChanged only if it still sees a
                    // difference against its own _inputLanguage.
                    if (view != null)
                        view.CheckForLanguageChange();
                }
                _inputLanguage = newInputLanguage;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        ///   Handles the InputLanguageChanged event of the Current control.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The new language. </param>
        private void CurrentOnInputLanguageChanged(object sender, System.Windows.Input.InputLanguageEventArgs e)
        {
            CheckForLanguageChange();
        }

        private void CheckForLanguageChange()
        {
            var newInputLanguage = System.Windows.Input.InputLanguageManager.Current.CurrentInputLanguage;
            // Equals is called on the new value, so this assumes CurrentInputLanguage is not null.
            if (!newInputLanguage.Equals(_inputLanguage))
            {
                var oldInputLanguage = _inputLanguage;
                _inputLanguage = newInputLanguage;
                if (InputLanguageChanged != null)
                    InputLanguageChanged(this, new InputLanguageChangedEventArgs(_inputLanguage, oldInputLanguage));
            }
        }
        #endregion

        private void SettingsPanelBlocker_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            LogHelper.Log(">>OnPreviewMouseUp()");
            // Marks the event handled so the tap that closes the settings panel does not reach the
            // controls beneath it.
            e.Handled = true;
            DoHideSettingsPanelWork();
            LogHelper.Log("<<OnPreviewMouseUp()");
        }

        private void SettingsPanelBlocker_OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            LogHelper.Log(">>OnPreviewTouchUp()");
            e.Handled = true;
            DoHideSettingsPanelWork();
            LogHelper.Log("<<OnPreviewTouchUp()");
        }
        

        private void SettingsPanelBlocker_OnPreviewStylusUp(object sender, StylusEventArgs e)
        {
            LogHelper.Log(">>OnPreviewStylusUp()");
            e.Handled = true;
            DoHideSettingsPanelWork();
            LogHelper.Log("<<OnPreviewStylusUp()");
        }
    }
}
