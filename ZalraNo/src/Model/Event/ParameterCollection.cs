using System;
using System.Collections.Generic;

namespace ZalraNo.Model.Event
{
    /// <summary>
    /// A meter's configuration: parameter tag to value (numbers as double, texts and flags as
    /// strings).
    /// </summary>
    [Serializable]
    public class ParameterCollection : Dictionary<string, object>
    {
        /// <summary>
        /// Tag of the report norm's name.
        /// </summary>
        public const string REPORT_NORM_TAG = "C8";

        /// <summary>
        /// Name of the report norm (under C8), empty when none is set.
        /// </summary>
        public string ReportNormName
        {
            get { return ContainsKey(REPORT_NORM_TAG) ? this[REPORT_NORM_TAG].ToString() : ""; }
        }
    }
}
