/*
 * Records how a search result was acted on: the input method, the result category, the result's
 * index within that category and the application type. Commit writes the two enums as their member
 * names and the index as a number, then sends the section. When no section was obtained, it does
 * nothing.
 */
using System.Diagnostics.CodeAnalysis;

namespace Search.Toolkit.Metrics
{
  public enum ActionInputType
  {
    Pen = 0,
    Touch,
    Mouse,
    Keyboard
  }

  public enum ApplicationType
  {
    Desktop,
    Metro
  }

  public class ResultsActionReport : ToolkitReport
  {
    #region constructor/initialization

    public ResultsActionReport()
      : base("ResultsAction")
    {
    }

    #endregion

    public ActionInputType ClickMethod
    {
      get;
      set;
    }

    public string Category
    {
      get;
      set;
    }

    public int IndexInCategory
    {
      get;
      set;
    }

    public ApplicationType AppType
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("ClickMethod", ClickMethod.ToString());
        this.Report.AddContent("Category", Category);
        this.Report.AddContent("IndexInCategory", IndexInCategory);
        this.Report.AddContent("AppType", AppType.ToString());

        base.Commit();
      }
    }

    #endregion
  }
}
