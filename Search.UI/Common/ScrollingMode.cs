/*
 * Three scrolling modes: none, any finger, or only multiple fingers.
 */
namespace Search.UI.Common
{
    public enum ScrollingMode
    {
        None,
        AnyFinger,
        MultipleFingers
    }
}
