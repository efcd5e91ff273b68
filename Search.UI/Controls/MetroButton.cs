/*
 * Adds a MetroPressBehavior to a standard Button, attaching it on Loaded and detaching it on
 * Unloaded, so the behavior is active only while the button is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Search.UI.Common;

namespace Search.UI.Controls
{
    /// <summary>
    /// Defines a <see cref="Button"/> control with custom Metro animation behavior.
    /// </summary>
    public class MetroButton : Button
    {
        private readonly MetroPressBehavior _pressBehavior;

        public MetroButton()
        {
            // One instance per button, reused if the button is loaded again after an unload.
            _pressBehavior = new MetroPressBehavior();

            Loaded += MetroButton_Loaded;
            Unloaded += MetroButton_Unloaded;
        }

        private void MetroButton_Loaded(object sender, RoutedEventArgs e)
        {
            _pressBehavior.Attach(this);
        }

        private void MetroButton_Unloaded(object sender, RoutedEventArgs e)
        {
            _pressBehavior.Detach(this);
        }
    }
}
