using System.Globalization;

namespace Search.Configuration
{
    /// <summary>
    /// Holds the UI culture and loads categories on first use.
    /// </summary>
    public class ConfigurationManager : IConfiguration
    {
        private Categories _categories;

        public ConfigurationManager()
        {
            // Captured once at construction; later changes to the thread culture are not picked
            // up.
            CultureInfo = CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Categories loaded from xml file
        /// </summary>
        public Categories UIConfiguration
        {
            get
            {
                // Loading happens on first read, so CultureInfo must be set before then; changing
                // it afterwards does not reload the categories.
                if (_categories == null)
                {
                    _categories = new Categories();
                    _categories.LoadCategories(CultureInfo);
                }
                return _categories;
            }
            set
            {
                _categories = value;
            }
        }

        /// <summary>
        /// Helper routine to figure out the culture to use for managing UI data
        /// </summary>
        public CultureInfo CultureInfo { get; set; }
    }
}
