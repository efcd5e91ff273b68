/*
 * Exposes the input providers a search caller can choose from.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace Search.Input
{
    public interface ISearchInputManager
    {
        IList<IInputProvider> AvailableInputProviders { get; }
    }
}
