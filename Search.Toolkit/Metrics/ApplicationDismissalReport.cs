namespace Search.Toolkit.Metrics
{
  /// <summary>
  /// Telemetry section "ApplicationDismissal", recording why the window was closed.
  /// </summary>
  public class ApplicationDismissalReport : ToolkitReport
  {
    #region constructor/initialization

    public ApplicationDismissalReport()
      : base("ApplicationDismissal")
    {
    }

    #endregion

    public DismissalCause DismissalCause
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("DismissalCause", DismissalCause.ToString());

        base.Commit();
      }
    }

    #endregion
  }
}
