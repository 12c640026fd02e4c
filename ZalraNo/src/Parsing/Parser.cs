using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ZalraNo.Model.Event;

namespace ZalraNo.Parsing
{
    /// <summary>
    /// Turns meter replies into model objects and back.
    /// </summary>
    public static class Parser
    {
        private static Dictionary<string, Parameter> sysParams = new Dictionary<string, Parameter>();

        /// <summary>
        /// Each configuration tag the programs read or write, with its type.
        /// </summary>
        public static Dictionary<string, Parameter> SysParams
        {
            get { return sysParams; }
        }

        /// <summary>
        /// Fills SysParams with the USB meter's configuration tags. Texts and flags ("1"/"0") are
        /// IString: AH unit name, C8 report norm, B4 flagging, B5 record sag/swell waveforms, BC
        /// record voltage leaps as events, A3 sliding reference, BH 60 Hz. The rest are IDouble: B3
        /// nominal voltage (V); A1 and A2 sag and swell trig levels (% from nominal); C4 and C5
        /// sag/swell pretrig and posttrig (s); C6 hysteresis (%); BF and BG waveform pretrig and
        /// posttrig (cycles); A5 and A6 transient pretrig and posttrig (cycles); CB and CA transient
        /// trig level (%); 7D voltage leap steady-state level (%); storage intervals B6 voltage, B9
        /// THD, C0 Pst, C1 Plt (minutes) and B7 frequency (s).
        /// </summary>
        static Parser()
        {
            foreach (string tag in new string[] { "AH", "C8", "B4", "B5", "BC", "A3", "BH" })
            {
                sysParams.Add(tag, new Parameter(tag, Parameter.ParameterType.IString));
            }
            foreach (string tag in new string[] { "B3", "A1", "A2", "C4", "C5", "C6", "BF", "BG", "A5", "A6", "CB", "CA", "7D", "B6", "B7", "B9", "C0", "C1" })
            {
                sysParams.Add(tag, new Parameter(tag, Parameter.ParameterType.IDouble));
            }
        }

        /// <summary>
        /// Parses a time written "yyyy-MM-dd;HH:mm:ss;fff".
        /// </summary>
        public static DateTime string2DateTime(string time)
        {
            return DateTime.ParseExact(time, "yyyy-MM-dd;HH:mm:ss;fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Turns a meter's event field into an event. The field is plain text: the event type
        /// code, a semicolon and the start time as string2DateTime reads it, e.g.
        /// "020;2024-05-01;12:30:15;250". An empty field (no event yet) gives an event with no type.
        /// </summary>
        public static Event ParseEvent(string eventString)
        {
            Event ev = new Event();
            string text = eventString.Trim();
            if (text.Length > 0)
            {
                int separator = text.IndexOf(';');
                ev.EventType = text.Substring(0, separator);
                ev.StartTime = string2DateTime(text.Substring(separator + 1));
            }
            return ev;
        }

        /// <summary>
        /// Turns a configuration reply into its parameters. The layout is UTF-8 text: one
        /// "TAG=value" line per parameter, each ended by '\n', then a line "$"; what follows the "$"
        /// (a checksum byte, padding) is not read. Values of IDouble tags are written with '.' as
        /// decimal separator and become doubles; texts and flags ("1"/"0") stay strings. A tag
        /// missing from SysParams, a line without '=', a number that does not parse or a missing
        /// "$" is refused with a CalrevelParsingException.
        /// </summary>
        public static ParameterCollection ParseParameters(byte[] data)
        {
            ParameterCollection parameters = new ParameterCollection();
            foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
            {
                if (line.StartsWith("$"))
                {
                    return parameters;
                }
                int split = line.IndexOf('=');
                if (split < 0)
                {
                    throw new CalrevelParsingException("Configuration line without '=': " + line);
                }
                string tag = line.Substring(0, split);
                string value = line.Substring(split + 1);
                if (!sysParams.ContainsKey(tag))
                {
                    throw new CalrevelParsingException("Unknown configuration parameter " + tag);
                }
                if (sysParams[tag].Type == Parameter.ParameterType.IString)
                {
                    parameters[tag] = value;
                    continue;
                }
                try
                {
                    parameters[tag] = double.Parse(value, CultureInfo.InvariantCulture);
                }
                catch (FormatException exc)
                {
                    throw new CalrevelParsingException("Configuration parameter " + tag + " is not a number: " + value, exc);
                }
            }
            throw new CalrevelParsingException("Configuration ended unexpectedly");
        }

        /// <summary>
        /// Encodes a configuration in the layout ParseParameters(byte[]) reads, followed by a
        /// checksum byte: the low byte of the sum of the text's bytes. A tag missing from
        /// SysParams is refused.
        /// </summary>
        public static byte[] ParseParameters(ParameterCollection parameters)
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                if (!sysParams.ContainsKey(parameter.Key))
                {
                    throw new CalrevelParsingException("Unknown configuration parameter " + parameter.Key);
                }
                string value = sysParams[parameter.Key].Type == Parameter.ParameterType.IDouble
                    ? Convert.ToDouble(parameter.Value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture)
                    : Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
                text.Append(parameter.Key).Append('=').Append(value).Append('\n');
            }
            text.Append('$');
            byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
            byte[] data = new byte[bytes.Length + 1];
            Array.Copy(bytes, data, bytes.Length);
            foreach (byte b in bytes)
            {
                data[bytes.Length] += b;
            }
            return data;
        }

