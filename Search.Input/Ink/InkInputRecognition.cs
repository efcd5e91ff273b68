/*
 * Holds recognition output as the list passed to SetResults; Results stays null until that call.
 */
using System.Collections.Generic;

namespace Search.Input.Ink
{
    public class InkInputRecognition : IRecognizedResults
    {
        private IList<string> _results;

        public IList<string> Results => _results;

        public void SetResults(IList<string> results)
        {
            _results = results;
        }
    }
}
