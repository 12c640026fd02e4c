/*
 * Tests reading and parsing live measurements. One test sets the attached meter's nominal voltage,
 * reads a real-time snapshot and checks it against that setting. Another cuts a raw reply short
 * and expects parsing to fail at a fixed index, and two more parse event strings. The class
 * fixture connects once before these tests run, and the "Meter" collection stops them from running
 * in parallel with other classes in that collection.
 */
using System;
using BoPQSmart;
using BoPQSmart.Exceptions;
using DomainEntities;
using MetrumUsbHid;
using Xunit;
using ZalraNo.Model.Event;
using ZalraNo.Parsing;

namespace PQSmart.Tests
{
    /// <summary>
    /// Connects to the meter once for a test class, since connecting waits five seconds.
    /// </summary>
    public class ConnectedMeter
    {
        /// <summary>
        /// Prepares the link and connects.
        /// </summary>
        public ConnectedMeter()
        {
            BoConnection.PrepareConnection(IntPtr.Zero);
            BoConnection.Connect();
        }
    }

    /// <summary>
    /// Real-time values read from the unit (BoCommands.GetRealTimeData, BoParsing, Parser.ParseEvent).
    /// </summary>
    [Collection("Meter")]
    public class RealTimeTests : IClassFixture<ConnectedMeter>
    {
        [Fact]
        public void RealTimeDataShowsTheUnitsNominalVoltageAndClock()
        {
            SimulatedMeter meter = SimulatedMeter.Attached;
            double nominal = meter.NominalVoltage;
            try
            {
                // Set to 120 so the 10-period line-neutral voltage must be within 1% of it, 118.8
                // to 121.2. The finally block puts back the earlier value.
                meter.NominalVoltage = 120;
                RealTimeData values = BoCommands.GetRealTimeData();
                Assert.InRange(values.VoltageLN_10periods, 118.8, 121.2);
                Assert.InRange(values.VoltageNEarth_10periods, 0.1, 1);
                Assert.InRange(values.VoltageLN_maxSinceLastCommand, values.VoltageLN_minSinceLastCommand, 121.2);
                double peak = 0;
                foreach (double sample in values.CurveFormLN)
                {
                    peak = Math.Max(peak, sample);
                }
                // For a sine wave the peak equals the RMS value times the square root of two: 120
                // V gives about 169.7. The two are compared to one decimal place.
                Assert.Equal(Math.Sqrt(2) * values.VoltageLN_10periods, peak, 1);
                // The unit time in the reply may lag the meter's clock by at most two seconds and
                // must never be ahead of it.
                Assert.InRange((meter.Now - values.UnitTime).TotalSeconds, 0, 2);
            }
            finally
            {
                meter.NominalVoltage = nominal;
            }
        }

        [Theory]
        [InlineData(100, "Failed to parse event at index 69")]
        [InlineData(2000, "Parse double failed at index 1997")]
        public void AReplyCutShortFailsWithTheIndexWhereItRanOut(int length, string message)
        {
            BoConnection.WriteCommand(0x13);
            byte[] reply = BoConnection.Read();
            // Array.Resize truncates the reply or pads it with zeros to the given length. Either
            // way the parser runs out partway and must name the index in its message.
            Array.Resize(ref reply, length);
            PQSmartAppException exc = Assert.Throws<PQSmartAppException>(() => BoParsing.ParseRealTimeData(reply));
            Assert.Equal(message, exc.Message);
        }

        [Fact]
        public void ParseEventReadsTypeAndStartTime()
        {
            Event ev = Parser.ParseEvent("020;2024-05-01;12:30:15;250");
            Assert.Equal("020", ev.EventType);
            Assert.Equal(new DateTime(2024, 5, 1, 12, 30, 15, 250), ev.StartTime);
            Assert.NotNull(ev.PostAnalysis);
        }

        [Fact]
        public void ParseEventOnTheEmptyFieldGivesAnEventWithNoType()
        {
            Event ev = Parser.ParseEvent("");
            Assert.Equal("", ev.EventType);
            Assert.False(ev.PostAnalysis.IsDipClassPossible);
        }
    }
}
