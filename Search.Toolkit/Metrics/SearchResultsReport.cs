/*
 * Records the total result count and the number of categories for a search. Commit returns early
 * when metrics were not initialized, so nothing is added or sent.
 */
namespace Search.Toolkit.Metrics
{
  public class SearchResultsReport : ToolkitReport
  {
    #region constructor/initialization

    public SearchResultsReport()
      : base("SearchResults")
    {
    }

    #endregion

    public int TotalResults
    {
      get;
      set;
    }

    public int NumberOfCategories
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report == null)
      {
        return;
      }

      this.Report.AddContent("TotalResults", TotalResults);
      this.Report.AddContent("NumberOfCategories", NumberOfCategories);

      base.Commit();
    }

    #endregion
  }
}
