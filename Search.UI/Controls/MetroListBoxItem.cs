/*
 * Gives each list item a MetroPressBehavior that is attached while the item is loaded and detached
 * on unload, and sets its own type as the default style key; MetroListBox creates these as its
 * item containers.
 */
using System.Windows;
using System.Windows.Controls;
using Search.UI.Common;

namespace Search.UI.Controls
{
    public class MetroListBoxItem: ListBoxItem
    {
        private readonly MetroPressBehavior _pressBehavior;

        public MetroListBoxItem()
        {
            _pressBehavior = new MetroPressBehavior();

            Loaded += MetroListBoxItem_Loaded;
            Unloaded += MetroListBoxItem_Unloaded;

            DefaultStyleKey = typeof(MetroListBoxItem);
        }

        private void MetroListBoxItem_Loaded(object sender, RoutedEventArgs e)
        {
            _pressBehavior.Attach(this);
        }

        private void MetroListBoxItem_Unloaded(object sender, RoutedEventArgs e)
        {
            _pressBehavior.Detach(this);
        }
    }
}
