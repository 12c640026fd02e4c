/*
 * Drives ZalraNo's CommandController over an MCOM_TCP_Socket that is logged in to a Meter served
 * by MeterListener on a loopback port picked by the system. Commands run either synchronously
 * through RunCommandNoThread, whose reply bytes are checked directly, or in the background through
 * RunCommand, StartUpdate and RunDownloadCommand, whose results arrive as CommandCompleted events.
 * A handler set up in the constructor stores the first event of each command under a lock, and
 * WaitFor blocks on that lock until the wanted command appears. Dispose closes the controller
 * before the socket and the listener.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using MeterServer;
using Xunit;
using ZalraNo.Connection;
using ZalraNo.Model;

namespace PQSmart.Tests
{
    /// <summary>
    /// The ZalraNo TCP meter link (MCOM_TCP_Socket, CommandController) against the stand-in meter
    /// on a free loopback port.
    /// </summary>
    [Collection("Logger")]
    public class MeterLinkTests : IDisposable
    {
        private Meter meter = new Meter("0708150042");
        private MeterListener listener;
        private MeterInfoModel info = new MeterInfoModel();
        private MCOM_TCP_Socket socket = new MCOM_TCP_Socket();
        private CommandController controller;
        /// <summary>
        /// Keyed by CommandCompletedEventArgs.Method; later events of the same command are ignored,
        /// so each test sees the first result.
        /// </summary>
        private Dictionary<string, CommandCompletedEventArgs> completed = new Dictionary<string, CommandCompletedEventArgs>();

        public MeterLinkTests()
        {
            listener = new MeterListener(meter);
            info.SerialNumber = meter.Serial;
            info.IpAddress = "127.0.0.1";
            info.IpPort = listener.Start(0).ToString();
            Assert.True(socket.Connect(info).Success);
            socket.SetSleepTimeLogin(200);
            Assert.True(socket.PQ100Login(info).Success);
            controller = new CommandController(info, socket);
            controller.CommandCompleted += (sender, cea) =>
            {
                lock (completed)
                {
                    if (!completed.ContainsKey(cea.Method))
                    {
                        completed[cea.Method] = cea;
                    }
                    // PulseAll wakes every waiting WaitFor, and each one checks again for its own
                    // command.
                    Monitor.PulseAll(completed);
                }
            };
        }

        public void Dispose()
        {
            controller.Dispose();
            socket.Dispose();
            listener.Dispose();
        }

        /// <summary>
        /// Waits for the first CommandCompleted of the given command.
        /// </summary>
        private CommandCompletedEventArgs WaitFor(string command)
        {
            lock (completed)
            {
                // The check and the wait run under the same lock, so an event arriving between
                // them cannot be missed; the loop repeats because a pulse may be for another
                // command.
                while (!completed.ContainsKey(command))
                {
                    // Each wait allows 20 s; on a timeout the test fails with the command's name.
                    Assert.True(Monitor.Wait(completed, 20000), command + " did not complete");
                }
                return completed[command];
            }
        }

        [Fact]
        public void CommandsNeedTheLoginUntilLogout()
        {
            // The version reply parses to a DspVersion equal to the meter's first version.
            Assert.Equal(meter.Versions[0], ZalraNo.Parsing.Parser.ParseVersionsPQ100(controller.RunCommandNoThread(CommandController.COMMAND_GETVERSION)).DspVersion);
            Assert.True(socket.PQ100Logout(info).Success);
            // After logout the same command throws, so commands depend on the login and not only
            // on the open connection.
            Assert.Throws<CalrevelConnectionException>(() => controller.RunCommandNoThread(CommandController.COMMAND_GETVERSION));
        }

        [Fact]
        public void RealTimePollingRaisesCommandCompletedWithTheUnitsClock()
        {
            // StartUpdate starts background polling, whose real-time replies arrive as
            // COMMAND_REALTIME events.
            controller.StartUpdate();
            CommandCompletedEventArgs cea = WaitFor(CommandController.COMMAND_REALTIME);
            controller.StopUpdate();
            Assert.True(cea.Success, cea.Message + cea.Exception);
            byte[] reply = (byte[])cea.Attachment;
            Assert.Equal(212, reply.Length);
            // The first 23 bytes of the reply are the unit's clock as ASCII text in
            // Meter.TimeFormat.
            DateTime unitTime = DateTime.ParseExact(Encoding.ASCII.GetString(reply, 0, 23), Meter.TimeFormat, CultureInfo.InvariantCulture);
            // The clock must lie within the 10 s before the meter's time at the moment of the
            // check.
            Assert.InRange(unitTime, meter.Now.AddSeconds(-10), meter.Now);
        }

        [Fact]
        public void PollingWithWaveformAndHarmonicsRaisesTheirCommandsWithTheData()
        {
            controller.UpdateWaveform = true;
            // The channel names given here come back in the waveform event's Info.
            controller.UpdateWaveformChannels = new string[] { "U1", "I1" };
            controller.UpdateFlickerHarmonics = true;
            controller.UpdateFlickerHarmonicsChannels = new string[] { "U1" };
            controller.StartUpdate();
            CommandCompletedEventArgs waveform = WaitFor(CommandController.COMMAND_REALTIME_WAVEFORM);
            CommandCompletedEventArgs harmonics = WaitFor(CommandController.COMMAND_REALTIME_FLICKER_HARMONICS);
            // The real-time reply is awaited as well, so its float at offset 176 can be compared;
            // BitConverter reads both replies in the machine's byte order.
            CommandCompletedEventArgs realTime = WaitFor(CommandController.COMMAND_REALTIME);
            controller.StopUpdate();
            Assert.True(waveform.Success && harmonics.Success, waveform.Message + waveform.Exception + harmonics.Message + harmonics.Exception);
            Assert.Equal(new string[] { "U1", "I1" }, (string[])waveform.Info);
            Assert.NotEmpty((byte[])waveform.Attachment);
            // The harmonics reply starts with the THD of U1 that the real-time reply reports.
            Assert.Equal(BitConverter.ToSingle((byte[])realTime.Attachment, 176), BitConverter.ToSingle((byte[])harmonics.Attachment, 0));
        }

        [Fact]
        public void ACommandCompletedHandlerCanQueueACommandFromAnotherThread()
        {
            bool queued = false;
            controller.CommandCompleted += (sender, cea) =>
            {
                if (cea.Method == CommandController.COMMAND_GETVERSION)
                {
                    // RunCommand is called from a new thread while this handler is still running.
                    // queued becomes true only if that call returns within 5 s, without waiting
                    // for the handler to finish.
                    Thread other = new Thread(() => controller.RunCommand(CommandController.COMMAND_READ_CONFIG));
                    other.Start();
                    queued = other.Join(5000);
                }
            };
            controller.StartUpdate(false);
            // As in the download test, RunCommand is used after StartUpdate(false), and its result
            // arrives only through CommandCompleted.
            controller.RunCommand(CommandController.COMMAND_GETVERSION);
            Assert.True(WaitFor(CommandController.COMMAND_READ_CONFIG).Success);
            Assert.True(queued);
        }

        [Fact]
        public void ConfigurationIsReadAndWritten()
        {
            Assert.Equal(meter.Configuration, Encoding.ASCII.GetString(controller.RunCommandNoThread(CommandController.COMMAND_READ_CONFIG)));
            // Changes one setting by replacing text; reading the configuration back must give the
            // changed text.
            string changed = meter.Configuration.Replace("B3=230", "B3=400");
            controller.RunCommandNoThread(CommandController.COMMAND_WRITE_CONFIG, new string[] { changed });
            Assert.Equal(changed, Encoding.ASCII.GetString(controller.RunCommandNoThread(CommandController.COMMAND_READ_CONFIG)));
        }

        [Fact]
        public void DownloadWritesTheRecordedRangeToTheFile()
        {
            string file = Path.GetTempFileName();
            DateTime to = meter.Now;
            DateTime from = to.AddHours(-2);
            controller.StartUpdate(false);
            controller.RunDownloadCommand(file, false, false, false, false, from, to);
            CommandCompletedEventArgs cea = WaitFor(CommandController.COMMAND_DOWNLOAD);
            Assert.True(cea.Success, cea.Message + cea.Exception);
            byte[] expected = meter.Recorded(from, to);
            // A non-empty expected range keeps two empty files from passing the comparison.
            Assert.NotEmpty(expected);
            Assert.Equal(expected, File.ReadAllBytes(file));
            File.Delete(file);
        }

        [Fact]
        public void LicencesReadNoneActiveAndAWriteIsRefused()
        {
            // The licence read returns this text, and the set command is refused with an
            // exception.
            Assert.Equal("010000020000030000040000", Encoding.ASCII.GetString(controller.RunCommandNoThread(CommandController.COMMAND_GET_LICENSE)));
            Assert.Throws<CalrevelConnectionException>(() => controller.RunCommandNoThread(CommandController.COMMAND_SET_LICENSE, new string[] { "01", "0001" }));
        }
    }
}
