/*
 * A XAML markup extension that turns a resource key into a string from the Search.UI namespace,
 * and shows the key in brackets when the lookup returns null or empty.
 */
using System;
using System.Windows.Markup;
using Search.Toolkit;

namespace Search.UI.Common
{
    public class UIResourceConverterHelper : MarkupExtension
    {
        private string _key;

        public UIResourceConverterHelper(string key) :
            base()
        {
            _key = key;
        }

        [ConstructorArgument("key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            ResourceHelper.SetNamespace("Search.UI");
            string value = ResourceHelper.GetString(_key);
            if (String.IsNullOrEmpty(value))
            {
                // For example, a missing key "Save" yields "[Save]", which keeps untranslated keys
                // visible in the UI.
                return "[" + _key + "]";
            }
            return value;
        }
    }
}
