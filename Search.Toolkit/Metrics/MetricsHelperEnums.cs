/*
 * Value sets for metrics reports; OnOff members are written by name, so renaming them changes the
 * reported values.
 */
namespace Search.Toolkit.Metrics
{
  public enum DismissalCause
  {
    ExitButton = 0,
    ResultSelected,
    FocusAway,
  }

  public enum LaunchInvokeMethod
  {
    Charms = 0,
    Shortcut
  }

  public enum OnOff
  {
    On,
    Off,
  }

  public enum ApplicationButtonType
  {
    Backspace = 0,
    Clear,
    Space,
    Setup,
    WebSearch,
    Keyboard,
    Help,
  }
}
