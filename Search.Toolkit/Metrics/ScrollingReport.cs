/*
 * Records which input method was used for scrolling, written as the ScrollingMethod member name.
 * Nothing is added or sent when metrics were not initialized.
 */
using System.Diagnostics.CodeAnalysis;

namespace Search.Toolkit.Metrics
{
  public enum ScrollingMethod
  {
    Touch = 0,
    Mouse,
    Pen
  }

  public class ScrollingReport : ToolkitReport
  {
    #region constructor/initialization

    public ScrollingReport()
      : base("Scrolling")
    {
    }

    #endregion

    public ScrollingMethod Method
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("ScrollingMethod", Method.ToString());

        base.Commit();
      }
    }

    #endregion
  }
}
