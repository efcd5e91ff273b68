/*
 * Turns a list box into a tap-to-launch list that tracks press, move and release across mouse,
 * stylus and touch events. ItemSelected is raised with the input kind only when the release finds
 * the same selected item the press recorded and the pointer has not moved. Press handlers record
 * SelectedIndex and position, and move handlers cancel by resetting them. Every release goes
 * through LaunchSearchResult, which then clears the selection so the same item can be tapped
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Search.Toolkit.BaseClasses;
using Search.Toolkit.Metrics;

namespace Search.UI.Controls
{
    /// <summary>
    /// Defines a <see cref="ListBox"/> control with custom Metro behavior.
    /// </summary>
    public class MetroListBox : ListBox 
    {
        /// <summary>
        /// Position at press; a later move to any different point, even by a fraction of a unit,
        /// cancels the tap.
        /// </summary>
        private Point _initialPoint;
        /// <summary>
        /// Index recorded for the pending tap, or -1 when none is pending or it was cancelled.
        /// </summary>
        private int _previousSelectedIndex = -1;
        /// <summary>
        /// True between TouchDown and TouchUp; MouseUp uses it to label the release as touch.
        /// </summary>
        private bool _touchDown;

        /// <summary>
        /// Occurs when an item in the MetroListBoxItem is selected.
        /// </summary>
        public event EventHandler<EventArgs<ActionInputType>> ItemSelected;

        public MetroListBox()
        {
            DefaultStyleKey = typeof(MetroListBox);

            SelectionChanged += MetroListBox_SelectionChanged;

            PreviewStylusDown += MetroListBox_StylusDown;
            PreviewStylusMove += MetroListBox_StylusMove;
            PreviewStylusUp += MetroListBox_StylusUp;

            PreviewMouseDown += MetroListBox_MouseDown;
            PreviewMouseMove += MetroListBox_MouseMove;
            PreviewMouseUp += MetroListBox_MouseUp;

            PreviewTouchDown += MetroListBox_TouchDown;
            PreviewTouchUp += MetroListBox_TouchUp;
        }

        /// <summary>
        /// Overrides the <see cref="ItemsControl.GetContainerForItemOverride"/> method to create a
        /// <see cref="MetroListBoxItem"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="DependencyObject"/> that will contain a <see cref="MetroListBoxItem"/>.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MetroListBoxItem();
        }

        private void MetroListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;

            // Fills in the index only when none is recorded, so a press that selects a new item
            // still counts as a tap on that item even though SelectedIndex was -1 at press.
            if (listBox != null && _previousSelectedIndex == -1)
            {
                _previousSelectedIndex = listBox.SelectedIndex;
            }
        }

        private void MetroListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var listBox = sender as ListBox;

            if (listBox != null)
            {
                _previousSelectedIndex = listBox.SelectedIndex;

                _initialPoint = e.GetPosition(this);
            }
        }

        private void MetroListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a pending tap is cancelled; once the index is -1, further moves do nothing.
            if (_previousSelectedIndex >= 0 && e.GetPosition(this) != _initialPoint)
            {
                _previousSelectedIndex = -1;
                _initialPoint.X = 0;
                _initialPoint.Y = 0;
            }
        }

        private void MetroListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Labels the release Mouse when a mouse device is present, there is no stylus device
            // and no touch is down; otherwise Touch if a touch is down, else Keyboard.
            LaunchSearchResult(
                sender,
                e.MouseDevice != null && 
                e.StylusDevice == null && 
                !_touchDown ? 
                ActionInputType.Mouse : 
                _touchDown ? 
                ActionInputType.Touch : 
                ActionInputType.Keyboard);
        }

        private void MetroListBox_StylusDown(object sender, StylusDownEventArgs e)
        {
            var listBox = sender as ListBox;

            if (listBox != null)
            {
                _previousSelectedIndex = listBox.SelectedIndex;

                _initialPoint = e.GetPosition(this);
            }
        }

        private void MetroListBox_StylusMove(object sender, StylusEventArgs e)
        {
            if (_previousSelectedIndex >= 0 && e.GetPosition(this) != _initialPoint)
            {
                _previousSelectedIndex = -1;
                _initialPoint.X = 0;
                _initialPoint.Y = 0;
            }
        }

        private void MetroListBox_StylusUp(object sender, StylusEventArgs e)
        {
            LaunchSearchResult(
                sender,
                e.StylusDevice != null && !_touchDown ? 
                ActionInputType.Keyboard :
                ActionInputType.Touch);
        }

        private void MetroListBox_TouchDown(object sender, TouchEventArgs e)
        {
            var listBox = sender as ListBox;

            if (listBox != null)
            {
                _previousSelectedIndex = listBox.SelectedIndex;
            }

            _touchDown = true;
        }

        private void MetroListBox_TouchUp(object sender, TouchEventArgs e)
        {
            LaunchSearchResult(sender, ActionInputType.Touch);

            _touchDown = false;
        }

        private void LaunchSearchResult(object sender, ActionInputType method)
        {
            var listBox = sender as ListBox;

            if (listBox == null)
            {
                return;
            }

            if (ItemSelected != null && listBox.SelectedIndex >= 0 && _previousSelectedIndex == listBox.SelectedIndex)
            {
                ItemSelected(sender, new EventArgs<ActionInputType>(method));
            }

            // The reset runs whether or not the event fired; because SelectedIndex becomes -1, a
            // second release event for the same press finds no selection and raises nothing.
            _previousSelectedIndex = -1;
            listBox.SelectedIndex = -1;
            _initialPoint.X = 0;
            _initialPoint.Y = 0;
        }
    }
}
