/*
 * Two-value enum for choosing a top or bottom position.
 */
namespace Search.UI.Common
{
    public enum NextControlPosition
    {
        Top,
        Bottom
    }
}
