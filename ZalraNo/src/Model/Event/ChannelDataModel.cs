using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace ZalraNo.Model.Event
{
    /// <summary>
    /// Container for channel data
    /// </summary>
    [Serializable, ComVisible(true)]
    public class ChannelDataModel : System.ICloneable
    {
        /// <summary>
        /// Default channel code until one is assigned.
        /// </summary>
        private const String CHC_UNDEFINED = "UNDEF";

        /// <summary>
        /// Values ordered by sample number.
        /// </summary>
        private List<double> values = new List<double>();

        /// <summary>
        /// Maximum value (excluding flagged values)
        /// </summary>
        private double maxVal = double.MinValue;

        /// <summary>
        /// minimum value (excluding flagged values)
        /// </summary>
        private double minVal = double.MaxValue;

        /// <summary>
        /// Maximum value (including flagged values)
        /// </summary>
        private double maxWithFlags = Double.MinValue;

        /// <summary>
        /// Minimum value (including flagged values)
        /// </summary>
        private double minWithFlags = Double.MaxValue;

        /// <summary>
        /// Average value (excluding flagged values)
        /// </summary>
        private double avg;

        /// <summary>
        /// Holds the default until ChannelCode is set. Clone and Trim do not set a new code.
        /// </summary>
        private string channelCode = CHC_UNDEFINED;

        public string ChannelCode
        {
            get { return this.channelCode; }
            set { this.channelCode = value; }
        }

        /// <summary>
        /// Algorithm/Table for creating the channel code. 
        /// Example: get_channel_code_from_ltd_type(U_LTD, "U", "1", "N") = "UAN"   where U=Voltage, 1=Active, N=n/a
        ///          get_channel_code_from_ltd_type(I_LTD, "I", "1", "E") = "IAE"   where I=Current, 1=Active, E=Exported
        ///          get_channel_code_from_ltd_type(HI_LTD, "HI", "I", "H31")       where HI=Individual harmonics current, I = Current (inside quickview or trend)
        /// Rules:
        /// Measure Major           = Same as LTD_TYPE, e.g. U, I, FR, FL
        /// Mtr Phys Qty            = One char only. E for Energy, H for Individual Harmonics, P for power
        /// Mtr Elec Qty            = One char only. C for (reactive made of) current component, I for (real power due to) Current, I for current (for individual harmonics), for active energy I = Import, R for (reactive made of) active power component, V for Voltage, V for voltage (for individual harmonics)
        /// Mtr Ev Fr Qlfr          = n/a
        /// Mtr Elec Qty Modifier   = Three chars. E for Exported, I for Imported, R for Reactive (used for reactive energy), G for sum (exported and imported), like sum of L1, L2 and L3 given by the meter, F for Fundamental current (like in % of fundamental current), 1,2,3 for L1, L2 and L3, I for individual harmonics, that is I31 is third order current harmonics in L1
        /// Mtr Elec Qty Type       = n/a (used for interharmonics in Elster old meter), third the of clamp (L1, L2 or L3), or fund, 3rd or H (for the two seperate values put out by the old meter)
        /// Mtr Comp Qty (Opt)      = n/a
        /// Mtr Meas Vw Ang         = L1, L2, L3
        /// Mtr Fw Bw Dirn          = n/a
        /// Phase Angle Addl Ch     = n/a
        /// </summary>
        /// <param name="ltdType">One of the LongTimeData.LTD_* types</param>
        /// <param name="ch1">First parameter, e.g. Active or Reactive energy</param>
        /// <param name="ch2">Second parameter, e.g. Imported or Exported</param>
        /// <returns></returns>
        public static String GetChannelCode(LongTimeData.LtdType ltdType, String ch1, String ch2)
        {
            String ltdTypeChar = "";
            switch (ltdType)
            {
                // VOLTAGE and UNBALANCE both give "U", so their codes can only be told apart by
                // ch1 and ch2.
                case LongTimeData.LtdType.VOLTAGE: ltdTypeChar = "U"; break;
                case LongTimeData.LtdType.CURRENT: ltdTypeChar = "I"; break;
                case LongTimeData.LtdType.ENERGY: ltdTypeChar = "E"; break;
                case LongTimeData.LtdType.FLICKER: ltdTypeChar = "FL"; break;
                case LongTimeData.LtdType.FREQUENCY: ltdTypeChar = "FR"; break;
                case LongTimeData.LtdType.GENERAL_INPUT_1: ltdTypeChar = "G1"; break;
                case LongTimeData.LtdType.GENERAL_INPUT_2: ltdTypeChar = "G2"; break;
                case LongTimeData.LtdType.GENERAL_INPUT_3: ltdTypeChar = "G3"; break;
                case LongTimeData.LtdType.GENERAL_INPUT_4: ltdTypeChar = "G4"; break;
                case LongTimeData.LtdType.GENERAL_INPUTS: ltdTypeChar = "G"; break;
                case LongTimeData.LtdType.IND_HARM_I: ltdTypeChar = "HI"; break;
                case LongTimeData.LtdType.IND_HARM_U: ltdTypeChar = "HU"; break;
                case LongTimeData.LtdType.INTERHARMONICS: ltdTypeChar = "IH"; break;
                case LongTimeData.LtdType.PHASE: ltdTypeChar = "PH"; break;
                case LongTimeData.LtdType.POWER_HARMONICS: ltdTypeChar = "HP"; break;
                case LongTimeData.LtdType.POWER_P_Q_S: ltdTypeChar = "P"; break;
                case LongTimeData.LtdType.POWER_PF_COS_PHI: ltdTypeChar = "PF"; break;
                case LongTimeData.LtdType.THD_I: ltdTypeChar = "TI"; break;
                case LongTimeData.LtdType.THD_U: ltdTypeChar = "TU"; break;
                case LongTimeData.LtdType.UNBALANCE: ltdTypeChar = "U"; break;
                case LongTimeData.LtdType.UNKNOWN: break;
                default: break;
            }
            // UNKNOWN and any type not listed above throw instead of returning a code.
            if (ltdTypeChar.Length == 0)
            {
                throw new Exception("Ltd type not recognized");
            }

            String res = ltdTypeChar;
            // ch2 is used only when ch1 is present. The result is "type[.ch1[.ch2]]" in upper
            // case.
            if (!String.IsNullOrEmpty(ch1))
            {
                ch1 = Abbreviate1(ch1);
                res += "." + ch1;
                if (!String.IsNullOrEmpty(ch2))
                {
                    ch2 = Abbreviate2(ch2);
                    res += "." + ch2;
                }
            }

            return res.ToUpper();
        }

        private static String Abbreviate1(String ch1)
        {
            // Texts that match no known word pass through unchanged, and are then upper-cased by
            // the caller.
            if (ch1.Equals(AppTextsCalrevel.ACTIVE, StringComparison.CurrentCultureIgnoreCase))
            {
                ch1 = "A";
            }
            else if (ch1.Equals(AppTextsCalrevel.REACTIVE, StringComparison.CurrentCultureIgnoreCase))
            {
                ch1 = "R";
            }
            return ch1;
        }

        private static String Abbreviate2(String ch2)
        {
            if (ch2.Equals(AppTextsCalrevel.IMPORTED, StringComparison.CurrentCultureIgnoreCase))
            {
                ch2 = "I";
            }
            else if (ch2.Equals(AppTextsCalrevel.EXPORTED, StringComparison.CurrentCultureIgnoreCase))
            {
                ch2 = "E";
            }
            return ch2;
        }

        private SortedList<int, double> _flagIndexesSortedList = new SortedList<int, double>();
        /// <summary>
        /// A list that contains indexes of flagged values and their value.
        /// </summary>
        public SortedList<int, double> FlagIndexesSortedList
        {
            get { return this._flagIndexesSortedList; }
        }

        /// <summary>
        /// A list that contains indexes of flagged values.
        /// </summary>
        [ComVisible(false)]
        public List<int> FlagIndexes
        {
            get
            {
                // The keys come from a SortedList, so the indexes are returned in ascending order.
                List<int> ret = new List<int>();
                foreach (int i in this._flagIndexesSortedList.Keys)
                {
                    ret.Add(i);
                }
                return ret;
            }
        }

        /// <summary>
        /// Check if given index values is among the flags list. 
        /// </summary>
        /// <param name="index">Index value to be checked</param>
        /// <returns>True iff given index is found in flag list</returns>
        public Boolean IsIndexFlagged(int index)
        {
            return _flagIndexesSortedList.ContainsKey(index);
        }

        private int sampleRate = -1;
        /// <summary>
        /// Number of seconds between samples
        /// </summary>
        public int SampleRate
        {
            get { return this.sampleRate; }
            set { this.sampleRate = value; }
        }

        private DateTime startTime = DateTime.MaxValue;
        /// <summary>
        /// Time of first sample
        /// </summary>
        public DateTime StartTime
        {
            get { return this.startTime; }
            set { this.startTime = value; }
        }

        /// <summary>
        /// The number of non flagged values 
        /// </summary>
        private int noOfNonFlaggedValues = 0;

        /// <summary>
        /// Number of flags exceed MAX_NO_OF_FlAGS
        /// </summary>
        private Boolean _tooManyFlags = false;

        [ComVisible(false)]
        public Boolean TooManyFlags
        {
            get { return this._tooManyFlags; }
        }

        /// <summary>
        /// To identify the first channel, second channel, etc
        /// </summary>
        private int channelIndex = -1;

        [ComVisible(false)]
        public int ChannelIndex
        {
            get { return this.channelIndex; }
            set { this.channelIndex = value; }
        }

        /// <summary>
        /// Add a value, keeping track of flagged values. 
        /// </summary>
        /// <param name="val">Value to be added</param>
        /// <param name="flag">Value should be flagged or not?</param>
        [ComVisible(false)]
        public void addValue(double val, Boolean flag)
        {
            // Every value is stored, even a NaN, so that the list index stays equal to the sample
            // number.
            values.Add(val);

            int maxIndex = values.Count - 1;

            // NaN values are returned before they are counted or flagged, so they never affect the
            // statistics or the flag list.
            if (Double.IsNaN(val)) return;

            if (flag)
            {
                // Once _tooManyFlags is set, further flagged values are still stored but no longer
                // recorded as flagged. Nothing shown here sets it.
                if (!this._tooManyFlags)
                {
                    this._flagIndexesSortedList.Add(maxIndex, val);
                }
            }
            else
            {
                noOfNonFlaggedValues++;
                // This is a running mean. For example, adding 2 then 4 moves the average from 0 to
                // 2, then to 3. The average stays 0 while there are no non-flagged values.
                avg = avg + (val - avg) / noOfNonFlaggedValues;
                // With no non-flagged values, Max stays at Double.MinValue and Min at
                // Double.MaxValue.
                maxVal = Math.Max(maxVal, val);
                minVal = Math.Min(minVal, val);
            }

            maxWithFlags = Math.Max(maxWithFlags, val);
            minWithFlags = Math.Min(minWithFlags, val);
        }

        /// <summary>
        /// Get a copy of all the values
        /// </summary>
        /// <returns>Copy of all values</returns>
        [Obsolete]
        [ComVisible(false)]
        public ArrayList getValues()
        {
            ArrayList temp = new ArrayList();
            foreach (double d in values)
            {
                temp.Add(d);
            }
            return temp;
        }

        /// <summary>
        /// Read access to list of values. 
        /// </summary>
        [ComVisible(false)]
        public List<double> Values
        {
            get { return values; }
        }

        /// <summary>
        /// Get value at given point a t
        /// </summary>
        /// <param name="t">Date for value</param>
        /// <returns>Value at given date</returns>
        public double GetValue(DateTime t)
        {
            // Times before StartTime, or past the last sample, return NaN. So do times after the
            // start of a single-value run, whose rate -1 gives a negative index.
            TimeSpan ts = t - startTime;
            if (ts.TotalSeconds >= 0)
            {
                // The index is rounded to the nearest sample. For a rate of 3600 and 5400 seconds
                // after the start, 1.5 rounds to 2, because Math.Round rounds halves to even.
                int index = (int)(Math.Round(ts.TotalSeconds / this.sampleRate));
                if (index >= 0 && values.Count > index)
                {
                    return values[index];
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Get a reference to the values (not a copy of the values)
        /// </summary>
        /// <returns>Reference to values</returns>
        [Obsolete]
        [ComVisible(false)]
        public List<double> GetValues()
        {
            return values;
        }

        /// <summary>
        /// Get an array with values. 
        /// </summary>
        /// <returns>Array with values. </returns>
        public double[] GetValueArray()
        {
            return values.ToArray();
        }

        /// <summary>
        /// Get the maximum value
        /// </summary>
        public double Max
        {
            get { return maxVal; }
        }

        /// <summary>
        /// Get the minimum value
        /// </summary>
        public double Min
        {
            get { return minVal; }
        }

        /// <summary>
        /// get the average value
        /// </summary>
        public double Avg
        {
            get { return avg; }
        }

        /// <summary>
        /// Get maximum value including flagged values
        /// </summary>
        [ComVisible(false)]
        public Double MaxWithFlags
        {
            get { return this.maxWithFlags; }
        }

        /// <summary>
        /// Get minimum value including flagged values
        /// </summary>
        [ComVisible(false)]
        public Double MinWithFlags
        {
            get { return this.minWithFlags; }
        }

        [ComVisible(false)]
        public static List<ChannelDataModel> GetChannelData(List<TimeStampDouble> inData)
        {
            List<ChannelDataModel> res = new List<ChannelDataModel>();

            // Each call below moves ix past at least one item, so this loop always ends.
            if (inData.Count > 0)
            {
                int ix = 0;
                while (ix < inData.Count)
                {
                    ChannelDataModel chdm = GetChannelData(inData, ref ix);
                    // Runs without values are left out, which only matters for safety. Every run
                    // holds at least one value.
                    if (chdm.Values.Count > 0)
                    {
                        res.Add(chdm);
                    }
                }
            }

            return res;
        }

        public static void MedianFilter(ChannelDataModel chdm, int noOfVals)
        {
            // The clone is shallow, but ResetValueList swaps in new lists. The clone therefore
            // keeps the old values and flags, which are read below.
            ChannelDataModel cl = (ChannelDataModel)chdm.Clone();
            chdm.ResetValueList();

            Queue<double> qu = new Queue<double>();

            for (int i = 0; i < cl.values.Count; i++)
            {
                qu.Enqueue(cl.values[i]);

                // This is a trailing window: each output is the median of the last noOfVals
                // inputs. The first noOfVals-1 values are copied unfiltered. If noOfVals is 0 or
                // less, everything is copied.
                if (qu.Count == noOfVals)
                {
                    // ToArray gives a copy, so sorting inside GetMedian does not reorder the
                    // queue.
                    double val = GetMedian(qu.ToArray());

                    chdm.addValue(val, cl.IsIndexFlagged(i));

                    qu.Dequeue();
                }
                else
                {
                    chdm.addValue(cl.values[i], cl.IsIndexFlagged(i));
                }
            }
        }

        /// <summary>Calculates the median value of the numbers in the specified array</summary>
        private static Double GetMedian(Double[] values)
        {
            // This sorts the passed array in place.
            Array.Sort(values);

            int numbersCount = values.Length;

            if (numbersCount == 0)
            {
                throw new InvalidOperationException("Empty collection");
            }
            else if (numbersCount % 2 == 0)  // numbersCount IS EVEN       
            {
                double a = values[numbersCount / 2 - 1];
                double b = values[numbersCount / 2];
                return (a + b) / 2;
            }
            else // numbersCount IS ODD           
            {
                return values[numbersCount / 2];
            }
        }

        public static void Mod(ChannelDataModel chdm, double modVal)
        {
            ChannelDataModel cl = (ChannelDataModel)chdm.Clone();
            chdm.ResetValueList();
            // C# % keeps the sign of the dividend. For example, -370 % 360 is -10.
            for (int i = 0; i < cl.values.Count; i++)
            {
                chdm.addValue(cl.values[i] % modVal, cl.IsIndexFlagged(i));
            }
        }

        public static void AbsPhase(ChannelDataModel phaseChdm)
        {
            ChannelDataModel cl = (ChannelDataModel)phaseChdm.Clone();
            phaseChdm.ResetValueList();
            for (int i = 0; i < cl.values.Count; i++)
            {
                double val = cl.values[i];

                // This maps the phase into the range -180 to 180. For example, 350 becomes -10 and
                // -350 becomes 10.
                val = val % 360;
                if (val < -180) val += 360;
                if (val > 180) val -= 360;

                phaseChdm.addValue(val, cl.IsIndexFlagged(i));
            }
        }

        public static ChannelDataModel Minus(ChannelDataModel chdm1, ChannelDataModel chdm2)
        {
            // Both series must cover the same times, sample for sample, before they are
            // subtracted.
            if (chdm1.values.Count != chdm2.values.Count ||
                chdm1.startTime != chdm2.startTime ||
                chdm1.sampleRate != chdm2.sampleRate)
            {
                throw new Exception("Channel data do not match: " + chdm1.ToString() + " " + chdm2.ToString());
            }

            ChannelDataModel chdm3 = (ChannelDataModel)chdm1.Clone();
            chdm3.ResetValueList();
            for (int i = 0; i < chdm1.Values.Count; i++)
            {
                double val3 = chdm1.values[i] - chdm2.values[i];
                // Flags come from chdm1 only. The flags of chdm2 are ignored.
                chdm3.addValue(val3, chdm1.IsIndexFlagged(i));
            }

            return chdm3;
        }

        public static ChannelDataModel PercentageOf(ChannelDataModel chdm, ChannelDataModel fund)
        {
            if (chdm.values.Count != fund.values.Count ||
                chdm.startTime != fund.startTime ||
                chdm.sampleRate != fund.sampleRate)
            {
                throw new Exception("Channel data do not match: " + chdm.ToString() + " " + fund.ToString());
            }

            ChannelDataModel cl = (ChannelDataModel)chdm.Clone();
            cl.ResetValueList();
            for (int i = 0; i < chdm.Values.Count; i++)
            {
                // A zero fundamental gives Infinity or NaN here. A NaN result is stored but left
                // out of the statistics.
                double val = chdm.values[i] / fund.values[i] * 100;
                cl.addValue(val, chdm.IsIndexFlagged(i));
            }

            return cl;
        }

        private void ResetValueList()
        {
            avg = 0;
            minVal = minWithFlags = Double.MaxValue;
            maxVal = maxWithFlags = Double.MinValue;
            // New instances are created instead of clearing the old ones, so that a shallow clone
            // taken earlier keeps its data.
            this._flagIndexesSortedList = new SortedList<int, double>();
            this.values = new List<double>();
            this.noOfNonFlaggedValues = 0;
        }

        private static ChannelDataModel GetChannelData(List<TimeStampDouble> inData, ref int index)
        {
            ChannelDataModel chdm = new ChannelDataModel();
            DateTime start = inData[index].Time;
            chdm.startTime = start;

            Boolean loop = true;
            while (loop)
            {
                TimeStampDouble tsd1 = inData[index];
                TimeStampDouble tsd2 = Peek(inData, index);
                if (tsd2 != null)
                {
                    DateTime next = tsd2.Time;
                    // The interval is truncated to whole seconds.
                    int difSec = (int)((next - tsd1.Time).TotalSeconds);
                    // The first interval sets the rate, and the run ends after the first sample
                    // whose following gap differs. For example, times 0, 10, 20, 50 and 60 give
                    // the runs [0,10,20] and [50,60].
                    if (chdm.sampleRate > 0)
                    {
                        if (difSec != chdm.sampleRate) loop = false;
                    }
                    else
                    {
                        // A zero or negative gap leaves the rate unset, so the next gap is taken
                        // as the rate instead.
                        chdm.sampleRate = difSec;
                    }
                }
                else
                {
                    // The last item ends the run. A run that holds a single value keeps the rate
                    // -1.
                    loop = false;
                }

                // The sample before a gap still belongs to the current run. The next run starts
                // after it.
                chdm.addValue(tsd1.Value, false);
                index++;
            }

            return chdm;
        }

        #region Helper: Peek
        private static TimeStampDouble Peek(List<TimeStampDouble> inData, int index)
        {
            TimeStampDouble timeStampDouble = null;
            if (inData.Count > (index + 1))
            {
                timeStampDouble = inData[index + 1];
            }
            return timeStampDouble;
        }
        #endregion

        #region Helpers: Trim End
        internal static ChannelDataModel Trim(ChannelDataModel cdm, int trimAtStart, int trimAtEnd, DateTime startTime)
        {
            ChannelDataModel chdm = new ChannelDataModel();
            chdm.startTime = startTime;
            chdm.sampleRate = cdm.sampleRate;
            chdm.channelIndex = cdm.channelIndex;

            // The loop runs from trimAtStart to Count-trimAtEnd. Negative trim values therefore
            // pad with NaN. For example, trimAtStart -2 adds two leading NaN values.
            for (int i = trimAtStart; i < (cdm.values.Count - trimAtEnd); i++)
            {
                if (i < 0 || i >= cdm.values.Count)
                {
                    chdm.addValue(double.NaN, false);
                }
                else
                {
                    chdm.addValue(cdm.values[i], cdm.IsIndexFlagged(i));
                }
            }

            return chdm;
        }
        #endregion

        public override string ToString()
        {
            return String.Format("Start:{0} Values:{1} Sample rate:{2}", startTime, values.Count, sampleRate);
        }

        public object Clone()
        {
            // Lists are shared with the original. The filter methods depend on ResetValueList
            // replacing them rather than clearing them.
            ChannelDataModel newObject = (ChannelDataModel)this.MemberwiseClone();

            /*The MemberwiseClone method creates a shallow copy by creating a new object, 
            and then copying the nonstatic fields of the current object to the new object. 
            If a field is a value type, a bit-by-bit copy of the field is performed. 
            If a field is a reference type, the reference is copied but the referred object is not; 
            therefore, the original object and its clone refer to the same object.*/

            return newObject;
        }
    }

    public class TimeStampDouble
    {
        /// <summary>
        /// Value
        /// </summary>
        private double value;
        public double Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// TimeStamp
        /// </summary>
        private DateTime time;
        public DateTime Time
        {
            get { return this.time; }
            set { this.time = value; }
        }
    }
}
