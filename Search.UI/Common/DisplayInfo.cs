using System.Diagnostics.CodeAnalysis;
using System.Xml.Schema;
using System.Xml.Serialization;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Input.Inking;
using Search.Toolkit.Logger;
using System.Runtime.Serialization.Json;

namespace Search.UI.Common
{
    /// <summary>
    /// This class implements the implement operations which help show margin on UI.
    /// </summary>
    public class DisplayInfo
    {
        /// <summary>
        /// Initializes a new instance of the DisplayInfo class.
        /// </summary>
        /// <param name="margin">the margin between buttons.</param>
        public DisplayInfo(System.Windows.Thickness margin)
        {
            // Holds the value as given; nothing here checks or normalizes the thickness.
            Margin = margin;
        }

        /// <summary>
        /// Gets or sets the Margin between the buttons.
        /// </summary>
        public System.Windows.Thickness Margin
        {
            // Settable after construction, so the margin can be replaced after the instance is
            // shown without rebuilding it.
            get;
            set;
        }
    }
}
