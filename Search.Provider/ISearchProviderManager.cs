/*
 * Contract for discovering search providers, applying one culture to each of them, and finding a
 * provider by its concrete type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Search.Provider.Model;

namespace Search.Provider
{
    public interface ISearchProviderManager
    {
        IList<ISearchProvider> AvailableProviders { get; }

        bool SetCultureInfo(CultureInfo info);
        
        ISearchProvider GetProvider(Type providerType);
    }
}
