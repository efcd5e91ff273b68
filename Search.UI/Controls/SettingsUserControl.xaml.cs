using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Search.Toolkit;
using Search.Toolkit.Logger;
using Search.Toolkit.Metrics;
using Search.Settings;

namespace Search.UI.Controls
{
    /// <summary>
    /// Interaction logic for SettingsUserControl.xaml
    /// </summary>
    public partial class SettingsUserControl
    {
        private bool _bVisible ;

        public SettingsUserControl()
        {
            InitializeComponent();
            LoadValuesForSettings();
            // Set after LoadValuesForSettings and before the On/Off lookups, which depend on this
            // namespace.
            ResourceHelper.SetNamespace("Search.UI");
            OnTextValue = ResourceHelper.GetString("On");
            OffTextValue = ResourceHelper.GetString("Off");
            // The control is its own binding source, so XAML can bind to OnTextValue and
            // OffTextValue.
            DataContext = this;

            // Product name and version come from the running executable's file version info, not
            // from this assembly.
            var currentVersionInfo = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo;
            AppName.Text = currentVersionInfo.ProductName;
            AboutVersion.Text = "Version " + currentVersionInfo.FileVersion;
        }

        public string OnTextValue { get; set; }

        public string OffTextValue { get; set; }
        
        // Shows the parent Stackpanel where our settings control is hidden
        public void ShowControl()
        {
            LogHelper.Log(">> ShowControl()");

            // Only the Show state sets Visible. Going to Normal drops that animation and the panel
            // falls back to Collapsed.
            VisualStateManager.GoToElementState(ParentPanel,"Show",true);
            // Reloads the stored timeout so the slider matches settings changed while the panel
            // was hidden.
            LoadValuesForSettings();
            _bVisible = true;

            LogHelper.Log("<< ShowControl()");
        }

        // Hides the parent Stackpanel where our settings control is placed
        public void HideControl()
        {
            LogHelper.Log(">> HideControl()");

            VisualStateManager.GoToElementState(ParentPanel,"Normal",true);
            _bVisible = false;

            LogHelper.Log("<< HideControl()");
        }

        /// <summary>
        /// Tracks only Show/Hide calls, not the panel's actual Visibility.
        /// </summary>
        public bool IsPanelVisible()
        {
            return _bVisible;
        }

        public void LoadValuesForSettings()
        {
            // The value is set before the handler is attached, so on the first load it writes
            // nothing back and sends no report. On later loads the handler is already attached and
            // fires again on any change.
            WatermarkTimeout.Value = SettingsHelper.WatermarkTimeout();
            // Removing before adding keeps exactly one handler attached however often this runs,
            // since ShowControl calls it again.
            WatermarkTimeout.ValueChanged -= Slider_ValueChanged;
            WatermarkTimeout.ValueChanged += Slider_ValueChanged;
            LogHelper.Log("WatermarkTimeout.Value: " + WatermarkTimeout.Value);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LogHelper.Log(">> Slider_ValueChanged()");

            var slider = sender as Slider;
            if (null != slider)
            {
                // The slider value is truncated to int before it is saved and reported, so 4.9 is
                // stored as 4.
                SettingsHelper.WatermarkTimeout((int)slider.Value);

                new SettingChangeWritingSpeedReport()
                {
                    NewWritingSpeed = (int)slider.Value
                }.Commit();
            }

            LogHelper.Log("<< Slider_ValueChanged()");
        }


        private void SettingsUserControl_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            LogHelper.Log(">> SettingsUserControl_OnMouseDown()");

            LogHelper.Log("sender: " + sender);

            // Prevent a MouseDown event to be fire it will propagate and cause
            // the parent window to minimize fullscreen
            e.Handled = true;

            LogHelper.Log("<< SettingsUserControl_OnMouseDown()");
        }

        private void SettingsUserControl_OnTouchDown(object sender, TouchEventArgs e)
        {
            LogHelper.Log(">> SettingsUserControl_OnTouchDown()");

            LogHelper.Log("sender: " + sender);

            // Prevent a MouseDown event to be fire it will propagate and cause
            // the parent window to minimize fullscreen
            e.Handled = true;

            LogHelper.Log("<< SettingsUserControl_OnTouchDown()");
        }

        private void SettingsUserControl_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            LogHelper.Log(">> SettingsUserControl_OnStylusDown()");

            LogHelper.Log("sender: " + sender);

            // Prevent a MouseDown event to be fire it will propagate and cause
            // the parent window to minimize fullscreen
            e.Handled = true;

            LogHelper.Log("<< SettingsUserControl_OnStylusDown()");
        }
    }
}
