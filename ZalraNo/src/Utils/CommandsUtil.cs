using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Net;
using System.Windows.Forms;
using System.Data;
using System.Diagnostics;

namespace ZalraNo.Utils
{
    internal class ChannelArgsComparer : System.Collections.Generic.Comparer<string>
    {
        private bool flickerHarmonicsReplyMode;

        /// <summary>
        /// For flicker and harmonics channels command, the reply gets its results confustingly
        /// Reply results should follow the format.
        /// For example,  measurements: V1:8,I3:6 -> replies V1:8, I3:6.
        ///     measurements: I1:18, V1:10 -> replies V1:10, I1:18.
        ///     measurements: V3:17, I3:19, V1:29, I1:27  --> replies V1:29, I1:27, V3:17, I3:19.
        /// </summary>
        /// <param name="flickerHarmonicsReplyMode">
        /// it can be false if the method is used for the sorting of arguments
        /// by the logger command.
        /// </param>
        public ChannelArgsComparer(bool flickerHarmonicsReplyMode)
        {
            this.flickerHarmonicsReplyMode = flickerHarmonicsReplyMode;
        }

        public ChannelArgsComparer()
        {
        }

        /// <summary>
        /// Each string is read by its first two characters only, so both must be at least two
        /// characters long or indexing throws.
        /// </summary>
        public override int Compare(string x, string y)
        {
            // In reply mode the first letter sorts descending, so V comes before I, and the digit
            // sorts ascending within a letter. For example, I3 V3 V1 I1 sorts to V1 V3 I1 I3.
            if (flickerHarmonicsReplyMode)
                {
                if (x[0] == y[0])
                {
                    return x[1].CompareTo(y[1]);
                }
                return (y[0]).CompareTo(x[0]);
            }
            else
            {
                // In the other mode the digit sorts first and the letter second, descending, e.g.
                // I1 V1 I3 V3 sorts to V1 I1 V3 I3.
                if (x[1] == y[1])
                {
                    // This achieves the log channel setting order used by the Calrevel Viewer,
                    // which sets log channels in a very confusing order.
                    return (y[0]).CompareTo(x[0]);
                }
                return x[1].CompareTo(y[1]);
            }
        }
    }

    /// <summary>
    /// Class CommandsUtil contains static functions which calculate command bytes and extract information from these bytes
    /// </summary>
    public static class CommandsUtil
    {
        private static int[] supportedBaudRates = new int[] { 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 28800, 38400, 57600,
                                                      115200, 230400, 460800, 921600 };


        /// <summary>
        /// Gives four characters, one per channel number 1 to 4: '1' for voltage only, '2' for
        /// current only, '3' for both and '0' for neither. For example, {"U1","I1","I3"} gives
        /// "3020". Unknown names are ignored, and a null array throws.
        /// </summary>
        public static string GetChannelArgumentString(string[] includedChannels)
        {
            string result = "0000";
            bool[] voltage = new bool[4];
            bool[] current = new bool[4];
            foreach (string s in includedChannels)
            {
                switch (s)
                {
                    case "U1":
                        voltage[0] = true;
                        break;

                    case "U2":
                        voltage[1] = true;
                        break;

                    case "U3":
                        voltage[2] = true;
                        break;

                    case "U4":
                        voltage[3] = true;
                        break;

                    case "I1":
                        current[0] = true;
                        break;

                    case "I2":
                        current[1] = true;
                        break;

                    case "I3":
                        current[2] = true;
                        break;

                    case "I4":
                        current[3] = true;
                        break;
                }
            }
            char[] codes = new char[]{'0','0','0','0'};
            for (int i = 0; i < 4; i++)
            {
                if (voltage[i] && current[i])
                {
                    codes[i] = '3';
                }
                else if (voltage[i])
                {
                    codes[i] = '1';
                }
                else if (current[i])
                {
                    codes[i] = '2';
                }
            }
            result = new string(codes);
            return result;
        }

