namespace ZalraNo
{
    /// <summary>
    /// Strongly typed access to the localized texts in AppTextsCalrevel.resx.
    /// </summary>
    public class AppTextsCalrevel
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
                    resourceMan = new global::System.Resources.ResourceManager("ZalraNo.AppTextsCalrevel", typeof(AppTextsCalrevel).Assembly);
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
        /// Looks up a text like "About".
        /// </summary>
        public static string ABOUT
        {
            get { return ResourceManager.GetString("ABOUT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Active".
        /// </summary>
        public static string ACTIVE
        {
            get { return ResourceManager.GetString("ACTIVE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "All data".
        /// </summary>
        public static string ALL_DATA
        {
            get { return ResourceManager.GetString("ALL_DATA", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Avg".
        /// </summary>
        public static string AVG
        {
            get { return ResourceManager.GetString("AVG", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Cancel".
        /// </summary>
        public static string CANCEL
        {
            get { return ResourceManager.GetString("CANCEL", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Clear".
        /// </summary>
        public static string CLEAR
        {
            get { return ResourceManager.GetString("CLEAR", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Configuration".
        /// </summary>
        public static string CONFIGURATION
        {
            get { return ResourceManager.GetString("CONFIGURATION", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Connected".
        /// </summary>
        public static string CONNECTED
        {
            get { return ResourceManager.GetString("CONNECTED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Controller version".
        /// </summary>
        public static string CONTROLLER_VERSION
        {
            get { return ResourceManager.GetString("CONTROLLER_VERSION", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Current".
        /// </summary>
        public static string CURRENT
        {
            get { return ResourceManager.GetString("CURRENT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Cycles".
        /// </summary>
        public static string CYCLES
        {
            get { return ResourceManager.GetString("CYCLES", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "DSP version".
        /// </summary>
        public static string DSP_VERSION
        {
            get { return ResourceManager.GetString("DSP_VERSION", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Energy".
        /// </summary>
        public static string ENERGY
        {
            get { return ResourceManager.GetString("ENERGY", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Erase".
        /// </summary>
        public static string ERASE
        {
            get { return ResourceManager.GetString("ERASE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Events only".
        /// </summary>
        public static string EVENTS_ONLY
        {
            get { return ResourceManager.GetString("EVENTS_ONLY", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Exported".
        /// </summary>
        public static string EXPORTED
        {
            get { return ResourceManager.GetString("EXPORTED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Flicker".
        /// </summary>
        public static string FLICKER
        {
            get { return ResourceManager.GetString("FLICKER", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Frequency".
        /// </summary>
        public static string FREQUENCY
        {
            get { return ResourceManager.GetString("FREQUENCY", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "General".
        /// </summary>
        public static string GENERAL
        {
            get { return ResourceManager.GetString("GENERAL", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Hysteresis".
        /// </summary>
        public static string HYSTERESIS
        {
            get { return ResourceManager.GetString("HYSTERESIS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Imported".
        /// </summary>
        public static string IMPORTED
        {
            get { return ResourceManager.GetString("IMPORTED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Individual harmonics".
        /// </summary>
        public static string INDIVIDUAL_HARMONICS
        {
            get { return ResourceManager.GetString("INDIVIDUAL_HARMONICS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Max".
        /// </summary>
        public static string MAX_SHORT_MAXIMUM
        {
            get { return ResourceManager.GetString("MAX_SHORT_MAXIMUM", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Meter".
        /// </summary>
        public static string METER
        {
            get { return ResourceManager.GetString("METER", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Min".
        /// </summary>
        public static string MIN_SHORT_MINIMUM
        {
            get { return ResourceManager.GetString("MIN_SHORT_MINIMUM", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Model".
        /// </summary>
        public static string MODEL
        {
            get { return ResourceManager.GetString("MODEL", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Nominal voltage".
        /// </summary>
        public static string NOMINAL_VOLTAGE
        {
            get { return ResourceManager.GetString("NOMINAL_VOLTAGE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Norm".
        /// </summary>
        public static string NORM
        {
            get { return ResourceManager.GetString("NORM", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "OK".
        /// </summary>
        public static string OK
        {
            get { return ResourceManager.GetString("OK", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Phase".
        /// </summary>
        public static string PHASE
        {
            get { return ResourceManager.GetString("PHASE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Posttrig".
        /// </summary>
        public static string POSTTRIG
        {
            get { return ResourceManager.GetString("POSTTRIG", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Pretrig".
        /// </summary>
        public static string PRETRIG
        {
            get { return ResourceManager.GetString("PRETRIG", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Reactive".
        /// </summary>
        public static string REACTIVE
        {
            get { return ResourceManager.GetString("REACTIVE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Record as event".
        /// </summary>
        public static string RECORD_AS_EVENT
        {
            get { return ResourceManager.GetString("RECORD_AS_EVENT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Record waveforms".
        /// </summary>
        public static string RECORD_WAVEFORMS
        {
            get { return ResourceManager.GetString("RECORD_WAVEFORMS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Sags".
        /// </summary>
        public static string SAGS
        {
            get { return ResourceManager.GetString("SAGS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Serial number".
        /// </summary>
        public static string SERIAL_NUMBER
        {
            get { return ResourceManager.GetString("SERIAL_NUMBER", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Setting the configuration failed".
        /// </summary>
        public static string SET_CONFIG_FAILED
        {
            get { return ResourceManager.GetString("SET_CONFIG_FAILED", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Signalling voltages".
        /// </summary>
        public static string SIGNALLING_VOLTAGES
        {
            get { return ResourceManager.GetString("SIGNALLING_VOLTAGES", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Sliding reference".
        /// </summary>
        public static string SLIDING_REFERENCE
        {
            get { return ResourceManager.GetString("SLIDING_REFERENCE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Steady state level".
        /// </summary>
        public static string STEADY_STATE_LEVEL
        {
            get { return ResourceManager.GetString("STEADY_STATE_LEVEL", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Storage intervals".
        /// </summary>
        public static string STORAGE_INTERVALS
        {
            get { return ResourceManager.GetString("STORAGE_INTERVALS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Swells".
        /// </summary>
        public static string SWELLS
        {
            get { return ResourceManager.GetString("SWELLS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Temperature".
        /// </summary>
        public static string TEMPERATURE
        {
            get { return ResourceManager.GetString("TEMPERATURE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "THD".
        /// </summary>
        public static string THD
        {
            get { return ResourceManager.GetString("THD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Transients".
        /// </summary>
        public static string TRANSIENTS
        {
            get { return ResourceManager.GetString("TRANSIENTS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Trig level".
        /// </summary>
        public static string TRIG_LEVEL
        {
            get { return ResourceManager.GetString("TRIG_LEVEL", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Unbalance".
        /// </summary>
        public static string UNBALANCE
        {
            get { return ResourceManager.GetString("UNBALANCE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Unit name".
        /// </summary>
        public static string UNIT_NAME
        {
            get { return ResourceManager.GetString("UNIT_NAME", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Version".
        /// </summary>
        public static string VERSION
        {
            get { return ResourceManager.GetString("VERSION", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Voltage".
        /// </summary>
        public static string VOLTAGE
        {
            get { return ResourceManager.GetString("VOLTAGE", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Voltage leaps".
        /// </summary>
        public static string VOLTAGE_LEAPS
        {
            get { return ResourceManager.GetString("VOLTAGE_LEAPS", resourceCulture); }
        }

        /// <summary>
        /// Looks up a text like "Waveforms".
        /// </summary>
        public static string WAVEFORMS
        {
            get { return ResourceManager.GetString("WAVEFORMS", resourceCulture); }
        }
    }
}
