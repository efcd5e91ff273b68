/*
 * Finds search providers by loading each assembly named Search.Provider.*.dll in the application
 * base directory and creating an instance of every concrete type that implements ISearchProvider.
 * The scan runs on the first read of AvailableProviders, and the list is cached in a field.
 * GetProvider and SetCultureInfo both read the cached list. An assembly whose types fail to load,
 * or that raises a security error, is logged and skipped, and the scan moves on to the next file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using Search.Provider.Model;
using Search.Toolkit.Logger;

namespace Search.Provider
{
    public class SearchProviderManager : ISearchProviderManager
    {
        #region ISearchProviderManager Members

        /// <summary>
        /// Null until the first GetProviders call, then the cached list; nothing resets it, so DLLs
        /// added after the scan are never picked up.
        /// </summary>
        List<ISearchProvider> _searchProviders;

        /// <summary>
        /// Each read goes through GetProviders, so the first read pays for the directory scan and
        /// later reads return the same list instance.
        /// </summary>
        public IList<ISearchProvider> AvailableProviders
        {
            get
            {
                return GetProviders();
            }
        }

        /// <summary>
        /// Compares exact runtime types, so passing a base class or an interface type returns null.
        /// </summary>
        public ISearchProvider GetProvider(Type providerType)
        {
            foreach (var provider in AvailableProviders)
            {
                if (provider.GetType() == providerType)
                    return provider;
            }

            return null;
        }

        /// <summary>
        /// Assigns the same CultureInfo instance to every discovered provider; with no providers it
        /// does nothing and still returns true.
        /// </summary>
        public bool SetCultureInfo(System.Globalization.CultureInfo info)
        {
            foreach (var provider in AvailableProviders)
            {
                provider.CultureInfo = info;
            }

            return true;
        }

        #endregion

        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", 
                    MessageId = "System.Reflection.Assembly.LoadFrom")]
        IList<ISearchProvider> GetProviders()
        {
            // The scan happens only on the call that finds the field null.
            if (_searchProviders == null)
            {
                _searchProviders = new List<ISearchProvider>();
                string directory = AppDomain.CurrentDomain.BaseDirectory;
                // If the base directory doesn't exist, the cached list stays empty instead of
                // throwing.
                if (Directory.Exists(directory))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    // Matches only files in the top directory, for example
                    // Search.Provider.Web.dll.
                    FileInfo[] dlls = directoryInfo.GetFiles("Search.Provider.*.dll");

                    foreach (FileInfo dllFile in dlls)
                    {
                        try
                        {
                            // A matching file that is not a .NET assembly throws
                            // BadImageFormatException, which neither catch below handles, so it
                            // propagates out of GetProviders.
                            Assembly assembly = Assembly.LoadFrom(dllFile.FullName);
                            // If any type can't be loaded, GetTypes throws
                            // ReflectionTypeLoadException before the loop runs, so this assembly
                            // adds no providers.
                            Type[] types = assembly.GetTypes();
                            foreach (var t in types)
                            {
                                var interfaces = new List<Type>(t.GetInterfaces());
                                // IsAbstract is also true for interfaces, so those are skipped;
                                // GetInterfaces includes inherited interfaces, so a subclass of a
                                // provider also qualifies.
                                if (!t.IsAbstract && interfaces.Contains(typeof(ISearchProvider)))
                                {
                                    // Every concrete type that implements ISearchProvider is
                                    // instantiated, so each needs a public parameterless constructor;
                                    // otherwise the exception is not caught here and escapes the loop.
                                    _searchProviders.Add(Activator.CreateInstance(t) as ISearchProvider);
                                }
                            }
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            // Only the exception message is logged, at high priority; the loop
                            // then continues with the next file.
                            LogHelper.Log(ex.Message, Category.Exception, Priority.High);
                        }
                        catch (SecurityException ex)
                        {
                            LogHelper.Log(ex.Message, Category.Exception, Priority.High);
                        }
                    }
                }
            }

            // Returns the cached list itself, so every caller shares and sees the same instance.
            return _searchProviders;
        }
    }
}
