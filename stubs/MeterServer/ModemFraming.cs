// Stand-in for the dial-up modem between a serial port and a meter: answers the Hayes
// commands the link classes send ("ATDT" + number + CR to dial, "+++" to leave the data mode,
// "ATH" to hang up); a hang-up ends the meter's login on the link.
using System.Text;

namespace MeterServer
{
    /// <summary>
    /// The modem's answers on one link.
    /// </summary>
    public class ModemFraming : IFraming
    {
        private MeterLink link;
        private Pq100Framing login;

        /// <summary>
        /// The modem on one link, hanging up the login held by the given PQ100 framing.
        /// </summary>
        public ModemFraming(MeterLink link, Pq100Framing login)
        {
            this.link = link;
            this.login = login;
        }

        /// <summary>
        /// Answers "+++", "ATH" and "ATDT" + number; anything else goes through to the meter.
        /// </summary>
        public bool Answer(byte[] burst)
        {
            string text = Encoding.ASCII.GetString(burst).TrimEnd('\r', '\n');
            if (text == "+++" || text == "ATH")
            {
                if (text == "ATH")
                {
                    login.LoggedIn = false;
                }
                link.Write("\r\nOK\r\n");
                return true;
            }
            if (text.StartsWith("ATDT"))
            {
                link.Write(text.Length > 4 ? "\r\nCONNECT\r\n" : "\r\nNO CARRIER\r\n");
                return true;
            }
            return false;
        }
    }
}
