using System;
using System.Collections.Generic;

namespace ZalraNo.Model.Event
{
    /// <summary>
    /// The report norms a meter can apply, by name.
    /// </summary>
    [Serializable]
    public class ReportNormsCollection : Dictionary<string, ParameterCollection>
    {
        /// <summary>
        /// Creates the collection with the norms the configuration dialog offers, each holding its
        /// name under C8 and the settings it prescribes: sags below 90 % and swells above 110 % of
        /// the nominal voltage (A1, A2: % from nominal), the storage intervals of voltage (B6),
        /// THD (B9), Pst (C0) and Plt (C1) in minutes and of frequency (B7) in seconds, and for
        /// the Swedish and Norwegian regulations the 3 % steady-state level of rapid voltage
        /// changes (7D), recorded as events (BC).
        /// </summary>
        public ReportNormsCollection()
        {
            Add("EN 50160 LV", Norm("EN 50160 LV", 10));
            Add("EIFS 2011 UNDER 1KV", Norm("EIFS 2011 UNDER 1KV", 10));
            Add("FOL_2014_230V_35KV", Norm("FOL_2014_230V_35KV", 1));
            foreach (string name in new string[] { "EIFS 2011 UNDER 1KV", "FOL_2014_230V_35KV" })
            {
                this[name]["7D"] = 3.0;
                this[name]["BC"] = "1";
            }
        }

        /// <summary>
        /// A norm with its voltage interval in minutes; frequency over 10 s, THD and Pst over 10
        /// minutes, Plt over 2 hours.
        /// </summary>
        private static ParameterCollection Norm(string name, double voltageMinutes)
        {
            ParameterCollection norm = new ParameterCollection();
            norm[ParameterCollection.REPORT_NORM_TAG] = name;
            norm["A1"] = 10.0;
            norm["A2"] = 10.0;
            norm["B6"] = voltageMinutes;
            norm["B7"] = 10.0;
            norm["B9"] = 10.0;
            norm["C0"] = 10.0;
            norm["C1"] = 120.0;
            return norm;
        }
    }
}
