/*
 * Adds a MetroPressBehavior to a Thumb, attaching it whenever the thumb is loaded and detaching it
 * when unloaded.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Search.UI.Common;

namespace Search.UI.Controls
{
    /// <summary>
    /// Defines a <see cref="Thumb"/> control with custom Metro behavior.
    /// </summary>
    public class MetroThumb:Thumb
    {
        private readonly MetroPressBehavior _pressBehavior;

        public MetroThumb()
        {
            // Created once and reused if the thumb is unloaded and then loaded again.
            _pressBehavior = new MetroPressBehavior();

            Loaded += MetroThumb_Loaded;
            Unloaded += MetroThumb_Unloaded;
        }

        private void MetroThumb_Loaded(object sender, RoutedEventArgs e)
        {
            _pressBehavior.Attach(this);
        }

        private void MetroThumb_Unloaded(object sender, RoutedEventArgs e)
        {
            _pressBehavior.Detach(this);
        }
    }
}
