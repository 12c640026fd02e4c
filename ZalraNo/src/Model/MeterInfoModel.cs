namespace ZalraNo.Model
{
    /// <summary>
    /// A meter as a caller describes it to the link classes: its serial, how it is reached (TCP,
    /// serial port or modem) and which framing it speaks.
    /// </summary>
    public class MeterInfoModel
    {
        /// <summary>
        /// The framings a meter speaks: DEFAULT is the PQ100 ASCII framing, SC the packet framing.
        /// </summary>
        public enum ProtocolType { DEFAULT, SC }

        private string serialNumber = "";
        private string connType = "";
        private ProtocolType protocol = ProtocolType.DEFAULT;
        private bool isSSR = false;
        private string ipAddress = "";
        private string ipPort = "";
        private string comPort = "";
        private string speed = "";
        private string phoneNumber = "";

        /// <summary>
        /// The meter's serial number, ten characters, sent in front of every command.
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        /// <summary>
        /// How the meter is reached: "TCP_SOCKET", "ETHERNET", "GPRS", "SERIAL" or "MODEM".
        /// </summary>
        public string ConnType
        {
            get { return connType; }
            set { connType = value; }
        }

        /// <summary>
        /// The framing the meter speaks.
        /// </summary>
        public ProtocolType Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        /// <summary>
        /// True for an SSR unit, which takes 2048-byte SC packets.
        /// </summary>
        public bool IsSSR
        {
            get { return isSSR; }
            set { isSSR = value; }
        }

        /// <summary>
        /// Host name or IP address of a meter reached over TCP.
        /// </summary>
        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        /// <summary>
        /// TCP port of the meter, as text.
        /// </summary>
        public string IpPort
        {
            get { return ipPort; }
            set { ipPort = value; }
        }

        /// <summary>
        /// Number of the serial port ("COM" is put in front of it).
        /// </summary>
        public string ComPort
        {
            get { return comPort; }
            set { comPort = value; }
        }

        /// <summary>
        /// Baud rate of the serial port, as text.
        /// </summary>
        public string Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        /// <summary>
        /// Number a modem dials to reach the meter.
        /// </summary>
        public string PhoneNumber
        {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }
    }
}
