/*
 * Records NewVersion in the Update section. Commit adds and sends it only when a report section
 * exists.
 */
namespace Search.Toolkit.Metrics
{
  public class UpdateReport : ToolkitReport
  {
    #region constructor/initialization

    public UpdateReport() : base("Update")
    {
    }

    #endregion

    public string NewVersion
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("NewVersion", this.NewVersion);

        base.Commit();
      }
    }

    #endregion
  }
}
