using System.IO;
using Search.Toolkit.Metrics;
using Sony.VAIO.VAIOImprovement;
using Xunit;

namespace Search.Tests
{
  public class MetricsTests
  {
    [Fact]
    public void CommittedReportsReachTheTelemetryWithTheirValuesByName()
    {
      MetricsHelper.Initialize();
      File.Delete(Foundation.LogFile);

      new ButtonPressedReport { ButtonType = ApplicationButtonType.Clear }.Commit();
      new ApplicationDismissalReport { DismissalCause = DismissalCause.ExitButton }.Commit();

      string[] lines = File.ReadAllLines(Foundation.LogFile);
      Assert.Equal(2, lines.Length);
      Assert.EndsWith(" ButtonPressed ButtonType=Clear", lines[0]);
      Assert.EndsWith(" ApplicationDismissal DismissalCause=ExitButton", lines[1]);
    }
  }
}
