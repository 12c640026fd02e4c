/*
 * Holds which licensed features a device reports, as three on/off flags and a digital output
 * count, alongside string codes for those features and the value that marks one activated. The
 * class itself does not map codes to flags.
 */
namespace ZalraNo.Model
{
    /// <summary>
    /// Contains license information from a device
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// The IDs are two-digit strings, so leading zeros matter when comparing them.
        /// </summary>
        public const string LIC_ID_INRUSH = "01";
        public const string LIC_ID_FAULT_RECORDER = "02";
        public const string LIC_ID_DIG_OUT = "03";
        public const string LIC_ID_PSTX_IFL = "04";

        public const string LIC_VAL_ACTIVATED = "0001";

        private bool inrush;
        private bool faultRecorder;
        /// <summary>
        /// Unlike the other three features, this is a count rather than a flag.
        /// </summary>
        private int digitalOutputs;
        private bool pstxIfl;

        public bool Inrush {
            get { return inrush; }
            set { inrush = value; }
        }
        public bool FaultRecorder {
            get { return faultRecorder; }
            set { faultRecorder = value; }
        }
        public int DigitalOutputs {
            get { return digitalOutputs; }
            set { digitalOutputs = value; }
        }
        public bool PstxIfl {
            get { return pstxIfl; }
            set { pstxIfl = value; }
        }
    }
}
