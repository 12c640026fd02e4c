// Stand-in for a power-quality meter reached over TCP: its own state (clock, configuration,
// recorded data, events, firmware versions and images, licence options) and the answers it
// builds from that state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MeterServer
{
    /// <summary>
    /// The meter's state, shared by all links to it.
    /// </summary>
    public class Meter
    {
        /// <summary>
        /// How times are written in commands and replies.
        /// </summary>
        public const string TimeFormat = "yyyy-MM-dd;HH:mm:ss;fff";

        private const float NeutralVoltage = 0.4f;
        private const float NeutralCurrent = 0.1f;
        private const double PowerFactor = 0.95;
        private const int SamplesPerPeriod = 128;
        private const int TestSamplesPerSecond = 512;
        private const int HighestHarmonic = 40;

        private string serial;
        private string user = "Admin";
        private string password = "<password>";
        private TimeSpan clockOffset = TimeSpan.Zero;
        private DateTime lastSynchronized;
        private DateTime recordingStart;
        private string configuration = "B3=230\r\nB6=300\r\nC8=EN 50160 LV\r\n$";
        private List<DateTime> events = new List<DateTime>();
        private string dspVersion = "0.4.5.0";
        private string avrVersion = "3.3.2.0";
        private byte[] avrImage;
        private byte[] dspImage;
        private byte[] systemInfo = new byte[177];

        /// <summary>
        /// Licence options by id (as in ZalraNo.Model.LicenseInfo), each "0000" (not active).
        /// </summary>
        private SortedDictionary<string, string> licences = new SortedDictionary<string, string>()
        {
            { "01", "0000" }, { "02", "0000" }, { "03", "0000" }, { "04", "0000" },
        };

        /// <summary>
        /// A meter with this ten-character serial that has recorded for the last three days.
        /// </summary>
        public Meter(string serial)
        {
            this.serial = serial;
            lastSynchronized = Now;
            recordingStart = Now.AddDays(-3);
            events.Add(Now.AddDays(-2));
            events.Add(Now.AddHours(-5));
        }

        /// <summary>
        /// The meter's serial.
        /// </summary>
        public string Serial
        {
            get { return serial; }
        }

        /// <summary>
        /// The user the login dialogue takes.
        /// </summary>
        public string User
        {
            get { return user; }
        }

        /// <summary>
        /// The password the login dialogue takes (each meter has its own).
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// The meter's clock.
        /// </summary>
        public DateTime Now
        {
            get { return DateTime.Now + clockOffset; }
        }

        /// <summary>
        /// The configuration text, "TAG=value" lines ended by '$'.
        /// </summary>
        public string Configuration
        {
            get { lock (this) { return configuration; } }
        }

        /// <summary>
        /// Recorded voltage events not yet erased.
        /// </summary>
        public int EventCount
        {
            get { lock (this) { return events.Count; } }
        }

        /// <summary>
        /// DSP and AVR firmware versions.
        /// </summary>
        public string[] Versions
        {
            get { lock (this) { return new string[] { dspVersion, avrVersion }; } }
        }

        /// <summary>
        /// The 177-byte system information block of the top board (addresses, ports, UART
        /// settings, names), as last written; all zero until then.
        /// </summary>
        public byte[] SystemInfo
        {
            get { lock (this) { return (byte[])systemInfo.Clone(); } }
        }

        /// <summary>
        /// Takes a new system information block; false (and nothing kept) unless it is 177 bytes.
        /// </summary>
        public bool SetSystemInfo(byte[] block)
        {
            if (block.Length != 177)
            {
                return false;
            }
            lock (this)
            {
                systemInfo = block;
            }
            return true;
        }

        /// <summary>
        /// Reads a time as written in commands.
        /// </summary>
        public static bool ParseTime(string text, out DateTime time)
        {
            return DateTime.TryParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        }

        /// <summary>
        /// The data a download request asks for: the recorded data between the two times that
        /// end it ("from" then "to", 46 characters), or all of it when allData is set; null
        /// when the times do not read.
        /// </summary>
        public byte[] Recorded(string request, bool allData)
        {
            DateTime from;
            DateTime to;
            if (allData)
            {
                return Recorded();
            }
            if (request.Length < 46 || !ParseTime(request.Substring(request.Length - 46, 23), out from) || !ParseTime(request.Substring(request.Length - 23), out to))
            {
                return null;
            }
            return Recorded(from, to);
        }

        /// <summary>
        /// Sets the clock.
        /// </summary>
        public void SetClock(DateTime time)
        {
            lock (this)
            {
                clockOffset = time - DateTime.Now;
                lastSynchronized = time;
            }
        }

        /// <summary>
        /// Takes a new configuration; false (and nothing kept) unless it ends in '$', every line
        /// is "TAG=value", and it holds a number for B3 (nominal voltage) and a positive whole
        /// number of seconds for B6 (storage interval).
        /// </summary>
        public bool SetConfiguration(string text)
        {
            Dictionary<string, string> tags = ReadTags(text);
            double nominal;
            int interval;
            if (tags == null || !tags.ContainsKey("B3") || !tags.ContainsKey("B6")
                || !double.TryParse(tags["B3"], NumberStyles.Float, CultureInfo.InvariantCulture, out nominal)
                || !int.TryParse(tags["B6"], out interval) || interval <= 0)
            {
                return false;
            }
            lock (this)
            {
                configuration = text;
            }
            return true;
        }

        /// <summary>
        /// Erases recorded data and events; recording starts again now.
        /// </summary>
        public void EraseAll()
        {
            lock (this)
            {
                recordingStart = Now;
                events.Clear();
            }
        }

        /// <summary>
        /// Erases the events before the given time.
        /// </summary>
        public void EraseEvents(DateTime before)
        {
            lock (this)
            {
                events.RemoveAll(e => e < before);
            }
        }

        /// <summary>
        /// The data recorded between two times: a line per storage interval, with its time and
        /// the mean phase voltages, currents and frequency of that interval.
        /// </summary>
        public byte[] Recorded(DateTime from, DateTime to)
        {
            StringBuilder sb = new StringBuilder();
            lock (this)
            {
                TimeSpan interval = TimeSpan.FromSeconds(StorageInterval);
                DateTime now = Now;
                for (DateTime t = recordingStart + interval; t <= now; t += interval)
                {
                    if (t < from || t > to)
                    {
                        continue;
                    }
                    float[] v = Values(t);
                    sb.Append(t.ToString(TimeFormat, CultureInfo.InvariantCulture));
                    for (int i = 0; i < 7; i++)
                    {
                        sb.Append(';').Append(v[i].ToString("0.00", CultureInfo.InvariantCulture));
                    }
                    sb.Append("\r\n");
                }
            }
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// All the data recorded.
        /// </summary>
        public byte[] Recorded()
        {
            return Recorded(DateTime.MinValue, DateTime.MaxValue);
        }

        /// <summary>
        /// The 212-byte real-time reply: four 23-byte times (clock, recording start, latest
        /// record, latest clock setting), then 30 floats: U1-U3, UN-E, I1-I4, frequency, P1-P3,
        /// Q1-Q3, S1-S3, PF1-PF3, THD U1-U3, THD I1-I3, events, records, storage interval.
        /// </summary>
        public byte[] RealTime()
        {
            byte[] b = new byte[212];
            lock (this)
            {
                DateTime now = Now;
                TimeSpan interval = TimeSpan.FromSeconds(StorageInterval);
                long records = Math.Max(0, (now - recordingStart).Ticks / interval.Ticks);
                DateTime[] times = new DateTime[] { now, recordingStart, recordingStart + TimeSpan.FromTicks(records * interval.Ticks), lastSynchronized };
                for (int i = 0; i < 4; i++)
                {
                    Encoding.ASCII.GetBytes(times[i].ToString(TimeFormat, CultureInfo.InvariantCulture), 0, 23, b, i * 23);
                }
                float[] v = Values(now);
                List<float> f = new List<float>();
                f.AddRange(new float[] { v[0], v[1], v[2], NeutralVoltage, v[3], v[4], v[5], NeutralCurrent, v[6] });
                for (int i = 0; i < 3; i++)
                {
                    f.Add(v[i] * v[3 + i] * (float)PowerFactor);
                }
                for (int i = 0; i < 3; i++)
                {
                    f.Add(v[i] * v[3 + i] * (float)Math.Sin(Math.Acos(PowerFactor)));
                }
                for (int i = 0; i < 3; i++)
                {
                    f.Add(v[i] * v[3 + i]);
                }
                f.AddRange(new float[] { (float)PowerFactor, (float)PowerFactor, (float)PowerFactor });
                for (int i = 0; i < 6; i++)
                {
                    f.Add(Thd(i % 3, i >= 3));
                }
                f.AddRange(new float[] { events.Count, records, StorageInterval });
                Floats(f).CopyTo(b, 92);
            }
            return b;
        }

        /// <summary>
        /// The reply to a real-time measurement command that both framings take, null when the
        /// command is none of them or its arguments do not read:
        /// "&lt;5" + channel string: the waveforms; nothing in the library reads this reply, so
        /// it is the plainest: for each chosen signal one period at the measured frequency, 128
        /// samples of its sine from the clock's last whole second, as 32-bit floats (what follows
        /// the channel string, as the PQ100 framing's last digit, is not read).
        /// "=4" + channel string: the harmonics; nothing reads this reply either: for each chosen
        /// signal its THD, then its levels of orders 2 to 40 in percent of the fundamental, as
        /// 32-bit floats. The stand-in measures no flicker.
        /// "?2D" + seconds: the test waveform, in the 26 + 14336 a second + 26 bytes the library
        /// expects, framed as the licence blocks are: a block header, then 512 samples a second,
        /// each the sines of U1-U3 and I1-I4 as seven 32-bit floats, then the header that ends
        /// the blocks.
        /// The channel string is a digit for each of the four channels: 1 voltage, 2 current,
        /// 3 both (CommandsUtil.GetChannelArgumentString).
        /// </summary>
        public byte[] Measurement(string command)
        {
            string code = command.Length < 2 ? command : command.Substring(0, 2);
            int seconds;
            if (command.StartsWith("?2D") && int.TryParse(command.Substring(3), out seconds) && seconds > 0)
            {
                return TestWaveform(seconds);
            }
            if ((code != "<5" && code != "=4") || command.Length < 6)
            {
                return null;
            }
            List<float> f = new List<float>();
            lock (this)
            {
                DateTime now = Now;
                float[] v = Values(now);
                double start = now.TimeOfDay.TotalSeconds % 1;
                for (int c = 0; c < 4; c++)
                {
                    int digit = command[2 + c] - '0';
                    if (digit < 0 || digit > 3)
                    {
                        return null;
                    }
                    for (int current = 0; current < 2; current++)
                    {
                        if ((digit & (1 << current)) == 0)
                        {
                            continue;
                        }
                        if (code == "<5")
                        {
                            for (int i = 0; i < SamplesPerPeriod; i++)
                            {
                                f.Add(Sample(v, c, current == 1, start + i / (v[6] * SamplesPerPeriod)));
                            }
                            continue;
                        }
                        f.Add(Thd(c, current == 1));
                        for (int order = 2; order <= HighestHarmonic; order++)
                        {
                            f.Add((float)HarmonicLevel(c, current == 1, order));
                        }
                    }
                }
            }
            return Floats(f);
        }

        /// <summary>
        /// Resets the energy counters: the 19-character time of the reset ("yyyy-MM-dd;HH:mm:ss").
        /// The stand-in counts no energy.
        /// </summary>
        public byte[] ResetEnergy()
        {
            return Encoding.ASCII.GetBytes(Now.ToString("yyyy-MM-dd;HH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The 80-byte version reply: DSP and AVR versions, 40 NUL-padded bytes each.
        /// </summary>
        public byte[] VersionBytes()
        {
            byte[] b = new byte[80];
            string[] v = Versions;
            Encoding.ASCII.GetBytes(v[0], 0, v[0].Length, b, 0);
            Encoding.ASCII.GetBytes(v[1], 0, v[1].Length, b, 40);
            return b;
        }

        /// <summary>
        /// The licence options as blocks: per option a 26-byte header (ASCII hex blocks left,
        /// block id, info, data length, then CR LF) and its id and value; a header with no blocks
        /// left ends them.
        /// </summary>
        public byte[] LicenceBlocks()
        {
            StringBuilder sb = new StringBuilder();
            lock (this)
            {
                int left = licences.Count;
                foreach (KeyValuePair<string, string> licence in licences)
                {
                    sb.Append(BlockHeader(left, licences.Count - left + 1, 6));
                    sb.Append(licence.Key).Append(licence.Value);
                    left--;
                }
            }
            sb.Append(BlockHeader(0, 0, 0));
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Keeps a firmware image until the upgrade; returns its length, 0 when it is empty.
        /// </summary>
        public int Upload(bool dsp, byte[] image)
        {
            lock (this)
            {
                if (dsp)
                {
                    dspImage = image.Length > 0 ? image : null;
                }
                else
                {
                    avrImage = image.Length > 0 ? image : null;
                }
            }
            return image.Length;
        }

        /// <summary>
        /// Installs the uploaded image, raising the build number of that firmware; false when
        /// none was uploaded.
        /// </summary>
        public bool Upgrade(bool dsp)
        {
            lock (this)
            {
                if ((dsp ? dspImage : avrImage) == null)
                {
                    return false;
                }
                if (dsp)
                {
                    dspVersion = NextBuild(dspVersion);
                    dspImage = null;
                }
                else
                {
                    avrVersion = NextBuild(avrVersion);
                    avrImage = null;
                }
                return true;
            }
        }

        /// <summary>
        /// The test waveform of the given seconds (see <see cref="Measurement"/>).
        /// </summary>
        private byte[] TestWaveform(int seconds)
        {
            List<float> f = new List<float>();
            lock (this)
            {
                DateTime now = Now;
                float[] v = Values(now);
                double start = now.TimeOfDay.TotalSeconds % 1;
                for (int i = 0; i < TestSamplesPerSecond * seconds; i++)
                {
                    for (int signal = 0; signal < 7; signal++)
                    {
                        f.Add(Sample(v, signal < 3 ? signal : signal - 3, signal >= 3, start + (double)i / TestSamplesPerSecond));
                    }
                }
            }
            List<byte> b = new List<byte>(Encoding.ASCII.GetBytes(BlockHeader(1, 1, f.Count * 4)));
            b.AddRange(Floats(f));
            b.AddRange(Encoding.ASCII.GetBytes(BlockHeader(0, 0, 0)));
            return b.ToArray();
        }

        /// <summary>
        /// The instantaneous value of a channel's (0-3) voltage or current at t seconds after a
        /// whole second of the clock: a sine of its RMS value (channel 3: UN-E and I4) at the
        /// measured frequency, the phases 120 degrees apart and the currents lagging their
        /// voltages by the power factor's angle.
        /// </summary>
        private static float Sample(float[] v, int channel, bool current, double t)
        {
            float rms = channel == 3 ? (current ? NeutralCurrent : NeutralVoltage) : v[channel + (current ? 3 : 0)];
            return (float)(rms * Math.Sqrt(2) * Math.Sin(2 * Math.PI * v[6] * t - channel * 2 * Math.PI / 3 - (current ? Math.Acos(PowerFactor) : 0)));
        }

        /// <summary>
        /// The level of a harmonic order (2 to 40) of a channel's (0-3) voltage or current, in
        /// percent of the fundamental: the odd orders fall with the order and the even ones are a
        /// tenth of that, the currents' four times the voltages', each channel's 5 % above the
        /// one before.
        /// </summary>
        private static double HarmonicLevel(int channel, bool current, int order)
        {
            double level = (current ? 24.0 : 6.0) / order * (1 + 0.05 * channel);
            return order % 2 == 0 ? level / 10 : level;
        }

        /// <summary>
        /// The total harmonic distortion of a channel's (0-3) voltage or current, in percent of
        /// the fundamental, from its harmonic levels.
        /// </summary>
        private static float Thd(int channel, bool current)
        {
            double sum = 0;
            for (int order = 2; order <= HighestHarmonic; order++)
            {
                sum += Math.Pow(HarmonicLevel(channel, current, order), 2);
            }
            return (float)Math.Sqrt(sum);
        }

        /// <summary>
        /// The floats as 4-byte values one after the other.
        /// </summary>
        private static byte[] Floats(List<float> f)
        {
            byte[] b = new byte[f.Count * 4];
            for (int i = 0; i < f.Count; i++)
            {
                Array.Copy(BitConverter.GetBytes(f[i]), 0, b, i * 4, 4);
            }
            return b;
        }

        /// <summary>
        /// A 26-byte block header: blocks left (4 hex digits), block id (8), info 0 (4), data
        /// length (8), CR LF.
        /// </summary>
        private static string BlockHeader(int left, int id, int length)
        {
            return string.Format("{0:X4}{1:X8}{2:X4}{3:X8}\r\n", left, id, 0, length);
        }

        /// <summary>
        /// The storage interval in seconds (configuration tag B6).
        /// </summary>
        private int StorageInterval
        {
            get { return int.Parse(ReadTags(configuration)["B6"]); }
        }

        /// <summary>
        /// The mean U1-U3, I1-I3 and frequency at a time, varying over the day around the
        /// nominal voltage (configuration tag B3).
        /// </summary>
        private float[] Values(DateTime t)
        {
            double nominal = double.Parse(ReadTags(configuration)["B3"], CultureInfo.InvariantCulture);
            double day = t.TimeOfDay.TotalHours / 24 * 2 * Math.PI;
            float[] v = new float[7];
            for (int i = 0; i < 3; i++)
            {
                v[i] = (float)(nominal * (1 + 0.02 * Math.Sin(day + i * 2.1)));
                v[3 + i] = (float)(12 + 6 * Math.Sin(day - 1 + i));
            }
            v[6] = (float)(50 + 0.03 * Math.Sin(t.TimeOfDay.TotalMinutes));
            return v;
        }

        private static Dictionary<string, string> ReadTags(string text)
        {
            if (!text.EndsWith("$"))
            {
                return null;
            }
            Dictionary<string, string> tags = new Dictionary<string, string>();
            foreach (string line in text.TrimEnd('$').Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = line.IndexOf('=');
                if (eq < 1)
                {
                    return null;
                }
                tags[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return tags;
        }

        private static string NextBuild(string version)
        {
            int dot = version.LastIndexOf('.');
            return version.Substring(0, dot + 1) + (int.Parse(version.Substring(dot + 1)) + 1);
        }
    }
}
