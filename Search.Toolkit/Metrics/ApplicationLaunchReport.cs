namespace Search.Toolkit.Metrics
{
  /// <summary>
  /// Telemetry section "ApplicationLaunch", recording how the window was brought up and the
  /// orientation of the primary screen at that time.
  /// </summary>
  public class ApplicationLaunchReport : ToolkitReport
  {
    #region constructor/initialization

    public ApplicationLaunchReport()
      : base("ApplicationLaunch")
    {
    }

    #endregion

    public LaunchInvokeMethod StartType
    {
      get;
      set;
    }

    public DisplayOrientation Orientation
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("StartType", StartType.ToString());
        this.Report.AddContent("Orientation", Orientation.ToString());

        base.Commit();
      }
    }

    #endregion
  }
}