        /// <summary>
        /// Uses the parameterless comparer, so the sort is in the non-reply order. The list passed
        /// in is sorted in place.
        /// </summary>
        public static string[] SortChannelArguments(List<string> channels)
        {
            ChannelArgsComparer comparer = new ChannelArgsComparer();
            channels.Sort(comparer);
            return channels.ToArray();
        }

        /// <summary>
        /// Each rate maps to a 4-byte code: a signed first byte, then a 16-bit value high byte
        /// first, then a zero. UartToBaudRate depends on every entry in supportedBaudRates having a
        /// case here.
        /// </summary>
        public static byte[] BaudRateToUart(int baudRate)
        {
            byte[] result = new byte[ 4 ];
            switch (baudRate)
            {
                case 300:
                    SetUart(result, 4, 416);
                    break;

                case 600:
                    SetUart(result, 2, 832);
                    break;

                case 1200:
                    SetUart(result, 1, 832);
                    break;

                case 2400:
                    SetUart(result, 0, 832);
                    break;

                case 4800:
                    SetUart(result, 3, 51);
                    break;

                case 9600:
                    SetUart(result, 4, 12);
                    break;

                case 14400:
                    SetUart(result, 0, 138);
                    break;

                case 19200:
                    // A negative first value is stored as its two's complement byte, e.g. -2
                    // becomes 0xFE.
                    SetUart(result, -2, 413);
                    break;

                case 28800:
                    SetUart(result, -1, 137);
                    break;

                case 38400:
                    SetUart(result, -3, 409);
                    break;

                case 57600:
                    SetUart(result, -3, 270);
                    break;

                case 115200:
                    SetUart(result, -3, 131);
                    break;

                case 230400:
                    SetUart(result, -3, 61);
                    break;

                case 460800:
                    SetUart(result, -3, 27);
                    break;

                case 921600:
                    SetUart(result, -4, 19);
                    break;

                default:
                    throw new Exception("Baud rate " + baudRate.ToString() + " is not supported");
            }
            return result;
        }

        private static void SetUart(byte[] uart, int first, int next)
        {
            uart[0] = (byte)first;
            uart[1] = (byte)((next >> 8) & 0xff);
            uart[2] = (byte)(next & 0xff);
            uart[3] = 0;
        }

        public static int UartToBaudRate(byte[] uart)
        {
            // All four bytes zero means no rate is set. It returns -1, the same as an
            // unmatched code.
            if (uart[0] == 0 && uart[1] == 0 && uart[2] == 0 && uart[3] == 0)
            {
                //Set post uart to none
                return -1;
            }
            // The reverse lookup encodes each supported rate and compares, so this always
            // agrees with BaudRateToUart.
            foreach (int baudRate in supportedBaudRates)
            {
                if (AreTheyEqual(BaudRateToUart(baudRate), uart))
                {
                    return baudRate;
                }
            }
            return -1;  //Not supported MPQ will adjust to proper communication baud rate automatically
        }

