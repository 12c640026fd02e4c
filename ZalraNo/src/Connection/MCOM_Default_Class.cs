using System;
using ZalraNo.Model;

namespace ZalraNo.Connection
{
    /// <summary>
    /// Base of the meter links (TCP socket, serial port): the reads and write each link does in
    /// its own way, and the PQ100 login and logout dialogue written once on top of them.
    /// </summary>
    public abstract class MCOM_Default_Class
    {
        /// <summary>
        /// The open link (the TcpClient of a TCP link, the SerialPort of a serial one); null until
        /// connected.
        /// </summary>
        protected object connection;

        private int sleepTimeLogin = 3000;
        private bool abortConnection = false;

        /// <summary>
        /// Progress of a download read through this link.
        /// </summary>
        public event PercentEventHandler PercentDownloaded;

        /// <summary>
        /// Reads up to noOfCharacters of text.
        /// </summary>
        public abstract string ReadDataString(int waitTime, int noOfCharacters);

        /// <summary>
        /// Reads up to nrOfBytes, telling how many were read.
        /// </summary>
        public abstract byte[] ReadDataBytes(int nrOfBytes, int waitTime, out int bytesRead);

        /// <summary>
        /// Reads up to nrOfBytes.
        /// </summary>
        public abstract byte[] ReadDataBytes(int nrOfBytes, int waitTime);

        /// <summary>
        /// Reads until endCharacter arrives.
        /// </summary>
        public abstract string ReadStringToStopCharacter(string endCharacter, int waitTime);

        /// <summary>
        /// Writes an ASCII command.
        /// </summary>
        public abstract void WriteData(string data);

        /// <summary>
        /// Sets how long each step of the login waits for the meter's answer (3000 ms by default).
        /// </summary>
        public void SetSleepTimeLogin(int sleepTimeInMs)
        {
            sleepTimeLogin = sleepTimeInMs;
        }

        /// <summary>
        /// While true, a login stops before its next step and fails.
        /// </summary>
        public void AbortConnection(bool abort)
        {
            abortConnection = abort;
        }

        /// <summary>
        /// Logs in: the serial number, "Admin" at the "Login" prompt, the password at the
        /// "Password:" prompt; succeeds when the meter answers "Logged in".
        /// </summary>
        public COMEventArgs PQ100Login(MeterInfoModel meterInfoModel)
        {
            COMEventArgs resp = new COMEventArgs();
            try
            {
                // Drop what the meter printed before the dialogue.
                ReadDataBytes(10000, 100);
                resp.Success = LoginStep(meterInfoModel.SerialNumber, "Login")
                    && LoginStep("Admin\r", "Password:")
                    && LoginStep("<password>\r", "Logged in");
                resp.Message = resp.Success ? "Logged in" : (abortConnection ? "Login aborted" : "Login refused by " + meterInfoModel.SerialNumber);
            }
            catch (Exception e)
            {
                resp.Message = e.Message;
                resp.Exception = e;
            }
            return resp;
        }

        /// <summary>
        /// Logs out: the serial number followed by "a0".
        /// </summary>
        public COMEventArgs PQ100Logout(MeterInfoModel meterInfoModel)
        {
            COMEventArgs resp = new COMEventArgs();
            try
            {
                WriteData(meterInfoModel.SerialNumber + "a0");
                resp.Success = true;
                resp.Message = "Logged out";
            }
            catch (Exception e)
            {
                resp.Message = e.Message;
                resp.Exception = e;
            }
            return resp;
        }

        /// <summary>
        /// Writes one line of the login dialogue; true when the answer holds the expected text.
        /// </summary>
        private bool LoginStep(string line, string expected)
        {
            if (abortConnection)
            {
                return false;
            }
            WriteData(line);
            return ReadDataString(sleepTimeLogin, 1000).IndexOf(expected) != -1;
        }
    }
}
