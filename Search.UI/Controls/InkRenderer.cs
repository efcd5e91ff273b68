using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Search.UI.Controls
{
    /// <summary>
    /// Defines a control that renders Metro-style ink strokes.
    /// </summary>
    public class InkRenderer : Grid
    {
        /// <summary>
        /// Raw points of every stroke in the order they were started; the stroke in progress is
        /// also the last entry here.
        /// </summary>
        private readonly List<List<Point>> _strokes = new List<List<Point>>();
        /// <summary>
        /// Finished strokes, each built into geometry once so OnRender never rebuilds it. Also
        /// holds paths added through AddFullStroke.
        /// </summary>
        private readonly List<Geometry> _geometries = new List<Geometry>(); 
        private readonly SolidColorBrush _inkBrush = new SolidColorBrush(Color.FromArgb(255, 148, 197, 61));
        /// <summary>
        /// Same color as _inkBrush but at alpha 32 of 255, about 12.5% opacity.
        /// </summary>
        private readonly SolidColorBrush _fadedBrush = new SolidColorBrush(Color.FromArgb(32, 148, 197, 61));
        private readonly Pen _inkPen;
        private readonly Pen _fadedPen;

        private List<Point> _currentStroke;
        private bool _useFadedBrush;

        /// <summary>
        /// Gets or sets a value indicating whether the control should use a faded ink brush.
        /// </summary>
        public bool UseFadedBrush
        {
            get
            {
                return _useFadedBrush;
            }

            set
            {
                if (_useFadedBrush != value)
                {
                    _useFadedBrush = value;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InkRenderer"/> class.
        /// </summary>
        public InkRenderer()
        {
            // Frozen brushes and pens are immutable, so the same instances are reused on every
            // render with no change tracking.
            _inkBrush.Freeze();
            _fadedBrush.Freeze();

            _inkPen = new Pen(_inkBrush, 3d);
            _inkPen.Freeze();

            _fadedPen = new Pen(_fadedBrush, 3d);
            _fadedPen.Freeze();
        }

        /// <summary>
        /// Clears the strokes off of the canvas.
        /// </summary>
        public void Clear()
        {
            _strokes.Clear();
            _geometries.Clear();
            _currentStroke = null;
            InvalidateVisual();
        }

        /// <summary>
        /// Allows creation of a new ink stroke.
        /// </summary>
        /// <param name="startPoint">
        /// The start <see cref="Point"/> for the new stroke.
        /// </param>
        public void NewStroke(Point startPoint)
        {
            // The previous stroke is complete once a new one starts. Its geometry is built here
            // and is no longer rebuilt on each render.
            if (_currentStroke != null)
            {
                _geometries.Add(CreatePathForStroke(_currentStroke));
            }

            _currentStroke = new List<Point> { startPoint };

            _strokes.Add(_currentStroke);
        }

        /// <summary>
        /// Adds a <see cref="Point"/> to the most recent ink stroke.
        /// </summary>
        /// <param name="point">
        /// A <see cref="Point"/> that will be added as part of the most recent ink stroke.
        /// </param>
        public void AddPoint(Point point)
        {
            // Points that arrive before the first NewStroke or after Clear are dropped.
            if (_currentStroke == null)
            {
                return;
            }

            _currentStroke.Add(point);

            InvalidateVisual();
        }

        /// <summary>
        /// Overrides the <see cref="Panel.OnRender"/> method to draw
        /// the ink stroke geometries.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }

            // Base OnRender is not called, so the panel background has to be drawn here.
            var renderbackground = Background;

            if (renderbackground != null)
            {
                dc.DrawRectangle(renderbackground, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height));
            }

            foreach (var geometry in _geometries)
            {
                // The pen is chosen on each render, so toggling UseFadedBrush restyles every
                // stroke already drawn.
                dc.DrawGeometry(
                    null,
                    UseFadedBrush ? _fadedPen : _inkPen,
                    geometry);
            }

            // The stroke in progress is rebuilt from its points on each render, so new points show
            // up at once.
            if (_currentStroke != null)
            {
                dc.DrawGeometry(
                   null,
                   UseFadedBrush ? _fadedPen : _inkPen,
                   CreatePathForStroke(_currentStroke));
            }
        }

        private static Geometry CreatePathForStroke(IReadOnlyList<Point> stroke)
        {
            if (stroke == null || stroke.Count == 0)
            {
                return null;
            }

            // The start point is also the first polyline point. For points A, B, C the figure runs
            // A→A→B→C, and a one-point stroke has zero length.
            var figure = new PathFigure
            {
                StartPoint = new Point(stroke[0].X, stroke[0].Y),
            };

            figure.Segments.Add(new PolyLineSegment(stroke, true));

            var geometry = new PathGeometry
            {
                Figures = { figure },
            };

            return geometry;
        }

        /// <summary>
        /// Adds a ready-made geometry that is drawn with the finished strokes. It does not end or
        /// change the stroke in progress.
        /// </summary>
        public void AddFullStroke(Geometry path)
        {
            _geometries.Add(path);
            InvalidateVisual();
        }
    }
}
