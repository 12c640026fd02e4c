// Stand-in for a power-quality meter: the older safe-mode download ("R_" + type + from + to,
// or "Q1" + type for all data). The meter sends 128-byte blocks, each framed with its 16-bit
// index in front and the 16-bit sum of index and data behind, and waits after each for "0"
// (next), "1" (same again) or "2" (stop). The blocks carry '1', the length in 8 hex digits,
// CR LF and the configuration up to its '$'; then, each after a start flag byte, the register
// list ended by an empty register, and the data recorded in the range. The length counts the
// bytes the client keeps: configuration, empty register and data. Two bytes end the dialogue.
using System;
using System.Collections.Generic;
using System.Text;

namespace MeterServer
{
    /// <summary>
    /// One safe-mode download at a time on one link.
    /// </summary>
    public class SafeModeFraming : IFraming
    {
        /// <summary>
        /// The empty register that ends the register list.
        /// </summary>
        public const string EmptyRegister = "0000\r\n0000\r\n00\r\n00000000\r\n+0.000E+00\r\n+0.000E+00\r\n+0.000E+00\r\n+0.000E+00\r\n";

        private const byte StartFlag = 0x02;
        private const int BlockSize = 128;

        private Meter meter;
        private MeterLink link;
        private Pq100Framing login;
        private List<byte[]> frames;
        private int next;

        /// <summary>
        /// The framing for one link to the meter, logged in through the given PQ100 framing.
        /// </summary>
        public SafeModeFraming(Meter meter, MeterLink link, Pq100Framing login)
        {
            this.meter = meter;
            this.link = link;
            this.login = login;
        }

        /// <summary>
        /// Starts a download, or answers "0", "1" or "2" during one.
        /// </summary>
        public bool Answer(byte[] burst)
        {
            string text = Encoding.ASCII.GetString(burst);
            if (frames != null && (text == "0" || text == "1" || text == "2"))
            {
                if (text == "1")
                {
                    next--;
                }
                if (text == "2")
                {
                    frames = null;
                }
                else if (next == frames.Count)
                {
                    frames = null;
                    link.Write("\r\n");
                }
                else
                {
                    link.Write(frames[next++]);
                }
                return true;
            }
            string command = text.StartsWith(meter.Serial) ? text.Substring(meter.Serial.Length) : "";
            bool all = command.StartsWith("Q1") && command.Length == 3;
            if (!login.LoggedIn || !(all || (command.StartsWith("R_") && command.Length == 49)))
            {
                return false;
            }
            byte[] data = meter.Recorded(command, all);
            if (data == null)
            {
                return false;
            }
            Start(data);
            return true;
        }

        private void Start(byte[] data)
        {
            string configuration = meter.Configuration;
            int kept = configuration.Length + EmptyRegister.Length + data.Length;
            List<byte> head = new List<byte>(Encoding.ASCII.GetBytes("1" + kept.ToString("X8") + "\r\n" + configuration));
            List<byte> registers = new List<byte>();
            registers.Add(StartFlag);
            registers.AddRange(Encoding.ASCII.GetBytes(EmptyRegister));
            frames = new List<byte[]>();
            AddFrames(head);
            AddFrames(registers);
            if (data.Length > 0)
            {
                List<byte> values = new List<byte>();
                values.Add(StartFlag);
                values.AddRange(data);
                AddFrames(values);
            }
            next = 1;
            link.Write(frames[0]);
        }

        /// <summary>
        /// Frames the bytes in blocks, the last one filled up with zeros.
        /// </summary>
        private void AddFrames(List<byte> bytes)
        {
            for (int at = 0; at < bytes.Count; at += BlockSize)
            {
                byte[] frame = new byte[BlockSize + 4];
                int index = frames.Count & 0xFFFF;
                frame[0] = (byte)(index >> 8);
                frame[1] = (byte)index;
                bytes.CopyTo(at, frame, 2, Math.Min(BlockSize, bytes.Count - at));
                int sum = 0;
                for (int i = 0; i < BlockSize + 2; i++)
                {
                    sum += frame[i];
                }
                frame[BlockSize + 2] = (byte)(sum >> 8);
                frame[BlockSize + 3] = (byte)sum;
                frames.Add(frame);
            }
        }
    }
}
