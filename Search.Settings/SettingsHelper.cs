/*
 * Reads and writes the user's search settings, using the SearchSettings store for most values and
 * the registry for scroll mode. Scroll mode is read from the current-user Search key under
 * Software first, then from the machine-wide installed value, and otherwise defaults to 1. Each
 * method that touches SearchSettings catches ConfigurationErrorsException and passes it to
 * HandleCorruptSettings, which deletes the broken config file and reloads it so later calls can
 * work. The CODE_ANALYSIS symbol keeps the SuppressMessage attributes below in effect, since that
 * attribute only applies when this symbol is defined.
 */
#define CODE_ANALYSIS

namespace Search.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Threading;
    using Microsoft.Win32;
    using Search.Toolkit.Logger;

    /// <summary>
    /// Contains methods to manage users application settings.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// Both scroll mode properties read this value name, from the current-user and
        /// local-machine hives respectively.
        /// </summary>
        private const string ScrollModeValueName = "ScrollMode";

        /// <summary>
        /// Gets or sets the culture information used to choose the default watermark timeout.
        /// When not set, the current UI culture is used.
        /// </summary>
        public static CultureInfo CultureInfo { get; set; }

        /// <summary>
        /// Gets the current value of the ScrollMode from Registry.
        /// </summary>
        public static int ScrollMode
        {
            get
            {
                try
                {
                    // The key is opened read-only; a missing key returns null instead of throwing,
                    // so that case falls through to the installed value.
                    RegistryKey searchRegistryKey = Registry.CurrentUser.OpenSubKey(@"Software\Sony Corporation\Search", false);
                    if (searchRegistryKey != null)
                    {
                        object value = searchRegistryKey.GetValue(ScrollModeValueName);
                        searchRegistryKey.Close();
                        // Any value stored for the user, including 0, is returned ahead of the
                        // installed value.
                        if (value != null)
                        {
                            return (int)value;
                        }
                    }

                    // Only a positive installed value is used, so the 0 that InstalledScrollMode
                    // returns for "missing" or "failed" ends at the default of 1.
                    int installedScrollMode = SettingsHelper.InstalledScrollMode;
                    if (installedScrollMode > 0)
                    {
                        return installedScrollMode;
                    }
                }
                catch (IOException)
                {
                    // A failure reading the registry gives the same default, 1, as having no value
                    // at all.
                    return 1;
                }
                catch (UnauthorizedAccessException)
                {
                    return 1;
                }
                catch (SecurityException)
                {
                    return 1;
                }

                return 1;
            }
        }

        /// <summary>
        /// Gets the value of the installed ScrollMode from HKMachine.
        /// </summary>
        public static int InstalledScrollMode
        {
            get
            {
                try
                {
                    RegistryKey searchRegistryKey = Registry.LocalMachine.OpenSubKey(@"Software\Sony Corporation\Search", false);
                    if (searchRegistryKey != null)
                    {
                        // Passing 0 as the default makes a missing value come back as a boxed 0
                        // instead of null, so the cast below still succeeds.
                        object value = searchRegistryKey.GetValue(ScrollModeValueName, 0);
                        searchRegistryKey.Close();

                        return (int)value;
                    }
                }
                catch (IOException)
                {
                    // Read failures return 0, which ScrollMode treats as having no installed
                    // value.
                    return 0;
                }
                catch (UnauthorizedAccessException)
                {
                    return 0;
                }
                catch (SecurityException)
                {
                    return 0;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the search history list.
        /// </summary>
        /// <value>
        /// The search history list.
        /// </value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public static List<string> SearchHistory
        {
            get
            {
                try
                {
                    // A null or empty stored string means no history, so a new empty list is
                    // returned.
                    if (String.IsNullOrEmpty(SearchSettings.Default.SearchHistory))
                    {
                        return new List<string>();
                    }
                    else
                    {
                        // The history is kept as one string joined by "|S|"; for example
                        // "foo|S||S|bar" splits into ["foo", "bar"], because empty segments are
                        // dropped.
                        return new List<string>(SearchSettings.Default.SearchHistory.Split(new[] { "|S|" }, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                catch (ConfigurationErrorsException configurationException)
                {
                    SettingsHelper.HandleCorruptSettings(configurationException);

                    // After the repair attempt the caller gets an empty list; the settings are not
                    // read again here.
                    return new List<string>();
                }
            }

            set
            {
                try
                {
                    // Setting null clears the stored history instead of throwing.
                    if (value == null)
                    {
                        SearchSettings.Default.SearchHistory = string.Empty;
                    }
                    else
                    {
                        // For example ["a", "b"] is stored as "a|S|b", the form the getter splits.
                        SearchSettings.Default.SearchHistory = string.Join("|S|", value.Select(item => item.ToString(CultureInfo.InvariantCulture)).ToArray());
                    }

                    // Each assignment is written to disk at once.
                    SearchSettings.Default.Save();
                }
                catch (ConfigurationErrorsException configurationException)
                {
                    SettingsHelper.HandleCorruptSettings(configurationException);
                }
            }
        }

        /// <summary>
        /// Determines whether [is write anywhere animated].
        /// </summary>
        /// <returns>
        /// A value indicating whether the Animated Write Anywhere setting should be checked.
        /// </returns>
        public static bool IsWriteAnywhereAnimated()
        {
            // True is the result whenever the setting cannot be read.
            bool setting = true;

            try
            {
                setting = SearchSettings.Default.WriteAnywhereAnimation;
            }
            catch (ConfigurationErrorsException configurationException)
            {
                // After a repair the method still returns the initial true, not the reloaded
                // value.
                SettingsHelper.HandleCorruptSettings(configurationException);
            }

            return setting;
        }

        /// <summary>
        /// Writes the anywhere animated.
        /// </summary>
        /// <param name="enabled">
        /// A value indicating whether Animated Write Anywhere setting should be enabled.
        /// </param>
        public static void WriteAnywhereAnimated(bool enabled)
        {
            try
            {
                SearchSettings.Default.WriteAnywhereAnimation = enabled;
                // The new value is saved at once so it lasts across runs.
                SearchSettings.Default.Save();
            }
            catch (ConfigurationErrorsException configurationException)
            {
                SettingsHelper.HandleCorruptSettings(configurationException);
            }
        }

        /// <summary>
        /// Watermarks the timeout.
        /// </summary>
        /// <returns>
        /// An integer watermark timeout value.
        /// </returns>
        public static int WatermarkTimeout()
        {
            int timeout;

            try
            {
                timeout = SearchSettings.Default.WatermarkTimeout;
                // Zero marks a timeout that has not yet been chosen, which triggers the
                // language-based default.
                if (timeout == 0)
                {
                    if (CultureInfo == null)
                    {
                        // The calling thread's UI culture is kept in the static property, so later
                        // calls use it even from other threads.
                        CultureInfo = Thread.CurrentThread.CurrentUICulture;
                    }

                    // For example ja-JP gives "ja", upper-cased to "JA", which picks the Asian
                    // default; en-US gives "EN" and the Roman default.
                    switch (CultureInfo.TwoLetterISOLanguageName.ToUpperInvariant())
                    {
                        case "JA":
                        case "ZH":
                        case "KO":
                            timeout = SearchSettings.Default.WatermarkTimeoutAsian;
                            // The chosen default is stored in memory but not saved here, so later
                            // calls in this run return it directly while it is non-zero.
                            SearchSettings.Default.WatermarkTimeout = timeout;
                            LogHelper.Log("Asian language default: " + timeout);
                            break;
                        default:
                            timeout = SearchSettings.Default.WatermarkTimeoutRoman;
                            SearchSettings.Default.WatermarkTimeout = timeout;
                            LogHelper.Log("Roman language default: " + timeout);
                            break;
                    }
                }
            }
            catch (ConfigurationErrorsException configurationException)
            {
                SettingsHelper.HandleCorruptSettings(configurationException);

                // Defaults are not an option in this case.
                switch ((CultureInfo ?? Thread.CurrentThread.CurrentUICulture).TwoLetterISOLanguageName.ToUpperInvariant())
                {
                    // Fixed values stand in for the stored defaults, which cannot be read; for
                    // example ZH gives 1200 and any other language 800.
                    case "JA":
                    case "ZH":
                    case "KO":
                        timeout = 1200;
                        break;
                    default:
                        timeout = 800;
                        break;
                }
            }

            return timeout;
        }

        /// <summary>
        /// Watermarks the timeout.
        /// </summary>
        /// <param name="timeout">
        /// An integer watermark timeout value in milliseconds.
        /// </param>
        public static void WatermarkTimeout(int timeout)
        {
            try
            {
                // No range check is made; storing 0 makes the next read choose the language
                // default again.
                SearchSettings.Default.WatermarkTimeout = timeout;
                SearchSettings.Default.Save();
            }
            catch (ConfigurationErrorsException configurationException)
            {
                SettingsHelper.HandleCorruptSettings(configurationException);
            }
        }

        /// <summary>
        /// Resets the settings to default.
        /// </summary>
        public static void ResetSettingsToDefault()
        {
            try
            {
                // Any configuration error while resetting goes through the same repair path as the
                // other methods.
                SearchSettings.Default.Reset();
            }
            catch (ConfigurationErrorsException configurationException)
            {
                SettingsHelper.HandleCorruptSettings(configurationException);
            }
        }

        /// <summary>
        /// Handles the corrupt settings.
        /// </summary>
        /// <param name="exception"> The exception. </param>
        /// <returns> A value indicating where the corrupt settings exception was handled. </returns>
        public static bool HandleCorruptSettings(Exception exception)
        {
            // Exceptions that are not configuration errors return false without logging, so the
            // caller keeps responsibility for them.
            ConfigurationErrorsException configurationException = exception as ConfigurationErrorsException; 
            if (configurationException == null)
            {
                return false;
            }

            LogHelper.LogException("SettingsHelper exception: ", exception);
            try
            {
                // The inner ConfigurationException carries the name of the file that failed to
                // parse; it is deleted before reloading so the reload does not read it again.
                ConfigurationException innerException = exception.InnerException as ConfigurationException;
                // Without such an inner exception nothing is deleted, but the reset and reload
                // below still run.
                if (innerException != null)
                {
                    File.Delete(innerException.Filename);
                }

                SearchSettings.ResetFromError();
                // Reload reads the settings again and Save writes a new file, so later reads do
                // not hit the same error.
                SearchSettings.Default.Reload();
                SearchSettings.Default.Save();

                return true;
            }
            catch (ArgumentException)
            {
                // A failed delete or save returns false and leaves the settings unrepaired; the
                // callers in this class ignore the result and return their own fallback values.
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
