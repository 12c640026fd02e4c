using System;
using System.Collections.Generic;
using System.Globalization;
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
        /// Turns a configuration reply into its parameters.
        /// </summary>
        public static ParameterCollection ParseParameters(byte[] data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Encodes a configuration, ending in a checksum byte.
        /// </summary>
        public static byte[] ParseParameters(ParameterCollection parameters)
        {
            throw new NotImplementedException();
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
