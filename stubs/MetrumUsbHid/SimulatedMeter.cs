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
        /// The firmware image last uploaded (0x50).
        /// </summary>
        private byte[] firmware = new byte[0];

        /// <summary>
        /// Times in requests and replies: 23 ASCII chars.
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd;HH:mm:ss;fff";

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
                    case 0x16:
                        return Download(data);
                    case 0x22:
                        clockOffset = ParseTime(data, 0) - DateTime.Now;
                        return Encoding.ASCII.GetBytes(Now.ToString(TimeFormat, CultureInfo.InvariantCulture));
                    case 0x23:
                        if (data[0] == 0x01)
                        {
                            Array.Clear(eventCounts, 0, eventCounts.Length);
                            latestEvent = "";
                        }
                        if (data[1] == 0x01)
                        {
                            dataStart = Now;
                        }
                        return (byte[])data.Clone();
                    case 0x50:
                        if (data.Length == 0)
                        {
                            // An empty image is refused.
                            errorCode = 0x02;
                            return null;
                        }
                        firmware = (byte[])data.Clone();
                        return BitConverter.GetBytes(firmware.Length);
                    case 0x52:
                        serial = GetString(data, 0, 100);
                        model = GetString(data, 100, 100);
                        memory = BitConverter.ToSingle(data, 200);
                        return SystemInfo();
                    case 0x53:
                        if (GetString(data, 0, 100) != serial)
                        {
                            // Calibration is refused for another unit's serial.
                            errorCode = 0x03;
                            return null;
                        }
                        return Encoding.ASCII.GetBytes(serial);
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
        /// Recorded data between the two times of the request (23 ASCII chars each): the unit's
        /// identity and event counts, then one line per storage interval (tag B6, in minutes; one
        /// minute when not configured) after dataStart up to the unit's now, with the voltages L-N
        /// and N-Earth the unit measured then.
        /// </summary>
        private byte[] Download(byte[] data)
        {
            string value;
            double minutes = configuration.TryGetValue("B6", out value) ? double.Parse(value, CultureInfo.InvariantCulture) : 1;
            TimeSpan interval = TimeSpan.FromMinutes(minutes);
            DateTime from = ParseTime(data, 0);
            DateTime to = ParseTime(data, 23);
            if (from < dataStart)
            {
                from = dataStart;
            }
            if (to > Now)
            {
                to = Now;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Unit;" + serial + ";" + model);
            sb.AppendLine("Events;" + string.Join(";", eventCounts));
            // Each line is stored when its interval ends, the first one interval after dataStart.
            long first = Math.Max(1, (long)Math.Ceiling((from - dataStart).Ticks / (double)interval.Ticks));
            for (DateTime t = dataStart.AddTicks(first * interval.Ticks); t <= to; t += interval)
            {
                double phase = t.TimeOfDay.TotalDays * 8 * Math.PI;
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss};{1:F2};{2:F2}",
                    t, NominalVoltage * (1 + 0.02 * Math.Sin(phase)), 0.5 + 0.3 * Math.Abs(Math.Cos(phase))));
            }
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Reads a time of 23 ASCII chars.
        /// </summary>
        private static DateTime ParseTime(byte[] b, int index)
        {
            return DateTime.ParseExact(Encoding.ASCII.GetString(b, index, 23), TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads NUL-terminated ASCII text from a field.
        /// </summary>
        private static string GetString(byte[] b, int index, int width)
        {
            string s = Encoding.ASCII.GetString(b, index, width);
            int end = s.IndexOf('\0');
            return end < 0 ? s : s.Substring(0, end);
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
