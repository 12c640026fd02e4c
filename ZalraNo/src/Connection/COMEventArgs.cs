using System;

namespace ZalraNo.Connection
{
    /// <summary>
    /// Outcome of opening, logging in to or out of a meter link. Success stays false until set.
    /// </summary>
    public class COMEventArgs : EventArgs
    {
        private bool success = false;
        private string message = "";
        private Exception exception;

        /// <summary>
        /// True when the step succeeded.
        /// </summary>
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// What happened, for the user or the log.
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// The failure, when one was caught.
        /// </summary>
        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }
    }
}
