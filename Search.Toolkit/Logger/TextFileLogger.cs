using System;
using System.Globalization;
using System.IO;

namespace Search.Toolkit.Logger
{
  /// <summary>
  /// Appends each message with its time, category and priority to a text file named after the
  /// logger in the temp folder.
  /// </summary>
  public class TextFileLogger : ILogger
  {
    private readonly object _sync = new object();
    private StreamWriter _writer;

    public TextFileLogger(string logName)
    {
      SetLogName(logName);
    }

    private string FileName { get; set; }

    public void Log(string message, Category category, Priority priority)
    {
      lock (_sync)
      {
        if (_writer == null)
        {
          _writer = new StreamWriter(new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }

        _writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}", DateTime.Now, category, priority, message));
      }
    }

    public void Flush()
    {
      lock (_sync)
      {
        if (_writer != null)
        {
          _writer.Flush();
        }
      }
    }

    public void SetLogName(string logName)
    {
      lock (_sync)
      {
        if (_writer != null)
        {
          _writer.Dispose();
          _writer = null;
        }

        FileName = Path.Combine(Path.GetTempPath(), logName + ".log");
      }
    }
  }
}
