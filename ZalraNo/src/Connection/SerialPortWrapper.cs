/*
 * Drives a meter link over a serial port, either directly or through a dial-up modem, and
 * exchanges text with the meter. connect opens and configures the port and, on modem links, dials
 * and waits for CONNECT. login then sends the meter serial number and answers the login and
 * password prompts. close sends a closing command, waits, hangs up a modem and closes the port.
 * All reads and writes go through the single serialPort field and convert text with
 * Parser.GetEncoding(). Reads treat a timeout as the end of data rather than as an error, so a
 * reply is whatever arrived within the wait.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using ZalraNo.Parsing;
using System.Windows.Forms;
using ZalraNo.Model;
using ZalraNo.Utils;

namespace ZalraNo.Connection
{
    public class SerialPortWrapper : IMeterConnection, IDisposable
    {
        /// <summary>
        /// Null until the first connect, and set back to null when a modem dial fails, so the other
        /// methods need a successful connect first.
        /// </summary>
        SerialPort serialPort;

        /// <summary>
        /// Set through AbortConnect to stop connect's dial wait loop. connect never resets it, so
        /// once it is true, later dials also stop after their first failed round.
        /// </summary>
        bool abortConnect = false;
        
        /// <summary>
        /// True only while login runs. It makes readData stop collecting once more than 100
        /// characters have arrived, and readData clears it when that happens.
        /// </summary>
        bool cm_login = false;

        public event EventHandler Downloaded1K;
        protected virtual void OnDownloaded1K(EventArgs e)
        {
            if (Downloaded1K != null)
                Downloaded1K(this, e);
        }

        public SerialPortWrapper()
        {
        }

        public bool connect(MeterInfoModel meterInfoModel)
        {
            bool connected = false;

            string comPort = "COM" + meterInfoModel.ComPort;

            int baudRate = 57600;
            int tmpInt;
            // Speed falls back to 57600 when it is not an integer. For example, "9600" gives 9600,
            // but an empty string keeps 57600.
            if (Int32.TryParse(meterInfoModel.Speed, out tmpInt))
            {
                baudRate = tmpInt;
            }

            int dataBits = 8;
            int readTimeout = 3000;

            try
            {
                // The port of an earlier connect is closed before a new one is made.
                if (serialPort != null)
                {
                    ForceClose();
                }
                serialPort = new SerialPort();
                serialPort.BaudRate = baudRate;
                serialPort.DataBits = dataBits;
                serialPort.Parity = Parity.None;
                serialPort.PortName = comPort;
                serialPort.StopBits = StopBits.One;

                serialPort.ReadTimeout = readTimeout;
                serialPort.WriteTimeout = 3000;

                serialPort.RtsEnable = true;
                serialPort.DtrEnable = true;

                serialPort.Open();


                // Modem links first hang up any call left on the line, then dial the phone number
                // with ATDT.
                if (meterInfoModel.ConnType == "MODEM")
                {
                    HangUpModem();

                    writeData("ATDT" + meterInfoModel.PhoneNumber + "\r");

                    string inString = "";
                    bool connectOK = false;
                    int count = 0;

                    // Polls for a reply containing CONNECT, in any case, for at most 50 rounds of
                    // a 500 ms read plus a 500 ms pause, which is about 50 s on a quiet line.
                    // AbortConnect is checked only after a failed round.
                    while (!connectOK && count < 50)
                    {
                        count++;
                        inString = readData(500);
                        inString = inString.ToUpper();

                        connectOK = (inString.IndexOf("CONNECT") != -1);
                        if (!connectOK)
                        {
                           Thread.Sleep(500); //  give it time..
                            if (abortConnect)
                            {
                                break;
                            }
                        }
                    }

                    connected = connectOK;
                }
                else
                {
                    connected = true;
                }

                // A failed dial closes and drops the port, so connect returns false with no port
                // left open.
                if (!connected)
                {
                    serialPort.Close();
                    serialPort = null;
                }
            }
            catch (Exception exc)
            {
                // Closing is attempted and its own failure ignored, so the error that gets wrapped
                // and thrown is the original one.
                try
                {
                    serialPort.Close();
                }
                catch
                { }
                throw new CalrevelConnectionException("Failed to connect on serial port", exc);
            }
            return connected;
        }

        /// <summary>
        /// Hangs up and closes only when the port is open. It calls HangUpModem even on direct
        /// links, which waits at least 3.5 s and sends the escape and hang-up text. Any failure is
        /// wrapped and thrown.
        /// </summary>
        public bool ForceClose()
        {
            try
            {
                if (serialPort.IsOpen) {
                    HangUpModem();
                    serialPort.Close();
                }
            }
            catch (Exception exc)
            {
                
                throw new CalrevelConnectionException("Forced close failed", exc);
            }

            return true;
        }

        /// <summary>
        /// Sends the serial number followed by "a0" and reads the reply for up to 2.5 s. The
        /// finally block then waits 1 s, or 5 s on a modem link, hangs up a modem and closes the
        /// port, even if the send or read failed. Returns true only when no exception escaped.
        /// </summary>
        public bool close(MeterInfoModel meterInfoModel)
        {
            bool closed = false;
            int waitTime = 1000;

            if (meterInfoModel.ConnType == "MODEM")
            {
                waitTime = 5000;
            }

            try
            {
                try
                {
                    writeData(meterInfoModel.SerialNumber + "a0");
                    readData(2500);
                }
                finally
                {
                    Thread.Sleep(waitTime);

                    if (meterInfoModel.ConnType == "MODEM")
                    {
                        HangUpModem();
                    }

                    if (serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }
                }

                closed = true;
            }
            catch (Exception exc)
            {
                // On failure the port is closed again before the error is wrapped.
                serialPort.Close();
                throw new CalrevelConnectionException("Failed to close serial port connection", exc);
            }

            return closed;
        }

        /// <summary>
        /// Uses the Hayes escape: a quiet gap before and after "+++" switches the modem to command
        /// mode, and ATH then hangs up. The reply to "+++" is only read to drain it; the result is
        /// true when the reply to ATH contains OK.
        /// </summary>
        public bool HangUpModem()
        {
            try
            {
                
                Thread.Sleep(1500);

                writeData("+++");

                string inString = readData(2500);

                Thread.Sleep(2000);
                writeData("ATH\r\n");
                inString = readData(2500);

                return inString.IndexOf("OK") != -1;
            }
            catch (Exception exc)
            {
                throw new CalrevelConnectionException("Failed to hang up modem", exc);
            }
        }

        /// <summary>
        /// Collects text until a read returns no bytes. The first read waits up to waitTime and
        /// each later one only 500 ms, so a reply ends after a 500 ms gap. Each read takes up to
        /// 1000 bytes, which are decoded and appended. Returns an empty string when the port is
        /// closed or nothing arrived.
        /// </summary>
        public String readData(int waitTime)
        {
            String returnString = "";
            int count = -1;
            serialPort.ReadTimeout = waitTime;
            const int bufSize = 1000;
            byte[] buffer = new byte[bufSize];

            if (serialPort.IsOpen)
            {
                try
                {
                    while (count != 0)
                    {                        
                        count = BufferReadAvoidTimeOut(serialPort, buffer, 0, bufSize);
                        serialPort.ReadTimeout = 500;

                        byte[] tempBuffer = new byte[count];
                        Array.Copy(buffer, tempBuffer, count);

                        returnString = returnString + Parser.GetEncoding().GetString(tempBuffer);

                        // During login the read stops as soon as more than 100 characters are
                        // collected, instead of waiting for a quiet gap.
                        if (cm_login)
                        {
                            if (returnString.Length > 100)
                            {
                                cm_login = false;
                                count = 0;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new CalrevelConnectionException("Failed to read data from serial port", exc);
                }
            }
            return returnString;
        }

        /// <summary>
        /// Does a single read of at most nrOfBytes bytes. It can return fewer bytes, or an empty
        /// array on timeout, so callers must check the length.
        /// </summary>
        public byte[] readData(int nrOfBytes, int waitTime)
        {
            try
            {
                int bytesRead = -1;
                serialPort.ReadTimeout = waitTime;
                byte[] buffer = new byte[nrOfBytes];

                bytesRead = BufferReadAvoidTimeOut(serialPort, buffer, 0, nrOfBytes);

                byte[] tempBuffer = new byte[bytesRead];
                Array.Copy(buffer, tempBuffer, bytesRead);

                return tempBuffer;

            }
            catch (Exception exc)
            {
                throw new CalrevelConnectionException("Failed to read data from serial port", exc);
            }
        }

        /// <summary>
        /// Turns any read failure, including a timeout, into a count of 0. Both readData methods
        /// take 0 to mean no more data.
        /// </summary>
        private int BufferReadAvoidTimeOut(SerialPort sp, byte[] buffer, int offset, int count)
        {
            int readLength = 0;
            try
            {
                readLength = sp.Read(buffer, offset, count);
            }
            catch
            {
            }
            return readLength;
        }

        public void writeData(String data)
        {
            writeByteData(data);
        }

        private void writeByteData(string data)
        {
            try
            {
                byte[] byteConvData = Parser.GetEncoding().GetBytes(data);
                serialPort.Write(byteConvData, 0, byteConvData.Length);
            }
            catch (Exception exc)
            {
                throw new CalrevelConnectionException("Failed to write data", exc);
            }
        }

        /// <summary>
        /// Sets cm_login so reads stop early on long replies. A short read drains pending input,
        /// then the serial number is sent and the reply awaited for up to 6 s. Only the chain
        /// Login, then Password:, then Logged in, each matched as a case-sensitive substring, gives
        /// true. Any other reply gives false without an error.
        /// </summary>
        public bool login(MeterInfoModel meterInfoModel)
        {
            bool loggedIn = false;
            string response = "";
            try
            {
                cm_login = true;
                
                response = readData(100);

                writeData(meterInfoModel.SerialNumber);

                response = readData(6000);


                if (response.IndexOf("Login") != -1)
                {
                    writeData("Admin\r");
                    response = readData(3000);

                    if (response.IndexOf("Password:") != -1)
                    {
                        writeData("<PASSWORD>\r");
                        response = readData(3000);

                        if (response.IndexOf("Logged in") != -1)
                        {
                            loggedIn = true;
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                throw new CalrevelConnectionException("Failed to login on serial port", exc);
            }
            finally
            {
                // Cleared in every case, so later reads are not cut short.
                cm_login = false;
            }

            return loggedIn;
        }

        /// <summary>
        /// Read by connect's dial loop; setting it true ends the wait after the current round.
        /// </summary>
        public bool AbortConnect
        {
            get
            {
                return abortConnect;
            }
            set
            {
                abortConnect = value;
            }
        }

        /// <summary>
        /// Releases the port if one was ever created; serialPort itself is not set to null.
        /// </summary>
        public void Dispose()
        {
            if (serialPort != null)
            {
                serialPort.Dispose();
            }
        }
    }
}
