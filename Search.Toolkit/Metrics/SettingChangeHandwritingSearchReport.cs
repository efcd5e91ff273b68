/*
 * Records a change of the handwriting search setting, sent as the OnOff member name On or Off.
 * Without an initialized metrics session, Commit does nothing.
 */
namespace Search.Toolkit.Metrics
{
  public class SettingChangeHandwritingSearchReport : ToolkitReport
  {
    #region constructor/initialization

    public SettingChangeHandwritingSearchReport()
      : base("SettingChangeHandwritingSearch")
    {
    }

    #endregion

    public OnOff NewHandwritingSearchSetting
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("NewHandwritingSearchSetting", NewHandwritingSearchSetting.ToString());

        base.Commit();
      }
    }

    #endregion
  }
}
