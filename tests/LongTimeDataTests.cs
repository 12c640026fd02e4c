/*
 * Checks LongTimeData series operations and the conversions between hourly energy counters, power
 * averages and per-day hour values. Two helpers build series whose values follow a formula of
 * sample index and channel, so every expected number can be traced by hand. The tests compare
 * whole value lists and start and stop times, and some also check the inputs afterwards to show
 * they were left unchanged. The energy and power series start shortly before midnight so that day
 * boundaries and partial days fall inside the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalraNo;
using ZalraNo.Model;
using ZalraNo.Model.Event;

namespace PQSmart.Tests
{
    /// <summary>
    /// Long-time data series and hour values.
    /// </summary>
    [Collection("Logger")]
    public class LongTimeDataTests
    {
        /// <summary>
        /// Start time of most series; with 600 s samples, sample i lies at T0 + 10·i minutes.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 10, 0, 0);

        /// <summary>
        /// A three-channel Pst series at 600 s: channel c holds first + i + 100 * c.
        /// </summary>
        private static LongTimeData Pst(DateTime start, int count, double first)
        {
            LongTimeData ltd = new LongTimeData(LongTimeData.ID_FLICKER_PST, 600, start, LongTimeData.LtdValueType.SINGLE, count);
            // Channels differ by 100 per channel, so a value taken from the wrong channel shows up
            // as an offset of 100 in the asserts.
            for (int i = 0; i < count; i++)
                for (int c = 0; c < 3; c++)
                    ltd.ChannelData[c].addValue(first + i + 100 * c, false);
            return ltd;
        }

        [Fact]
        public void MergeFillsTheGapBetweenTwoSeriesWithNaN()
        {
            // The first series covers T0 + 0..50 min with values 0..5, the second T0 + 120..140
            // min with values 50..52, each plus 100 on channel 1.
            LongTimeData merged = LongTimeData.Merge(Pst(T0, 6, 0), Pst(T0.AddHours(2), 3, 50));
            // 6 samples, 6 NaN and 3 samples give 15 slots of 10 minutes, so the last sample lies
            // 14 × 10 = 140 minutes after T0.
            Assert.Equal(T0.AddMinutes(140), merged.StopTime);
            // The six NaN fill T0 + 60 to T0 + 110 min, the hour between the end of the first
            // series and the start of the second.
            Assert.Equal(new double[] { 100, 101, 102, 103, 104, 105, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, 150, 151, 152 },
                merged.ChannelData[1].Values);
        }

        [Fact]
        public void TrimToRoundsOutwardToWholeSamples()
        {
            LongTimeData ltd = Pst(T0, 12, 0);
            LongTimeData trimmed = LongTimeData.TrimTo(ltd, T0.AddMinutes(15), T0.AddMinutes(95));
            // The kept samples lie inside the requested range: 15 min moves up to the sample at
            // 20, and 95 moves down to the one at 90.
            Assert.Equal(T0.AddMinutes(20), trimmed.StartTime);
            Assert.Equal(T0.AddMinutes(90), trimmed.StopTime);
            // The samples at 20..90 min are indexes 2..9, and on channel 0 each value equals its
            // index.
            Assert.Equal(new double[] { 2, 3, 4, 5, 6, 7, 8, 9 }, trimmed.ChannelData[0].Values);
            // TrimTo returns a new series, so the 12 input values are still there.
            Assert.Equal(12, ltd.ChannelData[0].Values.Count);
        }

        [Fact]
        public void MinusLeavesItsInputsUnchanged()
        {
            LongTimeData a = Pst(T0, 4, 5);
            LongTimeData b = Pst(T0, 4, 1);
            // On every channel a exceeds b by 5 − 1 = 4 at each sample, because the 100·c offsets
            // cancel.
            LongTimeData diff = LongTimeData.Minus(a, b);
            Assert.All(diff.ChannelData.Values, ch => Assert.Equal(new double[] { 4, 4, 4, 4 }, ch.Values));
            // Channel 2 still holds 5 + i + 200 and 1 + i + 200, so Minus wrote its result to a
            // separate series.
            Assert.Equal(new double[] { 205, 206, 207, 208 }, a.ChannelData[2].Values);
            Assert.Equal(new double[] { 201, 202, 203, 204 }, b.ChannelData[2].Values);
        }

        [Fact]
        public void MedianFilterTakesTheMedianOfTheTrailingWindow()
        {
            LongTimeData ltd = Pst(T0, 6, 0);
            // Channel 0 is replaced so it can hold a chosen sequence with one spike.
            ltd.ChannelData[0] = new ChannelDataModel();
            foreach (double v in new double[] { 1, 9, 2, 3, 50, 4 })
                ltd.ChannelData[0].addValue(v, false);
            LongTimeData.MedianFilter(ltd, 3);
            // Each value becomes the median of itself and up to two values before it. At index 4
            // the window 2, 3, 50 gives 3, and at index 5 the window 3, 50, 4 gives 4; the first
            // two values come out as 1 and 9.
            Assert.Equal(new double[] { 1, 9, 2, 3, 3, 4 }, ltd.ChannelData[0].Values);
            // Max equals the largest filtered value, 9, not the spike of 50 that was filtered out.
            Assert.Equal(9, ltd.ChannelData[0].Max);
        }

        [Theory]
        [InlineData(LongTimeData.ID_FLICKER_PST, true, false)]
        [InlineData(LongTimeData.ID_FLICKER_PST_L2, true, false)]
        [InlineData(LongTimeData.ID_FLICKER_PLT, false, true)]
        [InlineData(LongTimeData.ID_FLICKER_PLT_L2, false, true)]
        public void PstAndPltIdsFollowTheirChannelNames(string id, bool pst, bool plt)
        {
            Assert.Equal(pst, LongTimeData.IsIdPst(id));
            Assert.Equal(plt, LongTimeData.IsIdPlt(id));
            // Entry [1][0] is the first name in the second group of channel names, and it tells
            // the two kinds apart.
            Assert.Equal(pst ? "Pst" : "Plt", LongTimeData.GetChannelNames(id)[1][0]);
        }

        [Fact]
        public void GetChannelFindsHarmonicsByTheRecordingsHarmonicCount()
        {
            // 40 is the harmonic count, so each phase takes 40 consecutive channels, H1 to H40.
            LongTimeData ltd = new LongTimeData(LongTimeData.ID_INDIVIDUAL_VOLT_HARM, 40, "00", "00", "", 600, T0, 0);
            for (int i = 0; i < ltd.GetNoOfChannels(); i++)
                ltd.ChannelData[i] = new ChannelDataModel();
            // Index = (phase − 1) × 40 + (harmonic − 1): U2 H6 gives 40 + 5 = 45, and U3 H40 gives
            // 80 + 39 = 119.
            Assert.Same(ltd.ChannelData[45], ltd.GetChannel("U2 H6"));
            Assert.Same(ltd.ChannelData[119], ltd.GetChannel("U3 H40"));
        }

        [Fact]
        public void ValueAfterTheStartOfASingleValueRunIsNaN()
        {
            // One timestamped value gives one run that holds a single sample.
            List<ChannelDataModel> runs = ChannelDataModel.GetChannelData(new List<TimeStampDouble> { new TimeStampDouble { Time = T0, Value = 7 } });
            Assert.Equal(7, runs[0].GetValue(T0));
            // Ten minutes later no sample covers the time, so NaN comes back instead of the run's
            // value.
            Assert.Equal(double.NaN, runs[0].GetValue(T0.AddMinutes(10)));
        }

        [Theory]
        [InlineData("0001", 0, 1000, "kV")]
        [InlineData("001A", 0, 1, "kWh")]
        [InlineData("001A", 3, 1, "kVArh")]
        [InlineData("0012", 11, 1, "VA")]
        public void UnitStringScalesTheUnitByTheRescaleFactor(string id, int channel, double factor, string unit)
        {
            // With factor 1000 the id "0001" gives kV. The "001A" rows give kilo units at factor 1
            // and change with the channel, so the unit depends on the id and channel as well as on
            // the factor.
            Assert.Equal(unit, LongTimeData.GetUnitString(id, channel, factor));
        }

        [Fact]
        public void NamesAndChannelCodesComeFromTheTexts()
        {
            Assert.Equal("Flicker, short term (Pst)", LongTimeData.GetName(LongTimeData.ID_FLICKER_PST));
            Assert.Equal("General input 2", LongTimeData.GetName(LongTimeData.LtdType.GENERAL_INPUT_2));
            // The channel code for reactive, exported energy is built from three dot-separated
            // parts.
            Assert.Equal("E.R.E", ChannelDataModel.GetChannelCode(LongTimeData.LtdType.ENERGY, AppTextsCalrevel.REACTIVE, AppTextsCalrevel.EXPORTED));
        }

        /// <summary>
        /// Energy counters from 1 March 22:00, hourly: channel c holds i * (c + 1) + i * (i % 3).
        /// </summary>
        private static LongTimeData Counters(int count)
        {
            // Hourly samples start two hours before midnight, so i = 2 is the first midnight and i
            // = 26 the next.
            LongTimeData ltd = new LongTimeData(LongTimeData.ID_ENERGY, 3600, new DateTime(2024, 3, 1, 22, 0, 0), LongTimeData.LtdValueType.DOUBLE, count);
            // The i·(i % 3) term makes the counters fall at some steps: channel 0 is 6 at i = 2
            // and 3 at i = 3.
            for (int i = 0; i < count; i++)
                for (int c = 0; c < 4; c++)
                    ltd.ChannelData[c].addValue(i * (c + 1) + i * (i % 3), false);
            return ltd;
        }

        [Fact]
        public void EnergyCountersToHourValuesAndBack()
        {
            // 27 counters, i = 0..26, reach from 22:00 through the second midnight.
            LongTimeData counters = Counters(27);
            OneDayHourValues day = LongTimeData.EnergyToHourValues(counters).Single();
            Assert.Equal(new DateTime(2024, 3, 2), day.Day);
            List<double> active = counters.ChannelData[0].Values;
            // Hour 0 is the counter step from midnight to 01:00, 3 − 6 = −3, so a falling counter
            // is taken as it is.
            Assert.Equal(active[3] - active[2], day.HourValues[0].ActiveImported);
            // The hourly steps add up to the change over the whole day, 78 − 6 = 72.
            Assert.Equal(active[26] - active[2], day.GetDaySum(HourValue.ENERGY_ACTIVE));

            LongTimeData back = OneDayHourValues.OneDayHourValuesToLtd(new List<OneDayHourValues> { day }, LongTimeData.ID_ENERGY);
            // The rebuilt series starts at 01:00, so each hour value is stamped at the end of its
            // hour.
            Assert.Equal(new DateTime(2024, 3, 2, 1, 0, 0), back.StartTime);
            // The 24 hourly differences active[i + 1] − active[i] for i = 2..25.
            Assert.Equal(Enumerable.Range(2, 24).Select(i => active[i + 1] - active[i]), back.ChannelData[0].Values);
            // Channel 2 of the rebuilt series carries ReactiveImported.
            Assert.Equal(day.HourValues[23].ReactiveImported, back.ChannelData[2].Values[23]);
        }

        [Theory]
        [InlineData(26, 0)]
        [InlineData(27, 1)]
        [InlineData(50, 1)]
        [InlineData(51, 2)]
        public void OnlyDaysWithAllTwentyFiveCountersGiveHourValues(int count, int days)
        {
            // A day needs both of its midnights. 26 counters end at 23:00 of the first full day,
            // and 27 reach its end at i = 26. 50 counters end at 23:00 of the next day, and 51
            // reach that day's end at i = 50.
            Assert.Equal(days, LongTimeData.EnergyToHourValues(Counters(count)).Count);
        }

        [Fact]
        public void PowerToEnergyHourValuesAveragesFullHours()
        {
            // Starting at 22:40 leaves hour 22 incomplete.
            DateTime start = new DateTime(2024, 3, 1, 22, 40, 0);
            LongTimeData power = new LongTimeData(LongTimeData.ID_POWER_PARAMETERS, 600, start, LongTimeData.LtdValueType.SINGLE, 30);
            // Channel 9 rises by 1 per sample from 1000, channel 10 holds −200 and all other
            // channels hold 0.
            for (int i = 0; i < 30; i++)
                for (int c = 0; c < 12; c++)
                    power.ChannelData[c].addValue(c == 9 ? 1000 + i : c == 10 ? -200 : 0, false);

            // The 30 samples reach 22:40 + 290 min, which is 03:30 on the next day.
            List<OneDayHourValues> days = LongTimeData.PowerToEnergyHourValues(power, start);
            Assert.Equal(2, days.Count);
            // Only hour 23 is whole on the first day: it averages samples i = 3..8, stamped 23:10
            // to 00:00, so 1003..1008 give 1005.5.
            Assert.Equal(23, days[0].NoOfMissingHourValues);
            Assert.Equal(1005.5, days[0].HourValues[23].ValuesByChannel[HourValue.ENERGY_ACTIVE], 6);
            Assert.Equal(-200, days[0].HourValues[23].ValuesByChannel[HourValue.ENERGY_REACTIVE], 6);
            // On the next day hours 0, 1 and 2 are whole (samples 9..14, 15..20 and 21..26), while
            // hour 3 stops at 03:30, so 21 hours are missing.
            Assert.Equal(21, days[1].NoOfMissingHourValues);
            Assert.Equal(1011.5 + 1017.5 + 1023.5, days[1].GetDaySum(HourValue.ENERGY_ACTIVE), 6);
        }
    }
}
