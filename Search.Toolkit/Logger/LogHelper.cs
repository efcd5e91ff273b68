/*
 * Forwards every static log call to one shared ILogger, which is created on first use as a
 * TextFileLogger unless another logger was assigned to Instance. Plain messages default to
 * Information category and Normal priority, and exceptions are logged with Exception category and
 * High priority.
 */
using System;

namespace Search.Toolkit.Logger
{
  #region Helper class

  public static class LogHelper
  {
    #region static instance variables
    private static ILogger _instance;

    #endregion static instance variables

    public static void LogException(string message, Exception exception)
    {
      Instance.Log(BuildString(message, exception), Category.Exception, Priority.High);
    }

    public static void Log(string message)
    {
      Instance.Log(message, Category.Information, Priority.Normal);
    }

    public static void Log(string message, Category category)
    {
      Instance.Log(message, category, Priority.Normal);
    }

    public static void Log(string message, Category category, Priority priority)
    {
      Instance.Log(message, category, priority);
    }

    public static void Flush()
    {
      Instance.Flush();
    }

    /// <summary>
    /// Assign a custom logger before the first log call, or the default one is created; assigning
    /// null makes the next read create a new default logger.
    /// </summary>
    public static ILogger Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new TextFileLogger("VaioTouchSearchToolkit");
        }

        return _instance;
      }

      set
      {
        _instance = value;
      }
    }

    public static void SetLogName(string logName)
    {
      Instance.SetLogName(logName);
    }

    /// <summary>
    /// Example: message "Load failed" with exception "Boom" wrapping "Inner" gives the lines Load
    /// failed, Boom, Boom's stack trace, Inner, Inner's stack trace. A null exception leaves the
    /// message unchanged.
    /// </summary>
    private static string BuildString(string buff, Exception exception)
    {
      if (exception != null)
      {
        if (string.IsNullOrEmpty(buff))
        {
          buff = exception.Message;
        }
        else
        {
          buff += Environment.NewLine + exception.Message;
        }

        if (!string.IsNullOrEmpty(exception.StackTrace))
        {
          buff += Environment.NewLine + exception.StackTrace;
        }

        if (exception.InnerException != null)
        {
          buff = BuildString(buff, exception.InnerException);
        }
      }

      return buff;
    }

  } // LogHelper

  #endregion Helper class
}
