using System;

namespace Search.UI.Common
{
    /// <summary>
    /// Represents the structure holding parameters for launching a search
    /// </summary>
    public class LaunchSearchEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets keyword property.
        /// </summary>
        public string Keyword { get; set; }

        /// <summary>
        /// Gets or sets link property.
        /// </summary>
        public string Link { get; set; }
    }
}
