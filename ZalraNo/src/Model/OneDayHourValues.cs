using ZalraNo.Model.Event;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalraNo.Model
{
    /// <summary>
    /// Collection of 24 HourValues for one day. 
    /// </summary>
    public class OneDayHourValues
    {
        /// <summary>
        /// Day of 24 HourValues. 
        /// </summary>
        private DateTime day;
        public DateTime Day
        {
            get { return this.day; }
            set { this.day = value; }
        }

        /// <summary>
        /// Collection of 24 hour values. 
        /// </summary>
        private List<HourValue> hourValues = new List<HourValue>();

        /// <summary>
        /// Initialize the collection of 24 HourValues to default (missing) values. 
        /// </summary>
        public OneDayHourValues()
        {
            // Slot i holds hour i of the day, so the list must always keep exactly 24 entries in
            // order.
            for (int i = 0; i < 24; i++)
            {
                hourValues.Add(new HourValue());
            }
        }

        /// <summary>
        /// Initialize the collection of 24 HourValues to the given <para>day</para> and default (missing) values. 
        /// </summary>
        /// <param name="day"></param>
        public OneDayHourValues(DateTime day)
            : this()
        {
            this.day = day;
        }

        /// <summary>
        /// Check if this object has any missing HourValues. 
        /// </summary>
        public bool HasMissingHourValues
        {
            // NoOfMissingHourValues rescans all 24 hours on every read.
            get { return NoOfMissingHourValues > 0; }
        }

        /// <summary>
        /// Count the number of missing HourValues. 
        /// </summary>
        public int NoOfMissingHourValues
        {
            get
            {
                int cnt = 0;

                foreach (HourValue hv in hourValues)
                {
                    // Only the MISSING status counts here. Hours with NaN values but another
                    // status are not counted as missing.
                    if (hv.Status == HourValue.StatusCode.MISSING)
                    {
                        cnt++;
                    }
                }

                return cnt;
            }
        }

        /// <summary>
        /// Sum the values of all 24 HourValues, based on the given hourValueChannel argument. 
        /// </summary>
        /// <param name="hourValueChannel">Specify channel by one of these contstants: ENERGY_ACTIVE, ENERGY_REACTIVE</param>
        /// <returns>Sum of 24 hour values</returns>
        [Obsolete]
        public double GetDaySum(string hourValueChannel)
        {
            double sum = 0;

            foreach (HourValue hv in hourValues)
            {
                // Skips both hours marked missing and hours whose channel value was never set
                // (NaN). A channel name absent from the dictionary throws KeyNotFoundException.
                if (hv.Status != HourValue.StatusCode.MISSING &&
                    !double.IsNaN(hv.ValuesByChannel[hourValueChannel]))
                {
                    sum += hv.ValuesByChannel[hourValueChannel];
                }
            }

            return sum;
        }

        /// <summary>
        /// Collection of 24 hour values. 
        /// </summary>
        public List<HourValue> HourValues
        {
            get { return hourValues; }
        }

        /// <summary>
        /// String reprenstation of this object. 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Hours are numbered from 1 in this text, not from 0.
            string desc = Day.ToString("D");

            int i = 1;
            foreach (HourValue hv in hourValues)
            {
                desc += " " + i + ":" + hv.ToString();
                i++;
            }

            return desc;
        }

        /// <summary>
        /// Create a LongTimeData object from a list of OneDayHourValues objects. 
        /// </summary>
        /// <param name="odhvs">Energy values to convert into LTD</param>
        /// <param name="ltdId">Id of Ltd, e.g. 001A</param>
        /// <param name="trimInitialZeros">Flag to indicate if initial zeros should be trimmed or not</param>
        /// <returns>LTD</returns>
        [Obsolete]
        public static LongTimeData OneDayHourValuesToLtd(List<OneDayHourValues> odhvs, string ltdId, bool trimInitialZeros)
        {
            LongTimeData ltd = null;

            DateTime ltdStart = DateTime.MinValue;
            ChannelDataModel cdmActiveEnergy = new ChannelDataModel();
            ChannelDataModel cdmReactiveEnergy = new ChannelDataModel();
            // Stays true until the first hour that starts the series. While it is true, hours
            // are skipped.
            bool skippingLeadingHours = true;

            foreach (OneDayHourValues odhv in odhvs)
            {
                int cnt = 0;
                foreach (HourValue hv in odhv.HourValues)
                {
                    // The first hour that is not missing starts the series. With
                    // trimInitialZeros set, it must also have a non-zero active value.
                    if (skippingLeadingHours &&
                        hv.Status != HourValue.StatusCode.MISSING &&
                        (!trimInitialZeros || !(hv.ValuesByChannel[HourValue.ENERGY_ACTIVE] == 0)))
                    {
                        // The start is the end of the first included hour. For example, if the
                        // first used hour is at index 0 of 3 March, the start is 3 March
                        // 01:00.
                        ltdStart = new DateTime(odhv.Day.Year, odhv.Day.Month, odhv.Day.Day).AddHours(cnt + 1);
                        skippingLeadingHours = false;
                    }

                    // Once the series has started, every later hour is appended, including
                    // missing ones. This keeps the samples exactly one hour apart.
                    if (!skippingLeadingHours)
                    {
                        cdmActiveEnergy.addValue(hv.ValuesByChannel[HourValue.ENERGY_ACTIVE], false);
                        // Only the exact, case-sensitive ID "001A" carries reactive energy.
                        if (ltdId == LongTimeData.ID_ENERGY)
                        {
                            cdmReactiveEnergy.addValue(hv.ValuesByChannel[HourValue.ENERGY_REACTIVE], false);
                        }
                    }

                    cnt++;
                }
            }

            // If no hour ever qualified, no LTD is built and the method returns null.
            if (!skippingLeadingHours)
            {
                // 3600 seconds means one sample per hour, which matches the source data.
                cdmActiveEnergy.SampleRate = cdmReactiveEnergy.SampleRate = 3600;
                cdmActiveEnergy.StartTime = cdmReactiveEnergy.StartTime = ltdStart;
                cdmActiveEnergy.ChannelIndex = 0;
                // Active energy goes in channel 0 and reactive energy in channel 2. The LTD's
                // ChannelData slots must use the same indexes.
                cdmReactiveEnergy.ChannelIndex = 2;

                // The sample count comes from the active channel, which always holds at least
                // as many values as the reactive one.
                ltd = new LongTimeData(ltdId, 3600, ltdStart,
                    LongTimeData.LtdValueType.DOUBLE, cdmActiveEnergy.Values.Count);
                ltd.ChannelData[0] = cdmActiveEnergy;
                if (ltdId == LongTimeData.ID_ENERGY)
                {
                    ltd.ChannelData[2] = cdmReactiveEnergy;
                }
            }

            return ltd;
        }

        /// <summary>
        /// Create a LongTimeData object from a list of OneDayHourValues objects, without trimming initial zeros. 
        /// </summary>
        /// <param name="odhvs">Energy values to convert into LTD</param>
        /// <param name="ltdId">Id of Ltd, e.g. 001A</param>
        /// <returns>LTD</returns>
        public static LongTimeData OneDayHourValuesToLtd(List<OneDayHourValues> odhvs, string ltdId)
        {
            // Leading zero hours are kept, so the series begins at the first hour that is not
            // missing.
            return OneDayHourValuesToLtd(odhvs, ltdId, false);
        }
    }
}
