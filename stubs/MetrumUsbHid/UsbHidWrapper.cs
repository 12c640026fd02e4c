// Stand-in for the meter's USB HID library (MetrumUsbHid) and for the meter itself, which cannot
// be had here. It offers only the members that BoPQSmart calls; a simulated meter answers each
// command from its own state in the byte layouts that BoParsing reads.
using System;
using System.Text;

namespace MetrumUsbHid
{
    /// <summary>
    /// USB HID link to one meter; here the meter is a <see cref="SimulatedMeter"/>.
    /// </summary>
    public class UsbHidWrapper
    {
        /// <summary>
        /// Raised while a long reply (a download) is handed over.
        /// </summary>
        public delegate void PercentEventHandler(object sender, PercentEventArgs pe);

        /// <summary>
        /// Progress of the reply being read, in percent.
        /// </summary>
        public event PercentEventHandler DownloadedPercent;

        private IntPtr windowHandle;
        private SimulatedMeter meter;
        private byte[] reply;
        private Exception failure;

        /// <summary>
        /// Creates the link for the window that receives the device notifications.
        /// </summary>
        public UsbHidWrapper(IntPtr windowHandle)
        {
            this.windowHandle = windowHandle;
        }

        /// <summary>
        /// The meter this link has opened, or null.
        /// </summary>
        public SimulatedMeter Meter
        {
            get { return meter; }
        }

        /// <summary>
        /// Opens the device with these ids; true when a meter with them is attached.
        /// </summary>
        public bool Connect(short vendorId, short productId)
        {
            meter = null;
            if (SimulatedMeter.Attached == null || vendorId != SimulatedMeter.VendorId || productId != SimulatedMeter.ProductId)
            {
                return false;
            }
            meter = SimulatedMeter.Attached;
            return true;
        }

        /// <summary>
        /// Drops any reply not yet read.
        /// </summary>
        public void Clear()
        {
            reply = null;
            failure = null;
        }

        /// <summary>
        /// Sends a command without data.
        /// </summary>
        public void WriteCommand(byte command)
        {
            WriteCommand(command, new byte[0]);
        }

        /// <summary>
        /// Sends a command with its data; the meter's answer waits for <see cref="Read"/>.
        /// </summary>
        public void WriteCommand(byte command, byte[] data)
        {
            if (meter == null)
            {
                throw new MetrumUsbHidConnectionException("No device is open");
            }
            reply = null;
            failure = null;
            byte errorCode;
            byte[] answer = meter.Answer(command, data, out errorCode);
            if (errorCode != 0)
            {
                MetrumUsbHidConnectionException inner = new MetrumUsbHidConnectionException("The unit answered an error");
                inner.ErrorCode = errorCode;
                inner.ReplyToCommand = new byte[] { errorCode, command };
                failure = new MetrumUsbHidConnectionException("Command failed", inner);
            }
            else
            {
                reply = answer;
            }
        }

        /// <summary>
        /// Reads the answer to the last command, raising DownloadedPercent as its parts arrive.
        /// </summary>
        public byte[] Read()
        {
            if (failure != null)
            {
                Exception exc = failure;
                failure = null;
                throw exc;
            }
            if (reply == null)
            {
                throw new MetrumUsbHidConnectionException("No reply to read");
            }
            byte[] result = reply;
            reply = null;
            const int part = 4096;
            for (int done = part; done < result.Length + part; done += part)
            {
                if (DownloadedPercent != null)
                {
                    DownloadedPercent(this, new PercentEventArgs(100.0 * Math.Min(done, result.Length) / Math.Max(1, result.Length)));
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Progress of a transfer.
    /// </summary>
    public class PercentEventArgs : EventArgs
    {
        private double percent;

        /// <summary>
        /// Creates the arguments for this percentage.
        /// </summary>
        public PercentEventArgs(double percent)
        {
            this.percent = percent;
        }

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public double Percent
        {
            get { return percent; }
        }
    }

    /// <summary>
    /// A failed exchange; an error answered by the unit is the inner exception, with its code
    /// and the reply (byte 1 is the command it answers).
    /// </summary>
    public class MetrumUsbHidConnectionException : Exception
    {
        private byte errorCode;
        private byte[] replyToCommand = new byte[2];

        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public MetrumUsbHidConnectionException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with a message and its cause.
        /// </summary>
        public MetrumUsbHidConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The unit's error code, 0 when it gave none.
        /// </summary>
        public byte ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        /// <summary>
        /// The unit's reply: the error code, then the command it answers.
        /// </summary>
        public byte[] ReplyToCommand
        {
            get { return replyToCommand; }
            set { replyToCommand = value; }
        }
    }
}
