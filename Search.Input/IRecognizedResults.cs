/*
 * Carries recognized text candidates as a string list that SetResults replaces.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace Search.Input
{
    public interface IRecognizedResults
    {
        IList<string> Results { get; }

        void SetResults(IList<string> results);
    }
}
