/*
 * Supplies search input providers and passes a chosen culture to every one of them. It creates a
 * single ink recognizer the first time the list is read.
 */
#region Using Directives

using System.Collections.Generic;
using System.Globalization;
using Search.Input.Ink;

#endregion

namespace Search.Input
{
    public class SearchInputManager : ISearchInputManager
    {
        private List<IInputProvider> _inputProviders;
        public IList<IInputProvider> AvailableInputProviders => GetProviders();

        /// <summary>
        /// Returns true in every case; a null culture makes the ink provider throw.
        /// </summary>
        public bool SetCultureInfo(CultureInfo info)
        {
            foreach (var provider in AvailableInputProviders)
            {
                provider.CultureInfo = info;
            }
            return true;
        }

        /// <summary>
        /// An empty list is also rebuilt, with a fresh recognizer.
        /// </summary>
        private IList<IInputProvider> GetProviders()
        {
            if (_inputProviders == null || _inputProviders.Count <= 0)
            {
                _inputProviders = new List<IInputProvider>();
                InkRecognizer recognizer = new InkRecognizer();
                _inputProviders.Add(recognizer);
            }

            return _inputProviders;
        }
    }
}
