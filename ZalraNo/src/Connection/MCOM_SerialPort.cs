using System;
using System.IO.Ports;
using System.Threading;
using ZalraNo.Model;
using ZalraNo.Parsing;

namespace ZalraNo.Connection
{
    /// <summary>
    /// Serial port link to a meter, straight or through a dial-up modem (ConnType "MODEM"): the
    /// port "COM" + ComPort at the meter's Speed (57600 baud when it is not a number), 8 data
    /// bits, no parity, one stop bit.
    /// </summary>
    public class MCOM_SerialPort : MCOM_Default_Class, IMCOM_PortWrapperInterface, IDisposable
    {
        private SerialPort port;
        private MeterInfoModel mim;

        /// <summary>
        /// Progress of <see cref="Download"/>.
        /// </summary>
        public event PercentEventHandler DownloadedPercent;

        /// <summary>
        /// The open port.
        /// </summary>
        public SerialPort SerialPort
        {
            get { return port; }
        }

        /// <summary>
        /// Opens the port of the meter; a modem dials the meter's PhoneNumber and must answer
        /// "CONNECT" within a minute.
        /// </summary>
        public COMEventArgs Connect(MeterInfoModel meterInfoModel)
        {
            COMEventArgs connectResp = new COMEventArgs();
            int baudRate;
            if (!Int32.TryParse(meterInfoModel.Speed, out baudRate))
            {
                baudRate = 57600;
            }
            try
            {
                port = new SerialPort("COM" + meterInfoModel.ComPort, baudRate, Parity.None, 8, StopBits.One);
                port.ReadTimeout = 3000;
                port.WriteTimeout = 3000;
                port.RtsEnable = true;
                port.DtrEnable = true;
                port.Open();
                if (meterInfoModel.ConnType == "MODEM")
                {
                    WriteData("ATDT" + meterInfoModel.PhoneNumber + "\r");
                    ReadStringToStopCharacter("CONNECT", 60000);
                }
                this.connection = port;
                this.mim = meterInfoModel;
                connectResp.Success = true;
                connectResp.Message = AppTextsCalrevel.CONNECTED + ": " + port.PortName;
            }
            catch (Exception e)
            {
                try
                {
                    port.Close();
                }
                catch
                {
                    // Nothing to do
                }
                connectResp.Message = e.Message;
                connectResp.Exception = e;
            }
            return connectResp;
        }

        /// <summary>
        /// Closes the port, hanging up a modem first.
        /// </summary>
        public bool Close(MeterInfoModel meterInfoModel)
        {
            if (port == null)
            {
                throw new CalrevelConnectionException("Could not close connection, no serial port exists.");
            }
            try
            {
                if (meterInfoModel.ConnType == "MODEM" && port.IsOpen)
                {
                    // "+++" brings the modem back to its commands only after a guard time of
                    // silence on both sides; the reads wait for it.
                    Thread.Sleep(1000);
                    WriteData("+++");
                    ReadDataBytes(100, 1000);
                    WriteData("ATH\r");
                    ReadDataBytes(100, 1000);
                }
                port.Close();
            }
            catch (Exception e)
            {
                throw new CalrevelConnectionException("Failed to close serial port", e);
            }
            return true;
        }

        /// <summary>
        /// Reads totalNoOfBytes of a download, waiting firstWaitTime for the first bytes and
        /// waitTime for each later ones, raising DownloadedPercent; fewer bytes when the line
        /// goes quiet.
        /// </summary>
        public byte[] Download(int totalNoOfBytes, int firstWaitTime, int waitTime)
        {
            byte[] data = new byte[totalNoOfBytes];
            int read = 0;
            port.ReadTimeout = firstWaitTime;
            try
            {
                while (read < totalNoOfBytes)
                {
                    read += port.Read(data, read, Math.Min(1024, totalNoOfBytes - read));
                    port.ReadTimeout = waitTime;
                    if (DownloadedPercent != null)
                    {
                        DownloadedPercent(this, new PercentEventArgs(read * 100.0 / totalNoOfBytes, mim.SerialNumber));
                    }
                }
            }
            catch (TimeoutException)
            {
            }
            Array.Resize(ref data, read);
            return data;
        }

        /// <summary>
        /// Reads noOfBytes straight from the port, each read waiting up to timeout; fewer bytes
        /// (none at all) when the line goes quiet.
        /// </summary>
        public byte[] ReadSimple(int noOfBytes, int timeout)
        {
            byte[] data = new byte[noOfBytes];
            int read = 0;
            port.ReadTimeout = timeout;
            try
            {
                while (read < noOfBytes)
                {
                    read += port.Read(data, read, noOfBytes - read);
                }
            }
            catch (TimeoutException)
            {
            }
            Array.Resize(ref data, read);
            return data;
        }

        /// <summary>
        /// Reads up to noOfCharacters of text, one character per byte.
        /// </summary>
        public override string ReadDataString(int waitTime, int noOfCharacters)
        {
            return Parser.GetEncoding().GetString(ReadDataBytes(noOfCharacters, waitTime));
        }

        /// <summary>
        /// Reads up to nrOfBytes: waits up to waitTime for them to start and stops when the line
        /// is quiet for waitTime; bytesRead is the returned length.
        /// </summary>
        public override byte[] ReadDataBytes(int nrOfBytes, int waitTime, out int bytesRead)
        {
            try
            {
                byte[] data = ReadSimple(nrOfBytes, waitTime);
                bytesRead = data.Length;
                return data;
            }
            catch (Exception e)
            {
                throw new CalrevelConnectionException(String.Format("Failed to read {0} bytes with wait time {1}", nrOfBytes, waitTime), e);
            }
        }

        /// <summary>
        /// Reads up to nrOfBytes.
        /// </summary>
        public override byte[] ReadDataBytes(int nrOfBytes, int waitTime)
        {
            int bytesRead;
            return ReadDataBytes(nrOfBytes, waitTime, out bytesRead);
        }

        /// <summary>
        /// Reads until endCharacter arrives and returns what came before it; throws when it does
        /// not arrive within waitTime.
        /// </summary>
        public override string ReadStringToStopCharacter(string endCharacter, int waitTime)
        {
            try
            {
                port.ReadTimeout = waitTime;
                return port.ReadTo(endCharacter);
            }
            catch (Exception e)
            {
                throw new CalrevelConnectionException("\"" + endCharacter + "\" not read within " + waitTime + " ms", e);
            }
        }

        /// <summary>
        /// Writes an ASCII command, one byte per character.
        /// </summary>
        public override void WriteData(string data)
        {
            try
            {
                WriteData(Parser.GetEncoding().GetBytes(data));
            }
            catch (Exception e)
            {
                throw new CalrevelConnectionException("Writing data failed for string '" + data + "'", e);
            }
        }

        /// <summary>
        /// Writes a binary command.
        /// </summary>
        public void WriteData(byte[] data)
        {
            port.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Sends what the port still holds to write.
        /// </summary>
        public void Flush()
        {
            port.BaseStream.Flush();
        }

        /// <summary>
        /// Releases the port; a failure to close it is ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                port.Close();
            }
            catch
            {
                // Nothing to do
            }
        }
    }
}
