using System;
using System.Net;

namespace ZalraNo.Model
{
    /// <summary>
    /// IP, subnet, gateway, port, MAC address, baud rates and meter control version etc for a meter. 
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Ip address of the meter
        /// </summary>
        public IPAddress IP
        {
            get { return this._iP; }
            set { this._iP = value; }
        }

        /// <summary>
        /// Subnet of the meter. 
        /// </summary>
        public IPAddress Subnet
        {
            get { return this._subnet; }
            set { this._subnet = value; }
        }

        /// <summary>
        /// Gateway of the meter. 
        /// </summary>
        public IPAddress Gateway
        {
            get { return this._gateway; }
            set { this._gateway = value; }
        }

        /// <summary>
        /// Port of the meter.
        /// </summary>
        public int Port
        {
            get { return this._port; }
            set { this._port = value; }
        }

        /// <summary>
        /// RemoteIP of the meter
        /// </summary>
        public IPAddress RemoteIP
        {
            get { return this._remoteIP; }
            set { this._remoteIP = value; }
        }

        /// <summary>
        /// RemotePort of the meter
        /// </summary>
        public int RemotePort
        {
            get { return this._remotePort; }
            set { this._remotePort = value; }
        }

        private ulong _mACAddress;
        /// <summary>
        /// Meter's Media Access Control address
        /// </summary>
        public ulong MACAddress
        {
            get { return this._mACAddress; }
            set { this._mACAddress = value; }
        }

        /// <summary>
        /// String representation of meter's Media Access Control address
        /// </summary>
        public string DisplayMACAddress
        {
            // "X12" pads to 12 hex digits, which is 48 bits, and keeps leading zeros. For example,
            // 0xA1B2C3 becomes 000000A1B2C3. Bits above 48 would give a longer string.
            get { return this._mACAddress.ToString("X12"); }
        }

        /// <summary>
        /// Meter's comport baudrate
        /// </summary>
        public int ComBaudRate
        {
            get { return this._comBaudRate; }
            set { this._comBaudRate = value; }
        }

        /// <summary>
        /// Meter's CL baudrate
        /// </summary>
        public int CLBaudRate
        {
            get { return this._clBaudRate; }
            set { this._clBaudRate = value; }
        }

        /// <summary>
        /// Meter's RS485 baudrate
        /// </summary>
        public int RS485BaudRate
        {
            get { return this._rS485BaudRate; }
            set { this._rS485BaudRate = value; }
        }

        /// <summary>
        /// Meter's USB baudrate
        /// </summary>
        public int USBBaudRate
        {
            get { return this._uSBBaudRate; }
            set { this._uSBBaudRate = value; }
        }

        /// <summary>
        /// Meter's model name
        /// </summary>
        public string ModelName
        {
            get { return this._modelName; }
            set { this._modelName = value; }
        }

        /// <summary>
        /// Meter's AVR version
        /// </summary>
        public string AvrVersion
        {
            get { return this._avrVersion; }
            set { this._avrVersion = value; }
        }

        /// <summary>
        /// Meter's serial number
        /// </summary>
        public string SerialNumber
        {
            get { return this._serialNumber; }
            set { this._serialNumber = value; }
        }

        /// <summary>
        /// Values are IP (not set = 0xFFFFFFFF) MSb..LSb, subnet, gateway, port (not set = 0xFFFF) MSb..LSb, remote IP, remote port, MAC address (48 bits) MSb..LSb
        /// </summary>
        private IPAddress _iP = System.Net.IPAddress.None;
        private IPAddress _subnet = System.Net.IPAddress.None;
        private IPAddress _gateway = System.Net.IPAddress.None;
        /// <summary>
        /// -1 means the port was not set. No real port can have that value.
        /// </summary>
        private int _port = -1;
        private IPAddress _remoteIP = System.Net.IPAddress.None;
        private int _remotePort = -1;

        //4 bits = 0
        //2 bits = COM speed
        //2 bits = CL speed
        //2 bits = RS485 speed
        //2 bits = USB speed
        private int _comBaudRate = -1;
        /// <summary>
        /// -1 means not set for every baud rate field.
        /// </summary>
        private int _clBaudRate = -1;
        private int _rS485BaudRate = -1;
        private int _uSBBaudRate = -1;

        //Model [32 chars]
        private string _modelName = String.Empty;

        //AVR version full string
        private string _avrVersion = String.Empty;

        //Serial number full string
        private string _serialNumber = String.Empty;

        /// <summary>
        /// Meter's reset status
        /// </summary>
        private byte resetStatus;
        
        /// <summary>
        /// Meter's FPGA version
        /// </summary>
        private byte fPGA;

        /// <summary>
        /// Meter's reset status
        /// </summary>
        public byte ResetStatus
        {
            get { return this.resetStatus; }
            set { this.resetStatus = value; }
        }

        /// <summary>
        /// Meter's FPGA version
        /// </summary>
        public byte FPGA
        {
            get { return this.fPGA; }
            set { this.fPGA = value; }
        }

        public override string ToString()
        {
            string desc = "";
            desc += "MAC " + DisplayMACAddress + Environment.NewLine;
            // These ToString calls throw if an address property has been set to null.
            desc += "IP " + IP.ToString() + Environment.NewLine;
            desc += "Port " + Port.ToString() + Environment.NewLine;
            desc += "Gateway " + Gateway.ToString() + Environment.NewLine;
            desc += "Subnet " + Subnet.ToString() + Environment.NewLine;
            desc += "Remote IP " + RemoteIP.ToString() + Environment.NewLine;
            desc += "Remote port " + RemotePort.ToString() + Environment.NewLine;
            desc += "COM baud " + ComBaudRate.ToString() + Environment.NewLine;
            desc += "CL baud " + CLBaudRate.ToString() + Environment.NewLine;
            desc += "RS485 baud " + RS485BaudRate.ToString() + Environment.NewLine;
            desc += "USB baud " + USBBaudRate.ToString() + Environment.NewLine;
            desc += "Model " + ModelName + Environment.NewLine;
            desc += "AVR " + AvrVersion + Environment.NewLine;
            desc += "Serial " + SerialNumber + Environment.NewLine;
            // "X2" prints a byte as two hex digits. For example, 5 prints as 05.
            desc += "Reset status " + ResetStatus.ToString("X2") + Environment.NewLine;
            desc += "FPGA " + fPGA.ToString("X2");
            return desc;
        }
    }

}
