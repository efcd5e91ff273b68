/*
 * Carries the previous and new culture of a recognizer language switch; OldCulture is null on the
 * first switch.
 */
using System;
using System.Globalization;

namespace Search.Input.Ink
{
    public class InputLanguageChangedEventArgs : EventArgs
    {
        public InputLanguageChangedEventArgs(CultureInfo oldCulture, CultureInfo newCulture)
        {
            OldCulture = oldCulture;
            NewCulture = newCulture;
        }

        public CultureInfo OldCulture { get; set; }

        public CultureInfo NewCulture { get; set; }
    }
}
