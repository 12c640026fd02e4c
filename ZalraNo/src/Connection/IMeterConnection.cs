using System;
using System.Linq;
using ZalraNo.Model;

namespace ZalraNo.Connection
{
    /// <summary>
    /// Common interface for meter connections
    /// </summary>
    public interface IMeterConnection : IDisposable
    {
        /// <summary>
        /// When a set of 1000 bytes has been downloaded from a meter. 
        /// </summary>
        event EventHandler Downloaded1K;

        /// <summary>
        /// Stop an infinite loop if a connection fails to connect to the meter. 
        /// </summary>
        bool AbortConnect { get; set; }

        /// <summary>
        /// Open com port for communication with given meter. 
        /// </summary>
        /// <param name="meterInfoModel">Model of meter</param>
        /// <returns>true iff connection stablished and logged in. </returns>
        bool connect(MeterInfoModel meterInfoModel);

        /// <summary>
        /// Close meter connection
        /// </summary>
        /// <param name="meterInfoModel">Meter to close connection to</param>
        /// <returns>true iff connection closed. </returns>
        bool close(MeterInfoModel meterInfoModel);

        /// <summary>
        /// Write data to the meter
        /// </summary>
        /// <param name="data">ASCII command to write</param>
        void writeData(String data);

        /// <summary>
        /// Read data from meter
        /// </summary>
        /// <param name="waitTime">Maximum time to wait for data</param>
        /// <returns>Data read or null if error</returns>
        String readData(int waitTime);

        /// <summary>
        /// Read a specified number of bytes from meter. 
        /// </summary>
        /// <param name="nrOfBytes">Number of bytes to read</param>
        /// <param name="waitTime">Maximum time to wait for data</param>
        /// <returns>Array of bytes read from meter</returns>
        byte[] readData(int nrOfBytes, int waitTime);

        /// <summary>
        /// Login to meter 
        /// </summary>
        /// <param name="meterInfoModel">Meter to login to</param>
        /// <returns>True iff successful</returns>
        bool login(MeterInfoModel meterInfoModel);

        /// <summary>
        /// Disconnect from meter. 
        /// </summary>
        /// <returns>True iff successful</returns>
        bool ForceClose();

        /// <summary>
        /// Release the connection resources
        /// </summary>
        void Dispose();
    }
}
