using System;
using System.IO.Ports;
using ZalraNo.Model;

namespace ZalraNo.Connection
{
    /// <summary>
    /// Serial port link to a meter. Only its members as CommandController and the safe-mode
    /// downloads call them are here; none works yet over a port.
    /// </summary>
    public class MCOM_SerialPort : MCOM_Default_Class, IMCOM_PortWrapperInterface, IDisposable
    {
        /// <summary>
        /// Progress of <see cref="Download"/>.
        /// </summary>
        public event PercentEventHandler DownloadedPercent;

        /// <summary>
        /// The open port.
        /// </summary>
        public SerialPort SerialPort
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Opens the port of the meter.
        /// </summary>
        public COMEventArgs Connect(MeterInfoModel meterInfoModel)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Closes the port.
        /// </summary>
        public bool Close(MeterInfoModel meterInfoModel)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads totalNoOfBytes of a download, raising DownloadedPercent.
        /// </summary>
        public byte[] Download(int totalNoOfBytes, int firstWaitTime, int waitTime)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads noOfBytes straight from the port.
        /// </summary>
        public byte[] ReadSimple(int noOfBytes, int timeout)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads up to noOfCharacters of text.
        /// </summary>
        public override string ReadDataString(int waitTime, int noOfCharacters)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads up to nrOfBytes, telling how many were read.
        /// </summary>
        public override byte[] ReadDataBytes(int nrOfBytes, int waitTime, out int bytesRead)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads up to nrOfBytes.
        /// </summary>
        public override byte[] ReadDataBytes(int nrOfBytes, int waitTime)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads until endCharacter arrives.
        /// </summary>
        public override string ReadStringToStopCharacter(string endCharacter, int waitTime)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes an ASCII command.
        /// </summary>
        public override void WriteData(string data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes a binary command.
        /// </summary>
        public void WriteData(byte[] data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Flushes the port's buffers.
        /// </summary>
        public void Flush()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Releases the port.
        /// </summary>
        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
