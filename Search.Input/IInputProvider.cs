/*
 * Describes a recognizer: callers pick a culture from the available languages, assign input, then
 * await RecognizeAsync. Changing the culture raises InputLanguageChanged.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Windows.UI.Input.Inking;

#endregion

namespace Search.Input
{
    public interface IInputProvider
    {
        IList<CultureInfo> AvailableInputLanguages { get; }
        CultureInfo CultureInfo { get; set; }
        IInput InputData { get; set; }
        Task<IRecognizedResults> RecognizeAsync();
        event EventHandler InputLanguageChanged;

    }
}
