/*
 * View model for the main window. It sets itself as the view's DataContext and exposes the current
 * view and the overlay view. Ink, writing and waiting state are forwarded to the controller, and
 * each change raises a property notification. Full-screen state becomes a named view state, while
 * input types and minimizing only take effect when the view is a concrete MainView. The close,
 * settings and minimize buttons bind to lazily created commands, and close and settings also
 * commit usage reports.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Search.Toolkit;
using Search.Toolkit.BaseClasses;
using Search.Toolkit.Logger;
using Search.Toolkit.Metrics;
using Search.UI.Common;
using Search.UI.Views;

namespace Search.UI.ViewModel
{
    public class MainViewModel : BaseViewModel
    {
        private readonly IMainUIController _controller;
        private readonly IViewModelSupport _mainView;
        private DelegateCommand _closeCommand;
        private DelegateCommand _settingCommand;
        private DelegateCommand _minimizeCommand;
        private FrameworkElement _currentOverlayView;
        private FrameworkElement _currentView;
        private UIElement _scrollContext;
        private SearchInputTypes _types;

        private bool _isFullScreen;
        private bool _isWaiting;
        private bool _isWriting ;

        /// <summary>
        /// Both arguments are required, and a null for either throws ArgumentNullException. The
        /// view is bound to this instance as soon as it has been checked.
        /// </summary>
        public MainViewModel(IMainUIController controller, IViewModelSupport mainView)
        {
            if (mainView == null) throw new ArgumentNullException("mainView");
            _mainView = mainView;
            _mainView.DataContext = this;
           

            if (controller == null) throw new ArgumentNullException("controller");
            _controller = controller;

        }

        public FrameworkElement CurrentView
        {
            get { return _currentView; }
            set
            {
                // Assigning the element that is already current raises no PropertyChanged, so
                // bound content is not refreshed for nothing.
                if (!Equals(_currentView, value))
                {
                    _currentView = value;
                    OnPropertyChanged(() => CurrentView);
                }
            }
        }

        public FrameworkElement CurrentOverlayView
        {
            get { return _currentOverlayView; }
            set
            {
                if (!Equals(_currentOverlayView, value))
                {
                    _currentOverlayView = value;
                    OnPropertyChanged(() => CurrentOverlayView);
                }
            }
        }

        public UIElement ScrollContext
        {
            get
            {
                // The controller's scroll context takes precedence. The value stored by the setter
                // is returned only when there is no controller.
                if (null != _controller)
                {
                    return _controller.ScrollContext;
                }
                return _scrollContext;
            }
            set
            {
                
                _scrollContext = value;
                OnPropertyChanged(() => ScrollContext);
            }
        }
        

        public bool IsFullScreen
        {
            get
            {
                return _isFullScreen;
            }
            // The notification is raised on every assignment, even an unchanged one. True maps to
            // the view state "FullScreen" and false maps to "Normal".
            set
            {
                _isFullScreen = value;
                if (null != _mainView)
                {
                    _mainView.State = _isFullScreen ? "FullScreen" : "Normal";
                }
                OnPropertyChanged(() => IsFullScreen);
            }
        }

        public bool IsWriting
        {
            get { return _isWriting; }
            set
            {
                // The value is kept locally and also mirrored onto the controller, so both sides
                // stay in step.
                _isWriting = value;
                if (null != _controller)
                {
                    _controller.IsWriting = _isWriting;
                }
                OnPropertyChanged(() => IsWriting);
            }
        }

        public bool IsWaitingInk
        {
            get { return _isWaiting; }
            set
            {
                _isWaiting = value;
                if (null != _controller)
                {
                    _controller.IsWaitingInk = _isWaiting;
                }
                OnPropertyChanged(() => IsWaitingInk);
            }
        }

        public InkData StrokesCollection
        {
            // No local copy is kept: reads and writes go straight to the controller's ink data,
            // and reads give null when there is no controller.
            get
            {
                if (null != _controller) return _controller.InkStrokesData;
                return null;
            }

            set
            {
                // A null assignment is rejected before anything reaches the controller.
                if (value == null) throw new ArgumentNullException("value");
                if (null != _controller)
                {
                    _controller.InkStrokesData = value;
                }
                OnPropertyChanged(() => StrokesCollection);
            }
        }

        public SearchInputTypes InkInputTypes
        {
            get
            {
                return _types;
            }

            set
            {
                _types = value;
                // Only a concrete MainView receives the input types; any other view just keeps the
                // local value and gets the notification.
                if (_mainView is MainView)
                {
                    (_mainView as MainView).InputTypes = _types;
                }
                OnPropertyChanged(() => InkInputTypes);
            }
        }

        public ICommand CloseCommand
        {
            // Each command is created on first read and cached, so every binding gets the same
            // instance.
            get { return _closeCommand ?? (_closeCommand = new DelegateCommand(OnClickClose)); }
        }

        public ICommand SettingsCommand
        {
            get { return _settingCommand ?? (_settingCommand = new DelegateCommand(OnClickSettings)); }
        }
        

        public ICommand MinimizeCommand
        {
            get { return _minimizeCommand ?? (_minimizeCommand = new DelegateCommand(OnClickMinimize)); }
        }

        private void OnClickMinimize()
        {
            // When the view is not a MainView, the minimize command does nothing.
            if (_mainView is MainView)
            {
                (_mainView as MainView).WindowState = WindowState.Minimized;
            }
        }

        private void OnClickClose()
        {
            // Shutdown is requested first, and the exit-button dismissal report is committed
            // afterwards in the same handler.
            Application.Current.Shutdown();

            var report = new ApplicationDismissalReport()
            {
                DismissalCause = DismissalCause.ExitButton
            };
            report.Commit();
        }

        private void OnClickSettings()
        {
            LogHelper.Log("Clicked on settings button");
            // The controller is guaranteed non-null by the constructor, so it is called here
            // without a check.
            _controller.ShowSettings();
            LogButtonMetric(ApplicationButtonType.Setup);
        }

        /// <summary>
        /// Shared helper that records which application button was pressed, as a committed
        /// ButtonPressedReport.
        /// </summary>
        private static void LogButtonMetric(ApplicationButtonType button)
        {
            var report = new ButtonPressedReport()
            {
                ButtonType = button
            };
            report.Commit();
        }
    }
}
