/*
 * View-model side of the search UI, extending IViewModelSupport with categories, searching, focus,
 * and the text and caret of the keyword box. Recognized-text insertion and backspace return a
 * string, while non-ink insertion returns nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Search.Configuration.Model;
using Search.UI.Common;

namespace Search.UI.ViewModel
{
    public interface ISearchViewModelSupport : IViewModelSupport
    {
        event EventHandler<LaunchSearchEventArgs> LaunchNewSearch;
        event EventHandler LaunchingExternalApp;
        UIElement ScrollContext { get; }
        bool ShowingUI { get; set; }
        void InsertCategories(IList<CategoryDisplayInfo> categories, ISearchEngine searchEngine);
        void Search(string keyword);
        void UIHidden();
        void SetFocus(FocusType focusType, KeyEventArgs key);
        string InsertRecognizedText(string newText);
        bool IsCaretInMiddle { get; }
        int CaretIndex { get; }
        string Text { get; set; }
        string PerformBackspace();
        bool HasCursorChanged();
        void InsertNonInkText(string newText);
        /// <summary>
        /// Declared directly instead of inheriting IDisposable, so a using statement cannot take
        /// this interface type.
        /// </summary>
        void Dispose();
    }
}
