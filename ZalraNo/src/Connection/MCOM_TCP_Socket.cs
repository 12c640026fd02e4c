/*
 * Opens a TCP connection to a meter using the address and port in a MeterInfoModel, then reads and
 * writes through the client's NetworkStream. Reads, writes, Flush and Close all use the client and
 * stream fields that a successful Connect sets. Text goes both ways through ASCII encoding. Reads
 * poll DataAvailable every 10 ms in two phases: first they wait for any data, then they collect
 * bytes until the count is reached or the line stays quiet for the wait time. Failures in the
 * string write and in reads are rethrown as CalrevelConnectionException.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using ZalraNo.Model;
using ZalraNo.Utils;
using System.IO;
using System.Threading;

namespace ZalraNo.Connection {
    /// <summary>
    /// Hanterar kommunikationen med IED via en TcpClient
    /// </summary>
    public class MCOM_TCP_Socket : MCOM_Default_Class, IMCOM_PortWrapperInterface, IDisposable {
        private TcpClient client;
        private IPAddress remoteAddr;
        private int port;
        private NetworkStream stream;
        private MeterInfoModel mim;

        /// <summary>
        /// The TcpClient used for this connection 
        /// </summary>
        public TcpClient Client
        {
            get { return client; }
        }

        /// <summary>
        /// The NetworkStream used by the TcpClient
        /// </summary>
        public NetworkStream Stream
        {
            get { return stream; }
        }

        /// <summary>
        /// The last connected meter information
        /// </summary>
        public MeterInfoModel ConnectedMeter
        {
            get { return mim; }
        }

        /// <summary>
        /// Connects to the meter described by the given meter information
        /// </summary>
        public COMEventArgs Connect(MeterInfoModel meterInfoModel) 
        {
            COMEventArgs connectResp = new COMEventArgs();
            try
            {
                // If the port text is not a valid int, the method returns at once with only the
                // message set. No TcpClient is created, and the earlier client, stream and
                // ConnectedMeter stay as they were.
                port = int.Parse(meterInfoModel.IpPort);
            } catch {
                connectResp.Message = "IP port was not in a correct format: " + meterInfoModel.IpPort;
                return connectResp;
            }

            try
            {
                // This TcpClient constructor connects before returning, so an unreachable host or
                // a refused port throws here and is reported through the catch below.
                client = new TcpClient(meterInfoModel.IpAddress, port);
                stream = client.GetStream();

                connectResp.Success = true;
                this.connection = client;
                this.mim = meterInfoModel;
                connectResp.Message = AppTextsCalrevel.CONNECTED + ": " + meterInfoModel.IpAddress + ":" + meterInfoModel.IpPort;
            }
            catch (Exception e) {
                connectResp.Success = false;
                connectResp.Message = e.Message;
                connectResp.Exception = e;
            }

            return connectResp;
        }

        private ASCIIEncoding enc = new ASCIIEncoding();

        public override string ReadDataString(int waitTime, int noOfCharacters)
        {
            // The arguments are passed as (count, wait) because ReadDataBytes takes them in the
            // reverse order of this method. The string is shorter than noOfCharacters when fewer
            // bytes arrive in time.
            Byte[] readBuffer = ReadDataBytes(noOfCharacters, waitTime);
            return enc.GetString(readBuffer);
        }

        /// <summary>
        /// Returns an array holding exactly the bytes received. It may be shorter than nrOfBytes,
        /// and it is empty when nothing arrives within waitTime, in which case bytesRead stays 0.
        /// </summary>
        public override byte[] ReadDataBytes(int nrOfBytes, int waitTime, out int bytesRead)
        {
            Byte[] localReadBuffer = new Byte[nrOfBytes];
            bytesRead = 0;

            int nBytesRead = 0; // for this method
            int sleepTime = 10; // milliseconds to sleep between each Thread.Sleep

            try
            {
                // Wait for data to start arriving
                // ---
                int startTime = System.Environment.TickCount;
                Boolean waited = false;
                while (!stream.DataAvailable && (System.Environment.TickCount - startTime < waitTime))
                {
                    Thread.Sleep(sleepTime);
                    waited = true;
                }
                if (waited) {
                    Logger.LogPackage(String.Format("Waited {0} milliseconds on stream.DataAvailable", (System.Environment.TickCount - startTime)));
                }

                // Read data (may not start arriving until we start listening, thus the two-step approach here)
                // --
                if (!stream.DataAvailable) {
                    return new Byte[0];
                }

                startTime = System.Environment.TickCount;
                Boolean hasBeenInRead = false;
                // Reading continues while bytes are still missing. The first pass that reads
                // nothing starts a quiet timer, and any pass that reads data cancels it. Example:
                // nrOfBytes 100, waitTime 500, 60 bytes arrive and then the line goes silent; the
                // next empty pass starts the timer, and about 500 ms later the loop exits with 60
                // bytes.
                while (nBytesRead < nrOfBytes && (!hasBeenInRead || (System.Environment.TickCount - startTime < waitTime)))
                {
                    // Read is called only when DataAvailable is true, so it does not block. The
                    // count is capped at the space left, so the buffer cannot overflow.
                    int bytesReceivedNow = (stream.DataAvailable ? stream.Read(localReadBuffer, nBytesRead, nrOfBytes - nBytesRead) : 0);
                    nBytesRead += bytesReceivedNow;
                    Thread.Sleep(sleepTime);

                    if (!hasBeenInRead && bytesReceivedNow == 0)
                    {
                        // We just got started here
                        hasBeenInRead = true;
                        startTime = System.Environment.TickCount;
                    }
                    else if (bytesReceivedNow > 0)
                    {
                        // Something happened, we guess that we got the data we waited for
                        hasBeenInRead = false;
                    }
                }

                // Copy the data to correct length array
                // ---
                Byte[] res = new Byte[nBytesRead];
                Array.Copy(localReadBuffer, res, nBytesRead);
                bytesRead = nBytesRead;

                return res;
            }
            catch (Exception e)
            {
                // Any failure, including a null stream when Connect has not succeeded, is wrapped
                // with the requested count, the wait time and the bytes read so far.
                throw new CalrevelConnectionException(String.Format("Failed to read {0} bytes with wait time {1}, bytes read: {2}", nrOfBytes, waitTime, nBytesRead), e);
            }
        }

        public override byte[] ReadDataBytes(int nrOfBytes, int waitTime)
        {
            int bytesRead;
            return ReadDataBytes(nrOfBytes, waitTime, out bytesRead);
        }
        
        public override String ReadStringToStopCharacter(String endCharacter, int waitTime)
        {
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// Closes only the stream and leaves the TcpClient for Dispose. It returns true on success
        /// and otherwise throws, so it never returns false.
        /// </summary>
        public Boolean Close(MeterInfoModel meterInfoModel) 
        {
            if (stream == null)
            {
                throw new CalrevelConnectionException("Could not close connection, no connection stream exists.");
            }

            try 
            {
                stream.Close();
            }
            catch (Exception e) 
            {
                throw new CalrevelConnectionException("Failed to close connection", e);
            }

            return true;
        }

        public override void WriteData(String data) 
        {
            try 
            {
                // The 12 second send timeout is set on every call, so a write that cannot finish
                // in that time throws and is wrapped below.
                client.SendTimeout = 12000;

                // ASCII encoding replaces characters outside 0–127 with '?'.
                Byte[] dataToWrite = enc.GetBytes(data);
                stream.Write(dataToWrite, 0, dataToWrite.Length);
            }
            catch (Exception e) 
            {
                throw new CalrevelConnectionException("Writing data failed for string '" + data + "'", e);
            }
        }

        public void WriteData(Byte[] data) 
        {
            // Unlike the string overload, this one sets no send timeout and does not wrap errors,
            // so stream exceptions reach the caller unchanged.
            stream.Write(data, 0, data.Length);
        }

        public void Flush()
        {
            stream.Flush();
        }

        #region IDisposable Members

        /// <summary>
        /// Each close has its own try, so a null or already closed stream does not stop the client
        /// from closing. Dispose therefore works after Close or without a prior Connect.
        /// </summary>
        public void Dispose() 
        {
            try
            {
                stream.Close();
            }
            catch
            {
                // Nothing to do
            }

            try
            {
                client.Close();
            }
            catch
            {
                // Nothing to do
            }
        }
        #endregion
    }
}
