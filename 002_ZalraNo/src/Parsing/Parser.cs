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
        /// Turns a meter's event field into an event.
        /// </summary>
        public static Event ParseEvent(string eventString)
        {
            throw new NotImplementedException();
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
    }
}
