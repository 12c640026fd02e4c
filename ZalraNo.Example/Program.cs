/*
 * Drives one session with a meter from four command-line arguments. It fills a meter model, opens
 * a TCP link and logs in, then hands that link to a command controller. The versions,
 * configuration and real-time reads run synchronously. The download runs on a worker, and the main
 * thread blocks on an event that the completion handler signals. After logout the controller and
 * socket are disposed, and the exit code follows the download result.
 */
using System;
using System.Text;
using System.Threading;
using ZalraNo.Connection;
using ZalraNo.Model;
using ZalraNo.Parsing;

namespace ZalraNo.Example
{
    /// <summary>
    /// A caller of the ZalraNo meter link: connects to a meter over TCP, logs in, reads its
    /// versions, configuration and one real-time reply, downloads the last day to a file and
    /// logs out.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// ZalraNo.Example.exe HOST PORT SERIAL FILE
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: ZalraNo.Example.exe HOST PORT SERIAL FILE");
                // Exit code 2 marks wrong usage, apart from 1 for a failed connection, login or
                // download.
                return 2;
            }
            MeterInfoModel meter = new MeterInfoModel();
            meter.ConnType = "TCP_SOCKET";
            meter.IpAddress = args[0];
            meter.IpPort = args[1];
            // The port is passed on as the raw argument text, not parsed here.
            meter.SerialNumber = args[2];

            MCOM_TCP_Socket socket = new MCOM_TCP_Socket();
            COMEventArgs result = socket.Connect(meter);
            Console.WriteLine(result.Message);
            if (!result.Success)
            {
                return 1;
            }
            socket.SetSleepTimeLogin(500);
            result = socket.PQ100Login(meter);
            Console.WriteLine(result.Message);
            if (!result.Success)
            {
                socket.Dispose();
                return 1;
            }

            // Built only after a successful login, around the same socket that is disposed
            // separately at the end.
            CommandController controller = new CommandController(meter, socket);
            Versions_PQ100 versions = Parser.ParseVersionsPQ100(controller.RunCommandNoThread(CommandController.COMMAND_GETVERSION));
            Console.WriteLine("DSP {0}, AVR {1}", versions.DspVersion, versions.AvrVersion);
            Console.WriteLine("Configuration:");
            Console.WriteLine(Encoding.ASCII.GetString(controller.RunCommandNoThread(CommandController.COMMAND_READ_CONFIG)));
            byte[] realTime = controller.RunCommandNoThread(CommandController.COMMAND_REALTIME);
            Console.WriteLine("Real-time reply: {0} bytes", realTime.Length);

            // The download runs on the controller's worker thread and ends with CommandCompleted.
            ManualResetEvent done = new ManualResetEvent(false);
            CommandCompletedEventArgs downloaded = null;
            controller.DownloadedPercent += (sender, pe) => Console.WriteLine("Downloaded {0:0} %", pe.PercentDouble);
            controller.CommandCompleted += (sender, cea) =>
            {
                // The result is stored before Set, so once WaitOne returns, downloaded is
                // non-null.
                downloaded = cea;
                done.Set();
            };
            // The handlers are attached above before starting, so no progress or completion event
            // raised early is missed.
            controller.StartUpdate(false);
            // The window is the last day up to now, e.g. a run at 10:00 covers 10:00 yesterday to
            // 10:00 today.
            controller.RunDownloadCommand(args[3], false, false, false, false, DateTime.Now.AddDays(-1), DateTime.Now);
            // Waits with no timeout until the completion handler signals.
            done.WaitOne();
            Console.WriteLine(downloaded.Success ? "Downloaded to " + args[3] : "Download failed: " + downloaded.Exception);

            // Logout comes before disposal because it still needs the open link.
            Console.WriteLine(socket.PQ100Logout(meter).Message);
            controller.Dispose();
            socket.Dispose();
            return downloaded.Success ? 0 : 1;
        }
    }
}
