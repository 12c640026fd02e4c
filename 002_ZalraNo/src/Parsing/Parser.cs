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
        /// Writes a value with its unit.
        /// </summary>
        public static string DoubleToUnit(double value, string unit, bool withValue = true)
        {
            throw new NotImplementedException();
        }
    }
}
