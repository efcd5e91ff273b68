/*
 * Builds one category's display settings from a Category XML element, choosing localized Title and
 * Description text for a requested culture. CreateFromXmlElement walks every element nested under
 * the container and fills the property that matches each element's name, parsing numbers and enum
 * names and OR-ing flag lists together. Title and Description go through GetLocalizedValue, which
 * tries the given culture, then the installed UI culture, then en-US, each through
 * GetLocalizedValueFromCulture. A result without a title or a known display style is discarded,
 * and null is returned instead.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Search.Provider.Model;

namespace Search.Configuration.Model
{
    /// <summary>
    /// CategoryDisplayInfo gathers the information that the UI is supposed to know how to
    /// display for one category
    /// </summary>
    public class CategoryDisplayInfo
    {
        /// <summary>
        /// MaxItems starts at this value when the element is absent, and takes it when the MaxItems
        /// text is not an integer.
        /// </summary>
        private const int DefaultMaxItems = 100;

        public CategoryDisplayInfo()
        {
            // Unknown marks a style that was never set or failed to parse, and IsValid rejects it.
            DisplayStyle = DisplayStyle.Unknown;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public int DisplayPriority { get; set; }
        public DisplayStyle DisplayStyle { get; set; }
        public DisplaySize DisplaySize { get; set; }
        public SearchTypes SearchTypes { get; set; }
        public int MaxItems { get; set; }
        public DisplayAttributes DisplayAttributes { get; set; }

        /// <summary>
        /// A category is usable only with a non-empty title and a recognised display style;
        /// CreateFromXmlElement returns null otherwise.
        /// </summary>
        private bool IsValid
        {
            get
            {
                return !String.IsNullOrEmpty(Title) && DisplayStyle != DisplayStyle.Unknown;
            }
        }

        /// <summary>
        /// Helper to create the CategoryDisplayInfo from the categoryInfo.xml file
        /// </summary>
        /// <param name="categoryContainer">XInfoset that should be the "category" element in the xml</param>
        /// <param name="cultureInfo"> CultureInfo of language to use for Title and Description</param>
        /// <returns>returns the CategoryDisplayInfo structure suitable for clients</returns>
        public static CategoryDisplayInfo CreateFromXmlElement(XContainer categoryContainer, CultureInfo cultureInfo)
        {
            if (categoryContainer == null)
            {
                return null;
            }
            var result = new CategoryDisplayInfo { MaxItems = DefaultMaxItems };

            // Descendants visits every nested level, so localized children such as the culture
            // elements under Title are also enumerated here but match no branch. A repeated
            // element name overwrites the earlier value, except for flag lists, which accumulate.
            foreach (var descendant in categoryContainer.Descendants())
            {
                if (descendant.Name == "Title")
                {
                    result.Title = GetLocalizedValue(descendant, cultureInfo);
                }
                else if (descendant.Name == "Description")
                {
                    result.Description = GetLocalizedValue(descendant, cultureInfo);
                }
                else if (descendant.Name == "DisplayPriority")
                {
                    int val;
                    result.DisplayPriority = Int32.TryParse(descendant.Value, out val) ? val : DefaultMaxItems;
                }
                else if (descendant.Name == "DisplayStyle")
                {
                    DisplayStyle ds;
                    // Parsing ignores case, so "thumbnail" and "Thumbnail" both give Thumbnail; an
                    // unrecognised name leaves Unknown, which makes the category invalid.
                    result.DisplayStyle = Enum.TryParse(descendant.Value, true, out ds) ? ds : DisplayStyle.Unknown;
                }
                else if (descendant.Name == "DisplaySize")
                {
                    DisplaySize ds;
                    // A missing DisplaySize element leaves Unknown, but text that does not parse
                    // falls back to Medium.
                    result.DisplaySize = Enum.TryParse(descendant.Value, true, out ds) ? ds : DisplaySize.Medium;
                }
                else if (descendant.Name == "SearchTypes")
                {
                    // Only direct SearchType children count, and each parsed name is OR-ed in, so
                    // Start then Local gives Start | Local; unrecognised names are skipped.
                    var searchTypeElems = from searchType in descendant.Elements("SearchType")
                                          select searchType;
                    var searchTypeList = searchTypeElems.ToList();

                    foreach (var searchType in searchTypeList)
                    {
                        SearchTypes searchTypes;
                        var success = System.Enum.TryParse(searchType.Value, true, out searchTypes);

                        if (success)
                        {
                            result.SearchTypes |= searchTypes;
                        }
                    }
                }
                else if (descendant.Name == "DisplayAttributes")
                {
                    // Works like SearchTypes: each recognised DisplayAttribute child is OR-ed into
                    // the flags, and the others are ignored.
                    var displayAttributes = from displayAttribute in descendant.Elements("DisplayAttribute")
                                            select displayAttribute;
                    var displayAttributesList = displayAttributes.ToList();

                    foreach (var flag in displayAttributesList)
                    {
                        DisplayAttributes displayAttributesParsed;
                        var success = System.Enum.TryParse(flag.Value, true, out displayAttributesParsed);

                        if (success)
                        {
                            result.DisplayAttributes |= displayAttributesParsed;
                        }
                    }
                }
                else if (descendant.Name == "MaxItems")
                {
                    int val;
                    // Non-numeric text such as "many" yields DefaultMaxItems.
                    result.MaxItems = Int32.TryParse(descendant.Value, out val) ? val : DefaultMaxItems;
                }
            }

            return !result.IsValid ? null : result;
        }

        /// <summary>
        /// Finds the best text by trying three cultures in turn, and an empty value also moves on
        /// to the next attempt. If the last lookup finds nothing, the placeholder "&lt;Unknown&gt;"
        /// is returned, which still satisfies IsValid for a Title.
        /// </summary>
        private static string GetLocalizedValue(XElement descendant, CultureInfo cultureInfo)
        {
            // First try with the culture passed in
            var value = GetLocalizedValueFromCulture(descendant, cultureInfo);

            // If null, try with the system culture
            if (String.IsNullOrEmpty(value))
            {
                value = GetLocalizedValueFromCulture(descendant, CultureInfo.InstalledUICulture);
            }
            // If null, try with the default culture
            if (String.IsNullOrEmpty(value))
            {
                var ci = new CultureInfo("en-US");
                value = GetLocalizedValueFromCulture(descendant, ci);
            }
            return value ?? "<Unknown>";
        }

        /// <summary>
        /// Helper function to translate the xml localized description into human readable format
        /// </summary>
        /// <param name="descendant">Containing element for localized descriptions</param>
        /// <param name="ci">CultureInfo for desired descriptions language</param>
        /// <returns>localized description</returns>
        private static string GetLocalizedValueFromCulture(XElement descendant, CultureInfo ci)
        {
            string localizedValue = null;
            // Element names are compared upper-cased against the culture name, so "en-GB" becomes
            // "EN-GB".
            var target = ci.Name.ToUpperInvariant();
            foreach (var culture in descendant.Descendants())
            {
                // For languages with variants, ie "en", "en-US", "en-GB", etc, try for the first two letters.
                if (culture.Name.ToString().Length == 2 && target.StartsWith(culture.Name.ToString().ToUpperInvariant(), StringComparison.Ordinal))
                {
                    // A two-letter match such as <en> for EN-GB is kept, but the loop goes on, so
                    // a later exact match can replace it; a later two-letter match also overrides
                    // it.
                    localizedValue = culture.Value;
                }
                else if (culture.Name.ToString().ToUpperInvariant() == target)
                {
                    localizedValue = culture.Value;
                    // An exact match such as <en-GB> ends the search at once.
                    break;
                }
            }
            // Null when no child matches in either way.
            return localizedValue;
        }
    }
}
