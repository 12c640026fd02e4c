namespace DomainEntities
{
    /// <summary>
    /// Strongly typed access to the localized texts in AppTexts_PQSmart.resx.
    /// </summary>
    public class AppTexts_PQSmart
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// The resource manager of these texts.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("DomainEntities.AppTexts_PQSmart", typeof(AppTexts_PQSmart).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current UI culture for lookups.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Looks up a text like "Exit".
        /// </summary>
        public static string EXIT
        {
            get { return ResourceManager.GetString("EXIT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "File".
        /// </summary>
        public static string FILE
        {
            get { return ResourceManager.GetString("FILE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Flagging".
        /// </summary>
        public static string FLAGGING
        {
            get { return ResourceManager.GetString("FLAGGING", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Help".
        /// </summary>
        public static string HELP
        {
            get { return ResourceManager.GetString("HELP", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "L-N".
        /// </summary>
        public static string L_N_SHORT
        {
            get { return ResourceManager.GetString("L_N_SHORT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "N-Earth".
        /// </summary>
        public static string N_EARTH_SHORT
        {
            get { return ResourceManager.GetString("N_EARTH_SHORT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "No meter connected".
        /// </summary>
        public static string NO_METER_CONNECTED
        {
            get { return ResourceManager.GetString("NO_METER_CONNECTED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Trend graphs".
        /// </summary>
        public static string TREND_GRAPHS
        {
            get { return ResourceManager.GetString("TREND_GRAPHS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "User defined settings (no reports)".
        /// </summary>
        public static string USER_DEFINED_SETTINGS_NO_REPORTS
        {
            get { return ResourceManager.GetString("USER_DEFINED_SETTINGS_NO_REPORTS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "The storage intervals are changed. The unit&#x27;s recorded data will not fit a report. Continue?".
        /// </summary>
        public static string W_CHANGE_STORAGE_INTERVALS
        {
            get { return ResourceManager.GetString("W_CHANGE_STORAGE_INTERVALS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "With user defined settings no reports can be made.".
        /// </summary>
        public static string W_NO_REPORT
        {
            get { return ResourceManager.GetString("W_NO_REPORT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Write the configuration to the unit?".
        /// </summary>
        public static string W_WRITE_CONFIG_TO_UNIT
        {
            get { return ResourceManager.GetString("W_WRITE_CONFIG_TO_UNIT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Real-time values".
        /// </summary>
        public static string REAL_TIME_VALUES
        {
            get { return ResourceManager.GetString("REAL_TIME_VALUES", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Short interrupts".
        /// </summary>
        public static string SHORT_INTERRUPTS
        {
            get { return ResourceManager.GetString("SHORT_INTERRUPTS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Long interrupts".
        /// </summary>
        public static string LONG_INTERRUPTS
        {
            get { return ResourceManager.GetString("LONG_INTERRUPTS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "HF transients".
        /// </summary>
        public static string HF_TRANSIENTS
        {
            get { return ResourceManager.GetString("HF_TRANSIENTS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Memory used".
        /// </summary>
        public static string MEMORY_USED
        {
            get { return ResourceManager.GetString("MEMORY_USED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Unit time".
        /// </summary>
        public static string UNIT_TIME
        {
            get { return ResourceManager.GetString("UNIT_TIME", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Latest event".
        /// </summary>
        public static string LATEST_EVENT
        {
            get { return ResourceManager.GetString("LATEST_EVENT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "The configuration was written to the unit".
        /// </summary>
        public static string CONFIGURATION_WRITTEN
        {
            get { return ResourceManager.GetString("CONFIGURATION_WRITTEN", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Download".
        /// </summary>
        public static string DOWNLOAD
        {
            get { return ResourceManager.GetString("DOWNLOAD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Downloaded".
        /// </summary>
        public static string DOWNLOADED
        {
            get { return ResourceManager.GetString("DOWNLOADED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Start".
        /// </summary>
        public static string START
        {
            get { return ResourceManager.GetString("START", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Stop".
        /// </summary>
        public static string STOP
        {
            get { return ResourceManager.GetString("STOP", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Open the file when done".
        /// </summary>
        public static string OPEN_FILE_WHEN_DONE
        {
            get { return ResourceManager.GetString("OPEN_FILE_WHEN_DONE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Browse...".
        /// </summary>
        public static string BROWSE
        {
            get { return ResourceManager.GetString("BROWSE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Erased".
        /// </summary>
        public static string ERASED
        {
            get { return ResourceManager.GetString("ERASED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Synchronize time".
        /// </summary>
        public static string SYNCHRONIZE_TIME
        {
            get { return ResourceManager.GetString("SYNCHRONIZE_TIME", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "The unit's clock is set to the PC's time".
        /// </summary>
        public static string TIME_SYNCHRONIZED
        {
            get { return ResourceManager.GetString("TIME_SYNCHRONIZED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Update firmware".
        /// </summary>
        public static string UPDATE_FIRMWARE
        {
            get { return ResourceManager.GetString("UPDATE_FIRMWARE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Firmware updated".
        /// </summary>
        public static string FIRMWARE_UPDATED
        {
            get { return ResourceManager.GetString("FIRMWARE_UPDATED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Service".
        /// </summary>
        public static string SERVICE
        {
            get { return ResourceManager.GetString("SERVICE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Serial, model and memory".
        /// </summary>
        public static string SET_SYSTEM_INFO
        {
            get { return ResourceManager.GetString("SET_SYSTEM_INFO", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Calibrate".
        /// </summary>
        public static string CALIBRATE
        {
            get { return ResourceManager.GetString("CALIBRATE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Calibrated".
        /// </summary>
        public static string CALIBRATED
        {
            get { return ResourceManager.GetString("CALIBRATED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Memory".
        /// </summary>
        public static string MEMORY
        {
            get { return ResourceManager.GetString("MEMORY", resourceCulture); }
        }
    }
}
