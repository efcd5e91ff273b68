// Stand-in for the Windows Runtime types of Windows.Foundation that the ink code uses (Point, Rect);
// the Windows Runtime is not available here.
using System;
using System.Globalization;

namespace Windows.Foundation
{
  public struct Point
  {
    public Point(double x, double y)
    {
      X = x;
      Y = y;
    }

    public double X { get; set; }

    public double Y { get; set; }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R}", X, Y);
    }
  }

  public struct Rect
  {
    public Rect(double x, double y, double width, double height)
    {
      X = x;
      Y = y;
      Width = width;
      Height = height;
    }

    public double X { get; }

    public double Y { get; }

    public double Width { get; }

    public double Height { get; }

    public double Left => X;

    public double Top => Y;

    public double Right => X + Width;

    public double Bottom => Y + Height;

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height);
    }

    // The smallest rectangle that holds all the points; an empty rectangle at 0,0 when there are none.
    internal static Rect Around(System.Collections.Generic.IEnumerable<Point> points)
    {
      double left = double.MaxValue, top = double.MaxValue, right = double.MinValue, bottom = double.MinValue;
      foreach (var point in points)
      {
        left = Math.Min(left, point.X);
        top = Math.Min(top, point.Y);
        right = Math.Max(right, point.X);
        bottom = Math.Max(bottom, point.Y);
      }

      return left > right ? new Rect() : new Rect(left, top, right - left, bottom - top);
    }
  }
}
