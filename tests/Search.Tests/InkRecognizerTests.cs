using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Search.Input.Ink;
using Windows.Foundation;
using Windows.UI.Input.Inking;
using Xunit;
using InkRecognizer = Search.Input.Ink.InkRecognizer;

namespace Search.Tests
{
  /// <summary>
  /// Handwritten words for the tests: shapes taught once to the stand-in recognizers, written anywhere.
  /// </summary>
  internal static class Ink
  {
    public static readonly Point[] Zigzag = { new Point(0, 0), new Point(25, 100), new Point(50, 0), new Point(75, 100), new Point(100, 0) };
    public static readonly Point[] NearZigzag = { new Point(0, 0), new Point(25, 100), new Point(50, 20), new Point(75, 100), new Point(100, 20) };
    /// <summary>
    /// The zigzags span 100 by 100 and the ell 60 by 100 before scaling.
    /// </summary>
    public static readonly Point[] Ell = { new Point(0, 0), new Point(0, 100), new Point(60, 100) };

    /// <summary>
    /// A static constructor runs once per process, so each shape is taught only once however many
    /// tests use Ink.
    /// </summary>
    static Ink()
    {
      var recognizers = new InkManager().GetRecognizers();
      recognizers.First(r => r.Name.Contains("English")).Teach("cat", Word(Zigzag));
      recognizers.First(r => r.Name.Contains("English")).Teach("cot", Word(NearZigzag));
      recognizers.First(r => r.Name.Contains("English")).Teach("dog", Word(Ell));
      recognizers.First(r => r.Name.Contains("Deutsch")).Teach("Katze", Word(Zigzag));
    }

    /// <summary>
    /// One stroke of the shape, scaled and moved to the given place.
    /// </summary>
    public static List<InkStroke> Word(Point[] shape, double left = 0, double top = 0, double scale = 1)
    {
      // Each point is scaled, then offset: the zigzag at (400, 300) with scale 6 spans 400 to 1000
      // across and 300 to 900 down.
      return new List<InkStroke> { new InkStrokeBuilder().CreateStroke(shape.Select(p => new Point(left + (p.X * scale), top + (p.Y * scale)))) };
    }

    public static List<object> Batch(Point[] shape, double left = 0, double top = 0, double scale = 1)
    {
      // The same strokes as plain objects, the form InkInput.SetData takes.
      return Word(shape, left, top, scale).Cast<object>().ToList();
    }
  }

  public class InkRecognizerTests
  {
    private readonly InkRecognizer _recognizer = new InkRecognizer { CultureInfo = new CultureInfo("en-US") };

    private void Write(List<object> batch)
    {
      var input = new InkInput();
      input.SetData(batch);
      _recognizer.InputData = input;
    }

    private Rect LastStroke()
    {
      return _recognizer.GetInkManagerCache().GetStrokes().Last().BoundingRect;
    }

    [Fact]
    public async Task PhrasesJoinTheCandidatesByRankAndAShorterWordEndsThem()
    {
      Write(Ink.Batch(Ink.Zigzag, 300, 200));
      _recognizer.AddSpace();
      Write(Ink.Batch(Ink.Ell, 50, 50));

      var results = await _recognizer.RecognizeAsync();

      // The first phrase joins each word's top candidate. The second is "cot" alone, as the ell
      // has no second candidate, and no third phrase follows.
      Assert.Equal(new[] { "cat dog", "cot" }, results.Results);
    }

    [Fact]
    public async Task TheSameWordWrittenTwiceGivesItsCandidatesOnce()
    {
      Write(Ink.Batch(Ink.Zigzag));
      _recognizer.AddSpace();
      Write(Ink.Batch(Ink.Zigzag));

      var results = await _recognizer.RecognizeAsync();

      // Both strokes stay in the cache even though the candidates appear only once.
      Assert.Equal(2, _recognizer.GetInkManagerCache().GetStrokes().Count);
      Assert.Equal(new[] { "cat", "cot" }, results.Results);
    }

    [Fact]
    public async Task BatchesAreLaidSideBySideWithTheSpacingFromHeightThenFromRecognition()
    {
      // 600 x 600: the next batch goes 600 * 0.2 = 120 to the right; "cat" then gives 600 / 3 * 0.25 = 50.
      Write(Ink.Batch(Ink.Zigzag, 400, 300, 6));
      // The batch is moved to the origin whatever its written place, keeping its 600 by 600 size.
      Assert.Equal(new Rect(0, 0, 600, 600), LastStroke());
      Assert.Equal("cat", (await _recognizer.RecognizeAsync()).Results[0]);

      Write(Ink.Batch(Ink.Ell, 90, 10));
      // Placed at 600 + 120 = 720; its own offset of (90, 10) is dropped.
      Assert.Equal(new Rect(720, 0, 60, 100), LastStroke());
      Write(Ink.Batch(Ink.Ell));

      // The ell ends at 720 + 60 = 780. The gap is the 50 from the recognized "cat", not the 20
      // its own height of 100 would give.
      Assert.Equal(780 + 50, LastStroke().Left);
    }

    [Fact]
    public void RemoveSpaceTakesBackTheOneSpaceThatAddSpaceLeftPending()
    {
      Write(Ink.Batch(Ink.Ell));
      _recognizer.AddSpace();
      _recognizer.AddSpace();
      _recognizer.RemoveSpace();
      Write(Ink.Batch(Ink.Ell));

      // Two AddSpace calls leave one space pending and RemoveSpace takes it back. The second ell
      // therefore follows the first's width of 60 with just the height gap of 100 * 0.2 = 20.
      Assert.Equal(60 + 20, LastStroke().Left);

      // The next batch takes up the pending space: a later AddSpace adds another, and RemoveSpace has none to take back.
      _recognizer.AddSpace();
      Write(Ink.Batch(Ink.Ell));
      _recognizer.AddSpace();
      Write(Ink.Batch(Ink.Ell));
      _recognizer.RemoveSpace();
      Write(Ink.Batch(Ink.Ell));

      // Traced: 80 + 60 = 140 plus a space gives 560; 620 plus a space gives 1040; 1100 + 20 gives
      // 1120, as no space was left to remove. Each space widens the gap by 400 here.
      Assert.Equal(new double[] { 80, 560, 1040, 1120 }, _recognizer.GetInkManagerCache().GetStrokes().Skip(1).Select(s => s.BoundingRect.Left));
    }
  }
}
