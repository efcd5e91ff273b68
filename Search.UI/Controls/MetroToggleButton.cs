/*
 * Adds a MetroPressBehavior to a ToggleButton, attached on each Loaded event and detached on each
 * Unloaded event, so the behavior is active only while the button is in a loaded tree.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Search.UI.Common;

namespace Search.UI.Controls
{
    /// <summary>
    /// Defines a <see cref="ToggleButton"/> control with a custom Metro animation behavior.
    /// </summary>
    public class MetroToggleButton : ToggleButton
    {
        private readonly MetroPressBehavior _pressBehavior;

        public MetroToggleButton()
        {
            // Created once per button and reused across load cycles.
            _pressBehavior = new MetroPressBehavior();

            Loaded += MetroToggleButton_Loaded;
            Unloaded += MetroToggleButton_Unloaded;
        }

        private void MetroToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            _pressBehavior.Attach(this);
        }

        private void MetroToggleButton_Unloaded(object sender, RoutedEventArgs e)
        {
            _pressBehavior.Detach(this);
        }
    }
}
