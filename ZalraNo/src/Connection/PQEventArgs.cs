/*
 * Simple data holders used by the connection layer: a progress percentage with a serial number,
 * the outcome of a command with its message, exception and payload, and a connection state string
 * with a received flag. Every property just stores and returns a field, with no validation.
 */
using System;

namespace ZalraNo.Connection
{
    public class PercentEventArgs
    {
        private double percDouble;
        /// <summary>
        /// Constructors that take no serial number keep this default.
        /// </summary>
        private string serialNumber = "9999999999";
        #region constructors
        public PercentEventArgs()
        {
        }
        /// <summary>
        /// Only the percentage is set here; the serial number keeps its default.
        /// </summary>
        public PercentEventArgs(double percent)
        {
            percDouble = percent;
        }
        public PercentEventArgs(double percent, string SN)
        {
            percDouble = percent;
            serialNumber = SN;
        }
        #endregion
        #region public
        public double PercentDouble
        {
            get { return percDouble; }
            set { percDouble = value; }
        }
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
        #endregion
    }

    public class CommandCompletedEventArgs
    {
        /// <summary>
        /// Until they are set, Success is false, Method and Message are empty strings, and
        /// Exception, Attachment and Info are null.
        /// </summary>
        private bool success = false;
        private string method = "";
        private string message = "";
        private Exception exception;
        
        /// <summary>
        /// Data deliverd by the command i.e a string array containing all registers 
        /// when reading registers
        /// </summary>
        private object data;
        
        /// <summary>
        /// Optional for giving extra information about the read data,
        /// for instance what type of RealTimeData it is. 
        /// </summary>
        private Object info;

        // Getters / Setters
        public Object Info
        {
            get { return info; }
            set { info = value; }
        }

        public CommandCompletedEventArgs() {
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        public string Method
        {
            get { return method; }
            set { method = value; }
        }
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }

        /// <summary>
        /// Attachment is the accessor for the data field described above.
        /// </summary>
        public Object Attachment {
            get { return data; }
            set { data = value; }
        }

    }
    public class PQConnectionState
    {
        /// <summary>
        /// State is a plain string, so nothing limits it to these constants, and checks against
        /// them must compare strings.
        /// </summary>
        public const string CONN_STATE__TRYING_TO_CONNECT = "TRYING_TO_CONNECT";
        public const string CONN_STATE__CONNECTED = "CONNECTED";
        public const string CONN_STATE__TRYING_TO_DISCONNECT = "TRYING_TO_DISCONNECT";
        public const string CONN_STATE__DISCONNECTED = "DISCONNECTED";
        public const string CONN_STATE__LOGGED_IN = "LOGGED_IN";
        public const string CONN_STATE__LOGGED_OUT = "LOGGED_OUT";

        /// <summary>
        /// A new instance starts in the disconnected state with E0_Received false.
        /// </summary>
        private string state = CONN_STATE__DISCONNECTED;
        public string State
        {
            get { return state; }
            set { state = value; }
        }

        private bool e0_Received;
        public bool E0_Received
        {
            get { return e0_Received; }
            set { e0_Received = value; }
        }

        public PQConnectionState()
        {
        }
    }
}
