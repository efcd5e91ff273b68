namespace Search.Toolkit.Metrics
{
  /// <summary>
  /// Records only the event that the charms came over the visible window; the base Commit sends
  /// an empty section.
  /// </summary>
  public class CharmsOnTopReport : ToolkitReport
  {
    #region constructor/initialization

    public CharmsOnTopReport()
      : base("CharmsOnTop")
    {
    }

    #endregion
  }
}
