namespace ZalraNo.Model
{
    /// <summary>
    /// Firmware versions a PQ100 meter reports on "l0", each as "major.minor.revision.build".
    /// </summary>
    public class Versions_PQ100
    {
        private string dspVersion = "";
        private string avrVersion = "";

        /// <summary>
        /// Version of the DSP firmware.
        /// </summary>
        public string DspVersion
        {
            get { return dspVersion; }
            set { dspVersion = value; }
        }

        /// <summary>
        /// Version of the AVR (communication processor) firmware.
        /// </summary>
        public string AvrVersion
        {
            get { return avrVersion; }
            set { avrVersion = value; }
        }
    }
}
