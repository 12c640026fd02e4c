/*
 * Thin static layer over a single UsbHidWrapper instance that every command goes through.
 * PrepareConnection must run first, since it creates the wrapper and hooks its progress event.
 * Connect then opens the device and identifies the unit through BoCommands.GetSystemInfo, storing
 * the result in State.ConnectedUnit. WriteCommand and Read pass straight through, while BoCommands
 * provides the locking around them.
 */
using System;
using MetrumUsbHid;
using System.Threading;
using System.IO;

namespace BoPQSmart
{
    public static class BoConnection
    {

        private static UsbHidWrapper usbWrapper;

        public static event UsbHidWrapper.PercentEventHandler DownloadedPercent;

        private static void OnDownloadedPercent(PercentEventArgs pe)
        {
            // Progress is re-raised with a null sender, because the class is static and has no
            // instance to pass.
            if (DownloadedPercent != null) { DownloadedPercent.Invoke(null, pe); }
        }
        
        
        
        public static void PrepareConnection(IntPtr windowHandle)
        {
            usbWrapper = new UsbHidWrapper(windowHandle);
            usbWrapper.DownloadedPercent += new UsbHidWrapper.PercentEventHandler(usbWrapper_DownloadedPercent);

        }

        private static void usbWrapper_DownloadedPercent(object sender, PercentEventArgs pe)
        {
            OnDownloadedPercent(pe);
        }

        public static bool Connect()
        {
            // Passes two fixed identifiers to the wrapper; on success the wrapper is cleared and
            // the unit is given five seconds before the system-info query.
            if (usbWrapper.Connect(1003, 8211))
            {
                usbWrapper.Clear();
                State.ConnectedUnit = null;
                Thread.Sleep(5000);
                try
                {
                    State.ConnectedUnit = BoCommands.GetSystemInfo();
                    return true;
                }
                catch
                {
                }
                // Reached when GetSystemInfo throws; the exception is swallowed, so a failed
                // identification is reported only as false with no unit set.
                State.ConnectedUnit = null;
                return false;
            }
            else
            {
                State.ConnectedUnit = null;
                return false;
            }
        }



        public static void PrintConnection(string s)
        {
  
            using (StreamWriter sw = new StreamWriter(new FileStream("C:\\usbwrapperlog\\connect_corrupt.txt", FileMode.Append, FileAccess.Write)))
            {
                sw.Write(s + Environment.NewLine);
            }

        }

        /// <summary>
        /// Throws if the serial is not a hexadecimal number that fits in Int64, or if the model
        /// name starts with neither of the two accepted prefixes.
        /// </summary>
        private static void TestForCorruptFirstPackage()
        {
            //Check if serial parses correctly hex
            Int64.Parse(State.ConnectedUnit.Serial,
                System.Globalization.NumberStyles.HexNumber);

            if (!State.ConnectedUnit.ModelName.StartsWith("PQSmart")
                && !State.ConnectedUnit.ModelName.StartsWith("MAP607"))
                throw new Exception();
        }

        public static void WriteCommand(byte b)
        {
            usbWrapper.WriteCommand(b);
        }

        public static void WriteCommand(byte b, byte[] data)
        {
            usbWrapper.WriteCommand(b, data);
        }

        public static byte[] Read()
        {
            return usbWrapper.Read();
        }


    }
}
