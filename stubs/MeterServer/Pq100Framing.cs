// Stand-in for a power-quality meter reached over TCP: the PQ100 framing. Each command is the
// serial number followed by ASCII text; the meter answers '1' and the reply, or '0' when it
// refuses. Login ("Login", "Password:", "Logged in") comes first, "a0" logs out.
using System;
using System.Text;

namespace MeterServer
{
    /// <summary>
    /// Login dialogue and PQ100 commands on one link.
    /// </summary>
    public class Pq100Framing : IFraming
    {
        private enum LoginState { None, User, Password, LoggedIn }

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private Meter meter;
        private MeterLink link;
        private LoginState login = LoginState.None;

        /// <summary>
        /// The framing for one link to the meter.
        /// </summary>
        public Pq100Framing(Meter meter, MeterLink link)
        {
            this.meter = meter;
            this.link = link;
        }

        /// <summary>
        /// True once the login dialogue has succeeded on this link; the other framings on the
        /// link answer only then, and a hang-up or reboot clears it.
        /// </summary>
        public bool LoggedIn
        {
            get { return login == LoginState.LoggedIn; }
            set { login = value ? LoginState.LoggedIn : LoginState.None; }
        }

        /// <summary>
        /// Answers a login line or a command prefixed with the meter's serial; anything else is
        /// not for this meter in this framing.
        /// </summary>
        public bool Answer(byte[] burst)
        {
            string text = Latin1.GetString(burst);
            if (login == LoginState.User || login == LoginState.Password)
            {
                string expected = login == LoginState.User ? meter.User : meter.Password;
                bool right = text.TrimEnd('\r', '\n') == expected;
                login = right ? login + 1 : LoginState.None;
                link.Write(right ? (login == LoginState.Password ? "Password: " : "Logged in\r\n") : "Login incorrect\r\n");
                return true;
            }
            if (!text.StartsWith(meter.Serial))
            {
                return false;
            }
            string command = text.Substring(meter.Serial.Length);
            if (command.TrimEnd('\r', '\n').Length == 0)
            {
                login = LoginState.User;
                link.Write("\r\nLogin: ");
            }
            else if (command.StartsWith("a0"))
            {
                login = LoginState.None;
            }
            else if (login != LoginState.LoggedIn)
            {
                link.Write("0");
            }
            else
            {
                Command(command);
            }
            return true;
        }

        private void Command(string command)
        {
            string code = command.Length < 2 ? command : command.Substring(0, 2);
            string args = command.Substring(code.Length);
            DateTime time;
            switch (code)
            {
                case "J0":
                    Reply(meter.RealTime());
                    break;
                case "E0":
                    Reply(Encoding.ASCII.GetBytes(meter.Configuration));
                    break;
                case "D0":
                    link.Write(meter.SetConfiguration(args) ? "1" : "0");
                    break;
                case "LG":
                    bool clock = Meter.ParseTime(args, out time);
                    if (clock)
                    {
                        meter.SetClock(time);
                    }
                    link.Write(clock ? "1" : "0");
                    break;
                case "G0":
                    meter.EraseAll();
                    link.Write("1");
                    break;
                case "KG":
                    bool erase = Meter.ParseTime(args, out time);
                    if (erase)
                    {
                        meter.EraseEvents(time);
                    }
                    link.Write(erase ? "1" : "0");
                    break;
                case "l0":
                    Reply(meter.VersionBytes());
                    break;
                case "B0":
                    link.Write("Rebooting system...\r\n");
                    login = LoginState.None;
                    break;
                case "k0":
                    link.Write("Counter value: " + meter.Upload(false, Latin1.GetBytes(args)) + "\r\n");
                    break;
                case "n0":
                    link.Write(meter.Upload(true, Latin1.GetBytes(args)) > 0 ? "1" : "0");
                    break;
                case "m0":
                    link.Write(meter.Upgrade(false) ? "Upgrading AVR...\r\nRestarting DSP...\r\n" : "No AVR image\r\n");
                    break;
                case "q0":
                    link.Write(meter.Upgrade(true) ? "Upgrading DSP...\r\n>" : "No DSP image\r\n");
                    break;
                case "I_":
                case "F1":
                    Download(code, args);
                    break;
                default:
                    if (command == "?3F00")
                    {
                        Reply(meter.LicenceBlocks());
                    }
                    else if (command == "?1C")
                    {
                        Reply(meter.ResetEnergy());
                    }
                    else
                    {
                        // Waveforms, harmonics and the test waveform; licence writes ("?9G") are
                        // refused, as is any command not known here.
                        Reply(meter.Measurement(command));
                    }
                    break;
            }
        }

        /// <summary>
        /// "I_" + type + from + to, or "F1" + type for all data: '1', the length in 8 hex
        /// digits, CR LF, then the data recorded in the range.
        /// </summary>
        private void Download(string code, string args)
        {
            byte[] data = args.Length == (code == "F1" ? 1 : 47) ? meter.Recorded(args, code == "F1") : null;
            if (data == null)
            {
                link.Write("0");
                return;
            }
            link.Write("1" + data.Length.ToString("X8") + "\r\n");
            link.Write(data);
        }

        /// <summary>
        /// '1' and the data, or '0' when there is none.
        /// </summary>
        private void Reply(byte[] data)
        {
            if (data == null)
            {
                link.Write("0");
                return;
            }
            byte[] b = new byte[data.Length + 1];
            b[0] = (byte)'1';
            Array.Copy(data, 0, b, 1, data.Length);
            link.Write(b);
        }
    }
}
