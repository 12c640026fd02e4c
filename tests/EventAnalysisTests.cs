/*
 * Tests EventHelper.PostAnalyze on events built from synthetic three-phase waveforms with a step
 * drop in each phase's amplitude. The result is returned and also kept in ev.PostAnalysis.
 */
using System;
using System.Linq;
using Xunit;
using ZalraNo.Model.Event;

namespace PQSmart.Tests
{
    /// <summary>
    /// Dip classification of a recorded event.
    /// </summary>
    public class EventAnalysisTests
    {
        /// <summary>
        /// An event with 300 ms of three-phase 50 Hz waveforms at 10 kHz, 100 ms before the
        /// trigger. From sample sagStart each phase drops to its depth.
        /// </summary>
        private static Event Dip(string eventType, int sagStart, params double[] depth)
        {
            Event ev = new Event();
            ev.EventType = eventType;
            ev.HasData = true;
            ev.Data = new RecordedEventData();
            RecordDataModel wave = new RecordDataModel();
            wave.SampleRate = 10000;
            wave.PreTrigTime = 100;
            for (int phase = 0; phase < 3; phase++)
            {
                ChannelDataModel ch = new ChannelDataModel();
                // 3000 samples at 10 kHz give 300 ms, with 200 samples per 50 Hz cycle. Each phase
                // lags the last by 2π/3. The peak is 325, about 229.8 RMS.
                for (int i = 0; i < 3000; i++)
                    ch.addValue(325 * (i < sagStart ? 1 : depth[phase]) * Math.Cos(2 * Math.PI * 50 * i / 10000 - phase * 2 * Math.PI / 3), false);
                wave.Channels.Add(phase.ToString(), ch);
            }
            ev.Data.Add("1", wave);
            return ev;
        }

        [Fact]
        public void BalancedSagIsAnalysed()
        {
            // Sample 1000 is 100 ms, the trigger point.
            Event ev = Dip("020", 1000, 0.5, 0.5, 0.5);
            DipClassInfo dci = EventHelper.PostAnalyze(ev);
            Assert.Same(dci, ev.PostAnalysis.DipClass);
            // The scorecard counts add up to the 300 values, so the test expects each value to be
            // counted in exactly one class.
            Assert.Equal(300, dci.NoOfValues);
            Assert.Equal(300, dci.ScoreCard.Sum());
            // With all three phases at 0.5, the last positive-sequence value is 0.5 and the
            // negative sequence is 0.
            Assert.Equal(0.5, ev.PostAnalysis.SymmComp_Positive.Last(), 3);
            Assert.Equal(0, ev.PostAnalysis.SymmComp_Negative.Last(), 3);
            // Half of 325 peak as RMS: 0.5 * 325 / √2 ≈ 114.9.
            Assert.Equal(0.5 * 325 / Math.Sqrt(2), ev.PostAnalysis.RMS_U3.Last(), 1);
            Assert.Equal(3000, ev.PostAnalysis.DipClassValues.Count);
        }

        [Theory]
        [InlineData(0.5, 1, 1, DipClassInfo.Type.DA)]
        [InlineData(1, 0.5, 0.5, DipClassInfo.Type.CA)]
        public void UnbalancedSagGetsItsClass(double u1, double u2, double u3, DipClassInfo.Type type)
        {
            // The drop starts at sample 400 (40 ms), before the trigger. One phase at 0.5 is
            // expected as DA, two phases at 0.5 as CA.
            DipClassInfo dci = EventHelper.PostAnalyze(Dip("021", 400, u1, u2, u3));
            Assert.Equal(type, dci.DominatingClass);
            Assert.Equal(1.0, dci.DominationRatio);
        }

        [Fact]
        public void EventTypeThatAllowsNoClassificationGivesNull()
        {
            Event ev = Dip("010", 1000, 0.5, 0.5, 0.5);
            // For this event type no dip classification is possible, so PostAnalyze returns null
            // and leaves DipClass unset.
            Assert.False(ev.PostAnalysis.IsDipClassPossible);
            Assert.Null(EventHelper.PostAnalyze(ev));
            Assert.Null(ev.PostAnalysis.DipClass);
        }
    }
}
