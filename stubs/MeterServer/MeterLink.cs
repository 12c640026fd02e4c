// Stand-in for a power-quality meter: its end of one link (a TCP connection, or any stream),
// read in bursts as a meter's line reader does, since the commands carry no terminator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace MeterServer
{
    /// <summary>
    /// One way the meter frames what it receives and answers (PQ100 ASCII, SC packets, the
    /// safe-mode downloads, a modem's commands).
    /// </summary>
    public interface IFraming
    {
        /// <summary>
        /// Answers the burst when it is in this framing; false leaves it to the next framing.
        /// </summary>
        bool Answer(byte[] burst);
    }

    /// <summary>
    /// The meter's end of a link: bytes are gathered by a reader thread and handed out in
    /// bursts, a burst ending when the line has been quiet for <see cref="IdleMs"/>.
    /// </summary>
    public class MeterLink : IDisposable
    {
        /// <summary>
        /// Quiet time that ends a burst, in milliseconds.
        /// </summary>
        public const int IdleMs = 40;

        private Stream stream;
        private List<byte> received = new List<byte>();
        private bool closed = false;

        /// <summary>
        /// Starts reading the stream.
        /// </summary>
        public MeterLink(Stream stream)
        {
            this.stream = stream;
            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Waits for the next burst; null once the link is closed and nothing is left.
        /// </summary>
        public byte[] ReadBurst()
        {
            lock (received)
            {
                while (received.Count == 0 && !closed)
                {
                    Monitor.Wait(received);
                }
                int count = -1;
                while (received.Count != count)
                {
                    count = received.Count;
                    Monitor.Wait(received, IdleMs);
                }
                if (count == 0)
                {
                    return null;
                }
                byte[] burst = received.ToArray();
                received.Clear();
                return burst;
            }
        }

        /// <summary>
        /// Hands back the bytes of a burst from the given index on, to be read as the next burst:
        /// a request that followed the one before without a pause.
        /// </summary>
        public void Unread(byte[] burst, int from)
        {
            lock (received)
            {
                received.InsertRange(0, new ArraySegment<byte>(burst, from, burst.Length - from));
            }
        }

        /// <summary>
        /// Sends bytes to the client.
        /// </summary>
        public void Write(byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        /// <summary>
        /// Sends text, one byte per character.
        /// </summary>
        public void Write(string text)
        {
            Write(Encoding.GetEncoding(28591).GetBytes(text));
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (received)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            received.Add(buffer[i]);
                        }
                        Monitor.PulseAll(received);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (received)
            {
                closed = true;
                Monitor.PulseAll(received);
            }
        }

        /// <summary>
        /// Closes the stream.
        /// </summary>
        public void Dispose()
        {
            stream.Close();
        }
    }
}
