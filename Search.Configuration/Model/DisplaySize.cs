/*
 * Size options for a category's display; Unknown is the zero default.
 */
namespace Search.Configuration.Model
{
    public enum DisplaySize
    {
        Unknown,
        Small,
        Medium,
        Large
    }
}
