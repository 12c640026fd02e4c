/*
 * Decodes the unit's binary replies into domain objects and moves configuration between bytes and
 * State. Each field reader takes the buffer and a ref index, reads a fixed-width field at that
 * offset and advances the index past it, so the order of reads in ParseRealTimeData and
 * ParseSystemInfo defines the reply layout. Floats are 4-byte singles widened to double, and
 * strings are fixed-width ASCII with padding removed. Low-level read failures are wrapped in
 * PQSmartAppException carrying the offset where they happened.
 */
using System;
using System.Text;
using ZalraNo.Model.Event;

using DomainEntities;
using ZalraNo.Parsing;
using ZalraNo.Model;
using BoPQSmart.Exceptions;

namespace BoPQSmart
{
    public static class BoParsing
    {
        public static RealTimeData ParseRealTimeData(byte[] data)
        {

            try
            {
                int index = 0;
                RealTimeData realTimeData = new RealTimeData(State.ConnectedUnit);
                // Three 23-byte timestamps occupy bytes 0-68, then the latest event fills a
                // 256-byte text field ending at offset 324.
                realTimeData.UnitTime = ParseTime(data, ref index);
                realTimeData.DataStartTime = ParseTime(data, ref index);
                realTimeData.DataEndTime = ParseTime(data, ref index);

                //Latest event
                realTimeData.LatestEvent = ParseEvent(data, ref index);

                ////No. of Events
                realTimeData.NoOfSags = (int)ParseSingle(data, ref index);
                // The event counters arrive as floats and the cast truncates them to int, so 3.9
                // becomes 3.
                realTimeData.NoOfSwells = (int)ParseSingle(data, ref index);
                realTimeData.NoOfShortInterrupts = (int)ParseSingle(data, ref index);
                realTimeData.NoOfLongInterrupts = (int)ParseSingle(data, ref index);
                realTimeData.NoOfTransients = (int)ParseSingle(data, ref index);
                realTimeData.NoOfHFTransients = (int)ParseSingle(data, ref index);
                realTimeData.NoOfVoltageLeapsUstat = (int)ParseSingle(data, ref index);
                realTimeData.NoOfVoltageLeapsUmax = (int)ParseSingle(data, ref index);

                realTimeData.MemoryUsed = ParseSingle(data, ref index);
                // Memory capacity is written into the shared unit rather than into realTimeData.
                State.ConnectedUnit.MemoryMax = ParseSingle(data, ref index);
                // After this field the index is 369, and the 40 skipped bytes bring it to 409.
                realTimeData.LatestReportStatus = (RealTimeData.ReportStatus)(int)ParseSingle(data, ref index);
                //skip 40 bytes
                index = index + 40;

                //Voltage
                realTimeData.VoltageLN_halfperiod = ParseSingle(data, ref index);
                // The twenty voltage, phase and HF floats span offsets 409-488, and the next skip
                // moves the index from 489 to 529.
                realTimeData.VoltageNEarth_halfperiod = ParseSingle(data, ref index);
                realTimeData.VoltageLN_10periods = ParseSingle(data, ref index);
                realTimeData.VoltageNEarth_10periods = ParseSingle(data, ref index);
                realTimeData.VoltageLN_avgSinceLastCommand = ParseSingle(data, ref index);
                realTimeData.VoltageNEarth_avgSinceLastCommand = ParseSingle(data, ref index);
                realTimeData.VoltageLN_10min = ParseSingle(data, ref index);
                realTimeData.VoltageNEarth_10min = ParseSingle(data, ref index);
                realTimeData.VoltageLN_latestMin = ParseSingle(data, ref index);
                realTimeData.VoltageNEarth_latestMin = ParseSingle(data, ref index);
                realTimeData.VoltageLN_latestMax = ParseSingle(data, ref index);
                realTimeData.VoltageNEarth_latestMax = ParseSingle(data, ref index);
                realTimeData.VoltageLN_minSinceLastCommand = ParseSingle(data, ref index);
                realTimeData.VoltageNEarth_minSinceLastCommand = ParseSingle(data, ref index);
                realTimeData.VoltageLN_maxSinceLastCommand = ParseSingle(data, ref index);
                realTimeData.VoltageNEarth_maxSinceLastCommand = ParseSingle(data, ref index);
                realTimeData.PhaseAngle = ParseSingle(data, ref index);
                realTimeData.HF = ParseSingle(data, ref index);
                realTimeData.HF_latestPeakMax = ParseSingle(data, ref index);
                realTimeData.HF_latestPeakMin = ParseSingle(data, ref index);
                //Skip the ten empty floats
                index = index + 40;
                realTimeData.Frequency = ParseSingle(data, ref index);
                realTimeData.THD_LN_10periods = ParseSingle(data, ref index);
                realTimeData.THD_NEarth_10periods = ParseSingle(data, ref index);
                realTimeData.THD_LN_10min = ParseSingle(data, ref index);
                realTimeData.THD_NEarth_10min = ParseSingle(data, ref index);

                // Harmonic orders 1 to 50 are the keys, with 50 floats per channel; the two
                // channels together cover offsets 549-948.
                for (int i = 1; i < 51; i++)
                {
                    realTimeData.IndividualHarmonicsLN.Add(i, ParseSingle(data, ref index));
                }
                for (int i = 1; i < 51; i++)
                {
                    realTimeData.IndividualHarmonicsNEarth.Add(i, ParseSingle(data, ref index));
                }
                //Skip the ten empty floats
                index = index + 40;
                realTimeData.FlickerPst = ParseSingle(data, ref index);
                realTimeData.FlickerPlt = ParseSingle(data, ref index);
                realTimeData.FlickerIfl = ParseSingle(data, ref index);

                // Two 256-sample waveforms of 4-byte floats take 2048 bytes and end at offset
                // 3049, so the reply must be at least 3049 bytes or ParseSingle throws.
                for (int i = 0; i < 256; i++)
                {
                    realTimeData.CurveFormLN[i] = ParseSingle(data, ref index);
                }
                for (int i = 0; i < 256; i++)
                {
                    realTimeData.CurveFormNEarth[i] = ParseSingle(data, ref index);
                }

                return realTimeData;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public static void ParseConfiguration(byte[] data)
        {
            try
            {
                // The shared configuration is replaced only if parsing succeeds; on failure the
                // previous one stays in place.
                ParameterCollection parameters = Parser.ParseParameters(data);
                State.CurrentConfiguration = parameters;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public static byte[] ParseConfiguration()
        {
            // SetConfiguration drops the last byte of this output before sending it.
            return Parser.ParseParameters(State.CurrentConfiguration);
        }

        private static double ParseSingle(byte[] data, ref int index)
        {
            try
            {
                // Reads 4 bytes in machine byte order; with fewer than 4 bytes left it throws
                // before the index moves, so the message reports the offset of the failing field.
                double result = BitConverter.ToSingle(data, index);
                index = index + 4;
                return result;
            }
            catch (Exception exc)
            {
                throw new PQSmartAppException("Parse double failed at index " + index, exc);
            }

        }

        private static DateTime ParseTime(byte[] data, ref int index)
        {
            string time = "";
            try
            {
                // If the byte copy fails, the index is unchanged; if only the date parsing fails,
                // the index has already moved 23 bytes, so the message then points just past the
                // field.
                time = MakeString(data, ref index, 23);
                return Parser.string2DateTime(time);
            }
            catch (Exception exc)
            {
                throw new PQSmartAppException("Failed to parse DateTime at index " + index, exc);
            }
        }

        private static Event ParseEvent(byte[] data, ref int index)
        {
            string eventString = "";
            try
            {
                eventString = MakeString(data, ref index, 256);
                return Parser.ParseEvent(eventString);
            }
            catch (Exception exc)
            {
                throw new PQSmartAppException("Failed to parse event at index " + index, exc);
            }

        }

        private static string MakeString(byte[] data, ref int index, int noOfBytes)
        {
            try
            {
                string ret = "";
                byte[] b = new byte[noOfBytes];
                // Throws if fewer than noOfBytes remain, leaving the index unchanged.
                Array.Copy(data, index, b, 0, noOfBytes);
                index = index + noOfBytes;
                // Trim runs before the NUL bytes are removed, so it only strips whitespace at the
                // very ends of the raw field.
                ret = Encoding.ASCII.GetString(b).Trim();
                ret = ret.Replace("\0", "");
                return ret;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        internal static PQSmartUnit ParseSystemInfo(byte[] data)
        {
            // Layout: serial in bytes 0-99, model in 100-199, bytes 200-299 skipped, a float
            // memory size at 300-303 and a 40-byte DSP version at 304-343; the explicit index
            // assignments pin each field to its offset, so the reply must be at least 344 bytes.
            PQSmartUnit retval = new PQSmartUnit();
            int index = 0;
            retval.Serial = MakeString(data, ref index, 100);
            index = 100;
            retval.ModelName = MakeString(data, ref index, 100);
            index = 300;
            retval.MemoryMax = ParseSingle(data, ref index);
            index = 304;
            retval.DSPVersion = MakeString(data, ref index, 40);
            return retval;
        }

    }
}
