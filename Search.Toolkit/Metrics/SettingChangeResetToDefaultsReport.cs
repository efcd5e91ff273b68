/*
 * Marks a reset to defaults; the inherited Commit sends an empty section.
 */
namespace Search.Toolkit.Metrics
{
  public class SettingChangeResetToDefaultsReport : ToolkitReport
  {
    #region constructor/initialization

    public SettingChangeResetToDefaultsReport()
      : base("SettingChangeResetToDefaults")
    {
    }

    #endregion
  }
}
