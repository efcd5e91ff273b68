/*
 * Four writing states, from none through thinking and writing to scrollable.
 */
namespace Search.UI.Common
{
    public enum WritingState
    {
        None,
        Thinking,
        Writing,
        Scrollable
    }
}
