/*
 * Checks that a committed SearchReport becomes one line in the metrics log in the temp folder,
 * named after MetricsHelper.AppId, with each input type as its own true or false field.
 */
using System.IO;
using Search.Toolkit.Metrics;
using Xunit;

namespace Search.Tests
{
  public class MetricsTests
  {
    [Fact]
    public void ACommittedSearchReportReachesTheTelemetryWithItsInputTypesAsFlags()
    {
      MetricsHelper.Initialize();
      string logFile = Path.Combine(Path.GetTempPath(), MetricsHelper.AppId + ".metrics.log");
      // The old log is removed first, so Assert.Single sees only this commit's line.
      File.Delete(logFile);

      new SearchReport { KeywordLength = 5, Words = 1, InputType = SearchInputTypes.Pen | SearchInputTypes.Keyboard }.Commit();

      string line = Assert.Single(File.ReadAllLines(logFile));
      Assert.EndsWith(" Search KeywordLength=5 Words=1 MouseUsed=False KeyboardUsed=True TouchUsed=False PenUsed=True", line);
    }
  }
}
