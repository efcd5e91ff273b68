/*
 * Category and priority levels that accompany each message passed to a logger.
 */
namespace Search.Toolkit.Logger
{
  public enum Category
  {
    Debug,
    Information,
    Warning,
    Exception
  }

  public enum Priority
  {
    None = 0,
    Low,
    Normal,
    High
  }
}
