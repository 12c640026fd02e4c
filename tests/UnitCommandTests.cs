/*
 * Tests the unit commands against a freshly attached meter: downloading recorded data, setting the
 * clock, writing and reading identity, calibration, refusing a firmware image and erasing data.
 * FreshMeterConnection attaches a new meter and connects before any test in a class runs. On
 * disposal it attaches the previous meter again, so tests here can change the unit without leaving
 * that change for classes that run later. State.ConnectedUnit is static and shared between these
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using BoPQSmart;
using BoPQSmart.Exceptions;
using DomainEntities;
using MetrumUsbHid;
using Xunit;

namespace PQSmart.Tests
{
    /// <summary>
    /// A fresh meter, connected once for a test class; the meter attached before comes back after.
    /// </summary>
    public class FreshMeterConnection : IDisposable
    {
        /// <summary>
        /// Captured when the fixture is built, before the constructor body attaches the new meter,
        /// because field initializers run first.
        /// </summary>
        private SimulatedMeter previous = SimulatedMeter.Attached;

        /// <summary>
        /// Attaches a new meter and connects to it.
        /// </summary>
        public FreshMeterConnection()
        {
            SimulatedMeter.Attached = new SimulatedMeter();
            BoConnection.PrepareConnection(IntPtr.Zero);
            Assert.True(BoConnection.Connect());
        }

        /// <summary>
        /// Recorded data between two times, one line each.
        /// </summary>
        public static string[] Download(DateTime start, DateTime stop)
        {
            // Splits on either line ending and drops empty entries, so a trailing newline adds no
            // blank line to the result.
            return Encoding.ASCII.GetString(BoCommands.Download(start, stop)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Attaches the meter that was there before.
        /// </summary>
        public void Dispose()
        {
            SimulatedMeter.Attached = previous;
        }
    }

    /// <summary>
    /// The unit commands of the main window's unit menu (BoCommands) against the stand-in meter.
    /// </summary>
    [Collection("Meter")]
    public class UnitCommandTests : IClassFixture<FreshMeterConnection>
    {
        [Fact]
        public void DownloadWritesTheRecordedDataBetweenTheTwoTimesWithProgress()
        {
            DateTime start = DateTime.Now.AddHours(-3);
            DateTime stop = DateTime.Now.AddHours(-2);
            List<double> percents = new List<double>();
            UsbHidWrapper.PercentEventHandler progress = (sender, pe) => percents.Add(pe.Percent);
            BoConnection.DownloadedPercent += progress;
            string[] lines;
            try
            {
                lines = FreshMeterConnection.Download(start, stop);
            }
            finally
            {
                BoConnection.DownloadedPercent -= progress;
            }
            // The first two lines are not data rows; after all data is erased they are the only
            // ones left. Each remaining row starts with a timestamp before its first semicolon.
            DateTime[] times = lines.Skip(2).Select(l => DateTime.ParseExact(l.Split(';')[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).ToArray();
            Assert.NotEmpty(times);
            // One second of slack below start accepts a record stamped in the second before start.
            Assert.All(times, t => Assert.InRange(t, start.AddSeconds(-1), stop));
            // The progress events must end at exactly 100 percent.
            Assert.Equal(100, percents.Last());
        }

        [Fact]
        public void SetUnitTimeSetsTheUnitsClockAndCompletes()
        {
            DateTime time = DateTime.Now.AddDays(-2);
            List<CommandCompletedEventArgs> completed = new List<CommandCompletedEventArgs>();
            BoCommands.CommandCompletedEventHandler handler = e => completed.Add(e);
            BoCommands.CommandCompleted += handler;
            try
            {
                BoCommands.SetUnitTime(time);
                // The meter clock keeps running after being set, so up to two seconds past the set
                // time is accepted.
                Assert.InRange(SimulatedMeter.Attached.Now, time.AddMilliseconds(-1), time.AddSeconds(2));
                CommandCompletedEventArgs done = Assert.Single(completed);
                Assert.Equal(CommandCompletedEventArgs.Command.SYNCHRONIZE_TIME, done.CompletedCommand);
                Assert.True(done.Succeeded);
            }
            finally
            {
                BoCommands.CommandCompleted -= handler;
                // Sets the unit clock back to the current time, so tests that run later see a
                // clock near now.
                BoCommands.SetUnitTime(DateTime.Now);
            }
        }

        [Fact]
        public void SetSystemInfoIsReadBackByTheNextIdentityQuery()
        {
            BoCommands.SetSystemInfo("ABC123", "PQSmart 400", 128f);
            // The result is kept in the shared State; the calibration test below changes its
            // serial to get a refusal.
            State.ConnectedUnit = BoCommands.GetSystemInfo();
            Assert.Equal("ABC123", State.ConnectedUnit.Serial);
            Assert.Equal("PQSmart 400", State.ConnectedUnit.ModelName);
            Assert.Equal(128.0, State.ConnectedUnit.MemoryMax);
        }

        [Fact]
        public void CalibrateIsRefusedWithAnErrorCodeForAnotherUnitsSerial()
        {
            // A first call with the unit's own serial must pass before the altered serial is
            // tried.
            BoCommands.Calibrate();
            string serial = State.ConnectedUnit.Serial;
            State.ConnectedUnit.Serial = serial + "1";
            try
            {
                // With a serial the unit doesn't have, the command fails and the exception message
                // carries the error code and the command number.
                PQSmartAppException exc = Assert.Throws<PQSmartAppException>(() => BoCommands.Calibrate());
                Assert.Equal("Error code 03 for command 53", exc.Message);
            }
            finally
            {
                State.ConnectedUnit.Serial = serial;
            }
        }

        /// <summary>
        /// Firmware through its error path only: a taken image holds the link 30 s by design.
        /// </summary>
        [Fact]
        public void AnEmptyFirmwareImageIsRefusedAndTheErrorCodeIsLogged()
        {
            // Record.Exception catches the exception without failing the test, so it can be handed
            // to the logging handler.
            Exception exc = Record.Exception(() => BoCommands.UpdateFirmware(new byte[0]));
            StringBuilder log = new StringBuilder();
            TextWriterTraceListener listener = new TextWriterTraceListener(new System.IO.StringWriter(log));
            // The handler reports through Trace, so a listener writing into the StringBuilder
            // captures its output. The listener is removed again in every case.
            Trace.Listeners.Add(listener);
            try
            {
                Utilities.Utilities.HandleException(exc);
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("E: Error code 02 for command 50", log.ToString());
            // After the refused update, command sending must not be left disabled.
            Assert.False(BoCommands.DisableSendingCommands);
        }
    }

    /// <summary>
    /// Erasing events only, then all data (BoCommands.EraseData), seen in the next downloads.
    /// </summary>
    [Collection("Meter")]
    public class EraseDataTests : IClassFixture<FreshMeterConnection>
    {
        [Fact]
        public void EraseEventsOnlyKeepsTheDataAndEraseAllDataEmptiesIt()
        {
            // Erasing events only: every count after the first field of the second line must be
            // zero, while data rows stay.
            BoCommands.EraseData(true, false);
            string[] lines = FreshMeterConnection.Download(DateTime.Now.AddDays(-1), DateTime.Now);
            Assert.All(lines[1].Split(';').Skip(1), count => Assert.Equal("0", count));
            Assert.True(lines.Length > 2);

            BoCommands.EraseData(true, true);
            // After erasing all data, only the two leading lines are left.
            Assert.Equal(2, FreshMeterConnection.Download(DateTime.Now.AddDays(-1), DateTime.Now).Length);
        }
    }
}
