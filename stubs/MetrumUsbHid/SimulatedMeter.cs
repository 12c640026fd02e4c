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
        /// It leaves the factory with EN 50160 LV as report norm and its settings.
        /// </summary>
        private Dictionary<string, string> configuration = new Dictionary<string, string>()
        {
            { "B3", "230" },
            // Unit name, report norm, flagging, 60 Hz.
            { "AH", "PQSmart" }, { "C8", "EN 50160 LV" }, { "B4", "1" }, { "BH", "0" },
            // Sags and swells: trig levels and hysteresis (% from nominal), pretrig and posttrig
            // (s), sliding reference, waveforms recorded with their pretrig and posttrig (cycles).
            { "A1", "10" }, { "A2", "10" }, { "C6", "2" }, { "C4", "1" }, { "C5", "1" },
            { "A3", "0" }, { "B5", "1" }, { "BF", "5" }, { "BG", "10" },
            // Transients: pretrig and posttrig (cycles), trig level (%) under both its tags.
            { "A5", "1" }, { "A6", "2" }, { "CB", "20" }, { "CA", "20" },
            // Voltage leaps: recorded as events, steady-state level (%).
            { "BC", "1" }, { "7D", "3" },
            // Storage intervals: voltage, THD, Pst and Plt in minutes, frequency in seconds.
            { "B6", "10" }, { "B9", "10" }, { "C0", "10" }, { "C1", "120" }, { "B7", "10" },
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
                    case 0x20:
                        return ConfigurationText();
                    case 0x21:
                        if (!StoreConfiguration(data))
                        {
                            errorCode = 0x02;
                            return null;
                        }
                        return ConfigurationText();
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
        /// The configuration as UTF-8 text: a "TAG=value" line per setting, each ended by '\n',
        /// then a line "$".
        /// </summary>
        private byte[] ConfigurationText()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> setting in configuration)
            {
                text.Append(setting.Key).Append('=').Append(setting.Value).Append('\n');
            }
            return Encoding.UTF8.GetBytes(text.Append('$').ToString());
        }

        /// <summary>
        /// Stores the settings of a block in the layout ConfigurationText writes; false, storing
        /// nothing, when a line has no '=', names a setting the unit lacks, or the "$" is missing.
        /// </summary>
        private bool StoreConfiguration(byte[] data)
        {
            Dictionary<string, string> received = new Dictionary<string, string>();
            foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
            {
                if (line.StartsWith("$"))
                {
                    foreach (KeyValuePair<string, string> setting in received)
                    {
                        configuration[setting.Key] = setting.Value;
                    }
                    return true;
                }
                int split = line.IndexOf('=');
                if (split < 0 || !configuration.ContainsKey(line.Substring(0, split)))
                {
                    return false;
                }
                received[line.Substring(0, split)] = line.Substring(split + 1);
            }
            return false;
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
