/*
 * Drives an element's visual states from mouse, stylus and touch input, moving it through
 * VisualStateManager to PointerOver, PointerPressed, Normal or Disabled. While attached, each
 * input event goes to one of three state steps: hover, press or release. A shared counter of
 * pending presses keeps the pressed look until each counted press is matched by a release or
 * leave. Changes to IsEnabled switch straight to Normal or Disabled. Attach must run before any
 * event arrives, because every handler reads the attached element.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Search.UI.Common
{
    /// <summary>
    /// Holds at most one element at a time. Handlers are subscribed only between Attach and Detach,
    /// so they can rely on the attached element being set.
    /// </summary>
    public class MetroPressBehavior
    {
        FrameworkElement _attached;

        /// <summary>
        /// Number of down events not yet matched by an up or leave event. It is reset to zero by
        /// Attach and Detach.
        /// </summary>
        private int _pointerDownCount = 0;

        /// <summary>
        /// Attaches the current behavior to the specified element.
        /// </summary>
        /// <param name="control">The element to attach the behavior to.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="control"/> argument is <c>null</c>.</exception>
        public void Attach(FrameworkElement control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // Re-attaching moves the behavior: the previous element is unhooked first, so two
            // elements never share one set of handlers and one counter.
            if (_attached != null)
                Detach(_attached);

            // Down and up use the tunnelling Preview events, which are raised even when a child
            // later marks the bubbling event handled.
            control.PreviewTouchDown += MetroButton_TouchDown;
            control.PreviewTouchUp += MetroButton_TouchUp;
            control.TouchLeave += MetroButton_TouchLeave;

            control.StylusEnter += MetroButton_StylusEnter;
            control.PreviewStylusDown += MetroButton_StylusDown;
            control.PreviewStylusInRange += MetroButton_StylusInRange;
            control.PreviewStylusUp += MetroButton_StylusUp;
            control.PreviewStylusOutOfRange += MetroButton_StylusOutOfRange;
            control.StylusLeave += MetroButton_StylusLeave;

            control.MouseEnter += MetroButton_MouseEnter;
            control.PreviewMouseDown += MetroButton_MouseDown;
            control.PreviewMouseUp += MetroButton_MouseUp;
            control.MouseLeave += MetroButton_MouseLeave;

            control.IsEnabledChanged += MetroButton_IsEnabledChanged;
            _pointerDownCount = 0;
            _attached = control;
        }

        /// <summary>
        /// Detach the current behavior from the specified <paramref name="control"/> object.
        /// </summary>
        /// <param name="control">The element to detach the behavior from.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="control"/> argument is <c>null</c>.</exception>
        /// <exception cref="InvalidOperationException">The current behavior is not attached to the specified <paramref name="control"/> object.</exception>
        public void Detach(FrameworkElement control)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            // Only the element currently attached can be detached, since no other element has
            // these handlers subscribed.
            if (_attached == null || !_attached.Equals(control))
                throw new InvalidOperationException();

            control.PreviewTouchDown -= MetroButton_TouchDown;
            control.PreviewTouchUp -= MetroButton_TouchUp;
            control.TouchLeave -= MetroButton_TouchLeave;

            control.StylusEnter -= MetroButton_StylusEnter;
            control.PreviewStylusDown -= MetroButton_StylusDown;
            control.PreviewStylusInRange -= MetroButton_StylusInRange;
            control.PreviewStylusUp -= MetroButton_StylusUp;
            control.PreviewStylusOutOfRange -= MetroButton_StylusOutOfRange;
            control.StylusLeave -= MetroButton_StylusLeave;

            control.MouseEnter -= MetroButton_MouseEnter;
            control.PreviewMouseDown -= MetroButton_MouseDown;
            control.PreviewMouseUp -= MetroButton_MouseUp;
            control.MouseLeave -= MetroButton_MouseLeave;

            control.IsEnabledChanged -= MetroButton_IsEnabledChanged;

            _pointerDownCount = 0;
            _attached = null;
        }

        public bool IsAttached()
        {
            return (_attached != null);
        }
        #region StatesManagement
        private void PointerOver()
        {
            // Hover never changes the press counter. A disabled element is shown as Disabled
            // instead.
            if (!_attached.IsEnabled)
            {
                VisualStateManager.GoToState(_attached, "Disabled", true);
            }
            else
            {
                VisualStateManager.GoToState(_attached, "PointerOver", true);
            }
        }
        private void PointerDown()
        {
            // Presses on a disabled element are not counted.
            if (!_attached.IsEnabled)
            {
                VisualStateManager.GoToState(_attached, "Disabled", true);
                return;
            }

            _pointerDownCount++;
            VisualStateManager.GoToState(_attached, "PointerPressed", true);
        }
        private void PointerUp()
        {
            if (!_attached.IsEnabled)
            {
                VisualStateManager.GoToState(_attached, "Disabled", true);
                // While disabled, the count is left as it is.
                return;
            }

            // Mouse, stylus and touch downs all feed this one counter. With two presses counted,
            // the first release leaves 1 and PointerPressed stays; only the second release returns
            // the element to Normal.
            _pointerDownCount--;

            // Leave events also land here without a prior press and take the count to -1. The
            // clamp puts it back to 0, so the element still shows Normal.
            if (_pointerDownCount <= 0)
            {
                _pointerDownCount = 0;
                VisualStateManager.GoToState(_attached, "Normal", true);
            }
        }
        #endregion
        #region UIEventHandlers
        private void MetroButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The chosen state ignores the press count, so re-enabling always shows Normal, even
            // during a press.
            if ((bool)e.NewValue)
            {
                VisualStateManager.GoToState(_attached, "Normal", true);
            }
            else
            {
                VisualStateManager.GoToState(_attached, "Disabled", true);
            }
        }

        private void MetroButton_MouseEnter(object sender, EventArgs e)
        {
            PointerOver();
        }
        private void MetroButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PointerDown();
        }
        private void MetroButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            PointerUp();
        }
        /// <summary>
        /// Leaving the element counts as a release, so a press dragged off the element does not
        /// keep the pressed look.
        /// </summary>
        private void MetroButton_MouseLeave(object sender, MouseEventArgs e)
        {
            PointerUp();
        }

        private void MetroButton_StylusEnter(object sender, StylusEventArgs e)
        {
            PointerOver();
        }
        private void MetroButton_StylusInRange(object sender, StylusEventArgs e)
        {
            PointerOver();
        }
        private void MetroButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            PointerDown();
        }
        private void MetroButton_StylusUp(object sender, StylusEventArgs e)
        {
            PointerUp();
        }
        /// <summary>
        /// A stylus lifted out of range is treated like a release.
        /// </summary>
        private void MetroButton_StylusOutOfRange(object sender, StylusEventArgs e)
        {
            PointerUp();
        }
        private void MetroButton_StylusLeave(object sender, StylusEventArgs e)
        {
            PointerUp();
        }

        private void MetroButton_TouchDown(object sender, TouchEventArgs e)
        {
            PointerDown();
        }
        private void MetroButton_TouchUp(object sender, TouchEventArgs e)
        {
            PointerUp();
        }
        private void MetroButton_TouchLeave(object sender, TouchEventArgs e)
        {
            PointerUp();
        }
        #endregion
    }
}
