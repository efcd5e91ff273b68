/*
 * Sends the keyword length of a recent search in the RecentSearch section; Commit does nothing
 * when no section was obtained.
 */
namespace Search.Toolkit.Metrics
{
  public class RecentSearchReport : ToolkitReport
  {
    public RecentSearchReport()
      : base("RecentSearch")
    {
    }

    public int KeywordLength
    {
      get;
      set;
    }

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("RecentSearchKeywordLength", KeywordLength);

        base.Commit();
      }
    }
  }
}
