/*
 * Contract for a logger that records categorized, prioritized messages, flushes, and takes a log
 * name.
 */
namespace Search.Toolkit.Logger
{
  public interface ILogger
  {
    void Log(string message, Category category, Priority priority);

    void Flush();

    void SetLogName(string logName);
  }
}
