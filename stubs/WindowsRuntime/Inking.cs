// Stand-in for the Windows Runtime ink API (Windows.UI.Input.Inking); the Windows Runtime is not
// available here. Strokes, the manager's geometry and its saved form are done for real. The
// handwriting recognizer is part of Windows and is not rebuilt: this one only knows the words that
// Teach shows it, and gives for each written word the taught texts of the nearest shapes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.UI.Input.Inking
{
  public enum InkManipulationMode
  {
    Inking
  }

  public enum InkRecognitionTarget
  {
    All
  }

  public sealed class InkStroke
  {
    internal InkStroke(IEnumerable<Point> points)
    {
      Points = points.ToList();
    }

    internal List<Point> Points { get; }

    public bool Selected { get; set; }

    public Rect BoundingRect => Rect.Around(Points);

    public InkStroke Clone()
    {
      return new InkStroke(Points);
    }
  }

  public class InkStrokeBuilder
  {
    public InkStroke CreateStroke(IEnumerable<Point> points)
    {
      return new InkStroke(points);
    }
  }

  public sealed class InkRecognitionResult
  {
    private readonly IReadOnlyList<string> _candidates;

    internal InkRecognitionResult(IReadOnlyList<string> candidates)
    {
      _candidates = candidates;
    }

    public IReadOnlyList<string> GetTextCandidates()
    {
      return _candidates;
    }
  }

  public sealed class InkRecognizer
  {
    // Points each shape is resampled to, and the largest mean distance (in the word's box scaled to
    // 1 x 1) at which a taught shape still counts as a candidate.
    private const int ShapePoints = 32;
    private const double MaxDistance = 0.2;
    private readonly List<KeyValuePair<string, Point[]>> _taught = new List<KeyValuePair<string, Point[]>>();

    internal InkRecognizer(string name)
    {
      Name = name;
    }

    public string Name { get; }

    /// <summary>
    /// Stand-in only (tests and tries): the strokes, taken as one word, read as text from now on.
    /// </summary>
    public void Teach(string text, IEnumerable<InkStroke> strokes)
    {
      lock (_taught)
      {
        _taught.Add(new KeyValuePair<string, Point[]>(text, Shape(strokes.ToList())));
      }
    }

    internal IReadOnlyList<string> Recognize(IList<InkStroke> word)
    {
      var shape = Shape(word);
      lock (_taught)
      {
        return _taught.Select(t => new { Text = t.Key, Distance = Distance(shape, t.Value) })
          .Where(t => t.Distance <= MaxDistance).OrderBy(t => t.Distance).Select(t => t.Text).Distinct().ToList();
      }
    }

    // The word's points in writing order, scaled into its box and resampled evenly along the strokes.
    private static Point[] Shape(IList<InkStroke> strokes)
    {
      var points = strokes.SelectMany(s => s.Points).ToList();
      var box = Rect.Around(points);
      points = points.Select(p => new Point((p.X - box.Left) / (box.Width > 0 ? box.Width : 1), (p.Y - box.Top) / (box.Height > 0 ? box.Height : 1))).ToList();
      double length = 0;
      for (int i = 1; i < points.Count; i++)
      {
        length += Between(points[i - 1], points[i]);
      }

      var shape = new Point[ShapePoints];
      int segment = 1;
      double walked = 0;
      for (int i = 0; i < ShapePoints; i++)
      {
        double target = length * i / (ShapePoints - 1);
        while (segment < points.Count - 1 && walked + Between(points[segment - 1], points[segment]) < target)
        {
          walked += Between(points[segment - 1], points[segment]);
          segment++;
        }

        if (points.Count < 2)
        {
          shape[i] = points.Count == 1 ? points[0] : new Point();
          continue;
        }

        var from = points[segment - 1];
        var to = points[segment];
        double step = Between(from, to);
        double t = step > 0 ? Math.Min(1, (target - walked) / step) : 0;
        shape[i] = new Point(from.X + ((to.X - from.X) * t), from.Y + ((to.Y - from.Y) * t));
      }

      return shape;
    }

    private static double Distance(Point[] a, Point[] b)
    {
      return a.Zip(b, Between).Average();
    }

    private static double Between(Point a, Point b)
    {
      return Math.Sqrt(((a.X - b.X) * (a.X - b.X)) + ((a.Y - b.Y) * (a.Y - b.Y)));
    }
  }

  public sealed class InkManager
  {
    // The recognizers installed on this stand-in's Windows, the first being the default.
    private static readonly IReadOnlyList<InkRecognizer> Installed = new[]
    {
      new InkRecognizer("Microsoft English (US) Handwriting Recognizer"),
      new InkRecognizer("Microsoft-Handschrifterkennung - Deutsch"),
      new InkRecognizer("Microsoft 日本語手書き認識エンジン"),
    };

    private readonly List<InkStroke> _strokes = new List<InkStroke>();
    private InkRecognizer _recognizer = Installed[0];

    public InkManipulationMode Mode { get; set; }

    public Rect BoundingRect => Rect.Around(_strokes.SelectMany(s => s.Points));

    public void AddStroke(InkStroke stroke)
    {
      _strokes.Add(stroke);
    }

    public IReadOnlyList<InkStroke> GetStrokes()
    {
      return _strokes.ToList();
    }

    public Rect DeleteSelected()
    {
      var bounds = Rect.Around(_strokes.Where(s => s.Selected).SelectMany(s => s.Points));
      _strokes.RemoveAll(s => s.Selected);
      return bounds;
    }

    public Rect MoveSelected(Point translation)
    {
      foreach (var stroke in _strokes.Where(s => s.Selected))
      {
        for (int i = 0; i < stroke.Points.Count; i++)
        {
          stroke.Points[i] = new Point(stroke.Points[i].X + translation.X, stroke.Points[i].Y + translation.Y);
        }
      }

      return Rect.Around(_strokes.Where(s => s.Selected).SelectMany(s => s.Points));
    }

    public IReadOnlyList<InkRecognizer> GetRecognizers()
    {
      return Installed;
    }

    public void SetDefaultRecognizer(InkRecognizer recognizer)
    {
      _recognizer = recognizer;
    }

    /// <summary>
    /// One result a word, left to right: a new word starts where the horizontal gap to the strokes
    /// before it is wider than the line is high.
    /// </summary>
    public Task<IReadOnlyList<InkRecognitionResult>> RecognizeAsync(InkRecognitionTarget recognitionTarget)
    {
      double height = BoundingRect.Height;
      var words = new List<List<InkStroke>>();
      double right = double.MinValue;
      foreach (var stroke in _strokes.OrderBy(s => s.BoundingRect.Left))
      {
        if (words.Count == 0 || stroke.BoundingRect.Left - right > height)
        {
          words.Add(new List<InkStroke>());
        }

        words[words.Count - 1].Add(stroke);
        right = Math.Max(right, stroke.BoundingRect.Right);
      }

      IReadOnlyList<InkRecognitionResult> results = words
        .Select(w => new InkRecognitionResult(_recognizer.Recognize(w.OrderBy(_strokes.IndexOf).ToList()))).ToList();
      return Task.FromResult(results);
    }

    /// <summary>
    /// Writes the strokes as text, one line a stroke of "x,y" points; nothing when there are none.
    /// </summary>
    public async Task<uint> SaveAsync(IOutputStream outputStream)
    {
      var text = new StringBuilder();
      foreach (var stroke in _strokes)
      {
        text.AppendLine(string.Join(" ", stroke.Points.Select(p => p.ToString())));
      }

      var bytes = Encoding.UTF8.GetBytes(text.ToString());
      return bytes.Length == 0 ? 0 : await outputStream.WriteAsync(bytes.AsBuffer(0, bytes.Length));
    }

    /// <summary>
    /// Adds the strokes that SaveAsync wrote. Like the Windows Runtime's, it finishes later: the
    /// caller goes on before the strokes are read.
    /// </summary>
    public async Task LoadAsync(IInputStream inputStream)
    {
      await Task.Yield();
      using (var reader = new StreamReader(((InputStream)inputStream).Data, Encoding.UTF8))
      {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          var points = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(','))
            .Select(xy => new Point(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture)));
          _strokes.Add(new InkStroke(points));
        }
      }
    }
  }
}