        public static bool AreTheyEqual(byte[] b1, byte[] b2)
        {
            if (b1.Length != b2.Length)
            {
                return false;
            }
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The 16 strings fill a 177-byte block at fixed offsets. A null entry leaves its bytes
        /// zero, and entries 12 and 14 are never read. Entries 6, 11, 13 and 15 are written only
        /// when admin is true.
        /// </summary>
        public static byte[] GetSystemInfoBytes(string[] sysInfoStrings, bool admin)
        {
            byte[] result = new byte[177];
            //First convert all input system information to byte format
            if (sysInfoStrings.Length != 16)
            {
                throw new Exception("Number of input strings must be 12");
            }
            AddIP(sysInfoStrings[0], result, 0);
            AddIP(sysInfoStrings[1], result, 4);
            AddIP(sysInfoStrings[2], result, 8);
            if (sysInfoStrings[3] != null)
            {
                // The port number is stored as 16 bits, high byte first, e.g. "502" gives 0x01
                // 0xF6. Values above 65535 lose their upper bits.
                int port = int.Parse(sysInfoStrings[3]);
                result[12] = (byte)((port >> 8) & 0xff);
                result[13] = (byte)(port & 0xff);
            }
            AddIP(sysInfoStrings[4], result, 14);
            if (sysInfoStrings[5] != null)
            {
                int remotePort = int.Parse(sysInfoStrings[5]);
                result[18] = (byte)((remotePort >> 8) & 0xff);
                result[19] = (byte)(remotePort & 0xff);
            }
            if (admin && sysInfoStrings[6] != null)
            {
                // The MAC is read as 12 hex digits and stored as six bytes, most significant
                // first, e.g. "0011223344AA" gives 00 11 22 33 44 AA.
                long mac = long.Parse(sysInfoStrings[6], System.Globalization.NumberStyles.HexNumber);
                result[20] = (byte)((mac >> 40) & 0xff);
                result[21] = (byte)((mac >> 32) & 0xff);
                result[22] = (byte)((mac >> 24) & 0xff);
                result[23] = (byte)((mac >> 16) & 0xff);
                result[24] = (byte)((mac >> 8) & 0xff);
                result[25] = (byte)(mac & 0xff);
            }
            AddUart(sysInfoStrings[7], result, 26);
            AddUart(sysInfoStrings[8], result, 30);
            AddUart(sysInfoStrings[9], result, 34);
            AddUart(sysInfoStrings[10], result, 38);
            if (admin)
            {
                // The string at 42 can take at most 123 bytes before it reaches offset 165.
                // The one at 165 can take at most 11 bytes, because byte 176 comes next. A
                // longer string overwrites the next field or throws.
                AddString(sysInfoStrings[11], result, 42);
            }
            if (admin)
            {
                AddString(sysInfoStrings[13], result, 165);
            }
            if (admin)
            {
                AddByte(sysInfoStrings[15], result, 176);
            }
            return result;
        }

        private static void AddByte(string byteString, byte[] result, int index)
        {
            if (byteString != null)
            {
                byte b = byte.Parse(byteString, System.Globalization.NumberStyles.HexNumber);
                result[index] = b; 
            }
        }

        private static void AddString(string s, byte[] result, int index)
        {
            if (s != null)
            {
                // The length copied is the character count, which equals the ASCII byte count.
                Array.Copy(Encoding.ASCII.GetBytes(s), 0, result, index, s.Length);
            }
        }

        private static void AddUart(string baudRateString, byte[] buffer, int index)
        {
            if (baudRateString != null)
            {
                int baudRate = int.Parse(baudRateString);
                byte[] uart = BaudRateToUart(baudRate);
                Array.Copy(uart, 0, buffer, index, 4);
            }
        }

        private static void AddInt(string intString, byte[] result, int index)
        {
            if (intString != null)
            {
                int n = int.Parse(intString);
                result[index] = (byte)((n >> 24) & 0xff);
                result[index + 1] = (byte)((n >> 16) & 0xff);
                result[index + 2] = (byte)((n >> 8) & 0xff);
                result[index + 3] = (byte)(n & 0xff);
            }
        }

        private static void AddIP(string ipString, byte[] buffer, int index)
        {
            if (ipString != null)
            {
                // Parsing first rejects malformed text. The four parts are then taken from
                // the dotted string itself, so a form that parses but has fewer than four
                // parts throws at the split.
                IPAddress.Parse(ipString);
                for (int i = 0; i < 4; i++)
                {
                    string part = ipString.Split('.')[i];
                    buffer[index + i] = (byte)int.Parse(part);
                }
            }
        }

        /// <summary>
        /// Evaluates a pInfoIdentifier byte and gets the number indicating command type
        /// </summary>
        /// <param name="pInfoIdentifier">pInfoIdentifier byte in package information identifier</param>
        /// <returns>value 0-7 indicating type of command</returns>
        ///      card information -  0
        ///      set configuration - 1
        ///      read configuration - 2
        ///      read data - 3
        ///      read status - 4
        ///      erase data - 5
        ///      reply - 6
        public static byte GetType(byte pInfoIdentifier)
        {
            // The low 3 bits hold the command type, 0 to 7.
            return pInfoIdentifier &= 7;
        }

        /// <summary>
        /// Evaluates a p info identifier byte and gets information about acknowledgements
        /// </summary>
        /// <param name="pInfoIdentifier">p info identifier</param>
        /// <returns>true if ack mode is on</returns>
        public static Boolean GetIsAckOn(byte pInfoIdentifier)
        {
            // Bit 3 (value 8) is the acknowledgement flag.
            return (pInfoIdentifier &= 8) > 0;
        }

        /// <summary>
        /// Evaluates a pInfoIdentifier byte and gets the no of packets transmitted between acknowledgments
        /// </summary>
        /// <param name="pInfoIdentifier">pInfoIdentifier</param>
        /// <returns>no of packets transmitted between ack</returns>
        public static int GetNoOfPacketsBetweenAcks(byte pInfoIdentifier)
        {
            // The top 4 bits hold the packet code. Only 0x30, meaning 1, and 0x60, meaning 8, are
            // accepted, matching NoOfPacketsBetweenAcksToByte.
            byte b = pInfoIdentifier &= 240;
            switch (b)
            {
                case 48:
                    return 1;

                case 96:
                    return 8;

                default:
                    throw new Exception("Packet length code " + b.ToString("X2") + " not recognized");
            }
        }

        /// <summary>
        /// commandType must fit in the low 3 bits. Higher bits would run into the ack flag or the
        /// packet code. For example, type 3 with ack and 8 packets gives 3|8|0x60 = 0x6B.
        /// </summary>
        public static byte MakeIdentifierPacketInfo(byte commandType, bool ackCode, int noOfPacketsBetweenAcks)
        {
            byte it = commandType;
            if (ackCode)
            {
                it |= 8;
            }
            byte noOfPackets = NoOfPacketsBetweenAcksToByte(noOfPacketsBetweenAcks);
            it |= noOfPackets;
            return it;
        }

        /// <summary>
        /// Converts number of packets between acks to byte code
        /// </summary>
        /// <param name="noOfPackets">given number of packets</param>
        /// <returns>byte code understood by meter</returns>
        private static Byte NoOfPacketsBetweenAcksToByte(int noOfPackets)
        {
            switch (noOfPackets)
            {
                case 1:
                    return 16 | 32;

                case 8:
                    return 32 | 64;

                default:
                    throw new Exception(noOfPackets.ToString() + " not implemented");
            }
        }

        /// <summary>
        /// Gets a flag indicating that the compare version is higher than or equal to the reference version
        /// </summary>
        /// <param name="compare">compared version</param>
        /// <param name="reference">reference version</param>
        /// <returns>returns true if compare version is higher than or equal to the reference version</returns>
        public static bool IsVersionHigherOrEqualTo(int[] compare, int[] reference)
        {
            // Compares the four parts from most to least significant. Equal versions return true,
            // e.g. {1,2,0,5} against {1,2,0,5}.
            if (compare.Length != 4 || reference.Length != 4)
            {
                throw new Exception("Each version number array should consist of 4 integers");
            }
            {
                if (compare[0] > reference[0])
                {
                    return true;
                }
                else if (compare[0] == reference[0])
                {
                    if (compare[1] > reference[1])
                    {
                        return true;
                    }
                    else if (compare[1] == reference[1])
                    {
                        if (compare[2] > reference[2])
                        {
                            return true;
                        }
                        else if (compare[2] == reference[2])
                        {
                            if (compare[3] >= reference[3])
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public static void OpenFileDefaultApp(string filename)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = filename;
                info.WindowStyle = ProcessWindowStyle.Normal;
                info.UseShellExecute = true;
                info.Verb = "open";
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // Mono's shell execute starts no viewer for a document; xdg-open opens it in
                    // the desktop's default app.
                    info.FileName = "xdg-open";
                    info.Arguments = "\"" + filename + "\"";
                }
                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo = info;
                    // Start returns false when a running viewer takes the file, leaving no process
                    // to wait for. Otherwise waits at most 10 seconds. A viewer that stays open does
                    // not block longer, and no error is raised when the wait times out.
                    if (p.Start())
                    {
                        p.WaitForExit(10000);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to open file " + filename, ex);
            }
        }
    }
}
