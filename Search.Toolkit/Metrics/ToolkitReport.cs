/*
 * Base of the metrics reports. The constructor requests a named section from MetricsHelper, so
 * reports must be created after MetricsHelper.Initialize. Commit sends the section when it is
 * present.
 */
namespace Search.Toolkit.Metrics
{
  using Sony.VAIO.VAIOImprovement;

  public abstract class ToolkitReport
  {
    #region constructor/initialization

    public ToolkitReport(string reportName)
    {
      this.Report = MetricsHelper.CreateReportSection(reportName);
    }

    #endregion

    protected IReportSection Report
    {
      get;
      private set;
    }

    #region Commit

    public virtual void Commit()
    {
      if (this.Report != null)
      {
        this.Report.Commit();
      }
    }

    #endregion
  }
}
