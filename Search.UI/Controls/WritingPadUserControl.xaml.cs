using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Windows.UI.Input.Inking;
using Search.Settings;
using Search.Toolkit.Metrics;
using Search.UI.Common;
using Search.UI.ViewModel;

namespace Search.UI.Controls
{
    /// <summary>
    /// Draws the ink written anywhere on the main window (InkingBehavior feeds it the points) and
    /// hands the strokes of the word being written to the main view model, its DataContext. A
    /// pause of the writing-speed timeout ends the word.
    /// </summary>
    public partial class WritingPadUserControl : UserControl
    {
        private readonly InkStrokeBuilder _strokeBuilder = new InkStrokeBuilder();
        private readonly DispatcherTimer _pauseTimer = new DispatcherTimer();

        /// <summary>
        /// Points of each finished stroke of the word, kept to draw them again after a gesture.
        /// </summary>
        private readonly List<List<Point>> _wordPoints = new List<List<Point>>();
        private readonly List<InkStroke> _wordStrokes = new List<InkStroke>();

        /// <summary>
        /// Points of the stroke being drawn; null while no stroke is.
        /// </summary>
        private List<Point> _currentPoints;

        public WritingPadUserControl()
        {
            InitializeComponent();

            _pauseTimer.Tick += PauseTimer_Tick;
        }

        /// <summary>
        /// Gets or sets the input types used for the query; they are kept by the main view model.
        /// </summary>
        public SearchInputTypes InputTypes
        {
            get { return ViewModel != null ? ViewModel.InkInputTypes : SearchInputTypes.None; }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.InkInputTypes = value;
                }
            }
        }

        private MainViewModel ViewModel
        {
            get { return DataContext as MainViewModel; }
        }

        public void BeginStroke(Point point)
        {
            // The pause is counted from the end of the last stroke, so none ends the word while
            // a stroke is drawn.
            _pauseTimer.Stop();
            _currentPoints = new List<Point> { point };
            Renderer.NewStroke(point);
        }

        public void FillStroke(Point point)
        {
            if (_currentPoints == null)
            {
                return;
            }

            _currentPoints.Add(point);
            Renderer.AddPoint(point);
        }

        /// <summary>
        /// Ends the stroke at point. A stroke that a second finger turned into a gesture is not
        /// ink: its drawing is taken away and it is not handed on.
        /// </summary>
        public void EndStroke(Point point, bool gotSecondTouch)
        {
            if (_currentPoints == null)
            {
                return;
            }

            var points = _currentPoints;
            _currentPoints = null;

            if (gotSecondTouch)
            {
                Redraw();
            }
            else
            {
                _wordPoints.Add(points);
                _wordStrokes.Add(_strokeBuilder.CreateStroke(points.Select(p => new Windows.Foundation.Point(p.X, p.Y))));
                HandOnWord();
            }

            if (_wordStrokes.Count > 0)
            {
                _pauseTimer.Interval = TimeSpan.FromMilliseconds(SettingsHelper.WatermarkTimeout());
                _pauseTimer.Start();
            }
        }

        /// <summary>
        /// Clears the pad, dropping the word being written.
        /// </summary>
        public void Dismiss()
        {
            _pauseTimer.Stop();
            _currentPoints = null;
            ClearWord();
        }

        private void HandOnWord()
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Writing is set first: on a new word the controller may clear its ink then (the caret
            // moved), which must not take the strokes handed on below.
            if (!viewModel.IsWriting)
            {
                viewModel.IsWriting = true;
            }

            // The controller gets only this word's strokes; the engine keeps the earlier words of
            // the line itself.
            var inkData = new InkData();
            inkData.AddInkStrokes(_wordStrokes);
            viewModel.StrokesCollection = inkData;
        }

        private void PauseTimer_Tick(object sender, EventArgs e)
        {
            _pauseTimer.Stop();
            ClearWord();

            // Ending the writing makes the controller recognize the strokes handed on.
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                viewModel.IsWriting = false;
            }
        }

        private void ClearWord()
        {
            _wordPoints.Clear();
            _wordStrokes.Clear();
            Renderer.Clear();
        }

        private void Redraw()
        {
            Renderer.Clear();
            foreach (var stroke in _wordPoints)
            {
                Renderer.NewStroke(stroke[0]);
                foreach (var point in stroke.Skip(1))
                {
                    Renderer.AddPoint(point);
                }
            }
        }
    }
}
