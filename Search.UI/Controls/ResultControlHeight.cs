/*
 * Four fractional heights for a result control, from a quarter to whole.
 */
namespace Search.UI.Controls
{
    public enum ResultControlHeight
    {
        Quarter,
        Third,
        Half,
        Whole
    }
}
