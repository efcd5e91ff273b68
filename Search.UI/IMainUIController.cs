/*
 * Contract for the top-level search UI controller, covering window state, ink input, languages,
 * categories and focus. CurrentUIState has only a getter here, so callers change state through
 * GoToState. Ink is held in InkStrokesData and edited through the clear and space methods.
 */
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Search.Toolkit.BaseClasses;
using Search.Configuration;
using Search.Toolkit.Metrics;
using Search.UI.Common;

namespace Search.UI
{
    public interface IMainUIController
    {
        MainUIState CurrentUIState { get; }
        DisplayInfo DisplaySettings { get; set; }
        bool CaptureInputToFile { get; set; }
        string InputFileName { get; set; }
        IServiceLocator ServiceLocator { get; set; }
        CultureInfo InputLanguage { get; set; }
        CultureInfo DisplayLanguage { get; set; }
        InkData InkStrokesData { get; set; }
        Categories DisplayCategories { get; set; }
        bool IsWriting { get; set; }
        bool HasResults { get; set; }
        /// <summary>
        /// Read-only here, matching the ScrollContext exposed by ISearchViewModelSupport.
        /// </summary>
        UIElement ScrollContext { get; }
        bool IsWaitingInk { get; set; }
        SearchInputTypes InputTypes { get; set; }

        void BringUIForward();
        void ShowSettings();
        /// <summary>
        /// Asynchronous, so callers must await the returned Task to know the transition has
        /// finished.
        /// </summary>
        Task GoToState(MainUIState newState);
        bool IsWaitingForInkResults();
        void ClearInkData();
        void AddSpaceCharacterToInk();
        void RemoveSpaceCharacterFromInk();
        void WindowsKeyDown(bool down);
        /// <summary>
        /// Same signature as ISearchViewModelSupport.SetFocus, so the call can be passed straight
        /// through.
        /// </summary>
        void SetFocus(FocusType focusType, KeyEventArgs key);
    }
}
