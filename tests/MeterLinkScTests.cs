/*
 * Runs ZalraNo's meter links against a Meter served by MeterListener on a loopback port picked by
 * the system. The tests cover SC-framed configuration and user commands, downloads with and
 * without safe mode, a dialled modem line and the two IMeterConnection wrappers. Each test gets a
 * new meter, listener and temp file, plus a whole-second range of the last ten hours, from the
 * constructor; Dispose stops the listener and deletes the file. NoisyLink puts a single line fault
 * into the reads so a test can see a package refused or a lost carrier reported. The serial and
 * modem tests run on a pseudo-terminal that socat links to the listener's TCP port.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MeterServer;
using Xunit;
using ZalraNo.Connection;
using ZalraNo.Model;

namespace PQSmart.Tests
{
    /// <summary>
    /// A fact that runs a serial line on a pseudo-terminal made by socat; skipped without socat.
    /// </summary>
    public sealed class SocatFactAttribute : FactAttribute
    {
        /// <summary>
        /// Looks for socat on the PATH.
        /// </summary>
        public SocatFactAttribute()
        {
            // PATH is split on ':', so only Unix-style paths are searched. An unset PATH leaves
            // one empty entry, and the check then looks for socat in the working directory.
            if (!(Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Any(dir => File.Exists(Path.Combine(dir, "socat"))))
            {
                // Setting Skip in the constructor makes xUnit report every test with this
                // attribute as skipped instead of running it.
                Skip = "socat is not installed";
            }
        }
    }

    /// <summary>
    /// A TCP link on which a line fault comes with the next reads: noise in front of what the
    /// meter sends, or one byte of the next package altered.
    /// </summary>
    public class NoisyLink : MCOM_TCP_Socket
    {
        /// <summary>
        /// Bytes the next reads give before the meter's own.
        /// </summary>
        public byte[] Noise = new byte[0];

        /// <summary>
        /// When set, the next read of a package has one data byte altered.
        /// </summary>
        public bool AlterNextPackage;

        /// <summary>
        /// Reads from the meter, with the fault put in.
        /// </summary>
        public override byte[] ReadDataBytes(int nrOfBytes, int waitTime, out int bytesRead)
        {
            // While noise is left, the base read is skipped, so the meter's own bytes wait on the
            // socket until all the noise has been read.
            if (Noise.Length > 0)
            {
                // Each read gives at most nrOfBytes of noise and keeps the rest for later reads;
                // for example, a 4-byte read of the 14 bytes of "\r\nNO CARRIER\r\n" leaves 10.
                byte[] noise = Noise.Take(nrOfBytes).ToArray();
                Noise = Noise.Skip(noise.Length).ToArray();
                bytesRead = noise.Length;
                return noise;
            }
            byte[] data = base.ReadDataBytes(nrOfBytes, waitTime, out bytesRead);
            // Only a read longer than 100 bytes counts as a package; shorter reads pass untouched
            // and keep the flag set.
            if (AlterNextPackage && data.Length > 100)
            {
                // Flipping the low bit of byte 20 changes one data byte without changing the
                // length. Clearing the flag means only this one package is altered.
                data[20] ^= 1;
                AlterNextPackage = false;
            }
            return data;
        }
    }

    /// <summary>
    /// The SC framing, the safe-mode downloads, serial and modem lines and the IMeterConnection
    /// wrappers of ZalraNo against the stand-in meter on a free loopback port.
    /// </summary>
    [Collection("Logger")]
    public class MeterLinkScTests : IDisposable
    {
        /// <summary>
        /// The library mappings below apply to the whole process, so they are added only once
        /// across all instances of this class.
        /// </summary>
        private static bool ptyAccepted = false;
        private Meter meter = new Meter("0708150042");
        private MeterListener listener;
        private MeterInfoModel info = new MeterInfoModel();
        private string file = Path.GetTempFileName();
        private DateTime to;
        private DateTime from;

        public MeterLinkScTests()
        {
            listener = new MeterListener(meter);
            info.SerialNumber = meter.Serial;
            info.ConnType = "TCP_SOCKET";
            info.IpAddress = "127.0.0.1";
            // Port 0 lets the system pick a free port; Start returns that port, and it becomes the
            // link's port.
            info.IpPort = listener.Start(0).ToString();
            // Whole seconds, as commands carry no finer time than milliseconds.
            to = meter.Now;
            // Removes the remainder below one second; for example, 10:00:05.678 becomes 10:00:05.
            to = to.AddTicks(-(to.Ticks % TimeSpan.TicksPerSecond));
            from = to.AddHours(-10);
        }

        public void Dispose()
        {
            listener.Dispose();
            File.Delete(file);
        }

        /// <summary>
        /// The name "__Internal" makes this resolve from the running process; under Mono this is
        /// the runtime's routine for redirecting P/Invoke targets.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string tdll, string tfunc);

        private MCOM_TCP_Socket LogIn(MCOM_TCP_Socket socket = null)
        {
            // A NoisyLink can be passed in so that the fault sits under a link that is already
            // logged in.
            socket = socket ?? new MCOM_TCP_Socket();
            Assert.True(socket.Connect(info).Success);
            socket.SetSleepTimeLogin(200);
            Assert.True(socket.PQ100Login(info).Success);
            return socket;
        }

        /// <summary>
        /// Runs a synchronous download of the ten-hour range into the temp file and returns what
        /// was written, for comparison with Meter.Recorded.
        /// </summary>
        private byte[] Download(CommandController controller)
        {
            CommandData cd = new CommandData();
            cd.Command = CommandController.COMMAND_DOWNLOAD;
            cd.FilePath = file;
            cd.From = from;
            cd.To = to;
            controller.RunCommandNoThread(cd);
            return File.ReadAllBytes(file);
        }

        /// <summary>
        /// Runs the body with a serial port "COM" + info.ComPort in the working directory: a
        /// pseudo-terminal whose far end socat bridges to the stand-in meter.
        /// </summary>
        private void OnSerialLine(Action body)
        {
            if (!ptyAccepted)
            {
                // Mono 6.8's SerialPort sets DTR and RTS with an ioctl a pseudo-terminal refuses
                // (set_signal in MonoPosixHelper); it is taken as done when the port is a tty.
                mono_dllmap_insert(IntPtr.Zero, "MonoPosixHelper", "set_signal", "libc.so.6", "isatty");
                // With no function named, every other MonoPosixHelper call resolves to
                // libMonoPosixHelper.so.
                mono_dllmap_insert(IntPtr.Zero, "MonoPosixHelper", null, "libMonoPosixHelper.so", null);
                ptyAccepted = true;
            }
            // The serial port number is set to the TCP port, so 41234 would give COM41234 and the
            // link name differs for each listener.
            info.ComPort = info.IpPort;
            string link = Path.Combine(Environment.CurrentDirectory, "COM" + info.ComPort);
            // socat connects to the listener and opens a raw pseudo-terminal without echo,
            // reachable through the link named "COM" + ComPort.
            ProcessStartInfo psi = new ProcessStartInfo("socat", "tcp:127.0.0.1:" + info.IpPort + " pty,raw,echo=0,link=" + link);
            psi.UseShellExecute = false;
            Process socat = Process.Start(psi);
            try
            {
                // Waits at most 50 × 100 ms = 5 s for socat to make the link; the body runs
                // whether or not the link appeared.
                for (int i = 0; i < 50 && !File.Exists(link); i++)
                {
                    Thread.Sleep(100);
                }
                body();
            }
            finally
            {
                // socat ends once one side closes. If it is still running after 2 s it is killed,
                // and the link is deleted either way.
                if (!socat.WaitForExit(2000))
                {
                    socat.Kill();
                }
                File.Delete(link);
            }
        }

        [Fact]
        public void ScConfigurationLongerThanAPacketIsWrittenAndReadAndABadOneRefused()
        {
            info.Protocol = MeterInfoModel.ProtocolType.SC;
            CommandController controller = new CommandController(info, LogIn());
            // Appends 40 lines, U10=10 to U49=49, of 8 bytes each (320 bytes more) before the
            // closing '$', so the write spans more than one SC packet.
            string changed = meter.Configuration.TrimEnd('$') + string.Concat(Enumerable.Range(10, 40).Select(i => "U" + i + "=" + i + "\r\n")) + "$";
            controller.RunCommandNoThread(CommandController.COMMAND_WRITE_CONFIG, new string[] { changed });
            Assert.Equal(changed, Encoding.ASCII.GetString(controller.RunCommandNoThread(CommandController.COMMAND_READ_CONFIG)));
            Assert.Throws<CalrevelConnectionException>(() => controller.RunCommandNoThread(CommandController.COMMAND_WRITE_CONFIG, new string[] { "B3=230$" }));
            controller.Dispose();
        }

        [Fact]
        public void ScBinaryUserCommandIsSentInScPacketsAndAnAlteredPackageRefused()
        {
            info.Protocol = MeterInfoModel.ProtocolType.SC;
            NoisyLink link = new NoisyLink();
            CommandController controller = new CommandController(info, LogIn(link));
            CommandData cd = new CommandData();
            cd.Command = CommandController.COMMAND_USER_COMMAND_BINARY;
            cd.CommandBytes = Encoding.ASCII.GetBytes("E0");
            // The reply to the binary "E0" command is the meter's configuration.
            Assert.Equal(meter.Configuration, Encoding.ASCII.GetString(controller.RunCommandNoThread(cd)));
            // The next read longer than 100 bytes, here the configuration reply, gets one flipped
            // byte, and the controller answers that with an exception.
            link.AlterNextPackage = true;
            Assert.Throws<CalrevelConnectionException>(() => controller.RunCommandNoThread(CommandController.COMMAND_READ_CONFIG));
            controller.Dispose();
        }

        [Fact]
        public void ScDownloadIsAbortedOrWritesTheRecordedRangeToTheFile()
        {
            info.Protocol = MeterInfoModel.ProtocolType.SC;
            CommandController controller = new CommandController(info, LogIn());
            // An abort requested before the download stops the next download with an "aborted by
            // user" error.
            controller.AbortDownload();
            Assert.Contains("aborted by user", Assert.Throws<CalrevelConnectionException>(() => Download(controller)).ToString());
            // The second download runs to the end, so the abort applied to one download only.
            Assert.Equal(meter.Recorded(from, to), Download(controller));
            controller.Dispose();
        }

        [Fact]
        public void SafeModeDownloadKeepsConfigurationRegistersAndTheRecordedRange()
        {
            // SafeModeDataHandler keeps the meter and the link in static fields, which must be set
            // before Download.
            SafeModeDataHandler.ConnectedMeter = info;
            SafeModeDataHandler.Connection = LogIn();
            // The range goes to the meter in the Gregorian calendar whatever the culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // th-TH uses the Thai Buddhist calendar by default, whose year numbers differ from the
            // Gregorian ones by 543.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                SafeModeDataHandler.Download(file, false, false, false, false, from, to);
            }
            finally
            {
                // The culture is restored in finally so that later tests on this thread run in the
                // previous culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // The file holds the configuration, then SafeModeFraming.EmptyRegister, then the
            // recorded bytes of the range.
            byte[] expected = Encoding.ASCII.GetBytes(meter.Configuration + SafeModeFraming.EmptyRegister).Concat(meter.Recorded(from, to)).ToArray();
            Assert.Equal(expected, File.ReadAllBytes(file));
            SafeModeDataHandler.Connection.Dispose();
        }

        [Fact]
        public void SafeModeDspDownloadOverTcpWritesTheRecordedRange()
        {
            CommandController controller = new CommandController(info, LogIn());
            controller.SafeModeTcp = true;
            Assert.Equal(meter.Recorded(from, to), Download(controller));
            // SafeModeAvailable has a value after the download, and that value is true.
            Assert.True(controller.SafeModeAvailable.Value);
            controller.Dispose();
        }

        [Fact]
        public void SafeModeDspDownloadAfterALostCarrierStartsAfresh()
        {
            NoisyLink link = new NoisyLink();
            SafeModeDownloadDsp dsp = new SafeModeDownloadDsp(info, LogIn(link));
            // The carrier loss arrives as noise in front of the meter's reply.
            link.Noise = Encoding.ASCII.GetBytes("\r\nNO CARRIER\r\n");
            CalrevelConnectionException failed = Assert.Throws<CalrevelConnectionException>(() => dsp.Download(file, false, false, false, false, false, from, to));
            // The cause is passed in the exception's Data under the key "ErrorCause".
            Assert.Equal(SafeModeDownloadDsp.ErrorCause.NO_CARRIER, failed.Data["ErrorCause"]);
            // The same SafeModeDownloadDsp is used again, and the file then holds exactly the
            // recorded range, so nothing from the failed attempt is kept.
            dsp.Download(file, false, false, false, false, false, from, to);
            Assert.Equal(meter.Recorded(from, to), File.ReadAllBytes(file));
            link.Dispose();
        }

        [SocatFact]
        public void ModemLineDialsLogsInAndDownloadsWithProgress()
        {
            OnSerialLine(() =>
            {
                info.ConnType = "MODEM";
                info.PhoneNumber = "0046311234567";
                MCOM_SerialPort serial = new MCOM_SerialPort();
                COMEventArgs connected = serial.Connect(info);
                Assert.True(connected.Success, connected.Message);
                serial.SetSleepTimeLogin(300);
                Assert.True(serial.PQ100Login(info).Success);
                CommandController controller = new CommandController(info, serial);
                controller.SafeModeDisabled = true;
                double percent = 0;
                // The handler keeps the last reported percentage, which must end at 100.
                controller.DownloadedPercent += (sender, pe) => percent = pe.PercentDouble;
                Assert.Equal(meter.Recorded(from, to), Download(controller));
                Assert.Equal(100, percent);
                Assert.True(serial.Close(info));
            });
        }

        /// <summary>
        /// Runs the same sequence on any IMeterConnection: connect, log in, send one command and
        /// read its reply, close, then try a write that must fail on the closed link.
        /// </summary>
        private void LogInWriteReadClose(IMeterConnection link)
        {
            Assert.True(link.connect(info));
            Assert.True(link.login(info));
            link.writeData(info.SerialNumber + "l0");
            // The reply to the serial number followed by "l0" starts with "1" and then the meter's
            // first version string.
            Assert.StartsWith("1" + meter.Versions[0], link.readData(2000));
            Assert.True(link.close(info));
            Assert.Throws<CalrevelConnectionException>(() => link.writeData(info.SerialNumber + "l0"));
            // ForceClose is called after the ordinary close has already succeeded.
            link.ForceClose();
        }

        [Fact]
        public void TcpPortWrapperLogsInWritesReadsAndCloses()
        {
            LogInWriteReadClose(new TCPPortWrapper());
        }

        [SocatFact]
        public void SerialPortWrapperLogsInWritesReadsAndCloses()
        {
            // The password literal this class sends differs from the other link classes'.
            meter.Password = "<PASSWORD>";
            info.ConnType = "SERIAL";
            OnSerialLine(() => LogInWriteReadClose(new SerialPortWrapper()));
        }
    }
}
