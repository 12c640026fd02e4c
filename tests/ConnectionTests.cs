/*
 * Tests BoConnection.Connect against SimulatedMeter.Attached: with a meter attached it returns
 * true and fills State.ConnectedUnit from the unit's identity; with none attached it returns
 * false.
 */
using System;
using BoPQSmart;
using MetrumUsbHid;
using Xunit;

namespace PQSmart.Tests
{
    /// <summary>
    /// The program's USB connection to the meter (BoConnection).
    /// </summary>
    [Collection("Meter")]
    public class ConnectionTests
    {
        [Fact]
        public void ConnectReadsTheIdentityOfTheAttachedUnit()
        {
            BoConnection.PrepareConnection(IntPtr.Zero);
            Assert.True(BoConnection.Connect());
            // The serial in State comes from the unit's answer, so it must equal the attached
            // meter's serial.
            Assert.Equal(SimulatedMeter.Attached.Serial, State.ConnectedUnit.Serial);
            Assert.StartsWith("PQSmart", State.ConnectedUnit.ModelName);
            Assert.False(string.IsNullOrEmpty(State.ConnectedUnit.DSPVersion));
        }

        [Fact]
        public void ConnectWithNoMeterAttachedReturnsFalse()
        {
            SimulatedMeter meter = SimulatedMeter.Attached;
            // With no meter attached, the stub's Connect finds no device for the ids.
            SimulatedMeter.Attached = null;
            try
            {
                BoConnection.PrepareConnection(IntPtr.Zero);
                Assert.False(BoConnection.Connect());
                // No unit may be left in State from an earlier successful connect.
                Assert.Null(State.ConnectedUnit);
            }
            finally
            {
                SimulatedMeter.Attached = meter;
            }
        }
    }
}