        /// <summary>
        /// Writes a value with its unit, scaled to a metric prefix: 1500 "Wh" gives "1.5 kWh".
        /// With withValue false only the prefixed unit is returned, so a rescale factor of 1000
        /// with "V" gives "kV" and a factor of 1 gives "V".
        /// </summary>
        public static string DoubleToUnit(double value, string unit, bool withValue = true)
        {
            double abs = Math.Abs(value);
            double scale = 1;
            string prefix = "";
            string[] prefixes = { "G", "M", "k" };
            for (int i = 0; i < prefixes.Length && prefix.Length == 0; i++)
            {
                if (abs >= Math.Pow(1000, 3 - i))
                {
                    scale = Math.Pow(1000, 3 - i);
                    prefix = prefixes[i];
                }
            }
            if (abs > 0 && abs < 1)
            {
                scale = 1e-3;
                prefix = "m";
            }
            if (!withValue)
            {
                return prefix + unit;
            }
            return (value / scale).ToString("0.###") + " " + prefix + unit;
        }

        /// <summary>
        /// The text encoding of meter replies: Latin-1, one character per byte.
        /// </summary>
        public static System.Text.Encoding GetEncoding()
        {
            return System.Text.Encoding.GetEncoding(28591);
        }

        /// <summary>
        /// Turns a version written "major.minor.revision.build" into its numbers.
        /// </summary>
        public static int[] VersionStringToIntArray(string version)
        {
            string[] parts = version.Trim().Split('.');
            int[] numbers = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                numbers[i] = int.Parse(parts[i], CultureInfo.InvariantCulture);
            }
            return numbers;
        }

        /// <summary>
        /// Reads the 80-byte reply to "l0": the DSP version in 40 bytes, then the AVR version in
        /// 40 bytes, each ASCII padded with NULs.
        /// </summary>
        public static ZalraNo.Model.Versions_PQ100 ParseVersionsPQ100(byte[] data)
        {
            int index = 0;
            ZalraNo.Model.Versions_PQ100 versions = new ZalraNo.Model.Versions_PQ100();
            versions.DspVersion = ParseStringWithNullTrunc(data, ref index, 40);
            versions.AvrVersion = ParseStringWithNullTrunc(data, ref index, 40);
            return versions;
        }

        /// <summary>
        /// Reads a 26-byte block header, ASCII hex: blocks left (4 digits, counting this one; 0
        /// ends the blocks), block id (8), info (4), data length (8), then CR LF.
        /// </summary>
        public static ZalraNo.Model.BlockHeader ParseBlockHeader(byte[] data)
        {
            string text = System.Text.Encoding.ASCII.GetString(data, 0, 24);
            ZalraNo.Model.BlockHeader header = new ZalraNo.Model.BlockHeader();
            header.NoOfBlocksLeft = Convert.ToInt32(text.Substring(0, 4), 16);
            header.BlockId = Convert.ToInt32(text.Substring(4, 8), 16);
            header.Info = Convert.ToInt16(text.Substring(12, 4), 16);
            header.DataLength = Convert.ToInt64(text.Substring(16, 8), 16);
            return header;
        }

        /// <summary>
        /// Reads an ASCII field of the given length, cut at its first NUL, and moves past it.
        /// </summary>
        public static string ParseStringWithNullTrunc(byte[] data, ref int index, int length)
        {
            string text = System.Text.Encoding.ASCII.GetString(data, index, length);
            index += length;
            int nul = text.IndexOf((char)0);
            return nul == -1 ? text : text.Substring(0, nul);
        }

        /// <summary>
        /// Reads one byte and moves past it.
        /// </summary>
        public static byte ParseByte(byte[] data, ref int index)
        {
            return data[index++];
        }
    }
}
