/*
 * Records the new writing speed setting as a number. Commit adds and sends it only when a report
 * section was obtained.
 */
namespace Search.Toolkit.Metrics
{
  public class SettingChangeWritingSpeedReport : ToolkitReport
  {
    #region constructor/initialization

    public SettingChangeWritingSpeedReport()
      : base("SettingChangeWritingSpeed")
    {
    }

    #endregion

    public int NewWritingSpeed
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("NewWritingSpeed", NewWritingSpeed);

        base.Commit();
      }
    }

    #endregion
  }
}
