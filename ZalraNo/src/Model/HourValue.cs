using ZalraNo.Parsing;
using System;
using System.Collections.Generic;

namespace ZalraNo.Model
{
    /// <summary>
    /// Hour value for one hour for all four energy channels. 
    /// </summary>
    public class HourValue
    {
        /// <summary>
        /// The different status codes for this object
        /// </summary>
        public enum StatusCode { OK, MISSING, ESTIMATED, UNIMPLEMENTED = 999 };

        /// <summary>
        /// Defaults to OK, the first enum member, so a new HourValue is not missing until it is
        /// marked so.
        /// </summary>
        private StatusCode status;

        /// <summary>
        /// Energy value of active import (kWh), also kept as the "Active" channel that day sums and
        /// OneDayHourValuesToLtd read.
        /// </summary>
        public double ActiveImported
        {
            get { return this.activeImported; }
            set { this.activeImported = this.valuesByChannel[ENERGY_ACTIVE] = value; }
        }

        /// <summary>
        /// Energy value of active export (kWh)
        /// </summary>
        public double ActiveExported
        {
            get { return this.activeExported; }
            set { this.activeExported = value; }
        }

        /// <summary>
        /// Energy value of reactive import (kvarh), also kept as the "Reactive" channel.
        /// </summary>
        public double ReactiveImported
        {
            get { return this.reactiveImported; }
            set { this.reactiveImported = this.valuesByChannel[ENERGY_REACTIVE] = value; }
        }

        /// <summary>
        /// Energy value of reactive export (kvarh)
        /// </summary>
        public double ReactiveExported
        {
            get { return this.reactiveExported; }
            set { this.reactiveExported = value; }
        }

        /// <summary>
        /// Channel names used in dictionary. HourValue is stored in Wh. 
        /// </summary>
        public const string ENERGY_ACTIVE = "Active";

        /// <summary>
        /// Channel names used in dictionary. HourValue is stored in Wh. 
        /// </summary>
        public const string ENERGY_REACTIVE = "Reactive";

        /// <summary>
        /// NaN marks a channel that has not been read. ToString prints it as "?".
        /// </summary>
        private double activeImported = double.NaN;
        private double activeExported = double.NaN;
        private double reactiveImported = double.NaN;
        private double reactiveExported = double.NaN;
        /// <summary>
        /// Both channel keys are always present from construction on. Indexing this dictionary with
        /// any other key throws.
        /// </summary>
        private Dictionary<string, double> valuesByChannel = new Dictionary<string, double>();

        public HourValue()
        {
            valuesByChannel.Add(ENERGY_ACTIVE, double.NaN);
            valuesByChannel.Add(ENERGY_REACTIVE, double.NaN);
        }

        /// <summary>
        /// Hour values given by channel code (currently only 'Active' and 'Reactive' of value type double (Wh). 
        /// </summary>
        [Obsolete]
        public Dictionary<string, double> ValuesByChannel
        {
            get { return this.valuesByChannel; }
            set { this.valuesByChannel = value; }
        }

        /// <summary>
        /// Get a double array with all 4 energy values
        /// </summary>
        public double[] EnergyVals_4Channels
        {
            get
            {
                // The order is fixed: active import, active export, reactive import, reactive
                // export. Callers index into this order.
                double[] res = new double[4];
                res[0] = activeImported;
                res[1] = activeExported;
                res[2] = reactiveImported;
                res[3] = reactiveExported;
                return res;
            }
        }


        /// <summary>
        /// Status of this object. 
        /// </summary>
        public StatusCode Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        public override string ToString()
        {
            string desc = "";

            foreach (double val in this.EnergyVals_4Channels)
            {
                if (double.IsNaN(val))
                {
                    desc += "? ";
                }
                else
                {
                    // The value is scaled by 1000 before formatting with the "Wh" unit. For
                    // example, a stored 1.5 is passed on as 1500 Wh.
                    desc += Parser.DoubleToUnit(val * 1000, "Wh") + " ";
                }
            }

            switch (status)
            {
                case StatusCode.OK:
                    return desc;
                // A missing hour prints as "X" and its values are ignored.
                case StatusCode.MISSING:
                    return "X";
                case StatusCode.ESTIMATED:
                    return "E: " + desc;
                // UNIMPLEMENTED and any other status fall through to this text.
                default:
                    return "unknown status";
            }
        }
    }
}
