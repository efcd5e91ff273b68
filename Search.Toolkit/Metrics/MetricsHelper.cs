/*
 * Manages the Foundation metrics session used by the report classes. Initialize passes AppId, the
 * running executable's file version and SchemaVersion to Foundation.Initialize, and sets the ready
 * flag only if nothing threw; failures are logged, not rethrown. While the flag is unset,
 * CreateReportSection returns null, which the reports treat as nothing to send, and Dispose skips
 * Foundation.Finalize.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Search.Toolkit.Logger;
using Sony.VAIO.VAIOImprovement;

namespace Search.Toolkit.Metrics
{
  public enum DisplayOrientation
  {
    Horizontal = 0,
    Vertical
  }

  public static class MetricsHelper
  {
    public const string AppId = "VaioTouchSearch";
    private const string SchemaVersion = "1.0";
    private const int TimeoutMs = 1000;

    private static bool _isInitialized;
    private static string _appVersion = "1.1.0.0";

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public static void Initialize()
    {
      try
      {
        LogHelper.Log("Initializing Metrics logging");
        FileVersionInfo fileVersionInfo = Process.GetCurrentProcess().MainModule.FileVersionInfo;
        _appVersion = fileVersionInfo.FileVersion;
        Foundation.Initialize(AppId, _appVersion, SchemaVersion, enumSessionType.Unique);

        _isInitialized = true;
      }
      catch (Exception e)
      {
        LogHelper.LogException("Unable to load metrics", e);
      }
    }

    public static void Dispose()
    {
      if (_isInitialized)
      {
        Foundation.Finalize(TimeoutMs);
      }
    }

    /// <summary>
    /// A report built before a successful Initialize keeps its null section, so it stays inert even
    /// if Initialize succeeds later.
    /// </summary>
    internal static IReportSection CreateReportSection(string sectionName)
    {
      if (_isInitialized)
      {
        return Foundation.CreateReportSection(sectionName);
      }

      return null;
    }
  }
}
