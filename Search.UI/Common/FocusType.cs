/*
 * Names the focus targets passed to SetFocus on the controller and view model.
 */
namespace Search.UI.Common
{
    public enum FocusType
    {
        InitialPosition,
        InSearchKeywordTextBox,
        InvisiblyFocused,
        OutsideCaret
    }
}
