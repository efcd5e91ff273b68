using System.Drawing;
using System.Windows.Forms;

namespace Search.Toolkit.Metrics
{
  /// <summary>
  /// Telemetry section "OrientationChange", recording the new orientation of the primary screen.
  /// </summary>
  public class OrientationChangeReport : ToolkitReport
  {
    #region constructor/initialization

    public OrientationChangeReport()
      : base("OrientationChange")
    {
    }

    #endregion

    /// <summary>
    /// Gets the orientation of the primary screen: Vertical when it is taller than wide.
    /// </summary>
    public static DisplayOrientation CurrentOrientation
    {
      get
      {
        Rectangle bounds = Screen.PrimaryScreen.Bounds;
        return bounds.Height > bounds.Width ? DisplayOrientation.Vertical : DisplayOrientation.Horizontal;
      }
    }

    public DisplayOrientation NewOrientation
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("NewOrientation", NewOrientation.ToString());

        base.Commit();
      }
    }

    #endregion
  }
}
