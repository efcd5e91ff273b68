using System.IO;
using Search.Toolkit.Metrics;
using Xunit;

namespace Search.Tests
{
  public class MetricsTests
  {
    [Fact]
    public void CommittedReportsReachTheTelemetryWithTheirValuesByName()
    {
      MetricsHelper.Initialize();
      string logFile = Path.Combine(Path.GetTempPath(), MetricsHelper.AppId + ".metrics.log");
      File.Delete(logFile);

      new ButtonPressedReport { ButtonType = ApplicationButtonType.Clear }.Commit();
      new ApplicationDismissalReport { DismissalCause = DismissalCause.ExitButton }.Commit();

      string[] lines = File.ReadAllLines(logFile);
      Assert.Equal(2, lines.Length);
      Assert.EndsWith(" ButtonPressed ButtonType=Clear", lines[0]);
      Assert.EndsWith(" ApplicationDismissal DismissalCause=ExitButton", lines[1]);
    }
  }
}
