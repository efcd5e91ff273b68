using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Search.Toolkit.Logger;
using Search.Toolkit.Metrics;
using Search.UI.Controls;

namespace Search.UI.Common
{
    /// <summary>
    /// Provides the behavior for attaching the MainWindow.WritingPad (WritingPadUserControl)
    /// to the MainWindow input system.
    /// </summary>
    public class InkingBehavior
    {
        /// <summary>
        /// Used for _mouseID and _penID when no device owns the current stroke; any negative value
        /// means free.
        /// </summary>
        private const int InvalidTouchDevice = -1;
        /// <summary>
        /// Fixed id for the mouse, since the mouse has no device id; only its equality with
        /// _mouseID matters.
        /// </summary>
        private const int MouseDeviceID = 1000;
        /// <summary>
        /// Window in milliseconds after a first finger lands during which a second finger counts as
        /// a valid second touch.
        /// </summary>
        private const int MinTimeToDetectSecondFinger = 300;

        private readonly bool _scale;

        /// <summary>
        /// Ids of the fingers currently down. A non-empty list blocks mouse and pen strokes from
        /// starting.
        /// </summary>
        private readonly List<int> _touchID;
        /// <summary>
        /// Set when a second finger lands within MinTimeToDetectSecondFinger of the first. It ends
        /// an active pen stroke and is passed to EndStroke.
        /// </summary>
        private bool _gotValidSecondTouch;
        /// <summary>
        /// Written by ControlHitTestResult during a hit test and read back by
        /// IsPointOnButton.
        /// </summary>
        private bool _isControlFound;
        private FrameworkElement _listenerWindow;

        private int _mouseID;

        private int _penID;
        /// <summary>
        /// Factor applied by DpiTransform when _scale is true. At 1 the points pass through
        /// unchanged.
        /// </summary>
        private double _scaling = 1;
        private DateTime _lastOneFingerTouchTime = DateTime.Now;
        private WritingPadUserControl _writingPad;

        /// <summary>
        ///   Initializes a new instance of the <see cref="InkingBehavior" /> class.
        /// </summary>
        /// <param name="scale"> The scale. </param>
        public InkingBehavior(bool scale)
        {
            _scale = scale;
            _touchID = new List<int>();
        }

        /// <summary>
        ///   Gets or sets the input types.
        /// </summary>
        /// <value> The input types. </value>
        public SearchInputTypes InputTypes
        {
            // Combines the private flags into one flag set. For example, mouse and pen used gives
            // Mouse | Pen.
            get
            {
                var type = SearchInputTypes.None;

                if (IsMouseUsed)
                    type |= SearchInputTypes.Mouse;

                if (IsTouchUsed)
                    type |= SearchInputTypes.Touch;

                if (IsPenUsed)
                    type |= SearchInputTypes.Pen;

                if (IsKeyboardUsed)
                    type |= SearchInputTypes.Keyboard;

                return type;
            }
            // A value of None also pushes the cleared set to the writing pad. Any other value only
            // updates the flags here, and the pad learns of it on the next completed stroke.
            set
            {
                var type = value;
                if (type == SearchInputTypes.None)
                    ClearInputModesUsed();

                IsPenUsed = (type & SearchInputTypes.Pen) == SearchInputTypes.Pen;
                IsMouseUsed = (type & SearchInputTypes.Mouse) == SearchInputTypes.Mouse;
                IsTouchUsed = (type & SearchInputTypes.Touch) == SearchInputTypes.Touch;
                IsKeyboardUsed = (type & SearchInputTypes.Keyboard) == SearchInputTypes.Keyboard;
            }
        }

        private bool IsMouseUsed { get; set; }

        private bool IsTouchUsed { get; set; }

        private bool IsPenUsed { get; set; }

        private bool IsKeyboardUsed { get; set; }

