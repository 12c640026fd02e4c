/*
 * Holds one block of long-time measurement data, identified by an id string such as "0001", with
 * its sample interval, start time, byte length and a dictionary of per-channel value series.
 * Static tables map each id to a measurement group, a channel count, channel names, channel
 * indexes and unit strings. Each id has a fixed channel layout; voltage ids, for example, hold
 * RMS, minimum and maximum per phase, and harmonic ids hold DescriptionByte consecutive harmonics
 * per phase, so GetNoOfChannels, GetChannelIndex and GetChannelNames must agree with one another.
 * The whole-block helpers copy, merge, subtract, filter and trim by applying ChannelDataModel
 * operations to every channel index from 0. Energy and power blocks can be turned into per-day
 * lists of hourly values: energy by differencing consecutive hourly counter readings, power by
 * averaging each hour's samples. In both cases a sample index passed by reference carries over
 * from one day to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using ZalraNo.Utils;
using ZalraNo.Parsing;
namespace ZalraNo.Model.Event
{
    [Serializable()]
    public class LongTimeData
    {
        /// <summary>
        /// Groups the ids by measured quantity: GetLtdType maps an id to a group, and GetName and
        /// GetChannelNames(LtdType) map a group back to texts. UNKNOWN covers every id without a
        /// mapping, and the four single general inputs carry explicit values 1001 to 1004.
        /// </summary>
        public enum LtdType { VOLTAGE, CURRENT, THD_U, THD_I, IND_HARM_U, IND_HARM_I, FREQUENCY, UNBALANCE, FLICKER, POWER_PF_COS_PHI, POWER_P_Q_S, GENERAL_INPUTS, UNKNOWN, ENERGY, INTERHARMONICS, POWER_HARMONICS, PHASE, GENERAL_INPUT_1 = 1001, GENERAL_INPUT_2 = 1002, GENERAL_INPUT_3 = 1003, GENERAL_INPUT_4 = 1004 }
        //Long time data
        public const string ID_SUPPLY_VOLTAGE = "0001";
        public const string ID_SUPPLY_VOLTAGE_L4 = "0002";
        public const string ID_POWER_FREQ = "0003";
        public const string ID_TOTAL_HARMONIC_DIST_U = "0005";
        public const string ID_UNBALANCE_FACTOR = "0006";
        public const string ID_UNBALANCE_FACTOR_UB = "0007";
        public const string ID_POWER_ENERGY = "0008";
        public const string ID_FLICKER_PST = "0009";
        public const string ID_FLICKER_PLT = "000A";
        public const string ID_SIGNALING_VOLT = "000B";
        public const string ID_INDIVIDUAL_VOLT_HARM = "000C";
        public const string ID_INDIVIDUAL_VOLT_HARM_L4 = "000D";
        public const string ID_SUPPLY_CURRENT_L4 = "0010";
        public const string ID_INDIVIDUAL_CURR_HARM_L4 = "0011";
        public const string ID_POWER_PARAMETERS = "0012";
        public const string ID_TOTAL_HARMONIC_DIST_I = "0013";
        public const string ID_GENERAL_INPUTS = "0014";
        public const string ID_INDIVIDUAL_POWER_HARMONICS = "0015";
        public const string ID_INTERHARMONICS = "0016";
        public const string ID_FLICKER_PSTX = "0018";
        public const string ID_FLICKER_IFL = "0019";
        public const string ID_FFT_DATA_4096 = "0020";
        public const string ID_FFT_DATA_8192 = "0021";
        public const string ID_FFT_DATA_MMM_4096 = "0022";
        public const string ID_FFT_DATA_MMM_8192 = "0023";

        /// <summary>
        /// The L2 ids cover U1 and U2 only, so GetNoOfChannels gives them two phases' worth of
        /// channels, and GetLtdType puts each in the same group as its three-phase counterpart.
        /// </summary>
        public const string ID_SUPPLY_VOLTAGE_L2 = "0030";
        public const string ID_THD_L2 = "0031";
        public const string ID_FLICKER_PST_L2 = "0032";
        public const string ID_FLICKER_PLT_L2 = "0033";
        public const string ID_INDIVIDUAL_VOLT_HARM_L2 = "0034";
        public const string ID_INTERHARM_L2 = "0035";

        /// <summary>
        /// GetLtdType has no case for this id, so it falls into LtdType.UNKNOWN and GetUnitString
        /// returns an empty unit for it.
        /// </summary>
        public const string ID_TEMPERATURE = "0036";
        public const string ID_ENERGY = "001A";
        public const string ID_POWER_HARM_COMPLEX = "001B";
        public const string ID_PHASE = "001C";

        //extended types
        // 0101 is extended power with import/export as one channel.
        public const string ID_EXT_ENERGY_1_CH = "0101";
        public const string ID_EXT_ENERGY_1_CH_EXPORTED = "0102";

        //General input Ids
        public const string ID_GENERAL_INPUT_1 = "SI01";
        /// <summary>
        /// The SI ids are not in ID_TYPE_ARRAY, so IsImplemented returns false for them and
        /// GetLtdIds never lists them, while GetLtdType, GetNoOfChannels and GetChannelIndex do
        /// accept them.
        /// </summary>
        public const string ID_GENERAL_INPUT_2 = "SI02";
        public const string ID_GENERAL_INPUT_3 = "SI03";
        public const string ID_GENERAL_INPUT_4 = "SI04";

        //Subtypes
        public const string CH_UB_PERC = "Ub(%)";
        /// <summary>
        /// Channel names of ID_UNBALANCE_FACTOR_UB: GetChannelNames lists them, and GetChannelIndex
        /// matches them exactly to indexes 0 to 3 in this order.
        /// </summary>
        public const string CH_UB_POS = "Ub+";
        public const string CH_UB_NEG = "Ub-";
        public const string CH_UB_ZERO = "Ub0";

        /// <summary>
        /// The set of ids that IsImplemented and GetLtdIds scan; GetLtdIds returns its matches in
        /// this array's order.
        /// </summary>
        public static string[] ID_TYPE_ARRAY = new string[] { 
            ID_SUPPLY_VOLTAGE, ID_SUPPLY_VOLTAGE_L4, ID_SUPPLY_VOLTAGE_L2, ID_SUPPLY_CURRENT_L4
            ,ID_TOTAL_HARMONIC_DIST_U, ID_THD_L2, ID_TOTAL_HARMONIC_DIST_I
            ,ID_INDIVIDUAL_VOLT_HARM, ID_INDIVIDUAL_VOLT_HARM_L4, ID_INDIVIDUAL_VOLT_HARM_L2, ID_INDIVIDUAL_CURR_HARM_L4
            ,ID_POWER_FREQ
            ,ID_UNBALANCE_FACTOR,ID_UNBALANCE_FACTOR_UB
            ,ID_FLICKER_PST,ID_FLICKER_PLT,ID_FLICKER_PST_L2,ID_FLICKER_PLT_L2,ID_FLICKER_PSTX,ID_FLICKER_IFL
            ,ID_SIGNALING_VOLT
            ,ID_POWER_ENERGY,ID_POWER_PARAMETERS
            ,ID_INDIVIDUAL_POWER_HARMONICS,ID_INTERHARMONICS,ID_INTERHARM_L2,ID_GENERAL_INPUTS
            ,ID_FFT_DATA_4096,ID_FFT_DATA_8192,ID_FFT_DATA_MMM_4096,ID_FFT_DATA_MMM_8192
            ,ID_TEMPERATURE
            , ID_ENERGY, ID_POWER_HARM_COMPLEX, ID_EXT_ENERGY_1_CH, ID_EXT_ENERGY_1_CH_EXPORTED
            ,ID_PHASE
        };
        /// <summary>
        /// A linear scan where only the argument is upper-cased before comparing it with the
        /// upper-case constants, so "000a" matches ID_FLICKER_PLT. A null argument throws
        /// NullReferenceException from ToUpper.
        /// </summary>
        public static bool IsImplemented(string ltdId)
        {
            bool implemented = false;
            foreach (string id in ID_TYPE_ARRAY)
                if (id.Equals(ltdId.ToUpper()))
                {
                    implemented = true;
                    break;
                }
            return implemented;
        }


        /// <summary>
        /// For harmonic ids this is the number of harmonic channels per phase, and for
        /// ID_SIGNALING_VOLT it is the channel count itself; GetNoOfChannels and the harmonic index
        /// methods multiply by it.
        /// </summary>
        private int descriptionByte;
        /// <summary>
        /// Seconds between samples: StopTime, Merge, TrimTo and the hour methods all step time by
        /// this value with AddSeconds.
        /// </summary>
        private int sampleRate;
        /// <summary>
        /// Total bytes of all samples over all channels. StopTime derives the sample count from it,
        /// so it must stay consistent with the channel values whenever they change.
        /// </summary>
        private long dataLength;
        private string comment = "";
        private string id = string.Empty;
        /// <summary>
        /// "01" marks 8-byte double samples, and any other value marks 4-byte single samples;
        /// ValueType reads and writes it.
        /// </summary>
        private string channelNumber = string.Empty;
        private string channelDescription = string.Empty;
        private string unit = string.Empty;
        private DateTime startTime = DateTime.MinValue;
        /// <summary>
        /// Keyed by channel index starting at 0. Copy, Merge, Minus and the other whole-block
        /// helpers loop from 0 to Count-1, so the keys are expected to be contiguous.
        /// </summary>
        private Dictionary<int, ChannelDataModel> channelData = new Dictionary<int, ChannelDataModel>();
        private bool parseFailed = false;
        [Obsolete("No longer used")]
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public enum LtdValueType {SINGLE, DOUBLE}
        /// <summary>
        /// Sets the bytes per sample (4 or 8) used by the constructor, StopTime and TrimTo, and it
        /// must be the same for both blocks in Merge.
        /// </summary>
        public LtdValueType ValueType
        {
            get
            {
                if (ChannelNumber.Equals("01"))
                    return LtdValueType.DOUBLE;
                return LtdValueType.SINGLE;
            }
            set
            {
                if (value == LtdValueType.DOUBLE)
                    ChannelNumber = "01";
                else
                    ChannelNumber = "00";
            }
        }

        public LongTimeData() { }
        /// <summary>
        /// Builds an empty block ready for values to be appended: the channel number comes from
        /// valueType, and dataLength and one ChannelDataModel per channel are set from the id's
        /// channel count. DescriptionByte is passed as 0, so ids whose count is a multiple of
        /// DescriptionByte get no channels here.
        /// </summary>
        public LongTimeData(string ltdId, int sampleRate, DateTime startTime, LtdValueType valueType, int noSamplesOneChannel)
            : this(ltdId, 0, "00", "00", string.Empty, sampleRate, startTime, 0)
        {
            this.ValueType = valueType;
            int readSize = 4;
            if (valueType.Equals(LtdValueType.DOUBLE))
                readSize = 8;
            // Example: ID_SUPPLY_VOLTAGE with 10 single values per channel gives 10 × 9 × 4 = 360
            // bytes.
            dataLength = noSamplesOneChannel * GetNoOfChannels() * readSize;
            // Each new channel takes the block's start time, interval and its own index, and that
            // index matches its dictionary key.
            for (int i = 0; i < GetNoOfChannels(); i++)
            {
                ChannelDataModel channel = new ChannelDataModel();
                channel.StartTime = startTime;
                channel.SampleRate = sampleRate;
                channel.ChannelIndex = i;
                channelData.Add(i, channel);
            }
        }

        /// <summary>
        /// Stores header fields only; the channel dictionary stays empty until the caller fills it.
        /// </summary>
        public LongTimeData(string id, int DescriptionByte, string channelNumber, string channelDescription, string unit, int sampleRate, DateTime startTime, long DataLength)
        {
            this.id = id;
            this.descriptionByte = DescriptionByte;
            this.channelNumber = channelNumber;
            this.channelDescription = channelDescription;
            this.unit = unit;
            this.sampleRate = sampleRate;
            this.startTime = startTime;
            this.dataLength = DataLength;
        }

        public long DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }

        public int DescriptionByte
        {
            get { return descriptionByte; }
            set { descriptionByte = value; }
        }

        public string ChannelNumber
        {
            get { return channelNumber; }
            set { channelNumber = value; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        public DateTime StopTime
        {
            get
            {
                int bytesPerRead = 4;
                if (channelNumber.Equals("01"))
                    bytesPerRead = 8;
                // Time of the last sample: the per-channel count is DataLength / bytes per value /
                // channels, and the last sample lies count − 1 intervals after StartTime. Example:
                // 360 bytes of singles for the 9-channel ID_SUPPLY_VOLTAGE at 600 s gives 10
                // samples and a stop 5400 s after the start. With DataLength 0 the result is one
                // interval before StartTime.
                return StartTime.AddSeconds(this.SampleRate * ((DataLength / bytesPerRead / GetNoOfChannels()) - 1));
            }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public int SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; }
        }

        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        public string ChannelDescription
        {
            get { return channelDescription; }
            set { channelDescription = value; }
        }

        public Dictionary<int, ChannelDataModel> ChannelData
        {
            get { return channelData; }
            set { channelData = value; }
        }

        /// <summary>
        /// Only ToString reads it here, and nothing in this class sets it to true.
        /// </summary>
        public bool ParseFailed
        {
            get { return parseFailed; }
            set { parseFailed = value; }
        }

        /// <summary>
        /// These Is… properties test the block's own id, and several of them also accept the
        /// two-phase and four-phase variants of that id.
        /// </summary>
        public bool IsIndHarmonic_U
        {
            get
            {
                switch (id)
                {
                    case ID_INDIVIDUAL_VOLT_HARM:
                    case ID_INDIVIDUAL_VOLT_HARM_L2:
                    case ID_INDIVIDUAL_VOLT_HARM_L4:
                        return true;
                    default :
                        return false;
                }
            }
        }
        public bool IsIndHarmonic_I
        {
            get
            {
                switch (id)
                {
                    case ID_INDIVIDUAL_CURR_HARM_L4:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public bool IsVoltage
        {
            get
            {
                switch (id)
                {
                    case ID_SUPPLY_VOLTAGE:
                    case ID_SUPPLY_VOLTAGE_L2:
                    case ID_SUPPLY_VOLTAGE_L4:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public bool IsCurrent
        {
            get
            {
                switch (id)
                {
                    case ID_SUPPLY_CURRENT_L4:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public bool IsFrequency
        {
            get
            {
                switch (id)
                {
                    case ID_POWER_FREQ:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public bool IsTHD_U
        {
            get
            {
                switch (id)
                {
                    case ID_TOTAL_HARMONIC_DIST_U:
                    case ID_THD_L2:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public static bool IsIdPst(string ltdId)
        {
            switch (ltdId)
            {
                case ID_FLICKER_PST:
                case ID_FLICKER_PST_L2:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsIdGeneralInputs(string ltdId)
        {
            switch (ltdId)
            {
                case ID_GENERAL_INPUT_1:
                case ID_GENERAL_INPUT_2:
                case ID_GENERAL_INPUT_3:
                case ID_GENERAL_INPUT_4:
                case ID_GENERAL_INPUTS:
                    return true;
                default:
                    return false;
            }
        }
        public bool IsGeneralInputs
        {
            get
            {
                return IsIdGeneralInputs(this.Id);
            }
        }
        public bool IsPst
        {
            get
            {
                return IsIdPst(this.id);
            }
        }
        public static bool IsIdPlt(string ltdId)
        {
            switch (ltdId)
            {
                case ID_FLICKER_PLT:
                case ID_FLICKER_PLT_L2:
                    return true;
                default:
                    return false;
            }
        }
        public bool IsPlt
        {
            get
            {
                return IsIdPlt(this.id);
            }
        }
        public bool IsInterHarmonics
        {
            get
            {
                switch (id)
                {
                    case ID_INTERHARMONICS:
                    case ID_INTERHARM_L2:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public bool IsUnbalance
        {
            get
            {
                switch (id)
                {
                    case ID_UNBALANCE_FACTOR:
                    case ID_UNBALANCE_FACTOR_UB:
                        return true;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Voltage harmonic channels are laid out as DescriptionByte harmonics per phase, U1 first.
        /// Example: DescriptionByte 50, "U3", harmonic 5 gives 2 × 50 + 4 = 104. Any channel name
        /// other than U1 to U4 throws.
        /// </summary>
        public ChannelDataModel GetChannelData_IndHarm_U(string channel, int harmNo)
        {
            if (!IsIndHarmonic_U)
                throw new Exception("Data type not individual voltage harmonics");
            int startIndex = 0;
            switch (channel)
            {
                case "U1":
                    break;
                case "U2":
                    startIndex = startIndex + this.DescriptionByte;
                    break;
                case "U3":
                    startIndex = startIndex + this.DescriptionByte * 2;
                    break;
                case "U4":
                    startIndex = startIndex + this.DescriptionByte * 3;
                    break;
                default:
                    throw new Exception("Unrecognised channel " + channel);
            }
            // harmNo counts from 1, so harmonic 1 sits at the phase's first index.
            startIndex = startIndex + harmNo - 1;
            // Returns null instead of throwing when the computed key is absent from ChannelData.
            if (ChannelData.ContainsKey(startIndex))
                return ChannelData[startIndex];
            return null;
        }
        /// <summary>
        /// Uses the same layout as GetChannelData_IndHarm_U, with the phases named I1 to I4.
        /// </summary>
        public ChannelDataModel GetChannelData_IndHarm_I(string channel, int harmNo)
        {
            if (!IsIndHarmonic_I)
                throw new Exception("Data type not individual current harmonics");
            int startIndex = 0;
            switch (channel)
            {
                case "I1":
                    break;
                case "I2":
                    startIndex = startIndex + this.DescriptionByte;
                    break;
                case "I3":
                    startIndex = startIndex + this.DescriptionByte * 2;
                    break;
                case "I4":
                    startIndex = startIndex + this.DescriptionByte * 3;
                    break;
                default:
                    throw new Exception("Unrecognised channel " + channel);
            }
            startIndex = startIndex + harmNo - 1;
            if (ChannelData.ContainsKey(startIndex))
                return ChannelData[startIndex];
            return null;
        }
        /// <summary>
        /// The scalar fields come from MemberwiseClone and the channels are cloned one by one, so
        /// changing the copy's channel values leaves the source untouched.
        /// </summary>
        public static LongTimeData Copy(LongTimeData ltd)
        {
            LongTimeData ltdCopy = (LongTimeData)ltd.MemberwiseClone();
            //otherwise the copies would share the channel dictionary and the channel data objects
            ltdCopy.channelData = new Dictionary<int, ChannelDataModel>();
            // Reads the source keys 0 to Count-1, so a dictionary with a gap in its keys throws
            // KeyNotFoundException here.
            for (int i = 0; i < ltd.ChannelData.Count; i++)
                ltdCopy.ChannelData[i] = (ChannelDataModel)ltd.ChannelData[i].Clone();
            return ltdCopy;
        }
        /// <summary>
        /// Merges two LongTimeDatas into one containing all channels over the entire time period
        /// If there are interruptions, the added LTD will contain NaN values
        /// The first LTD MUST be the earlier
        /// </summary>
        /// <param name="ltd1"></param>
        /// <param name="ltd2"></param>
        /// <returns></returns>
        public static LongTimeData Merge(LongTimeData ltd1, LongTimeData ltd2)
        {
            // With ltd2 null the span is ltd1's own, and the result is ltd1 rebuilt into new
            // channel objects.
            DateTime start = ltd1.StartTime;
            DateTime stop = ltd1.StopTime;
            TimeSpan timeDiff = stop - start;
            if (ltd2 != null)
            {
                stop = ltd2.StopTime;
                timeDiff = stop - start;
                if (!ltd1.Id.Equals(ltd2.Id))
                    throw new Exception("Could not merge - not the same ltd id");
                if (ltd1.SampleRate != ltd2.SampleRate)
                    throw new Exception("Could not merge - not the same sample rate");
                // The span from ltd1's start to ltd2's stop must be a whole number of intervals,
                // so that ltd2's samples fall on ltd1's time grid.
                if (timeDiff.TotalSeconds % ltd1.SampleRate != 0)
                    throw new Exception("Could not merge - samples out of synch");
                if (ltd1.ValueType != ltd2.ValueType)
                    throw new Exception("Could not merge - not the same value type");
            }
            try
            {
                // Number of slots from ltd1's start to ltd2's stop, both included. Example: ltd1
                // at 0, 60, 120 s and ltd2 at 300, 360 s with a 60 s interval gives 360 / 60 + 1 =
                // 7: three ltd1 values, two NaN slots at 180 and 240 s, then two ltd2 values.
                int noOfValues = (int)(timeDiff.TotalSeconds / ltd1.sampleRate) + 1;
                LongTimeData ltdMerged = new LongTimeData(ltd1.id, ltd1.sampleRate, ltd1.startTime, ltd1.ValueType, noOfValues);
                //Merge data
                int noIndex = 0;

                // With no ltd2 the extra second makes the strict < below include ltd1's own stop
                // sample. With ltd2 the first loop ends before ltd2's start, so ltd1 samples at or
                // after that time are left out and ltd2 supplies them.
                DateTime stopTime = ltd1.StopTime.AddSeconds(1);
                if(ltd2 != null)
                    stopTime = ltd2.startTime;
                for (DateTime time = ltd1.startTime; time < stopTime; time = time.AddSeconds(ltd1.SampleRate))
                {
                    // Once ltd1's values run out, which happens in the gap before ltd2, every
                    // channel gets NaN with no flag.
                    if (noIndex < ltd1.channelData[0].Values.Count)
                        for (int i = 0; i < ltd1.channelData.Count; i++)
                            ltdMerged.channelData[i].addValue(ltd1.channelData[i].Values[noIndex], ltd1.channelData[i].IsIndexFlagged(noIndex));
                    else
                        foreach (ChannelDataModel dat in ltdMerged.channelData.Values)
                            dat.addValue(double.NaN, false);
                    noIndex++;
                }
                if (ltd2 != null)
                {
                    noIndex = 0;
                    // ltd2's samples are appended after the gap, one per interval up to and
                    // including its StopTime, together with their flags.
                    for (DateTime time = ltd2.startTime; time <= ltd2.StopTime; time = time.AddSeconds(ltd1.sampleRate))
                    {
                        for (int i = 0; i < ltd2.channelData.Count; i++)
                            ltdMerged.channelData[i].addValue(ltd2.channelData[i].Values[noIndex], ltd2.channelData[i].IsIndexFlagged(noIndex));
                        noIndex++;
                    }
                }
                return ltdMerged;
            }
            catch (Exception e)
            {
                // Any failure inside the merge, such as a missing channel key or a value list
                // shorter than its StopTime implies, is rethrown with the original exception as
                // inner exception.
                throw new Exception("Failed to merge long time data", e);
            }
        }

        public static int GetFundamentalChannelIndex(LongTimeData ltd, int channelIndex)
        {
            // Rounds down to the first channel of the phase block. Example: DescriptionByte 50 and
            // channel 73 give 73 − 23 = 50, which is harmonic 1 of the second phase.
            int remainder = channelIndex % ltd.DescriptionByte;
            return channelIndex - remainder;
        }
        /// <summary>
        /// Works only for current or voltage harmonic ids, and dataPosition indexes the same sample
        /// in both series. Example: 2.3 for harmonic 5 against a fundamental of 230 gives 1.
        /// </summary>
        public static double PercentageOfFundamental(LongTimeData ltd, string channel, int harmNo, int dataPosition)
        {
            ChannelDataModel harmonicData = null;
            ChannelDataModel fundamentalData = null;
            if (ltd.IsIndHarmonic_I)
            {
                fundamentalData = ltd.GetChannelData_IndHarm_I(channel, 1);
                harmonicData = ltd.GetChannelData_IndHarm_I(channel, harmNo);
            }
            else if (ltd.IsIndHarmonic_U)
            {
                fundamentalData = ltd.GetChannelData_IndHarm_U(channel, 1);
                harmonicData = ltd.GetChannelData_IndHarm_U(channel, harmNo);
            }
            // A non-harmonic id leaves harmonicData null, and so does an absent harmonic channel,
            // because the lookups return null for missing keys.
            if (harmonicData == null)
                throw new Exception("Wrong long time data type");
            List<double> ltdValuesHarm = harmonicData.Values;
            List<double> ltdValuesFundam = fundamentalData.Values;
            double harmValue = ltdValuesHarm[dataPosition];
            double fundamValue = ltdValuesFundam[dataPosition];
            // Done in double, so a zero fundamental yields Infinity or NaN rather than an
            // exception.
            return harmValue / fundamValue * 100;
        }

        /// <summary>
        /// Fixed counts for most ids, and multiples of DescriptionByte for the harmonic-style ids.
        /// Example: ID_POWER_HARM_COMPLEX with DescriptionByte 25 gives 150, which is three phases
        /// of a P and Q channel per harmonic.
        /// </summary>
        public int GetNoOfChannels()
        {
            // -1 stays as a sentinel when no case matches the id.
            int noCh = -1;
            switch (Id)
            {
                case ID_SUPPLY_VOLTAGE:
                    noCh = 9;
                    break;
                case ID_SUPPLY_VOLTAGE_L4:
                    noCh = 12;
                    break;
                case ID_POWER_FREQ:
                    noCh = 1;
                    break;
                case ID_TOTAL_HARMONIC_DIST_U:
                    noCh = 3;
                    break;
                case ID_UNBALANCE_FACTOR:
                    noCh = 1;
                    break;
                case ID_UNBALANCE_FACTOR_UB:
                    noCh = 4;
                    break;
                case ID_POWER_ENERGY:
                    noCh = 8;
                    break;
                case ID_FLICKER_PST:
                case ID_FLICKER_PLT:
                case ID_FLICKER_PSTX:
                case ID_FLICKER_IFL:
                case ID_PHASE:
                    noCh = 3;
                    break;
                case ID_SIGNALING_VOLT:
                    // For signalling voltages the description byte itself is the channel count.
                    noCh = DescriptionByte;
                    break;
                case ID_INDIVIDUAL_VOLT_HARM:
                    noCh = DescriptionByte * 3;
                    break;
                case ID_INDIVIDUAL_VOLT_HARM_L4:
                    noCh = DescriptionByte * 4;
                    break;
                case ID_SUPPLY_CURRENT_L4:
                    noCh = 12;
                    break;
                case ID_INDIVIDUAL_CURR_HARM_L4:
                    noCh = DescriptionByte * 4;
                    break;
                case ID_POWER_PARAMETERS:
                    noCh = 12;
                    break;
                case ID_TOTAL_HARMONIC_DIST_I:
                    noCh = 4;
                    break;
                case ID_GENERAL_INPUTS:
                    noCh = 4;
                    break;
                case ID_INDIVIDUAL_POWER_HARMONICS:
                    noCh = DescriptionByte * 3;
                    break;
                case ID_INTERHARMONICS:
                    noCh = DescriptionByte * 3;
                    break;
                case ID_FFT_DATA_4096:
                    noCh = 1;
                    break;
                case ID_FFT_DATA_8192:
                    noCh = 1;
                    break;
                case ID_FFT_DATA_MMM_4096:
                    noCh = 3;
                    break;
                case ID_FFT_DATA_MMM_8192:
                    noCh = 3;
                    break;
                case ID_SUPPLY_VOLTAGE_L2:
                    noCh = 6;
                    break;
                case ID_THD_L2:
                    noCh = 2;
                    break;
                case ID_FLICKER_PST_L2:
                    noCh = 2;
                    break;
                case ID_FLICKER_PLT_L2:
                    noCh = 2;
                    break;
                case ID_INDIVIDUAL_VOLT_HARM_L2:
                    noCh = DescriptionByte * 2;
                    break;
                case ID_INTERHARM_L2:
                    noCh = DescriptionByte * 2;
                    break;
                case ID_TEMPERATURE:
                    noCh = 1;
                    break;
                case ID_ENERGY:
                    noCh = 4;
                    break;
                case ID_EXT_ENERGY_1_CH:
                case ID_EXT_ENERGY_1_CH_EXPORTED:
                case ID_GENERAL_INPUT_1:
                case ID_GENERAL_INPUT_2:
                case ID_GENERAL_INPUT_3:
                case ID_GENERAL_INPUT_4:
                    noCh = 1;
                    break;
                case ID_POWER_HARM_COMPLEX:
                    noCh = DescriptionByte * 6;
                    break;
            }
            // An unknown id throws rather than returning a count, so ToString and GetChannelIndex
            // throw for it too.
            if (noCh < 0)
                throw new Exception("Unrecognised long time data id " + Id);
            return noCh;
        }

        public static string GetName(LtdType ltdType)
        {
            // Any exception from the text lookups is swallowed, and the method falls through to
            // "Unknown".
            try
            {
                switch (ltdType)
                {
                    case LtdType.VOLTAGE:
                        return AppTextsCalrevel.VOLTAGE;
                    case LtdType.CURRENT:
                        return AppTextsCalrevel.CURRENT;
                    case LtdType.THD_U:
                        return AppTextsCalrevel.THD + " (U)";
                    case LtdType.THD_I:
                        return AppTextsCalrevel.THD + " (I)";
                    case LtdType.IND_HARM_U:
                        return AppTextsCalrevel.INDIVIDUAL_HARMONICS + " (U)";
                    case LtdType.IND_HARM_I:
                        return AppTextsCalrevel.INDIVIDUAL_HARMONICS + " (I)";
                    case LtdType.FREQUENCY:
                        return AppTextsCalrevel.FREQUENCY;
                    case LtdType.UNBALANCE:
                        return AppTextsCalrevel.UNBALANCE;
                    case LtdType.POWER_PF_COS_PHI:
                        return GetName(ID_POWER_ENERGY);
                    case LtdType.POWER_P_Q_S:
                         return GetName(ID_POWER_PARAMETERS);
                    case LtdType.FLICKER:
                        return AppTextsCalrevel.FLICKER;
                    case LtdType.GENERAL_INPUTS:
                        return GetName(ID_GENERAL_INPUTS);
                    case LtdType.GENERAL_INPUT_1:
                        return GetName(ID_GENERAL_INPUT_1);
                    case LtdType.GENERAL_INPUT_2:
                        return GetName(ID_GENERAL_INPUT_2);
                    case LtdType.GENERAL_INPUT_3:
                        return GetName(ID_GENERAL_INPUT_3);
                    case LtdType.GENERAL_INPUT_4:
                        return GetName(ID_GENERAL_INPUT_4);
                    case LtdType.ENERGY:
                        return GetName(ID_ENERGY);
                    case LtdType.INTERHARMONICS:
                        return GetName(ID_INTERHARMONICS);
                    case LtdType.POWER_HARMONICS:
                        return GetName(ID_INDIVIDUAL_POWER_HARMONICS);
                    case LtdType.PHASE:
                        return GetName(ID_PHASE);
                    default:
                        break ;
                }
            }
            catch
            { ;}
            // Reached for LtdType.UNKNOWN and whenever a lookup above throws.
            return "Unknown";
        }
        public static string GetName(string ltdId)
        {
            string name = "";
            try
            {
                // Phase and energy ids use fixed texts; every other id goes through the resource
                // lookup below.
                switch (ltdId)
                {
                    case LongTimeData.ID_PHASE:
                        return AppTextsCalrevel.PHASE;
                    case LongTimeData.ID_ENERGY:
                        return AppTextsCalrevel.ENERGY;
                }
                // The resource key is "LTD_DESCR_" plus the upper-cased id, and
                // ResourceManager.GetString returns null when no such resource exists. If anything
                // here throws, the id itself is returned as the name.
                name = AppTextsCalrevel.ResourceManager.GetString("LTD_DESCR_" + ltdId.ToUpper());
            }
            catch { name = ltdId; }
            return name;
        }

        /// <summary>
        /// Returns the ids of ID_TYPE_ARRAY in the given group, in array order; for UNKNOWN these
        /// are the listed ids with no case in GetLtdType.
        /// </summary>
        public static List<string> GetLtdIds(LtdType type)
        {
            List<string> ids = new List<string>();
            foreach (string ltdId in ID_TYPE_ARRAY)
            {
                if (GetLtdType(ltdId) == type)
                {
                    ids.Add(ltdId);
                }
            }
            return ids;
        }

        /// <summary>
        /// ID_SIGNALING_VOLT, ID_FLICKER_PSTX, ID_FLICKER_IFL, ID_TEMPERATURE and the FFT ids have
        /// no case here and give UNKNOWN, as does any unlisted string.
        /// </summary>
        public static LtdType GetLtdType(string ltdId)
        {
            switch (ltdId)
            {
                case ID_SUPPLY_VOLTAGE:
                case ID_SUPPLY_VOLTAGE_L2:
                case ID_SUPPLY_VOLTAGE_L4:
                    return LtdType.VOLTAGE;
                case ID_SUPPLY_CURRENT_L4:
                    return LtdType.CURRENT;
                case ID_TOTAL_HARMONIC_DIST_U:
                case ID_THD_L2:
                    return LtdType.THD_U;
                case ID_TOTAL_HARMONIC_DIST_I:
                    return LtdType.THD_I;
                case ID_INDIVIDUAL_VOLT_HARM:
                case ID_INDIVIDUAL_VOLT_HARM_L2:
                case ID_INDIVIDUAL_VOLT_HARM_L4:
                    return LtdType.IND_HARM_U;
                case ID_INDIVIDUAL_CURR_HARM_L4:
                    return LtdType.IND_HARM_I;
                case ID_POWER_FREQ:
                    return LtdType.FREQUENCY;
                case ID_UNBALANCE_FACTOR:
                case ID_UNBALANCE_FACTOR_UB:
                    return LtdType.UNBALANCE;
                case ID_POWER_ENERGY:
                    return LtdType.POWER_PF_COS_PHI;
                case ID_POWER_PARAMETERS:
                    return LtdType.POWER_P_Q_S;
                case ID_FLICKER_PLT:
                case ID_FLICKER_PLT_L2:
                case ID_FLICKER_PST:
                case ID_FLICKER_PST_L2:
                    return LtdType.FLICKER;
                case ID_GENERAL_INPUTS:
                    return LtdType.GENERAL_INPUTS;
                case ID_ENERGY:
                case ID_EXT_ENERGY_1_CH:
                case ID_EXT_ENERGY_1_CH_EXPORTED:
                    return LtdType.ENERGY;
                case ID_INTERHARM_L2:
                case ID_INTERHARMONICS:
                    return LtdType.INTERHARMONICS;
                case ID_INDIVIDUAL_POWER_HARMONICS:
                case ID_POWER_HARM_COMPLEX:
                    return LtdType.POWER_HARMONICS;
                case ID_PHASE:
                    return LtdType.PHASE;
                case ID_GENERAL_INPUT_1:
                    return LtdType.GENERAL_INPUT_1;
                case ID_GENERAL_INPUT_2:
                    return LtdType.GENERAL_INPUT_2;
                case ID_GENERAL_INPUT_3:
                    return LtdType.GENERAL_INPUT_3;
                case ID_GENERAL_INPUT_4:
                    return LtdType.GENERAL_INPUT_4;
                default:
                    return LtdType.UNKNOWN;
            }
        }
        /// <summary>
        /// Uses the widest id of each group so the names cover every phase: voltage uses the
        /// four-phase id, harmonic groups get 50 names and power harmonics get 25 P/Q pairs through
        /// the complex id. UNKNOWN throws.
        /// </summary>
        public static List<List<string>> GetChannelNames(LtdType ltdType)
        {
            switch (ltdType)
            {
                case LtdType.VOLTAGE:
                    return GetChannelNames(ID_SUPPLY_VOLTAGE_L4);
                case LtdType.CURRENT:
                    return GetChannelNames(ID_SUPPLY_CURRENT_L4);
                case LtdType.THD_U:
                    return GetChannelNames(ID_TOTAL_HARMONIC_DIST_U);
                case LtdType.THD_I:
                    return GetChannelNames(ID_TOTAL_HARMONIC_DIST_I);
                case LtdType.IND_HARM_U:
                    return GetChannelNames(ID_INDIVIDUAL_VOLT_HARM_L4, 50);
                case LtdType.IND_HARM_I:
                    return GetChannelNames(ID_INDIVIDUAL_CURR_HARM_L4, 50);
                case LtdType.FREQUENCY:
                    return GetChannelNames(ID_POWER_FREQ);
                case LtdType.UNBALANCE:
                    return GetChannelNames(ID_UNBALANCE_FACTOR_UB);
                case LtdType.POWER_PF_COS_PHI:
                    return GetChannelNames(ID_POWER_ENERGY);
                case LtdType.POWER_P_Q_S:
                    return GetChannelNames(ID_POWER_PARAMETERS);
                case LtdType.FLICKER:
                    // "Plt" is added to the Pst subtypes so the flicker group lists both measures
                    // for U1 to U3. The list is built fresh on each call, so the change does not
                    // leak into later calls.
                    List<List<string>> chNames = GetChannelNames(ID_FLICKER_PST);
                    chNames[1].Add("Plt");
                    return chNames;
                case LtdType.GENERAL_INPUTS:
                    return GetChannelNames(ID_GENERAL_INPUTS);
                case LtdType.ENERGY:
                    return GetChannelNames(ID_ENERGY);
                case LtdType.INTERHARMONICS:
                    return GetChannelNames(ID_INTERHARMONICS, 50);
                case LtdType.POWER_HARMONICS:
                    return GetChannelNames(ID_POWER_HARM_COMPLEX, 25);
                case LtdType.PHASE:
                    return GetChannelNames(ID_PHASE);
                case LtdType.GENERAL_INPUT_1:
                    return GetChannelNames(ID_GENERAL_INPUT_1);
                case LtdType.GENERAL_INPUT_2:
                    return GetChannelNames(ID_GENERAL_INPUT_2);
                case LtdType.GENERAL_INPUT_3:
                    return GetChannelNames(ID_GENERAL_INPUT_3);
                case LtdType.GENERAL_INPUT_4:
                    return GetChannelNames(ID_GENERAL_INPUT_4);
                default:
                    throw new Exception("Unknown Ltd type");
            }
        }
        /// <summary>
        /// Asks for one harmonic, so harmonic ids get only H1, or PH1 and QH1, as subtype names.
        /// </summary>
        public static List<List<string>> GetChannelNames(string ltdId)
        {
            return GetChannelNames(ltdId, 1);
        }
        /// <summary>
        /// Collects the index of each main-channel and subtype pair, or of each main channel alone
        /// when subtypes are off, plus each extra channel, and returns them sorted ascending. With
        /// subtypes on, names that throw or resolve to -1 are skipped. Duplicates are kept.
        /// </summary>
        public static List<int> GetAllChannelIndexes(string ltdId, ChannelSelection chSel)
        {
            List<int> indexes = new List<int>();
            List<string> extraChannels = new List<string>(chSel.ExtraChannels);
            foreach (string mainCh in chSel.MainChannels)
            {
                if (chSel.UseSubtypes)
                {
                    foreach (string subType in chSel.SubTypes)
                    {
                        try
                        {
                            int chIndex = GetChannelIndex(ltdId, mainCh, subType);
                            if (chIndex > -1)
                                indexes.Add(chIndex);
                        }
                        catch { }
                    }
                }
                else
                {
                    indexes.Add(GetChannelIndex(ltdId, mainCh, null));
                }
            }
            foreach (string extraCh in extraChannels)
            {
                int chIndex = LongTimeData.GetChannelIndex(ltdId, extraCh, null);
                if(chIndex > -1)
                    indexes.Add(chIndex);
            }
            indexes.Sort();
            return indexes;
        }
        /// <summary>
        /// Infers the harmonics per phase from the group: 25 for power harmonics and 50 otherwise,
        /// matching the counts GetChannelNames(LtdType) uses.
        /// </summary>
        public static int GetChannelIndex(string ltdId, string chName1, string chName2)
        {
            int harmsPerCh = 50;
            if(GetLtdType(ltdId) == LtdType.POWER_HARMONICS)
                harmsPerCh = 25;
            return GetChannelIndex(ltdId, chName1, chName2, harmsPerCh);
        }
        /// <summary>
        /// Maps a pair of channel names to a position in the id's layout, then checks that position
        /// against the channel count the id would have with noOfHarmonics as its description byte.
        /// A digit part that does not parse throws FormatException.
        /// </summary>
        public static int GetChannelIndex(string ltdId, string chName1, string chName2, int noOfHarmonics)
        {
            // Null names become empty strings so the Equals and StartsWith tests below can run on
            // an absent subtype.
            if (chName1 == null)
                chName1 = "";
            if (chName2 == null)
                chName2 = "";
            int index = 0;
            int chNo = -1;
            switch (ltdId)
            {
                case ID_SUPPLY_VOLTAGE:
                case ID_SUPPLY_VOLTAGE_L4:
                case ID_SUPPLY_VOLTAGE_L2:
                case ID_SUPPLY_CURRENT_L4:
                case ID_POWER_PARAMETERS:
                    // Ptot, Qtot and Stot are the three totals after the nine per-phase channels
                    // of ID_POWER_PARAMETERS. For the other ids in this case they fall outside the
                    // channel count and end up as -1.
                    if (chName1.Equals("Ptot"))
                    {
                        index = 9;
                    }
                    else if (chName1.Equals("Qtot"))
                    {
                        index = 10;
                    }
                    else if (chName1.Equals("Stot"))
                    {
                        index = 11;
                    }
                    else
                    {
                        // Phase number from the digits after the first letter, with three channels
                        // per phase: "U2" or "I2" gives 3.
                        chNo = int.Parse(chName1.Substring(1)) - 1;
                        index = index + 3 * chNo;
                        // The same offsets serve RMS, minimum and maximum for voltage and current,
                        // and P, Q and S for power parameters. Any other subtype, such as "RMS" or
                        // "P", adds nothing. Example: "U2" with the maximum text gives 3 + 2 = 5.
                        if (chName2.Equals(AppTextsCalrevel.MIN_SHORT_MINIMUM) || chName2.Equals("Q"))
                            index++;
                        else if (chName2.Equals(AppTextsCalrevel.MAX_SHORT_MAXIMUM) || chName2.Equals("S"))
                            index += 2;
                    }
                    break;
                case ID_TOTAL_HARMONIC_DIST_U:
                case ID_THD_L2:
                case ID_TOTAL_HARMONIC_DIST_I:
                case ID_FLICKER_PST:
                case ID_FLICKER_PLT:
                case ID_FLICKER_PST_L2:
                case ID_FLICKER_PLT_L2:
                case ID_FLICKER_PSTX:
                case ID_FLICKER_IFL:
                case ID_PHASE:
                case ID_GENERAL_INPUTS:
                    // One channel per phase, so "U3" gives 2 and "G4" gives 3.
                    index = int.Parse(chName1.Substring(1)) - 1;
                    break;
                case ID_INDIVIDUAL_VOLT_HARM:
                case ID_INDIVIDUAL_VOLT_HARM_L4:
                case ID_INDIVIDUAL_VOLT_HARM_L2:
                case ID_INDIVIDUAL_CURR_HARM_L4:
                case ID_INTERHARMONICS:
                case ID_INTERHARM_L2:
                    // Example with 50 harmonics: "U2" and "H5" give 50 × 1 + 4 = 54.
                    chNo = int.Parse(chName1.Substring(1)) - 1;
                    index = index + noOfHarmonics * chNo;
                    int harmNo = int.Parse(chName2.Substring(1)) - 1;
                    index = index + harmNo;
                    break;
                case ID_TEMPERATURE:
                case ID_POWER_FREQ:
                case ID_UNBALANCE_FACTOR:
                case ID_GENERAL_INPUT_1:
                case ID_GENERAL_INPUT_2:
                case ID_GENERAL_INPUT_3:
                case ID_GENERAL_INPUT_4:
                    // Single-channel ids ignore both names.
                    index = 0;
                    break;
                case ID_UNBALANCE_FACTOR_UB:
                    if (chName1.Equals(CH_UB_PERC))
                        index = 0;
                    else if (chName1.Equals(CH_UB_POS))
                        index = 1;
                    else if (chName1.Equals(CH_UB_NEG))
                        index = 2;
                    else if (chName1.Equals(CH_UB_ZERO))
                        index = 3;
                    else
                        throw new Exception("Unknown unbalance channel " + chName1);
                    break;
                case ID_POWER_ENERGY:
                    // Two channels per phase, PF then cos(phi): "U3" with "cos(phi)" gives 4 + 1 =
                    // 5.
                    chNo = int.Parse(chName1.Substring(1)) - 1;
                    index = index + 2 * chNo;
                    if (chName2.StartsWith("cos"))
                        index++;
                    break;
                case ID_ENERGY:
                    // Compared case-insensitively with the localised texts. A pair that matches
                    // none of the branches leaves the index at 0.
                    if (chName1.ToLower().Equals(AppTextsCalrevel.ACTIVE.ToLower()))
                    {
                        if (chName2.ToLower().Equals(AppTextsCalrevel.IMPORTED.ToLower()))
                            index = 0;
                        else if (chName2.ToLower().Equals(AppTextsCalrevel.EXPORTED.ToLower()))
                            index = 1;
                    }
                    else if (chName1.ToLower().Equals(AppTextsCalrevel.REACTIVE.ToLower()))
                    {
                        if (chName2.ToLower().Equals(AppTextsCalrevel.IMPORTED.ToLower()))
                            index = 2;
                        else if (chName2.ToLower().Equals(AppTextsCalrevel.EXPORTED.ToLower()))
                            index = 3;
                    }
                    break;
                case ID_EXT_ENERGY_1_CH:
                case ID_EXT_ENERGY_1_CH_EXPORTED:
                    index = 0;
                    break;
                case ID_INDIVIDUAL_POWER_HARMONICS:
                    chNo = int.Parse(chName1.Substring(1)) - 1;
                    index = index + noOfHarmonics * chNo;
                    // The harmonic number follows a two-letter prefix, so "PH7" gives 6, and only
                    // names starting with P are accepted.
                    int harm = int.Parse(chName2.Substring(2)) - 1;
                    if (chName2.StartsWith("P"))
                        index = index + harm;
                    else
                        throw new Exception("unrecognized channel name " + chName2);
                    break;
                case ID_POWER_HARM_COMPLEX:
                    // Two channels per harmonic, P then Q. Example with 25 harmonics: "U2" and
                    // "QH3" give 25 × 1 × 2 + 2 × 2 + 1 = 55.
                    chNo = int.Parse(chName1.Substring(1)) - 1;
                    index = index + noOfHarmonics * chNo * 2;
                    int harmU = int.Parse(chName2.Substring(2)) - 1;
                    if (chName2.StartsWith("P"))
                        index = index + harmU * 2;
                    else if (chName2.StartsWith("Q"))
                        index = index + harmU * 2 + 1;
                    else
                        throw new Exception("unrecognized channel name " + chName2);
                    break;

                default:
                    throw new Exception("Id " + ltdId + " not supported");
            }
            // A header-only block gives GetNoOfChannels the id and harmonic count, so the layout
            // check uses the same table as the rest of the class.
            LongTimeData dummy = new LongTimeData();
            dummy.Id = ltdId;
            dummy.DescriptionByte = noOfHarmonics;
            // Example: "Ptot" on ID_SUPPLY_VOLTAGE gives 9, which is not below its 9 channels, so
            // -1 is returned.
            if (index >= dummy.GetNoOfChannels())
                return -1;
            return index;
        }
        /// <summary>
        /// Chooses the unit by group rather than by exact id, and passes rescaleFactor with a base
        /// unit to Parser.DoubleToUnit.
        /// </summary>
        public static string GetUnitString(string ltdId, int channel, double rescaleFactor)
        {
            LtdType ltdType = GetLtdType(ltdId);
            switch (ltdType)
            {
                case LtdType.VOLTAGE:
                case LtdType.IND_HARM_U:
                    return Parser.DoubleToUnit(rescaleFactor, "V", false);
                case LtdType.CURRENT:
                case LtdType.IND_HARM_I:
                    return Parser.DoubleToUnit(rescaleFactor, "A", false);
                case LtdType.THD_U:
                case LtdType.THD_I:
                    return "%";
                case LtdType.UNBALANCE:
                    // Channel 0 of an unbalance block is the percentage, and the others get volts,
                    // matching the Ub+, Ub- and Ub0 positions of ID_UNBALANCE_FACTOR_UB.
                    if (channel == 0)
                        return "%";
                    else
                        return Parser.DoubleToUnit(rescaleFactor, "V", false);
                case LtdType.FREQUENCY:
                    return Parser.DoubleToUnit(rescaleFactor, "Hz", false);
                case LtdType.ENERGY:
                    // Channels 0 and 1 are the active and 2 and 3 the reactive energy, matching
                    // the ID_ENERGY layout in GetChannelIndex.
                    rescaleFactor *= 1000;
                    if (channel < 2)
                        return Parser.DoubleToUnit(rescaleFactor, "Wh", false);
                    else
                        return Parser.DoubleToUnit(rescaleFactor, "VArh", false);
                case LtdType.POWER_P_Q_S:
                    // Follows the P, Q, S order per phase: channel 4 leaves remainder 1 and gets
                    // VAr, and the totals 9, 10 and 11 land on W, VAr and VA the same way.
                    int remainder = channel % 3;
                    if (remainder == 0)
                        return Parser.DoubleToUnit(rescaleFactor, "W", false);
                    else if (remainder == 1)
                        return Parser.DoubleToUnit(rescaleFactor, "VAr", false);
                    else
                        return Parser.DoubleToUnit(rescaleFactor, "VA", false);
                case LtdType.POWER_HARMONICS:
                    if (channel >= 25)
                        return Parser.DoubleToUnit(rescaleFactor, "VAr", false);
                    else
                        return Parser.DoubleToUnit(rescaleFactor, "W", false);
                case LtdType.FLICKER:
                case LtdType.POWER_PF_COS_PHI:
                case LtdType.GENERAL_INPUTS:
                case LtdType.PHASE:
                    return "";
            }
            // Groups without a case, including UNKNOWN and the single general inputs, get an empty
            // unit.
            return "";
        }

        /// <summary>
        /// Builds the name lists for one id, with noOfHarmonics deciding how many H, PH or QH
        /// subtype names harmonic ids get. An id without a case throws.
        /// </summary>
        public static List<List<string>> GetChannelNames(string ltdId, int noOfHarmonics)
        {
            List<List<string>> allNames = new List<List<string>>();
            List<string> measures = new List<string>();
            List<string> subTypes = new List<string>();
            List<string> extra = new List<string>();

            switch (ltdId)
            {
                case ID_SUPPLY_VOLTAGE:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    subTypes.Add("RMS");
                    subTypes.Add(AppTextsCalrevel.MIN_SHORT_MINIMUM);
                    subTypes.Add(AppTextsCalrevel.MAX_SHORT_MAXIMUM);
                    break;
                case ID_SUPPLY_VOLTAGE_L4:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    measures.Add("U4");
                    subTypes.Add("RMS");
                    subTypes.Add(AppTextsCalrevel.MIN_SHORT_MINIMUM);
                    subTypes.Add(AppTextsCalrevel.MAX_SHORT_MAXIMUM);
                    break;
                case ID_POWER_FREQ:
                    measures.Add(AppTextsCalrevel.FREQUENCY);
                    //No subtypes
                    break;
                case ID_TOTAL_HARMONIC_DIST_U:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    subTypes.Add(AppTextsCalrevel.THD);
                    break;
                case ID_UNBALANCE_FACTOR:
                    measures.Add(AppTextsCalrevel.UNBALANCE);
                    break;
                case ID_UNBALANCE_FACTOR_UB:
                    measures.Add(CH_UB_PERC);
                    measures.Add(CH_UB_POS);
                    measures.Add(CH_UB_NEG);
                    measures.Add(CH_UB_ZERO);
                    break;
                case ID_POWER_ENERGY:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    measures.Add("U4");
                    subTypes.Add("PF");
                    subTypes.Add("cos(phi)");
                    break;
                case ID_FLICKER_PST:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    subTypes.Add("Pst");
                    break;
                case ID_FLICKER_PLT:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    subTypes.Add("Plt");
                    break;
                case ID_FLICKER_PSTX:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    subTypes.Add("Pxst");
                    break;
                case ID_FLICKER_IFL:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    subTypes.Add("Ifl");
                    break;
                case ID_PHASE:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    subTypes.Add(AppTextsCalrevel.PHASE);
                    break;
                case ID_SIGNALING_VOLT:
                    measures.Add(AppTextsCalrevel.SIGNALLING_VOLTAGES);
                    break;
                case ID_INDIVIDUAL_VOLT_HARM:
                case ID_INTERHARMONICS:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    // Interharmonics are named H1 to Hn, the same as voltage harmonics.
                    for (int i = 1; i <= noOfHarmonics; i++)
                        subTypes.Add("H" + i);
                    break;
                case ID_INDIVIDUAL_VOLT_HARM_L4:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    measures.Add("U4");
                    for (int i = 1; i <= noOfHarmonics; i++)
                        subTypes.Add("H" + i);
                    break;
                case ID_SUPPLY_CURRENT_L4:
                    measures.Add("I1");
                    measures.Add("I2");
                    measures.Add("I3");
                    measures.Add("I4");
                    subTypes.Add("RMS");
                    subTypes.Add(AppTextsCalrevel.MIN_SHORT_MINIMUM);
                    subTypes.Add(AppTextsCalrevel.MAX_SHORT_MAXIMUM);
                    break;
                case ID_INDIVIDUAL_CURR_HARM_L4:
                    measures.Add("I1");
                    measures.Add("I2");
                    measures.Add("I3");
                    measures.Add("I4");
                    for (int i = 1; i <= noOfHarmonics; i++)
                        subTypes.Add("H" + i);
                    break;
                // The totals go in the extra list, which GetAllChannelIndexes resolves without a
                // subtype.
                case ID_POWER_PARAMETERS:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    subTypes.Add("P");
                    subTypes.Add("Q");
                    subTypes.Add("S");
                    extra.Add("Ptot");
                    extra.Add("Qtot");
                    extra.Add("Stot");
                    break;
                case ID_TOTAL_HARMONIC_DIST_I:
                    measures.Add("I1");
                    measures.Add("I2");
                    measures.Add("I3");
                    measures.Add("I4");
                    subTypes.Add(AppTextsCalrevel.THD);
                    break;
                case ID_GENERAL_INPUTS:
                    measures.Add("G1");
                    measures.Add("G2");
                    measures.Add("G3");
                    measures.Add("G4");
                    // No subtypes
                    break;
                case ID_INDIVIDUAL_POWER_HARMONICS:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    for (int i = 1; i <= noOfHarmonics; i++)
                    {
                        subTypes.Add("PH" + i);
                    }
                    break;
                case ID_POWER_HARM_COMPLEX:
                    measures.Add("U1");
                    measures.Add("U2");
                    measures.Add("U3");
                    // P and Q names alternate per harmonic, the same order as the complex power
                    // harmonic layout in GetChannelIndex.
                    for (int i = 1; i <= noOfHarmonics; i++)
                    {
                        subTypes.Add("PH" + i);
                        subTypes.Add("QH" + i);
                    }
                    break;
                case ID_FFT_DATA_4096:
                    measures.Add("FFT");
                    break;
                case ID_FFT_DATA_8192:
                    measures.Add("FFT");
                    break;
                case ID_FFT_DATA_MMM_4096:
                    measures.Add("FFT");
                    subTypes.Add(AppTextsCalrevel.AVG);
                    subTypes.Add(AppTextsCalrevel.MIN_SHORT_MINIMUM);
                    subTypes.Add(AppTextsCalrevel.MAX_SHORT_MAXIMUM);
                    break;
                case ID_FFT_DATA_MMM_8192:
                    measures.Add("FFT");
                    subTypes.Add(AppTextsCalrevel.AVG);
                    subTypes.Add(AppTextsCalrevel.MIN_SHORT_MINIMUM);
                    subTypes.Add(AppTextsCalrevel.MAX_SHORT_MAXIMUM);
                    break;
                case ID_SUPPLY_VOLTAGE_L2:
                    measures.Add("U1");
                    measures.Add("U2");
                    subTypes.Add("RMS");
                    subTypes.Add(AppTextsCalrevel.MIN_SHORT_MINIMUM);
                    subTypes.Add(AppTextsCalrevel.MAX_SHORT_MAXIMUM);
                    break;
                case ID_THD_L2:
                    measures.Add("U1");
                    measures.Add("U2");
                    subTypes.Add(AppTextsCalrevel.THD);
                    break;
                case ID_FLICKER_PST_L2:
                    measures.Add("U1");
                    measures.Add("U2");
                    subTypes.Add("Pst");
                    break;
                case ID_FLICKER_PLT_L2:
                    measures.Add("U1");
                    measures.Add("U2");
                    subTypes.Add("Plt");
                    break;
                case ID_INDIVIDUAL_VOLT_HARM_L2:
                    measures.Add("U1");
                    measures.Add("U2");
                    for (int i = 1; i <= noOfHarmonics; i++)
                        subTypes.Add("H" + i);
                    break;
                case ID_INTERHARM_L2:
                    measures.Add("U1");
                    measures.Add("U2");
                    for (int i = 1; i <= noOfHarmonics; i++)
                        subTypes.Add("H" + i);
                    break;
                case ID_TEMPERATURE:
                    measures.Add(AppTextsCalrevel.TEMPERATURE);
                    break;

                case ID_ENERGY:
                    measures.Add(AppTextsCalrevel.ACTIVE);
                    measures.Add(AppTextsCalrevel.REACTIVE);
                    subTypes.Add(AppTextsCalrevel.IMPORTED);
                    subTypes.Add(AppTextsCalrevel.EXPORTED);
                    break;
                default:
                    throw new Exception("Unrecognised long time data id");
            }

            // The result is three lists in this order (measures, subtypes, extras), empty where an
            // id has none; callers index it by position, as the flicker case does with [1].
            allNames.Add(measures);
            allNames.Add(subTypes);
            allNames.Add(extra);
            return allNames;
            }

        /// <summary>
        /// Returns the data of the channel specified. The channelNameString is a string of two channel names seperated by
        /// a space. e.g. U1 RMS.
        /// </summary>
        /// <param name="channelNameString"></param>
        /// <returns></returns>
        public ChannelDataModel GetChannel(string channelNameString)
        {
            ChannelDataModel channel = null;
            // Only the first two space-separated parts are used, and a missing second part becomes
            // an empty subtype.
            string[] sa = channelNameString.Split(new char[]{' '});
            string chName1 = sa.Length > 0 ? sa[0] : "";
            string chName2 = sa.Length > 1 ? sa[1] : "";
            // Uses this block's DescriptionByte as the harmonic count. Example: "U2 H5" with
            // DescriptionByte 40 gives 44.
            int index = LongTimeData.GetChannelIndex(this.id, chName1, chName2, this.DescriptionByte);
            if (index > -1)
                channel = this.ChannelData[index];
            return channel;
        }
        /// <summary>
        /// Uses this block's DescriptionByte, so the harmonic names match the channels present.
        /// </summary>
        public List<List<string>> GetChannelNames()
        {
            return GetChannelNames(this.Id, DescriptionByte);
        }
        public override string ToString()
        {
            string info = "[LongTimeData {0} data length: {1} no of channels: {2}]";

            // GetNoOfChannels throws for an unrecognised id, so ToString throws as well.
            string str = string.Format(info, this.Id, this.DataLength, this.GetNoOfChannels());
            if (ParseFailed)
                str += " <Parse failed!>";
            return str;
        }

        public static LongTimeData SplitOffChannel(LongTimeData ltd, string newLtdId, int channelIndex)
        {
            // Cloned so the new block does not share the channel object with the source.
            ChannelDataModel cdm = (ChannelDataModel)ltd.ChannelData[channelIndex].Clone();
            // The new id's channel count decides how many empty channels are made; dataLength
            // follows from the cloned channel's value count, and channel 0 is replaced next.
            LongTimeData newLtd = new LongTimeData(newLtdId, ltd.SampleRate, ltd.startTime, ltd.ValueType, cdm.Values.Count);
            // Re-indexed to 0 to match its new key.
            cdm.ChannelIndex = 0;
            newLtd.ChannelData[0] = cdm;
            return newLtd;
        }

        public static LongTimeData Minus(LongTimeData ltd1, LongTimeData ltd2)
        {
            // Keeps ltd1's header and replaces each channel with the ChannelDataModel.Minus result
            // for the same index, so ltd2 needs channels at all of ltd1's indexes.
            LongTimeData result = LongTimeData.Copy(ltd1);
            for(int i=0; i < ltd1.channelData.Count; i++)
                result.channelData[i] = ChannelDataModel.Minus(ltd1.channelData[i],ltd2.channelData[i]);
            return result;
        }

        /// <summary>
        /// Changes the given block in place, channel by channel.
        /// </summary>
        public static void Mod(LongTimeData ltd, double modVal)
        {
            for (int i = 0; i < ltd.channelData.Count; i++)
                ChannelDataModel.Mod(ltd.channelData[i], modVal);
        }

        /// <summary>
        /// The ltd must be the long time data of the three phase phase values.
        /// Assumes pure sinuoidal waves, no higher harmonics
        /// Finds the time shift as a percentage of the period between the current reset
        /// and the start of the voltage waveform
        /// </summary>
        /// <param name="phaseLtd"></param>
        public static void AbsPhase(LongTimeData phaseLtd)
        {
            // Works in place on every channel of the given block.
            for (int i = 0; i < phaseLtd.channelData.Count; i++)
                ChannelDataModel.AbsPhase(phaseLtd.channelData[i]);
        }
        public static void MedianFilter(LongTimeData ltd, int noOfVals)
        {
            // In place, with the same window size passed to every channel.
            for (int i = 0; i < ltd.channelData.Count; i++)
                ChannelDataModel.MedianFilter(ltd.channelData[i], noOfVals);
        }
        public static LongTimeData TrimTo(LongTimeData ltd, DateTime start, DateTime end)
        {
            // Works on a copy, so the source block is left unchanged.
            LongTimeData trimmed = LongTimeData.Copy(ltd);
            // Trace output only; it does not affect the result.
            Trace.WriteLine(string.Format("Copy: {0}", Logger.Tick));
            int bytesPerRead = 4;
            if (ltd.ValueType == LtdValueType.DOUBLE)
                bytesPerRead = 8;

            int indexStartCopy = 0;
            int indexStopCopy = 0;
            {
                // Sample counts to drop at each end. Example: data starting at 00:00 every 600 s
                // and a requested start of 00:25 gives 1500 / 600 = 2.5, rounded up to 3, so the
                // trimmed block starts at 00:30.
                TimeSpan diffStart = start - trimmed.startTime;
                TimeSpan diffStop = trimmed.StopTime - end;
                double noOfIndicesStart = diffStart.TotalSeconds / trimmed.sampleRate;
                double noOfIndicesStop = diffStop.TotalSeconds / trimmed.sampleRate;
                // Rounding away from zero keeps the kept range inside the requested one when a
                // bound lies within the data; a bound outside the data gives a negative count,
                // which is floored.
                if (noOfIndicesStart < 0)
                    noOfIndicesStart = Math.Floor(noOfIndicesStart);
                else
                    noOfIndicesStart = Math.Ceiling(noOfIndicesStart);
                if (noOfIndicesStop < 0)
                    noOfIndicesStop = Math.Floor(noOfIndicesStop);
                else
                    noOfIndicesStop = Math.Ceiling(noOfIndicesStop);
                indexStartCopy = (int)noOfIndicesStart;
                indexStopCopy = (int)noOfIndicesStop;
            }
            // The start moves by whole intervals and dataLength shrinks by removed samples ×
            // channels × bytes per value; negative counts move the start earlier and grow
            // dataLength by the same rule.
            trimmed.startTime = trimmed.startTime.AddSeconds(indexStartCopy * trimmed.sampleRate);
            trimmed.dataLength -= indexStartCopy * trimmed.GetNoOfChannels() * bytesPerRead;
            trimmed.dataLength -= indexStopCopy * trimmed.GetNoOfChannels() * bytesPerRead;

            Dictionary<int, ChannelDataModel> dict = new Dictionary<int, ChannelDataModel>();
            // Each channel is replaced by the object ChannelDataModel.Trim returns, stored under
            // the same key.
            foreach (int channelIndex in trimmed.channelData.Keys)
            {
                ChannelDataModel chData = ChannelDataModel.Trim(trimmed.channelData[channelIndex], indexStartCopy, indexStopCopy, trimmed.startTime);
                dict.Add(channelIndex, chData);
            }
            trimmed.channelData = dict;
            return trimmed;
        }

        /// <summary>
        /// Treats the four ID_ENERGY channels as cumulative counters read on the hour, and turns
        /// each full day of readings into 24 hourly differences, one OneDayHourValues per day.
        /// </summary>
        public static List<OneDayHourValues> EnergyToHourValues(LongTimeData energy)
        {
            //Verify that the input data are with hour minute and second values in the start and stop time
            List<OneDayHourValues> result = new List<OneDayHourValues>();
            // An empty block returns an empty list before any id or interval checks.
            if (energy.DataLength > 0)
            {
                if (!energy.Id.Equals(LongTimeData.ID_ENERGY))
                {
                      throw new Exception("Wrong id " + energy.Id);
                }
                // Only hourly samples that start exactly on the hour are accepted, so sample i is
                // read at start + i hours.
                if ((energy.SampleRate != 3600) || (energy.StartTime.Minute != 0) || (energy.StartTime.Second != 0))
                {
                    throw new Exception("Only supports sample rate 1h, on the hour, as for now");
                }
                //Get the first full day with 24 hours, i.e. starting at midnight
                //Note, the algorithm assumes that there is one hour missing before the first full day
                int indexMidnightStartDay = 0;
                // Also sets the index to the first reading at midnight, which the day loop then
                // advances.
                DateTime startDay = GetFirstFullDayWithOneLastHourBefore(energy, ref indexMidnightStartDay);
                // MaxValue means there are not enough readings for one full day, so the empty list
                // is returned.
                if (startDay == DateTime.MaxValue)
                {
                    return result;
                }
                //get the last midnight of the recording if you would add 24 more hours
                //This function assumes that the recording ends right about midnight so that we can simply add 24 hours
                //to get the last midnight.
                DateTime lastDay = GetLastFullDay(energy, startDay, indexMidnightStartDay);

                // Each GetOneDayEnergy call moves the index on by 24, so consecutive days read
                // consecutive readings.
                for (DateTime day = startDay; day <= lastDay; day = day.AddDays(1))
                {
                    OneDayHourValues oneDay = GetOneDayEnergy(energy, day, ref indexMidnightStartDay);
                    result.Add(oneDay);
                }
            }
            return result;
        }

        /// <summary>
        /// Needs at least index + 25 values after the start (the day's 24 hours read values index
        /// to index + 24), otherwise returns MaxValue as "no full day".
        /// </summary>
        private static DateTime GetFirstFullDayWithOneLastHourBefore(LongTimeData energy, ref int index)
        {
            DateTime firstFullDay = energy.startTime;
            // Steps forward an hour at a time to the next midnight, counting readings. Example: a
            // start at 22:00 gives the next day's midnight and index 2.
            while (firstFullDay.Hour != 0)
            {
                firstFullDay = firstFullDay.AddHours(1);
                index++;
            }
            // A day needs 25 readings, index to index + 24, to form 24 differences.
            if (energy.channelData[0].Values.Count < index + 25)// Ends first day
                return DateTime.MaxValue;
            return firstFullDay;
        }

        private static DateTime GetLastFullDay(LongTimeData energy, DateTime startDay, int indexMidnightStartDay)
        {
            DateTime currentFullDay = startDay;
            // Adds a day for each further 24 readings, provided the reading that closes that day
            // exists. Example: index 2 with 50 readings gives one day and with 51 gives two, since
            // the second day reads up to index 50.
            for (int i = indexMidnightStartDay + 48; i < energy.channelData[0].Values.Count; i += 24)
            {
                currentFullDay = currentFullDay.AddDays(1);
            }
            return currentFullDay;
        }
        /// <summary>
        /// Assumes that day is a full day starting at midnight, at least 25*60*60 data points, and consecutive recording
        /// i.e. REC_TIME + 24 hours is a recording.
        /// </summary>
        /// <param name="energy"></param>
        /// <param name="day"></param>
        /// <param name="lastIndexDayBefore"></param>
        /// <returns></returns>
        private static OneDayHourValues GetOneDayEnergy(LongTimeData energy, DateTime day, ref int lastIndexDayBefore)
        {
            // Builds the day's 24 hours from readings index to index + 24, where index is the
            // midnight reading.
            OneDayHourValues result = new OneDayHourValues(day);
            for (int hourIndex = 0; hourIndex < 24; hourIndex++)
            {
                // Hour h of the day is the difference between readings index + h + 1 and index +
                // h.
                int index = lastIndexDayBefore + hourIndex;
                HourValue hour = new HourValue();
                // Channels 0 to 3 are active imported, active exported, reactive imported and
                // reactive exported, the ID_ENERGY order.
                hour.ActiveImported = GetHourValueDiff(energy.ChannelData[0], index);
                hour.ActiveExported = GetHourValueDiff(energy.ChannelData[1], index);
                hour.ReactiveImported = GetHourValueDiff(energy.ChannelData[2], index);
                hour.ReactiveExported = GetHourValueDiff(energy.ChannelData[3], index);
                result.HourValues[hourIndex] = hour;
            }
            // Moves on by exactly one day, so the next day starts at this day's closing reading.
            lastIndexDayBefore = lastIndexDayBefore + 24;
            return result;
        }

        private static double GetHourValueDiff(ChannelDataModel channelDataModel, int i)
        {
            List<double> values = channelDataModel.Values;
            // Consumption over an interval is the rise of the counter, which needs a reading at i
            // + 1.
            return values[i + 1] - values[i];
        }

        /// <summary>
        /// First and last day might be only partial days. The first day must be a full day, but may end with hour no 23.
        /// E.g., if the measurement of the first full day starts 2009-01-01 10:00 the data will be 
        /// available for the hours 10:00-23:00.
        /// </summary>
        /// <param name="power"></param>
        /// <param name="startDay"></param>
        /// <returns></returns>
        public static List<OneDayHourValues> PowerToEnergyHourValues(LongTimeData power, DateTime startDay)
        {
            // Turns the total active and reactive power of a power block into per-hour averages
            // for each day from startDay to the day of the last sample. Hours before the first
            // complete hour of data are marked missing. Any error is rethrown wrapped, with the
            // original as inner exception.
            List<OneDayHourValues> result = new List<OneDayHourValues>();
            try
            {
                if (!power.Id.Equals(LongTimeData.ID_POWER_PARAMETERS))
                {
                    throw new Exception("Wrong id: " + power.Id);
                }
                Dictionary<string, List<double>> chValues = new Dictionary<string,List<double>>();
                // Channels 9 and 10 are Ptot and Qtot in the ID_POWER_PARAMETERS layout; Stot is
                // not used.
                List<double> activeValues = power.ChannelData[9].Values;
                chValues.Add(HourValue.ENERGY_ACTIVE, activeValues);
                chValues.Add(HourValue.ENERGY_REACTIVE, power.ChannelData[10].Values);

                // Example: a 600 s interval gives 6 samples per hour.
                int noOfValuesPerHour = GetNoOfSamplesPerHourWithCheck(power.SampleRate);

                // Days run through the date of the last sample, inclusive.
                DateTime lastDay = power.StopTime.Date;

                int startIndex = 0;
                // Finds the first hour covered by a full block of samples and the index where that
                // block starts.
                DateTime firstFullHour = SynchFirstFullHourFirstIndex(power, activeValues, noOfValuesPerHour, out startIndex);
                Logger.Log(string.Format("Start day: {0} Stop day: {1} First full hour: {2} Data period: {3}-{4}", 
                                                startDay.ToString("g"), lastDay.ToString("g"), firstFullHour.ToString("g"),
                                                power.StartTime.ToString("g"), power.StopTime.ToString("g")));
                // The first block of data is booked in the hour slot that ends at firstFullHour,
                // so a first full hour at midnight belongs to the last hour of the previous day,
                // which becomes the start day.
                if (firstFullHour.Date > startDay.Date)
                {
                    if (firstFullHour.Hour > 0)
                        startDay = firstFullHour.Date;
                    else
                        startDay = firstFullHour.Date.AddDays(-1);
                }
                // Each day's call advances startIndex by one hour of samples for every hour it
                // reads.
                for (DateTime day = startDay.Date; day <= lastDay; day = day.AddDays(1))
                {
                    result.Add(GetHourValues(power, chValues, day, firstFullHour, noOfValuesPerHour, ref startIndex));
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to convert energy values to hour values", e);
            }
            return result;
        }
        private static OneDayHourValues GetHourValues(LongTimeData power, Dictionary<string, List<double>> chValues, 
            DateTime day, DateTime firstFullHour, int noOfValuesPerHour, ref int startIndex)
        {
            OneDayHourValues result = new OneDayHourValues(day);
            for (int hour = 0; hour < 24; hour++)
            {
                // An hour is missing while it ends before firstFullHour; the hour that ends
                // exactly at firstFullHour reads the first block.
                if (day.AddHours(hour + 1) < firstFullHour)
                {
                    Logger.Log("Day: " + day.ToString("g") + " First full hour: " + firstFullHour.ToString("g"));
                    result.HourValues[hour].Status = HourValue.StatusCode.MISSING;
                    continue;
                }
                // Samples are taken strictly in sequence, so the data is expected to have no gaps
                // in time.
                result.HourValues[hour] = GetHourValue(chValues, ref startIndex, noOfValuesPerHour);
            }
            return result;
        }

        private static HourValue GetHourValue(Dictionary<string, List<double>> chValues, ref int startIndex, int noOfValuesPerHour)
        {
            HourValue result = new HourValue();
            int noOfPowerValues = 0;
            // The sample count is taken from the first channel list only; the lists are expected
            // to be of equal length.
            foreach (List<double> dat in chValues.Values)
            {
                noOfPowerValues = dat.Count;
                break;
            }
            foreach (string chKey in chValues.Keys)
                result.ValuesByChannel[chKey] = 0.0;
            // Too few samples left: the hour gets NaN and is marked missing, and startIndex is not
            // moved, so every later hour is missing too.
            if (noOfPowerValues < startIndex + noOfValuesPerHour)
            {
                Logger.Log(string.Format("Channel values: {0}, Current index: {1}, No of values per hour: {2}", noOfPowerValues, 
                                            startIndex, noOfValuesPerHour));
                foreach (string chKey in chValues.Keys)
                    result.ValuesByChannel[chKey] = double.NaN;
                result.Status = HourValue.StatusCode.MISSING;
                return result;
            }
            for (int index = startIndex; index < startIndex + noOfValuesPerHour; index++)
            {
                foreach (string chKey in chValues.Keys)
                {
                    // Averages by adding each sample divided by the count. Example: six samples of
                    // 1200 W give 1200. A NaN sample makes the sum NaN.
                    result.ValuesByChannel[chKey] += chValues[chKey][index] / (1.0 * noOfValuesPerHour);
                }
            }
            // A NaN average marks the hour missing, but startIndex still moves on so later hours
            // stay aligned.
            foreach (string chKey in chValues.Keys)
                if (double.IsNaN(result.ValuesByChannel[chKey]))
                    result.Status = HourValue.StatusCode.MISSING;

            startIndex = startIndex + noOfValuesPerHour;
            return result;
        }

        private static DateTime SynchFirstFullHourFirstIndex(LongTimeData power, List<double> chValues, int noOfValuesPerHour, out int startIndex)
        {
            startIndex = 0;
            // Starts from the next full hour, or the start itself when it lies exactly on the
            // hour.
            DateTime firstFullHour = RoundUpHour(power.StartTime);
            // With hourly samples, the block from index 0 is the first hour.
            if (noOfValuesPerHour == 1)
                return firstFullHour;

            DateTime time = power.startTime;
            int noTimes = 0;
            // Counts the samples stamped at or before the first full hour.
            while (time <= firstFullHour)
            {
                noTimes++;
                time = time.AddSeconds(power.sampleRate);
            }
            // Too few samples there for a full hour, so they are skipped and the next hour is
            // taken. Example: a start at 10:20 every 600 s counts 10:20 to 11:00, which is 5
            // samples below 6, so startIndex becomes 5 and the first full hour 12:00.
            if (noTimes < noOfValuesPerHour)
            {
                startIndex += noTimes;
                return firstFullHour.AddHours(1);
            }
            return firstFullHour;
        }

        public static DateTime RoundDownHour(DateTime time)
        {
            // Drops minutes, seconds and fractions; the new DateTime has Kind Unspecified.
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
        }
        public static DateTime RoundUpHour(DateTime time)
        {
            DateTime start = RoundDownHour(time);
            // Any fraction past the hour rounds up. Example: 10:20 gives 11:00, while 10:00
            // exactly is returned unchanged.
            if (time > start)
            {
                return start.AddHours(1);
            }
            else
                return time;
        }
        private static int GetNoOfSamplesPerHourWithCheck(int sampleRate)
        {
            // The interval must divide an hour evenly: 600 gives 6, 7 throws, and 0 throws
            // DivideByZeroException from the modulo.
            if (3600 % sampleRate != 0)
                throw new Exception("Sample rate not compatible with hour value generation, sample rate: " + sampleRate.ToString());
            return 3600 / sampleRate;
        }
    }


}
