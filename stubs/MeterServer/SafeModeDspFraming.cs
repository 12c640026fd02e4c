// Stand-in for a power-quality meter: the DSP safe-mode download ("A`" + type + packet length
// argument + from + to). The meter sends 2048-byte packets: '1', the 16-bit index, the 16-bit
// count of bytes that carry data, the 16-bit sum of the data, then 2041 data bytes; the first
// packet's data starts with the length in 8 hex digits and CR LF. "C200" asks for the next
// packet, "C210" for the same again, "C220" ends the download.
using System;
using System.Collections.Generic;
using System.Text;

namespace MeterServer
{
    /// <summary>
    /// One DSP safe-mode download at a time on one link.
    /// </summary>
    public class SafeModeDspFraming : IFraming
    {
        private const int PacketSize = 2048;
        private const int HeaderSize = 7;

        private Meter meter;
        private MeterLink link;
        private Pq100Framing login;
        private byte[] stream;
        private int index;

        /// <summary>
        /// The framing for one link to the meter, logged in through the given PQ100 framing.
        /// </summary>
        public SafeModeDspFraming(Meter meter, MeterLink link, Pq100Framing login)
        {
            this.meter = meter;
            this.link = link;
            this.login = login;
        }

        /// <summary>
        /// Starts a download, or answers "C200", "C210" or "C220" during one.
        /// </summary>
        public bool Answer(byte[] burst)
        {
            string text = Encoding.ASCII.GetString(burst);
            string command = text.StartsWith(meter.Serial) ? text.Substring(meter.Serial.Length) : "";
            string ack = command.Substring(0, Math.Min(4, command.Length));
            if (stream != null && (ack == "C200" || ack == "C210" || ack == "C220"))
            {
                link.Unread(burst, meter.Serial.Length + 4);
                command = ack;
                if (command == "C220")
                {
                    stream = null;
                    return true;
                }
                if (command == "C200")
                {
                    index++;
                }
                SendPacket();
                return true;
            }
            byte[] data = command.StartsWith("A`") && command.Length == 50 && login.LoggedIn ? meter.Recorded(command, false) : null;
            if (data == null)
            {
                return false;
            }
            stream = new byte[10 + data.Length];
            Encoding.ASCII.GetBytes(data.Length.ToString("X8") + "\r\n", 0, 10, stream, 0);
            Array.Copy(data, 0, stream, 10, data.Length);
            index = 0;
            SendPacket();
            return true;
        }

        private void SendPacket()
        {
            int dataSize = PacketSize - HeaderSize;
            int at = index * dataSize;
            if (at >= stream.Length)
            {
                return;
            }
            int count = Math.Min(dataSize, stream.Length - at);
            byte[] packet = new byte[PacketSize];
            Array.Copy(stream, at, packet, HeaderSize, count);
            int sum = 0;
            for (int i = HeaderSize; i < PacketSize; i++)
            {
                sum += packet[i];
            }
            byte[] header = new byte[] { (byte)'1', (byte)(index >> 8), (byte)index, (byte)(count >> 8), (byte)count, (byte)(sum >> 8), (byte)sum };
            Array.Copy(header, packet, HeaderSize);
            link.Write(packet);
        }
    }
}