        /// <summary>
        ///   Attaches the specified listener.
        /// </summary>
        /// <param name="listener"> The listener. </param>
        /// <param name="writingPad"> The writing pad. </param>
        public void Attach(FrameworkElement listener, WritingPadUserControl writingPad)
        {
            if (listener == null)
                throw new ArgumentNullException("listener");

            if (writingPad == null)
                throw new ArgumentNullException("writingPad");

            _listenerWindow = listener;
            _writingPad = writingPad;

            // Clears device ownership so a stroke begun under a previous attachment cannot be
            // continued or ended here.
            ResetTouchDevices();

            // Preview events are used so strokes are seen before child controls handle the input.
            // Every handler leaves e.Handled false so the children still get it.
            _listenerWindow.PreviewMouseDown += WritingPadUserControl_MouseDown;
            _listenerWindow.PreviewMouseMove += WritingPadUserControl_MouseMove;
            _listenerWindow.PreviewMouseUp += WritingPadUserControl_MouseUp;
            _listenerWindow.MouseLeave += WritingPadUserControl_MouseLeave;
            _listenerWindow.PreviewStylusDown += WritingPadUserControl_StylusDown;
            _listenerWindow.PreviewStylusMove += WritingPadUserControl_StylusMove;
            _listenerWindow.PreviewStylusUp += WritingPadUserControl_StylusUp;
            _listenerWindow.StylusLeave += WritingPadUserControl_StylusLeave;
            _listenerWindow.PreviewTouchDown += WritingPadUserControl_TouchDown;
            _listenerWindow.PreviewTouchUp += WritingPadUserControl_TouchUp;
            _listenerWindow.TouchLeave += WritingPadUserControl_TouchLeave;
        }

        /// <summary>
        ///   Detaches this instance.
        /// </summary>
        public void Detach()
        {
            if (_listenerWindow == null)
                return;

            _listenerWindow.PreviewMouseDown -= WritingPadUserControl_MouseDown;
            _listenerWindow.PreviewMouseMove -= WritingPadUserControl_MouseMove;
            _listenerWindow.PreviewMouseUp -= WritingPadUserControl_MouseUp;
            _listenerWindow.MouseLeave -= WritingPadUserControl_MouseLeave;
            _listenerWindow.PreviewStylusDown -= WritingPadUserControl_StylusDown;
            _listenerWindow.PreviewStylusMove -= WritingPadUserControl_StylusMove;
            _listenerWindow.PreviewStylusUp -= WritingPadUserControl_StylusUp;
            _listenerWindow.StylusLeave -= WritingPadUserControl_StylusLeave;
            _listenerWindow.PreviewTouchDown -= WritingPadUserControl_TouchDown;
            _listenerWindow.PreviewTouchUp -= WritingPadUserControl_TouchUp;
            _listenerWindow.TouchLeave -= WritingPadUserControl_TouchLeave;

            ResetTouchDevices();

            _writingPad = null;
            _listenerWindow = null;
        }

        /// <summary>
        ///   Determines whether the specified listener is attached.
        /// </summary>
        /// <param name="listener"> The listener. </param>
        /// <param name="writingPad"> The writing pad. </param>
        /// <returns>
        ///   <c>true</c> if the specified listener is attached; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAttached(FrameworkElement listener, WritingPadUserControl writingPad)
        {
            // Both the element and the pad must match. The same listener paired with a different
            // pad counts as not attached.
            return Equals(_writingPad, writingPad) && Equals(_listenerWindow, listener);
        }

        /// <summary>
        ///   Resets the touch devices.
        /// </summary>
        public void ResetTouchDevices()
        {
            // Marks mouse, pen and all fingers as not owning a stroke.
            _mouseID = InvalidTouchDevice;
            _penID = InvalidTouchDevice;
            _touchID.Clear();
        }

        private void ClearInputModesUsed()
        {
            IsMouseUsed = false;
            IsTouchUsed = false;
            IsPenUsed = false;
            IsKeyboardUsed = false;

            // Keeps the pad's reported input types in step with the cleared flags whenever a pad
            // is attached.
            if (_writingPad != null)
                _writingPad.InputTypes = InputTypes;
        }

        #region Pen/Mouse/Touch event handlers and utility methods for WritingPadUserControl

        /// <summary>
        ///   Handles the MouseDown event of the WritingPadUserControl control.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data. </param>
        private void WritingPadUserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse event raised for a stylus or touch has a StylusDevice, so it is ignored
            // here. Mouse strokes also wait until no finger is down.
            if (e.StylusDevice == null && _touchID.Count <= 0)
            {
                // A stroke starts only when no enabled, visible MetroButton or MetroToggleButton
                // lies under the point. Over a button, any running mouse stroke is ended instead
                // so the button gets the input.
                if (!IsPointOnButton(e.GetPosition(_listenerWindow)))
                {
                    _writingPad.BeginStroke(DpiTransform(e.GetPosition(_listenerWindow)));
                    _mouseID = MouseDeviceID;
                }
                else
                    WritingPadUserControl_MouseUp(sender, e);
            }

            e.Handled = false;
        }

