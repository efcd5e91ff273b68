namespace Search.Settings
{
    using System.Configuration;

    /// <summary>
    /// Per-user application settings of the search window.
    /// </summary>
    public sealed class SearchSettings : ApplicationSettingsBase
    {
        private static SearchSettings defaultInstance = (SearchSettings)Synchronized(new SearchSettings());

        /// <summary>
        /// Gets the settings instance that SettingsHelper reads and writes.
        /// </summary>
        public static SearchSettings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SearchHistory
        {
            get { return (string)this["SearchHistory"]; }
            set { this["SearchHistory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool WriteAnywhereAnimation
        {
            get { return (bool)this["WriteAnywhereAnimation"]; }
            set { this["WriteAnywhereAnimation"] = value; }
        }

        /// <summary>
        /// Gets or sets the chosen timeout in milliseconds; 0 means it is chosen by culture.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int WatermarkTimeout
        {
            get { return (int)this["WatermarkTimeout"]; }
            set { this["WatermarkTimeout"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1200")]
        public int WatermarkTimeoutAsian
        {
            get { return (int)this["WatermarkTimeoutAsian"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("800")]
        public int WatermarkTimeoutRoman
        {
            get { return (int)this["WatermarkTimeoutRoman"]; }
        }

        /// <summary>
        /// Replaces the default instance with a new one, so values that failed to load are read
        /// again from the user's settings file.
        /// </summary>
        public static void ResetFromError()
        {
            defaultInstance = (SearchSettings)Synchronized(new SearchSettings());
        }
    }
}
