/*
 * Shows or hides a loading spinner in response to the IsSpinnerVisible dependency property. On
 * load, LayoutViewbox enters the Loading visual state. After that, each change to the property on
 * a loaded control moves the viewbox to FadeIn or FadeOut and starts or stops LoadingStoryboard.
 * Changes made before the control is loaded alter neither the visual state nor the animation.
 */
using System.Windows;
using System.Windows.Controls;
using Search.Toolkit.Logger;

namespace Search.UI.Controls
{
    public partial class SpinnerUserControl : UserControl
    {
        #region Constructor

        public SpinnerUserControl()
        {
            InitializeComponent();

            Loaded += SpinnerUserControl_Loaded;
        }

        #endregion

        #region Private variables
        
        /// <summary>
        /// Static, so one flag is shared by every spinner instance; because it starts false, the
        /// first hide on any loaded spinner skips stopping the storyboard and only sets the flag,
        /// and later hides stop it.
        /// </summary>
        private static bool _spinnerLoaded = false;

        #endregion


        #region Public properties

        public bool IsSpinnerVisible
        {
            get
            {
                return (bool)GetValue(IsSpinnerVisibleProperty);
            }

            set
            {
                SetValue(IsSpinnerVisibleProperty, value);
            }
        }

        #endregion

        #region Dependency properties
        
        /// <summary>
        /// Defaults to false; OnSpinnerVisibleChanged runs only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsSpinnerVisibleProperty =
            DependencyProperty.Register(
                "IsSpinnerVisible",
                typeof(bool),
                typeof(SpinnerUserControl),
                new PropertyMetadata(false, OnSpinnerVisibleChanged));
       
        #endregion

        #region Dependency properties static methods
        
        private static void OnSpinnerVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spinner = d as SpinnerUserControl;
            var value = (bool)e.NewValue;
            
            if (spinner != null && spinner.IsLoaded)
            {
                // Showing begins the storyboard as controllable (the true argument) so Stop can
                // later halt it, then returns before the shared flag is touched.
                VisualStateManager.GoToElementState(spinner.LayoutViewbox, value ? "FadeIn" : "FadeOut", true);

                if (value == true)
                {
                    LogHelper.Log("Starting spinner animation");

                    spinner.LoadingStoryboard.Begin(spinner, true);
                    return;
                }
                else if(_spinnerLoaded == true)
                {
                    LogHelper.Log("Stopping spinner animation");

                    spinner.LoadingStoryboard.Stop(spinner);
                }
                _spinnerLoaded = true;
            }
        }

        #endregion

        #region Event Handlers
        
        private void SpinnerUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToElementState(
                LayoutViewbox,
                "Loading",
                true);
        }

        #endregion
    }
}
