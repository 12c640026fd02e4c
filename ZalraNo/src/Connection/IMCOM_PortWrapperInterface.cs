using System;
using System.Linq;
using System.Text;
using ZalraNo.Model;

namespace ZalraNo.Connection
{
    /// <summary>
    /// Interface to the connection to the SerialCommunications library, which is a wrapper for the serial port in .NET.
    /// Used for testability of the MeterConnection class. 
    /// </summary>
    public interface IMCOM_PortWrapperInterface : IDisposable
    {
        /// <summary>
        /// On a meter that responds quickly, it might be desirable to speed up the login (which is done with a specific sleep time). 
        /// </summary>
        /// <param name="sleepTimeInMs">Time to sleep, in milliseconds.</param>
        void SetSleepTimeLogin(int sleepTimeInMs);

        /// <summary>
        /// Abort the connection procedure. 
        /// </summary>
        /// <param name="abort">A flag to indicate wether the connection should be aborted (true) or not (false)</param>
        void AbortConnection(Boolean abort);

        /// <summary>
        /// Open com port for communication with given meter. 
        /// </summary>
        /// <param name="meterInfoModel">Model of meter</param>
        COMEventArgs Connect(MeterInfoModel meterInfoModel);

        /// <summary>
        /// Close com port for communication with current meter
        /// </summary>
        /// <param name="meterInfoModel">Model of meter</param>
        /// <returns>true iff com port was closed</returns>
        Boolean Close(MeterInfoModel meterInfoModel);

        /// <summary>
        /// Write ASCII command to meter
        /// </summary>
        /// <param name="data">Ascii command to send</param>
        void WriteData(String data);

        /// <summary>
        /// Write binary command
        /// </summary>
        /// <param name="data">command</param>
        void WriteData(Byte[] data);

        /// <summary>
        /// Read string command (used for A3xx communication)
        /// </summary>
        /// <param name="waitTime"></param>
        /// <param name="NrOfCharacters"></param>
        /// <returns></returns>
        String ReadDataString(int waitTime, int NrOfCharacters);

        /// <summary>
        /// Read data until given character is found
        /// </summary>
        /// <param name="endCharacter">Character to wait for</param>
        /// <param name="waitTime">Maximum time to wait for the character</param>
        /// <returns></returns>
        String ReadStringToStopCharacter(String endCharacter, int waitTime);

        /// <summary>
        /// Read a given number of bytes from meter. 
        /// </summary>
        /// <param name="nrOfBytes">Number of bytes to read</param>
        /// <param name="waitTime">Maximum time to wait for the number of bytes to be read</param>
        /// <param name="bytesRead">How many bytes were actually read (assuming the wait time ran out)</param>
        /// <returns></returns>
        byte[] ReadDataBytes(int nrOfBytes, int waitTime, out int bytesRead);

        /// <summary>
        /// Read a given number of bytes from meter. 
        /// </summary>
        /// <param name="nrOfBytes">Number of bytes to read</param>
        /// <param name="waitTime">Maximum time to wait for the number of bytes to be read</param>
        /// <returns></returns>
        byte[] ReadDataBytes(int nrOfBytes, int waitTime);

        /// <summary>
        /// Flush buffers for comport
        /// </summary>
        void Flush();

        /// <summary>
        /// Login
        /// </summary>
        /// <param name="meterInfoModel"></param>
        COMEventArgs PQ100Login(MeterInfoModel meterInfoModel);

        /// <summary>
        /// Logout
        /// </summary>
        /// <param name="meterInfoModel"></param>
        COMEventArgs PQ100Logout(MeterInfoModel meterInfoModel);

        event PercentEventHandler PercentDownloaded;

        /// <summary>
        /// Release the com port resources
        /// </summary>
        void Dispose();
    }
}