        /// <summary>
        ///   Writings the pad user control_ mouse move.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The <see cref="System.Windows.Input.MouseEventArgs" /> instance containing the event data. </param>
        private void WritingPadUserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Points are added only while the mouse owns the stroke and the left button is held.
            // Moves with the button up add nothing.
            if (_mouseID == MouseDeviceID && _writingPad != null && _listenerWindow != null && e.LeftButton == MouseButtonState.Pressed)
            {
                _writingPad.FillStroke(DpiTransform(e.GetPosition(_listenerWindow)));
            }

            e.Handled = false;
        }

        /// <summary>
        ///   Handles the MouseUp event of the WritingPadUserControl control.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data. </param>
        private void WritingPadUserControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (_mouseID == MouseDeviceID && _writingPad != null && _listenerWindow != null)
            {
                // Any NullReferenceException from the pad while ending the stroke is swallowed. In
                // that case the mouse still gives up the stroke.
                try {
                    var pt = DpiTransform(e.GetPosition(_listenerWindow));
                    _writingPad.FillStroke(pt);
                    _writingPad.EndStroke(pt, false);
                    _mouseID = InvalidTouchDevice;
                }
                catch (NullReferenceException) {
                    _mouseID = InvalidTouchDevice;
                }

                // Mouse use is recorded only for real mouse input, not for mouse events raised by
                // stylus or touch.
                if (e.MouseDevice != null && e.StylusDevice == null && _touchID.Count == 0)
                {
                    IsMouseUsed = true;
                    _writingPad.InputTypes = InputTypes;
                    LogHelper.Log("### IsMouseUsed Used");
                }
            }

            e.Handled = false;
        }

        /// <summary>
        ///   Handles the MouseLeave event of the WritingPadUserControl control.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The <see cref="System.Windows.Input.MouseEventArgs" /> instance containing the event data. </param>
        private void WritingPadUserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the listener ends the mouse stroke at the exit point so it is not left open.
            WritingPadUserControl_MouseUp(sender, e);
        }

        /// <summary>
        ///   Handles the StylusDown event of the WritingPadUserControl control.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The <see cref="System.Windows.Input.StylusDownEventArgs" /> instance containing the event data. </param>
        private void WritingPadUserControl_StylusDown(object sender, StylusDownEventArgs e)
        {
            // A pen stroke starts only when no finger is down and neither the mouse nor another
            // stylus owns a stroke.
            if (_touchID.Count <= 0 && _mouseID < 0 && _penID < 0)
            {
                if (!IsPointOnButton(e.GetPosition(_listenerWindow)))
                {
                    _writingPad.BeginStroke(DpiTransform(e.GetPosition(_listenerWindow)));
                    // The stylus id is kept so that only moves and lifts from this same device
                    // extend or end the stroke. A second touch seen before this stroke is spent.
                    _penID = e.StylusDevice.Id;
                    _gotValidSecondTouch = false;
                }
                else
                    WritingPadUserControl_StylusUp(sender, e);
            }

            e.Handled = false;
        }

        /// <summary>
        ///   Writings the pad user control_ stylus move.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The <see cref="System.Windows.Input.StylusEventArgs" /> instance containing the event data. </param>
        private void WritingPadUserControl_StylusMove(object sender, StylusEventArgs e)
        {
            if (_penID == e.StylusDevice.Id && _writingPad != null && _listenerWindow != null)
            {
                // Once a valid second finger is seen, the stroke is ended rather than extended.
                if (_gotValidSecondTouch)
                {
                    WritingPadUserControl_StylusUp(sender, e);
                }
                else
                {
                    _writingPad.FillStroke(DpiTransform(e.GetPosition(_listenerWindow)));
                }
            }

            e.Handled = false;
        }

        /// <summary>
        ///   Handles the StylusUp event of the WritingPadUserControl control.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The <see cref="System.Windows.Input.StylusEventArgs" /> instance containing the event data. </param>
        private void WritingPadUserControl_StylusUp(object sender, StylusEventArgs e)
        {
            if (_penID == e.StylusDevice.Id && _writingPad != null && _listenerWindow != null)
            {
                var pt = DpiTransform(e.GetPosition(_listenerWindow));
                _writingPad.FillStroke(pt);
                // The second-touch flag tells the pad whether a second finger arrived during this
                // stroke.
                _writingPad.EndStroke(pt, _gotValidSecondTouch);
                _penID = InvalidTouchDevice;

                if (e.StylusDevice != null)
                {
                    // A stylus stroke that ends while fingers are down is counted as touch input.
                    // With no fingers down it is counted as pen input.
                    if (_touchID.Count == 0)
                    {
                        IsPenUsed = true;
                        LogHelper.Log("### IsPenUsed");
                    }
                    else
                    {
                        IsTouchUsed = true;
                        LogHelper.Log("### IsTouchUsed");
                    }
                    _writingPad.InputTypes = InputTypes;
                }
            }

            e.Handled = false;
        }

        /// <summary>
        ///   Handles the StylusLeave event of the WritingPadUserControl control.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The <see cref="System.Windows.Input.StylusEventArgs" /> instance containing the event data. </param>
        private void WritingPadUserControl_StylusLeave(object sender, StylusEventArgs e)
        {
            // Ends the stroke at the exit point, like StylusUp, but records no input type.
            if (_penID == e.StylusDevice.Id && _writingPad != null && _listenerWindow != null)
            {
                var pt = DpiTransform(e.GetPosition(_listenerWindow));
                _writingPad.FillStroke(pt);
                _writingPad.EndStroke(pt, _gotValidSecondTouch);
                _penID = InvalidTouchDevice;
            }

            e.Handled = false;
        }

        private void WritingPadUserControl_TouchDown(object sender, TouchEventArgs e)
        {
            var id = e.TouchDevice.Id;

            // Ids are kept unique so the count equals the number of distinct fingers down.
            if (!_touchID.Contains(id))
                _touchID.Add(id);

            if (_touchID.Count > 1)
            {
                // For example, a first finger at 0 ms and a second at 250 ms sets the flag. A
                // second at 400 ms leaves it false, as the first finger reset it.
                if (DateTime.Now.Subtract(_lastOneFingerTouchTime).TotalMilliseconds < MinTimeToDetectSecondFinger)
                    _gotValidSecondTouch = true;
            }
            else
            {
                // A lone finger restarts the timing window and clears any earlier second-touch
                // state.
                _lastOneFingerTouchTime = DateTime.Now;
                _gotValidSecondTouch = false;
            }

            e.Handled = false;
        }

        private void WritingPadUserControl_TouchUp(object sender, TouchEventArgs e)
        {
            // Only the first matching id is removed. The break also stops the loop before the list
            // changes under the enumerator.
            foreach (var index in _touchID.Where(index => index == e.TouchDevice.Id))
            {
                _touchID.Remove(index);
                break;
            }

            e.Handled = false;
        }

        private void WritingPadUserControl_TouchLeave(object sender, TouchEventArgs e)
        {
            // A finger leaving the listener is treated as lifted, so it no longer blocks mouse and
            // pen strokes.
            WritingPadUserControl_TouchUp(sender, e);
        }

        private Point DpiTransform(Point pt)
        {
            // With _scaling 1.5, the point (100, 40) becomes (150, 60). Point is a struct, so the
            // caller's value is not changed.
            if (_scale)
            {
                pt.X = pt.X*_scaling;
                pt.Y = pt.Y*_scaling;
            }

            return pt;
        }

        /// <summary>
        ///   The WritingPadUserControl stops reading inking data when X button for clear or Search button are clicked.
        ///   We need to check if the mouse is on buttons. If we don't do that, some touch device would not go to buttons
        ///   since one of the pointer device is already captured by the palm ui control.
        /// </summary>
        /// <param name="pt"> </param>
        /// <returns> </returns>
        private bool IsPointOnButton(Point pt)
        {
            // Returns true when a button is under the point. Pointer-down handlers use this to
            // avoid starting a stroke there.
            _isControlFound = false;
            //hit test only for button controls
            VisualTreeHelper.HitTest(_listenerWindow, null, ControlHitTestResult, new PointHitTestParameters(pt));
            return _isControlFound;
        }

        //normal hit test will return the parent
        private HitTestResultBehavior ControlHitTestResult(HitTestResult result)
        {
            if (result != null)
            {
                var hitVisual = result.VisualHit as FrameworkElement;
                // Only visible, enabled, hit-testable, non-transparent parts of a MetroButton or
                // MetroToggleButton template count. Each hit is checked through TemplatedParent
                // because a plain hit returns the inner template element.
                if (hitVisual != null && hitVisual.IsEnabled && hitVisual.IsHitTestVisible && hitVisual.Visibility == Visibility.Visible && hitVisual.Opacity > 0 
                    && hitVisual.TemplatedParent != null && (hitVisual.TemplatedParent.GetType() == typeof(MetroButton) || hitVisual.TemplatedParent.GetType() == typeof(MetroToggleButton)))
                {
                    _isControlFound = true;
                    // The first qualifying button ends the walk. Otherwise the hit test visits
                    // every visual under the point.
                    return HitTestResultBehavior.Stop;
                }
            }
            return HitTestResultBehavior.Continue;
        }

        #endregion
    }
}
