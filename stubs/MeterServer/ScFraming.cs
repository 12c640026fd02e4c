// Stand-in for a power-quality meter: the SC packet framing. A command comes in packets of the
// meter's serial, a 6-byte header (identifier, packet info, source, destination, source and
// destination format), 256 data bytes (2048 on an SSR unit) and a 16-bit sum; its data is a
// length in 8 hex digits followed by the command. The meter acks each packet but the last
// with a short ack package, then answers with an ack package or with data packets in the same
// length-prefixed layout; packets from the DSP or the motherboard AVR come in groups of eight,
// so filler packets follow the last one. When the command asks for acks (downloads over serial
// lines and modems), the client acks each group of packets: '0' next, '1' again, 'C' stop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MeterServer
{
    /// <summary>
    /// SC commands on one link, answered once the login dialogue has succeeded.
    /// </summary>
    public class ScFraming : IFraming
    {
        private const byte Response = 3;
        private const byte LastPacket = 7;
        private const byte AckOk = 0x30;
        private const byte AckResend = 0x40;
        private const byte AckRefused = 0x45;
        private const byte ClientResend = 0x31;
        private const byte ClientAbort = 0x43;
        private const byte TopBoardAvr = 0x38;
        private const byte FormatGetSystemInfo = 0x60;
        private const byte FormatSetSystemInfo = 0x61;

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private Meter meter;
        private MeterLink link;
        private Pq100Framing login;
        private List<byte> command = new List<byte>();
        private List<byte[]> pending;
        private int sent;
        private int perAck;

        /// <summary>
        /// The framing for one link to the meter, logged in through the given PQ100 framing.
        /// </summary>
        public ScFraming(Meter meter, MeterLink link, Pq100Framing login)
        {
            this.meter = meter;
            this.link = link;
            this.login = login;
        }

        /// <summary>
        /// Takes a packet or an ack package for this meter; anything else is left to the other
        /// framings.
        /// </summary>
        public bool Answer(byte[] burst)
        {
            if (burst.Length < 22 || Latin1.GetString(burst, 0, 10) != meter.Serial)
            {
                return false;
            }
            byte type = (byte)(burst[10] & 7);
            int dataSize = burst.Length - 18;
            if (burst.Length == 22 && type == Response)
            {
                ClientAck(burst[16]);
                return true;
            }
            if ((dataSize != 256 && dataSize != 2048) || (type != 1 && type != 2))
            {
                return false;
            }
            if (!login.LoggedIn || Sum(burst, burst.Length - 2) != BitConverter.ToInt16(burst, burst.Length - 2))
            {
                link.Write(Ack(burst, login.LoggedIn ? AckResend : AckRefused));
                return true;
            }
            if (type == 1)
            {
                command.Clear();
            }
            for (int i = 16; i < 16 + dataSize; i++)
            {
                command.Add(burst[i]);
            }
            if ((burst[11] & 7) != LastPacket)
            {
                link.Write(Ack(burst, AckOk));
                return true;
            }
            int length;
            byte ack = AckRefused;
            byte[] reply = null;
            if (int.TryParse(Latin1.GetString(command.ToArray(), 0, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out length) && length >= 0)
            {
                reply = Execute(burst[13], burst[15], command.GetRange(8, Math.Min(length, command.Count - 8)).ToArray(), out ack);
            }
            if (reply == null)
            {
                if (ack != 0)
                {
                    link.Write(Ack(burst, ack));
                }
                return true;
            }
            perAck = (burst[10] & 8) == 0 ? 0 : ((burst[10] & 0xF0) == 0x60 ? 8 : 1);
            pending = Packets(burst, reply, dataSize, dataSize == 256 && burst[13] != TopBoardAvr);
            sent = 0;
            SendBlock();
            return true;
        }

        /// <summary>
        /// Runs one command; null with an ack code when it answers no data (code 0: no answer).
        /// </summary>
        private byte[] Execute(byte dest, byte format, byte[] data, out byte ack)
        {
            string text = Latin1.GetString(data);
            string code = text.Length < 2 ? text : text.Substring(0, 2);
            string args = text.Substring(code.Length);
            DateTime time;
            bool ok = false;
            ack = AckOk;
            if (dest == TopBoardAvr && format == FormatGetSystemInfo)
            {
                return meter.SystemInfo;
            }
            byte[] measured = meter.Measurement(text);
            if (measured != null)
            {
                return measured;
            }
            if (dest == TopBoardAvr && format == FormatSetSystemInfo)
            {
                ok = meter.SetSystemInfo(data);
            }
            else if (code == "J0")
            {
                return meter.RealTime();
            }
            else if (code == "E0")
            {
                return Encoding.ASCII.GetBytes(meter.Configuration);
            }
            else if (text == "l0")
            {
                byte[] dsp = new byte[40];
                Array.Copy(meter.VersionBytes(), dsp, 40);
                return dsp;
            }
            else if (text == "l11")
            {
                // Nothing in the library reads the SC versions: the DSP and AVR versions, as the
                // PQ100 framing's "l0" has them.
                return meter.VersionBytes();
            }
            else if (text == "V210")
            {
                return meter.ResetEnergy();
            }
            else if ((code == "I_" && args.Length == 47) || (code == "F1" && args.Length == 1))
            {
                byte[] recorded = meter.Recorded(args, code == "F1");
                if (recorded != null)
                {
                    return recorded;
                }
            }
            else if (code == "D0")
            {
                ok = meter.SetConfiguration(args);
            }
            else if ((code == "LG" || code == "KG") && Meter.ParseTime(args, out time))
            {
                if (code == "LG")
                {
                    meter.SetClock(time);
                }
                else
                {
                    meter.EraseEvents(time);
                }
                ok = true;
            }
            else if (text == "G0")
            {
                meter.EraseAll();
                ok = true;
            }
            else if (text == "B0")
            {
                // The meter restarts: the link has to log in again.
                login.LoggedIn = false;
                ok = true;
            }
            else if (code == "k0" || code == "n0")
            {
                ok = meter.Upload(code == "n0", Latin1.GetBytes(args)) > 0;
            }
            else if (text == "q0")
            {
                ok = meter.Upgrade(true);
            }
            else if (text == "m10" || text == "m11")
            {
                // The client reads the upgrade printout until the line is quiet.
                link.Write(meter.Upgrade(false) ? "Upgrading AVR...\r\nRestarting DSP...\r\n" : "No AVR image\r\n");
                ack = 0;
                return null;
            }
            ack = ok ? AckOk : AckRefused;
            return null;
        }

        /// <summary>
        /// The client's ack after a group of packets (ack mode): the next group, the same again,
        /// or none.
        /// </summary>
        private void ClientAck(byte code)
        {
            if (pending == null)
            {
                return;
            }
            if (code == ClientAbort)
            {
                pending = null;
                return;
            }
            if (code == ClientResend)
            {
                sent -= perAck;
            }
            SendBlock();
        }

        /// <summary>
        /// Sends the next group of packets (all of them when the client does not ack); once
        /// the client has acked the last group nothing is pending.
        /// </summary>
        private void SendBlock()
        {
            if (sent >= pending.Count)
            {
                pending = null;
                return;
            }
            int end = perAck == 0 ? pending.Count : Math.Min(sent + perAck, pending.Count);
            List<byte> block = new List<byte>();
            for (; sent < end; sent++)
            {
                block.AddRange(pending[sent]);
            }
            link.Write(block.ToArray());
            if (perAck == 0)
            {
                pending = null;
            }
        }

        /// <summary>
        /// The reply data, after its length in 8 hex digits, in packets of dataSize bytes; with
        /// acks, filled up to the last group the client acks, else with filler up to the end of
        /// the group of eight.
        /// </summary>
        private List<byte[]> Packets(byte[] request, byte[] reply, int dataSize, bool filler)
        {
            byte[] stream = new byte[8 + reply.Length];
            Encoding.ASCII.GetBytes(reply.Length.ToString("x8"), 0, 8, stream, 0);
            Array.Copy(reply, 0, stream, 8, reply.Length);
            int count = (stream.Length + dataSize - 1) / dataSize;
            int total = count;
            if (perAck > 0)
            {
                total = (count + perAck - 1) / perAck * perAck;
            }
            else if (filler)
            {
                total = count + (8 - count % 8) % 8;
            }
            List<byte[]> packets = new List<byte[]>();
            for (int i = 0; i < total; i++)
            {
                byte info = (byte)(i >= count - 1 ? LastPacket : (i == 0 ? 0 : 1));
                byte[] p = Header(request, (byte)(0x32 | (request[10] & 0xF8)), (byte)(0x38 | info), dataSize + 18);
                if (i < count)
                {
                    Array.Copy(stream, i * dataSize, p, 16, Math.Min(dataSize, stream.Length - i * dataSize));
                }
                Array.Copy(BitConverter.GetBytes(Sum(p, p.Length - 2)), 0, p, p.Length - 2, 2);
                packets.Add(p);
            }
            return packets;
        }

        /// <summary>
        /// An ack package: the header, the code in all six bytes, the sum.
        /// </summary>
        private byte[] Ack(byte[] request, byte code)
        {
            byte[] p = Header(request, 0x33, 0x37, 24);
            for (int i = 16; i < 22; i++)
            {
                p[i] = code;
            }
            Array.Copy(BitConverter.GetBytes(Sum(p, 22)), 0, p, 22, 2);
            return p;
        }

        /// <summary>
        /// A packet of the given size starting with the serial and a header answering the
        /// request: source and destination swapped.
        /// </summary>
        private byte[] Header(byte[] request, byte identifier, byte info, int size)
        {
            byte[] p = new byte[size];
            Encoding.ASCII.GetBytes(meter.Serial, 0, 10, p, 0);
            p[10] = identifier;
            p[11] = info;
            p[12] = request[13];
            p[13] = request[12];
            p[14] = request[15];
            p[15] = request[14];
            return p;
        }

        private static short Sum(byte[] p, int count)
        {
            short sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += p[i];
            }
            return sum;
        }
    }
}
