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
        private string latestEvent = "020;" + DateTime.Now.AddHours(-2).ToString(TimeFormat, CultureInfo.InvariantCulture);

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
            set { configuration["B3"] = value.ToString(CultureInfo.InvariantCulture); }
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
                    case 0x13:
                        return RealTimeValues();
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
        /// When the real-time values were last asked for; "since last command" spans from here.
        /// </summary>
        private DateTime lastRealTimeQuery = DateTime.MinValue;

        /// <summary>
        /// Real-time values: unit time, data start and end, latest event, event counters, memory
        /// used and max, report status, voltages, HF, frequency, THD, harmonics, flicker and one
        /// period of each waveform, with the gaps BoParsing skips.
        /// </summary>
        private byte[] RealTimeValues()
        {
            DateTime now = Now;
            DateTime since = lastRealTimeQuery > now.AddMinutes(-10) ? lastRealTimeQuery : now.AddSeconds(-2);
            lastRealTimeQuery = now;
            double min, max, avg, minN, maxN, avgN, min10, max10, avg10, minN10, maxN10, avgN10;
            Range(since, now, out min, out max, out avg, out minN, out maxN, out avgN);
            Range(now.AddMinutes(-10), now, out min10, out max10, out avg10, out minN10, out maxN10, out avgN10);
            double thd = 0;
            for (int order = 2; order < 51; order++)
            {
                thd += Harmonic(order) * Harmonic(order);
            }
            thd = Math.Sqrt(thd);
            // The memory would fill up in 60 days of recording.
            double memoryUsed = Math.Min(memory, Math.Max(0, (now - dataStart).TotalDays) * memory / 60);

            byte[] b = new byte[3049];
            PutString(b, 0, now.ToString(TimeFormat, CultureInfo.InvariantCulture), 23);
            PutString(b, 23, dataStart.ToString(TimeFormat, CultureInfo.InvariantCulture), 23);
            PutString(b, 46, now.ToString(TimeFormat, CultureInfo.InvariantCulture), 23);
            PutString(b, 69, latestEvent, 256);
            int i = 325;
            foreach (int count in eventCounts)
            {
                PutFloats(b, ref i, count);
            }
            // A report needs a week of data (0 = OK, 2 = no report).
            PutFloats(b, ref i, memoryUsed, memory, (now - dataStart).TotalDays >= 7 ? 0 : 2);
            i += 40;
            PutFloats(b, ref i, LineVoltage(now), NeutralVoltage(now), LineVoltage(now), NeutralVoltage(now),
                avg, avgN, avg10, avgN10, min10, minN10, max10, maxN10, min, minN, max, maxN);
            // Phase angle between the channels, HF level and its latest peaks.
            PutFloats(b, ref i, 180, 0.05, 0.4, -0.4);
            i += 40;
            PutFloats(b, ref i, 50 + 0.02 * Math.Sin(2 * Math.PI * now.TimeOfDay.TotalSeconds / 45), thd, thd, thd, thd);
            for (int channel = 0; channel < 2; channel++)
            {
                for (int order = 1; order < 51; order++)
                {
                    PutFloats(b, ref i, Harmonic(order));
                }
            }
            i += 40;
            // Flicker grows with the voltage leaps counted: Pst, Plt, instantaneous.
            double pst = 0.2 + 0.1 * (eventCounts[6] + eventCounts[7]);
            PutFloats(b, ref i, pst, 0.8 * pst, 0.5 * pst);
            // One period of each channel, sampled 256 times, a sine whose RMS is the channel's voltage.
            for (int n = 0; n < 256; n++)
            {
                PutFloats(b, ref i, Math.Sqrt(2) * LineVoltage(now) * Math.Sin(2 * Math.PI * n / 256));
            }
            for (int n = 0; n < 256; n++)
            {
                PutFloats(b, ref i, Math.Sqrt(2) * NeutralVoltage(now) * Math.Sin(2 * Math.PI * n / 256));
            }
            return b;
        }

        /// <summary>
        /// L-N voltage at a time: the nominal voltage swaying 1 % over a minute and a half.
        /// </summary>
        private double LineVoltage(DateTime time)
        {
            return NominalVoltage * (1 + 0.01 * Math.Sin(2 * Math.PI * time.TimeOfDay.TotalSeconds / 90));
        }

        /// <summary>
        /// N-Earth voltage at a time: 0.4 % of the nominal voltage, swaying by a third.
        /// </summary>
        private double NeutralVoltage(DateTime time)
        {
            return NominalVoltage * 0.004 * (1 + 0.3 * Math.Sin(2 * Math.PI * time.TimeOfDay.TotalSeconds / 37));
        }

        /// <summary>
        /// Minimum, maximum and average of both voltages between two times.
        /// </summary>
        private void Range(DateTime from, DateTime to, out double min, out double max, out double avg,
            out double minN, out double maxN, out double avgN)
        {
            min = minN = double.MaxValue;
            max = maxN = double.MinValue;
            avg = avgN = 0;
            const int steps = 50;
            for (int n = 0; n <= steps; n++)
            {
                DateTime t = from.AddTicks((to - from).Ticks * n / steps);
                double u = LineVoltage(t), uN = NeutralVoltage(t);
                min = Math.Min(min, u);
                max = Math.Max(max, u);
                minN = Math.Min(minN, uN);
                maxN = Math.Max(maxN, uN);
                avg += u / (steps + 1);
                avgN += uN / (steps + 1);
            }
        }

        /// <summary>
        /// Harmonic of an order in percent of the fundamental: the odd ones fall off, the even
        /// ones are nearly nil.
        /// </summary>
        private static double Harmonic(int order)
        {
            if (order == 1)
            {
                return 100;
            }
            return order % 2 == 1 ? 6.0 / order : 0.05;
        }

        /// <summary>
        /// Writes values as 4-byte floats, moving the index on.
        /// </summary>
        private static void PutFloats(byte[] b, ref int index, params double[] values)
        {
            foreach (double value in values)
            {
                Array.Copy(BitConverter.GetBytes((float)value), 0, b, index, 4);
                index += 4;
            }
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
        /// Recorded data between the two times of the request (23 ASCII chars each): the unit's
        /// identity and event counts, then one line per storage interval (tag B6, in minutes)
        /// after dataStart up to the unit's now, with the voltages L-N and N-Earth the unit
        /// measured then.
        /// </summary>
        private byte[] Download(byte[] data)
        {
            TimeSpan interval = TimeSpan.FromMinutes(double.Parse(configuration["B6"], CultureInfo.InvariantCulture));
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
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss};{1:F2};{2:F2}",
                    t, LineVoltage(t), NeutralVoltage(t)));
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
