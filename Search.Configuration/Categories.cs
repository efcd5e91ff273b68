using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Search.Configuration.Model;
using Search.Provider.Model;
using Search.Toolkit.Logger;

namespace Search.Configuration
{
    public class Categories
    {
        /// <summary>
        /// Created lazily and never cleared, so calling LoadCategories again appends a second copy
        /// of every category.
        /// </summary>
        private IList<CategoryDisplayInfo> _categoryList;

        /// <summary>
        /// A collection of category display info retreived from the categoryinfo.xml file
        /// </summary>
        public IList<CategoryDisplayInfo> CategoryDisplayInformation
        {
            get
            {
                return _categoryList;
            }
        }

        /// <summary>
        /// Helper function to load the categories from the categoryinfo.xml file in local storage
        /// </summary>
        public void LoadCategories(CultureInfo cultureInfo)
        {
            if (_categoryList == null)
            {
                _categoryList = new List<CategoryDisplayInfo>();
            }
            LoadCategoriesFromXml(cultureInfo);

            // The sample category is added only when nothing valid was loaded, so the screen never
            // has an empty list.
            if (_categoryList.Count == 0)
            {
                // Adding fallback in case we don't find the active key in the xml
                _categoryList.Add(new CategoryDisplayInfo
                {
                    Title = "Cities",
                    Description = "Mock Local Search Provider",
                    DisplayPriority = 100,
                    DisplaySize = DisplaySize.Medium,
                    DisplayStyle = DisplayStyle.Mock,
                    MaxItems = 20,
                    DisplayAttributes = Model.DisplayAttributes.None,
                    SearchTypes = SearchTypes.Start | SearchTypes.Local
                });
            }
        }

        /// <summary>
        /// Helper function to extract the categories from the xml file into CategoryDisplayInfo structures
        /// </summary>
        private void LoadCategoriesFromXml(CultureInfo cultureInfo)
        {
            try
            {
                // The path is relative, so it resolves against the process working directory.
                var categoryXML = XDocument.Load(@"categoryinfo.xml");

                var categories = from category in categoryXML.Descendants("Category")
                                 select category;
                var categoryList = categories.ToList();

                foreach (var category in categoryList)
                {
                    var categoryInfo = CategoryDisplayInfo.CreateFromXmlElement(category, cultureInfo);
                    if (categoryInfo != null)
                    {
                        _categoryList.Add(categoryInfo);
                    }
                }
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                // Only a missing file is caught; malformed XML or other IO errors propagate to the
                // caller.
                LogHelper.LogException("LoadCategoriesFromXml()", fileNotFoundException);
            }
        }
    }
}
