// Stand-in for a power-quality meter reached over TCP (the meters the ZalraNo link classes talk
// to), which cannot be had here: a console program that listens on 127.0.0.1 at the port it is
// given and answers from its own state.
using System;
using System.Threading;

namespace MeterServer
{
    /// <summary>
    /// Starts the stand-in meter: MeterServer.exe PORT [SERIAL [PASSWORD]].
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Listens until the process is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: MeterServer.exe PORT [SERIAL [PASSWORD]]");
                return 2;
            }
            Meter meter = new Meter(args.Length > 1 ? args[1] : "0708150042");
            if (args.Length > 2)
            {
                meter.Password = args[2];
            }
            MeterListener listener = new MeterListener(meter);
            port = listener.Start(port);
            Console.WriteLine("Meter {0} listening on 127.0.0.1:{1}", meter.Serial, port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
