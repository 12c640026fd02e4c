// Stand-in for the power-quality meter on the USB link: it keeps its own state and answers each
// command from it, in the byte layouts that BoPQSmart.BoParsing reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MetrumUsbHid
{
    /// <summary>
    /// The simulated meter behind <see cref="UsbHidWrapper"/>.
    /// </summary>
    public class SimulatedMeter
    {
        /// <summary>
        /// The meter's USB vendor id.
        /// </summary>
        public const short VendorId = 1003;

        /// <summary>
        /// The meter's USB product id.
        /// </summary>
        public const short ProductId = 8211;

        private static SimulatedMeter attached = new SimulatedMeter();

        /// <summary>
        /// The meter plugged in, or null when none is (only a test unplugs it).
        /// </summary>
        public static SimulatedMeter Attached
        {
            get { return attached; }
            set { attached = value; }
        }

        private string serial = "1A2B3C";
        private string model = "PQSmart 230";
        private float memory = 64f;
        private string dspVersion = "2.4.1";

        /// <summary>
        /// Difference between the unit's clock and the PC's.
        /// </summary>
        private TimeSpan clockOffset = TimeSpan.FromMinutes(-3);

        /// <summary>
        /// When the unit began recording; it records until its clock's now.
        /// </summary>
        private DateTime dataStart = DateTime.Now.AddHours(-6);

        /// <summary>
        /// Events counted: sags, swells, short and long interrupts, transients, HF transients,
        /// voltage leaps Ustat and Umax.
        /// </summary>
        private int[] eventCounts = new int[] { 3, 1, 0, 1, 2, 0, 1, 0 };

        /// <summary>
        /// The latest event in the text layout Parser.ParseEvent reads, empty when none.
        /// </summary>
        private string latestEvent = "";

        /// <summary>
        /// The unit's configuration: parameter tag to value text ("B3" is the nominal voltage).
        /// </summary>
        private Dictionary<string, string> configuration = new Dictionary<string, string>()
        {
            { "B3", "230" },
        };

        /// <summary>
        /// The unit's clock.
        /// </summary>
        public DateTime Now
        {
            get { return DateTime.Now + clockOffset; }
        }

        /// <summary>
        /// The configured nominal voltage (tag B3).
        /// </summary>
        public double NominalVoltage
        {
            get { return double.Parse(configuration["B3"], CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Hex serial number.
        /// </summary>
        public string Serial
        {
            get { return serial; }
            set { serial = value; }
        }

        /// <summary>
        /// Model name.
        /// </summary>
        public string Model
        {
            get { return model; }
            set { model = value; }
        }

        /// <summary>
        /// Memory size.
        /// </summary>
        public float Memory
        {
            get { return memory; }
            set { memory = value; }
        }

        /// <summary>
        /// Answers one command; a nonzero error code means the command was refused.
        /// </summary>
        public byte[] Answer(byte command, byte[] data, out byte errorCode)
        {
            errorCode = 0;
            lock (this)
            {
                switch (command)
                {
                    case 0x14:
                        return SystemInfo();
                    default:
                        errorCode = 0x01;
                        return null;
                }
            }
        }

        /// <summary>
        /// Identity: serial at 0, model at 100, memory float at 300, DSP version at 304.
        /// </summary>
        private byte[] SystemInfo()
        {
            byte[] b = new byte[344];
            PutString(b, 0, serial, 100);
            PutString(b, 100, model, 100);
            Array.Copy(BitConverter.GetBytes(memory), 0, b, 300, 4);
            PutString(b, 304, dspVersion, 40);
            return b;
        }

        /// <summary>
        /// Writes ASCII text into a NUL-padded field.
        /// </summary>
        private static void PutString(byte[] b, int index, string text, int width)
        {
            byte[] s = Encoding.ASCII.GetBytes(text);
            Array.Copy(s, 0, b, index, Math.Min(s.Length, width));
        }
    }
}
