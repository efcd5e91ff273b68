/*
 * Adapts a ScrollViewer to horizontal touch and wheel scrolling. Attach hooks the input events,
 * limits panning to the horizontal axis and sets the starting friction. The mouse wheel becomes
 * horizontal offset changes. The touch handlers keep a list of fingers that are down, and that
 * list together with SettingsHelper.ScrollMode chooses the PanningRatio and PanningDeceleration
 * applied to the viewer. Friction is put back once the last finger lifts or leaves. Handlers rely
 * on Attach having run, since they read the viewer field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Search.Settings;

namespace Search.UI.Common
{
    public class ScrollingBehavior
    {
        /// <summary>
        /// PanningRatio scales finger travel into scroll travel, so 0.001 makes a finger barely
        /// scroll and 1.0 tracks it. PanningDeceleration slows the inertia that follows a flick.
        /// </summary>
        private const double ScrollingDeceleration = 0.001;
        private const double SingleFingerWritingDeceleration = 0.005;
        private const double SingleFingerPanningRatioBeforeMove = 0.001;
        private const double MultiFingerWritingDeceleration = 1.0;

        /// <summary>
        /// Ids of touch devices currently down on the viewer, each listed once. The count of ids
        /// chooses between the single- and multi-finger settings.
        /// </summary>
        private readonly List<int> _touchID;
        private ScrollViewer _scrollViewer;

        public ScrollingBehavior()
        {
            _touchID = new List<int>();
        }

        /// <summary>
        /// Attaches the current behavior to the specified element.
        /// </summary>
        /// <param name="scrollViewer">The element to attach the behavior to.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="scrollViewer"/> argument is <c>null</c>.</exception>
        public void Attach(ScrollViewer scrollViewer)
        {
            if (scrollViewer == null)
                throw new ArgumentNullException("scrollViewer");

            _scrollViewer = scrollViewer;

            _scrollViewer.PreviewTouchDown += ScrollingViewer_TouchDown;
            _scrollViewer.PreviewTouchMove += ScrollingViewer_TouchMove;
            _scrollViewer.PreviewTouchUp += ScrollingViewer_TouchUp;
            _scrollViewer.TouchLeave += ScrollingViewer_TouchLeave;
            _scrollViewer.PreviewMouseWheel += ScrollingViewer_PreviewMouseWheel;
            _scrollViewer.ManipulationBoundaryFeedback += ScrollingViewer_ManipulationBoundaryFeedback;
            // Panning only along X matches the wheel handler, which also moves only the horizontal
            // offset.
            _scrollViewer.PanningMode = PanningMode.HorizontalOnly;

            // RestoreFriction reads the viewer field, so it must run after the assignment above.
            RestoreFriction();
        }

        /// <summary>
        /// Detach the current behavior from current scroll viewer object.
        /// </summary>
        public void Detach()
        {
            if (_scrollViewer == null)
            {
                // Calling Detach while not attached does nothing. PanningMode and the friction
                // values keep whatever was last set.
                return;
            }

            _scrollViewer.PreviewTouchDown -= ScrollingViewer_TouchDown;
            _scrollViewer.PreviewTouchMove -= ScrollingViewer_TouchMove;
            _scrollViewer.PreviewTouchUp -= ScrollingViewer_TouchUp;
            _scrollViewer.TouchLeave -= ScrollingViewer_TouchLeave;
            _scrollViewer.PreviewMouseWheel -= ScrollingViewer_PreviewMouseWheel;
            _scrollViewer.ManipulationBoundaryFeedback -= ScrollingViewer_ManipulationBoundaryFeedback;

            _scrollViewer = null;
            _touchID.Clear();
        }

        public bool IsAttached()
        {
            return _scrollViewer != null;
        }

        #region Mouse Scrolling Handlers

        private void ScrollingViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative Delta scrolls right by its size. For example, Delta -120 at offset 300
            // targets 420, or jumps to the right end if ExtentWidth is not above 420.
            if (e.Delta < 0)
            {
                if (_scrollViewer.ExtentWidth > _scrollViewer.HorizontalOffset + -1*e.Delta)
                {
                    _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset + -1*e.Delta);
                }
                else
                {
                    _scrollViewer.ScrollToRightEnd();
                }
            }
            else
            {
                // A positive Delta scrolls left. For example, Delta 120 at offset 300 gives 180,
                // while at offset 100 the target of -20 is not above 0, so the viewer goes to the
                // left end.
                if (_scrollViewer.HorizontalOffset + -1*e.Delta > 0)
                {
                    _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset + -1*e.Delta);
                }
                else
                {
                    _scrollViewer.ScrollToLeftEnd();
                }
            }
        }

        #endregion

        #region Friction Handlers

        private void ScrollingViewer_ManipulationBoundaryFeedback(object sender,
            ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the boundary feedback handled stops it from being passed on when a pan
            // reaches the end of the content.
            e.Handled = true;
        }

        #endregion

        #region Touch Gesture Handlers

        private void ScrollingViewer_TouchDown(object sender, TouchEventArgs e)
        {
            // Each new finger resets the starting point, which also clears the -1 marker set by
            // TouchMove.
            _startingPoint = e.GetTouchPoint(_scrollViewer).Position;

            // Only the first finger is captured. Later fingers join the list without taking
            // capture.
            if (!_scrollViewer.AreAnyTouchesCaptured)
            {
                _scrollViewer.CaptureTouch(e.TouchDevice);
            }

            if (!_touchID.Contains(e.TouchDevice.Id))
            {
                _touchID.Add(e.TouchDevice.Id);
            }

            // With two or more fingers, the viewer pans one to one with low deceleration, so
            // flicks coast far.
            if (_touchID.Count > 1)
            {
                // Deceleration higher means scrolling stops sooner
                _scrollViewer.PanningDeceleration = ScrollingDeceleration;
                _scrollViewer.PanningRatio = MultiFingerWritingDeceleration;
            }
            else if (SettingsHelper.ScrollMode == (int) ScrollingMode.MultipleFingers)
            {
                // In MultipleFingers mode, a lone finger barely pans, which leaves single-finger
                // input free for other handlers.
                _scrollViewer.PanningRatio = SingleFingerPanningRatioBeforeMove;
            }

            // Leaving the event unhandled lets it keep routing to the viewer's own touch handling.
            e.Handled = false;
        }

        /// <summary>
        /// Position of the latest touch down. An X of -1 marks that movement has already been seen
        /// since then.
        /// </summary>
        private Point _startingPoint = new Point(0, 0);

        private void ScrollingViewer_TouchMove(object sender, TouchEventArgs e)
        {
            if (_startingPoint.X < 0)
                return;

            System.Windows.Point current = e.GetTouchPoint(_scrollViewer).Position;
            // Any nonzero shift counts as movement. Only the first move after a touch down acts;
            // later moves return early.
            if (Math.Abs(current.X - _startingPoint.X) > 0 || Math.Abs(current.Y - _startingPoint.Y) > 0)
            {
                _startingPoint.X = -1;
                // In AnyFinger mode, a single finger starts panning one to one as soon as it
                // moves.
                if (SettingsHelper.ScrollMode == (int) ScrollingMode.AnyFinger)
                {
                    _scrollViewer.PanningRatio = MultiFingerWritingDeceleration;
                }
            }
        }

        private void ScrollingViewer_TouchUp(object sender, TouchEventArgs e)
        {
            if (_touchID.Count > 0)
            {
                // The break ends enumeration right after the removal, because continuing over a
                // List that has just changed would throw.
                foreach (var id in _touchID.Where(index => index == e.TouchDevice.Id))
                {
                    _touchID.Remove(id);
                    break;
                }
            }

            if (_scrollViewer.AreAnyTouchesCaptured)
            {
                _scrollViewer.ReleaseTouchCapture(e.TouchDevice);
            }

            // Friction is restored only after the last tracked finger is gone. PanningRatio keeps
            // its last value.
            if (_touchID.Count == 0)
            {
                RestoreFriction();
            }

            e.Handled = false;
        }

        private void ScrollingViewer_TouchLeave(object sender, TouchEventArgs e)
        {
            // A finger leaving the viewer is handled exactly as if it had been lifted.
            ScrollingViewer_TouchUp(sender, e);
        }

        #endregion

        private void RestoreFriction()
        {
            // MultipleFingers mode uses the high deceleration (1.0), so a single-finger flick
            // stops almost at once. Other modes use 0.005.
            if (SettingsHelper.ScrollMode == (int) ScrollingMode.MultipleFingers)
            {
                _scrollViewer.PanningDeceleration = MultiFingerWritingDeceleration;
            }
            else
            {
                _scrollViewer.PanningDeceleration = SingleFingerWritingDeceleration;
            }
        }
    }
}
