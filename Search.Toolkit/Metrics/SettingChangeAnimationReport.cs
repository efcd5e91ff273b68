/*
 * Records a change of the animation setting, written as On or Off by name. Nothing is sent when
 * metrics were not initialized.
 */
namespace Search.Toolkit.Metrics
{
  public class SettingChangeAnimationReport : ToolkitReport
  {
    #region constructor/initialization

    public SettingChangeAnimationReport()
      : base("SettingChangeAnimation")
    {
    }

    #endregion

    public OnOff NewAnimationSetting
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("NewAnimationSetting", NewAnimationSetting.ToString());

        base.Commit();
      }
    }

    #endregion
  }
}
