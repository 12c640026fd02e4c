// Stand-in for a power-quality meter reached over TCP: accepts links on 127.0.0.1 and serves
// each with the framings the meter speaks (and the modem's answers, for a serial line bridged
// to it by socat).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MeterServer
{
    /// <summary>
    /// Listens on the loopback address for links to one <see cref="Meter"/>.
    /// </summary>
    public class MeterListener : IDisposable
    {
        private Meter meter;
        private TcpListener listener;
        private List<TcpClient> clients = new List<TcpClient>();

        /// <summary>
        /// A listener for the given meter; nothing listens before <see cref="Start"/>.
        /// </summary>
        public MeterListener(Meter meter)
        {
            this.meter = meter;
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the port (0: a free one) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Serves one link until the far end closes it: each burst the client sends goes to the
        /// first framing that takes it.
        /// </summary>
        public static void Serve(Meter meter, Stream stream)
        {
            using (MeterLink link = new MeterLink(stream))
            {
                Pq100Framing pq100 = new Pq100Framing(meter, link);
                IFraming[] framings = new IFraming[]
                {
                    new ModemFraming(link, pq100), new SafeModeFraming(meter, link, pq100),
                    new SafeModeDspFraming(meter, link, pq100), new ScFraming(meter, link, pq100), pq100,
                };
                byte[] burst;
                while ((burst = link.ReadBurst()) != null)
                {
                    foreach (IFraming framing in framings)
                    {
                        if (framing.Answer(burst))
                        {
                            break;
                        }
                    }
                }
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    Thread session = new Thread(() => ServeClient(client));
                    session.IsBackground = true;
                    session.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void ServeClient(TcpClient client)
        {
            try
            {
                Serve(meter, client.GetStream());
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Stops listening and closes the open links.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    client.Close();
                }
            }
        }
    }
}
