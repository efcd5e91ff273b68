/*
 * Adapts the listener-facing interface onto a main UI controller obtained from a service locator,
 * forwarding margin, input-capture and file-name settings and UI state changes to it. The
 * parameterless constructor registers the concrete main controller in the shared locator instance
 * and then resolves it, while the other constructor only resolves one from the locator it is
 * given. The properties tolerate a missing main controller by returning defaults and ignoring
 * writes, whereas the methods call it directly.
 */
using System;
using System.Windows;
using Search.Toolkit.BaseClasses;
using Search.Toolkit.Logger;
using Search.UI;
using Search.UI.Common;

namespace Search.Controller
{
    /// <summary>
    /// ListenerUIController 
    /// </summary>
    public class ListenerUIController : IListenerUIController
    {
        private IMainUIController _mainController;
        public IServiceLocator CurrentServiceLocator { get; set; }

        public ListenerUIController()
        {
            LoadModules(ServiceLocator.Instance);
        }

        /// <summary>
        /// Constructor for ListenerUIController 
        /// </summary>
        public ListenerUIController(IServiceLocator serviceLocator)
        {
            // A null locator leaves both the locator and the main controller unset, so only the
            // null-guarded properties stay usable.
            if (serviceLocator != null)
            {
                CurrentServiceLocator = serviceLocator;
                _mainController = serviceLocator.GetService<IMainUIController>();
            }
        }

        public Thickness Margin
        {
            get
            {
                // Zero thickness is returned when there is no controller or it has no display
                // settings.
                var margin = new Thickness(0, 0, 0, 0);

                if (_mainController != null && _mainController.DisplaySettings != null)
                {
                    margin = _mainController.DisplaySettings.Margin;
                }

                return margin;
            }
            set
            {
                LogHelper.Log("ListenerUIController setMargin " + value);
                if (_mainController != null)
                {
                    // Replaces the settings object with a new one built from the margin, rather
                    // than editing the existing one.
                    _mainController.DisplaySettings = new DisplayInfo(value);
                }
            }
        }

        public bool CaptureInputToFile
        {
            get { return ((_mainController != null) && (_mainController.CaptureInputToFile)); }
            set
            {
                if (_mainController != null)
                {
                    _mainController.CaptureInputToFile = value;
                }
            }
        }

        public String InputFileName
        {
            get
            {
                if (_mainController != null)
                {
                    return _mainController.InputFileName;
                }
                return null;
            }
            set
            {
                if (_mainController != null)
                {
                    _mainController.InputFileName = value;
                }
            }
        }
        public void SetWindowKeyDown(bool down)
        {
            _mainController.WindowsKeyDown(down);
        }

        public void HideUI()
        {
            // Does nothing when the UI is already ListeningOnly or Minimized; from any other state
            // it moves to ListeningOnly and waits on GoToState's result.
            if ((_mainController.CurrentUIState != MainUIState.ListeningOnly) && (_mainController.CurrentUIState != MainUIState.Minimized))
            {
                LogHelper.Log("Hiding the UI");
                _mainController.GoToState(MainUIState.ListeningOnly).Wait();
            }
        }

        public void BringUIForward()
        {
            LogHelper.Log("Listener UI transition: Bring UI Forward");

            _mainController.BringUIForward();
        }

        public void CloseUI()
        {
            LogHelper.Log("Listener UI transition: Close UI");

            _mainController.GoToState(MainUIState.None).Wait();
        }


        /// <summary>
        /// Registration must come before GetService so the lookup can resolve MainUIController; the
        /// resolved controller is then given the same locator.
        /// </summary>
        private void LoadModules(IServiceLocator servicelocator)
        {
            CurrentServiceLocator = servicelocator;
            servicelocator.Register<IMainUIController, MainUIController>();
            _mainController = servicelocator.GetService<IMainUIController>();
            _mainController.ServiceLocator = servicelocator;
        }
    }
}
