/*
 * Marks that history was cleared; the inherited Commit sends a section without content.
 */
namespace Search.Toolkit.Metrics
{
  public class SettingHistoryClearedReport : ToolkitReport
  {
    #region constructor/initialization

    public SettingHistoryClearedReport()
      : base("SettingHistoryCleared")
    {
    }

    #endregion
  }
}
