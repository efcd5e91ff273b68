// Stand-in for the telemetry SDK that Search.Toolkit.Metrics imports; the real SDK is not available.
// It writes each committed report section as one line to <temp>/<appId>.metrics.log.
using System;
using System.Collections.Generic;
using System.IO;

namespace Sony.VAIO.VAIOImprovement
{
  public enum enumSessionType
  {
    Unique
  }

  public interface IReportSection
  {
    void AddContent(string name, string value);

    void AddContent(string name, int value);

    void AddContent(string name, bool value);

    void Commit();
  }

  public static class Foundation
  {
    private static readonly object Sync = new object();
    private static string _header;

    private static string LogFile { get; set; }

    public static void Initialize(string appId, string appVersion, string schemaVersion, enumSessionType sessionType)
    {
      LogFile = Path.Combine(Path.GetTempPath(), appId + ".metrics.log");
      _header = appId + " " + appVersion + " " + schemaVersion + " " + sessionType;
    }

    public static void Finalize(int timeoutMs)
    {
      LogFile = null;
    }

    public static IReportSection CreateReportSection(string sectionName)
    {
      return new ReportSection(sectionName);
    }

    private sealed class ReportSection : IReportSection
    {
      private readonly string _name;
      private readonly List<string> _contents = new List<string>();

      public ReportSection(string name)
      {
        _name = name;
      }

      public void AddContent(string name, string value)
      {
        _contents.Add(name + "=" + value);
      }

      public void AddContent(string name, int value)
      {
        AddContent(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
      }

      public void AddContent(string name, bool value)
      {
        AddContent(name, value.ToString());
      }

      public void Commit()
      {
        lock (Sync)
        {
          if (LogFile != null)
          {
            File.AppendAllText(LogFile, DateTime.Now.ToString("o") + " " + _header + " " + _name + " " + string.Join(" ", _contents) + Environment.NewLine);
          }
        }
      }
    }
  }
}
