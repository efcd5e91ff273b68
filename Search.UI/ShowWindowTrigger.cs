/*
 * Two explicit-valued triggers for showing the window: charm bar or executable.
 */
namespace Search.UI
{
    public enum ShowWindowTrigger
    {
        CharmBarTrigger = 0,
        ExeTrigger = 1,
    }
}
