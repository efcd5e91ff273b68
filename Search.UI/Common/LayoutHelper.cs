using System;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;

namespace Search.UI.Common
{
    /// <summary>
    /// Helps the application adjust its layout to the actual physical dimensions of the screen.
    /// </summary>
    public class LayoutHelper
    {
        private const string ResourcesPath = "pack://application:,,,/Search.UI;component/Themes/";
        private static LayoutHelper _instance;

        private double _physicalWidth;

        private LayoutHelper()
        {
        }

        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        public static LayoutHelper Instance
        {
            // Created lazily on first access and reused afterwards.
            get { return _instance ?? (_instance = new LayoutHelper()); }
        }

        /// <summary>
        /// Attempts to determine if the screen has a large physical size without assuming anything about its resolution.
        /// </summary>
        private bool IsLargePhysicalSize
        {
            get
            {
                try
                {
                    // Overrides the automatic algorithm so that the widths can be entered manually.
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Sony Corporation\Search");
                    if (key != null)
                    {
                        object o = key.GetValue("PhysicalWidth", -1);
                        key.Close();
                        // A missing value yields the -1 default, so only a positive stored width
                        // replaces the measurement. It is read on every call and never cached.
                        if (o != null && (int)o > 0)
                        {
                            return (int)o > 500;
                        }
                    }

                    // The measured width is cached once it is positive. A zero or negative result
                    // is measured again on the next call.
                    if (_physicalWidth <= 0)
                    {
                        IntPtr handle = IntPtr.Zero;
                        if (Application.Current != null)
                        {
                            handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                        }

                        _physicalWidth = NativeMethods.DeterminePhysicalSize(handle);
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (SecurityException)
                {
                }

                // Reached after any of the caught registry errors too. The result is then false
                // unless a positive width was cached earlier.
                return _physicalWidth > 500;
            }
        }

        /// <summary>
        /// Computes the smallest of the width and height of the primary screen, which is used to select which dpi-dependent 
        /// resources to use. It is helpful to think of this value as an estimate (upper bound) of the spatial dimensions of 
        /// the display area, typically both along the horizontal and vertical directions.
        /// </summary>
        private static double EffectiveScreenSize
        {
            get
            {
                // Used when reading the registry throws, so the later branches still get a
                // mid-range size.
                double effectiveScreenSize = 1080;
                try
                {
                    // Overrides the automatic algorithm so that the widths can be entered manually.
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Sony Corporation\Search");
                    if (key != null)
                    {
                        // A missing value yields -1, which falls through to the screen
                        // measurement.
                        object o = key.GetValue("ScreenSize", -1);
                        key.Close();
                        if (o != null && (int)o > 0)
                        {
                            return (int)o;
                        }
                    }

                    // With a 1920x1080 primary screen this gives 1080. The smaller side keeps
                    // portrait and landscape on the same band.
                    effectiveScreenSize = Math.Min(SystemParameters.PrimaryScreenWidth,
                                                   SystemParameters.PrimaryScreenHeight);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (SecurityException)
                {
                }

                return effectiveScreenSize;
            }
        }

        /// <summary>
        /// Loads the layout resource dictionary file that corresponds to the given screen size and physical size.
        /// </summary>
        /// <param name="control">The control to load the resources for.</param>
        public void LoadCategoryControlDpiDependentResources(UserControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            double screenSize = EffectiveScreenSize;
            bool largePhysicalSize = IsLargePhysicalSize;

            string dictionaryUri = GetPlateau(screenSize, largePhysicalSize,
                                              ResourcesPath + "CategoryControlTemplates");

            // Clearing first keeps repeated calls from stacking dictionaries. It also drops any
            // other dictionary merged into this control.
            control.Resources.MergedDictionaries.Clear();
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(dictionaryUri);
            control.Resources.MergedDictionaries.Add(dictionary);
        }

        /// <summary>
        /// Loads the layout resource dictionary file that corresponds to the given screen size and physical size.
        /// </summary>
        /// <param name="window">The window to load the resources for.</param>
        public void LoadWindowDpiDependentResources(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            double screenSize = EffectiveScreenSize;
            bool largePhysicalSize = IsLargePhysicalSize;

            string dictionaryUri = GetPlateau(screenSize, largePhysicalSize, ResourcesPath + "MainDictionary");

            // Clearing first keeps repeated calls from stacking dictionaries. It also drops any
            // other dictionary merged into this window.
            window.Resources.MergedDictionaries.Clear();
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(dictionaryUri);
            window.Resources.MergedDictionaries.Add(dictionary);
        }

        private static string GetPlateau(double size, bool large, string template)
        {
            // Determine where the given screen size is within the DPI plateaus and apply appropriate 
            // resources.

            string dictionaryUri;
            // Bands are upper bounds tested in order, so the first match wins. Large displays move
            // to the next band later, e.g. a size of 1080 gives 150.xaml normally but 120.xaml
            // when large.
            if (size <= 540)
            {
                dictionaryUri = template + "60.xaml";
            }
            else if (size <= 615 && !large || size <= 720 && large)
            {
                dictionaryUri = template + "80.xaml";
            }
            else if (size <= 810 && !large || size <= 864 && large)
            {
                dictionaryUri = template + "100.xaml";
            }
            else if (size <= 900 && !large || size <= 1080 && large)
            {
                dictionaryUri = template + "120.xaml";
            }
            else if (size <= 1296)
            {
                dictionaryUri = template + "150.xaml";
            }
            else if (size > 1296)
            {
                dictionaryUri = template + "200.xaml";
            }
            else
            {
                // Also keeps the result assigned on every path, falling back to the 120 layout.
                dictionaryUri = template + "120.xaml";
            }

            return dictionaryUri;
        }
    }
}
