namespace Search.UI
{
    using System.Windows.Input;

    using Search.UI.Common;
    using Search.UI.Views;

    /// <summary>
    /// Passes the keys pressed in the main window to the controller: the Windows key's state, and
    /// every other key as a request to focus the query box, so typing lands there.
    /// </summary>
    public class KeyboardListener
    {
        private readonly MainView _mainView;
        private readonly IMainUIController _controller;

        public KeyboardListener(MainView mainView, IMainUIController controller)
        {
            _mainView = mainView;
            _controller = controller;
        }

        public void StartListening()
        {
            // Preview events are seen before the focused control handles the key, so the focus is
            // in the query box when the key's text arrives.
            _mainView.PreviewKeyDown += MainView_PreviewKeyDown;
            _mainView.PreviewKeyUp += MainView_PreviewKeyUp;
        }

        private void MainView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin)
            {
                _controller.WindowsKeyDown(true);
            }
            else
            {
                _controller.SetFocus(FocusType.InSearchKeywordTextBox, e);
            }
        }

        private void MainView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin)
            {
                _controller.WindowsKeyDown(false);
            }
        }
    }
}
