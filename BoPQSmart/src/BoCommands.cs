/*
 * Sends each device command over BoConnection and turns the reply into domain objects or shared
 * state. Every command method follows the same pattern: take the readWrite lock, write a command
 * byte with an optional payload, read the reply, and release the lock in finally. The lock
 * serialises command/reply pairs, so one caller cannot consume another caller's reply. Download,
 * EraseData and UpdateFirmware also set public flags that other code can poll while they run. Any
 * failure goes through HandleException, which always throws a PQSmartAppException, and only
 * SetConfiguration and SetUnitTime raise CommandCompleted on success.
 */
using System;
using System.Text;
using MetrumUsbHid;
using System.IO;
using System.Threading;
using DomainEntities;
using BoPQSmart.Exceptions;

namespace BoPQSmart
{
    public static class BoCommands
    {

        #region write commands

        /// <summary>
        /// Lock object held around every write/read pair; being static, it is shared by all callers
        /// of all command methods.
        /// </summary>
        private static object readWrite = new object();

        /// <summary>
        /// Set by Download, EraseData and UpdateFirmware for as long as they run; exposed read-only
        /// through DisableSendingCommands.
        /// </summary>
        private static bool disableSendingCommands = false;

        /// <summary>
        /// Set only while Download holds the lock.
        /// </summary>
        private static bool downloading = false;
        public static bool Downloading
        {
            get { return downloading; }
        }
        public static bool DisableSendingCommands
        {
            get { return disableSendingCommands; }
        }

        //downloads a portion of the data
        public static byte[] Download(DateTime start, DateTime stop)
        {
            // HandleException always throws, so the caller either gets the bytes read from the
            // unit or an exception, never this empty array.
            byte[] result = new byte[0];
            try
            {
                //Converting the time arguments to string arguments:
                string startS = start.ToString("yyyy-MM-dd;HH:mm:ss;fff", System.Globalization.CultureInfo.InvariantCulture);
                // Each timestamp formats to exactly 23 ASCII characters (10 for the date, 8 for
                // the time, 3 for milliseconds, plus two separators), which is why 23 bytes are
                // copied per string.
                string stopS = stop.ToString("yyyy-MM-dd;HH:mm:ss;fff", System.Globalization.CultureInfo.InvariantCulture);

                // Payload is 46 bytes: start time in bytes 0-22, stop time in bytes 23-45.
                byte[] b = new byte[46];
                //Copying time strings into the byte array.
                Array.Copy(Encoding.ASCII.GetBytes(startS), 0, b, 0, 23);
                Array.Copy(Encoding.ASCII.GetBytes(stopS), 0, b, 23, 23);

                // The flags are set only after the lock is taken, so they describe the command
                // that is actually running.
                Monitor.Enter(readWrite);
                disableSendingCommands = true;
                downloading = true;
                BoConnection.WriteCommand(0x16, b);
                result = BoConnection.Read();
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                //Wait a bit to avoid a deadlock
                Thread.Sleep(500);
                // The flags are cleared before the lock is released, so the next thread to take
                // the lock never sees them still set from this download.
                disableSendingCommands = false;
                downloading = false;
                Monitor.Exit(readWrite);
            }

            return result;
        }

        public static void EraseData(bool events, bool recordedData)
        {
            try
            {
                // Payload is two flag bytes, 1 to erase and 0 to keep: byte 0 for events, byte 1
                // for recorded data, so EraseData(true, false) sends 01 00.
                byte[] b = new byte[2];
                if (events) b[0] = 0x01;
                else b[0] = 0x00;
                if (recordedData) b[1] = 0x01;
                else b[1] = 0x00;
                Monitor.Enter(readWrite);
                disableSendingCommands = true;
                BoConnection.WriteCommand(0x23, b);
                // The reply is read and discarded; the five-second pause that follows is taken
                // while still holding the lock, so every other command waits for it too.
                BoConnection.Read();
                //Wait a bit to avoid a deadlock    
                Thread.Sleep(5000);
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                disableSendingCommands = false;
                Monitor.Exit(readWrite);
            }
        }

        public static RealTimeData GetRealTimeData()
        {
            byte[] result = new byte[0];
            try
            {
                Monitor.Enter(readWrite);
                BoConnection.WriteCommand(0x13);
                result = BoConnection.Read();
                // ParseRealTimeData needs State.ConnectedUnit to be set, because it passes the
                // unit to the new object and writes MemoryMax into it.
                return BoParsing.ParseRealTimeData(result);
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                Monitor.Exit(readWrite);
            }

            return null;
        }


        public static void GetConfiguration()
        {
            byte[] result = new byte[4000];
            try
            {
                Monitor.Enter(readWrite);
                BoConnection.WriteCommand(0x20);
                result = BoConnection.Read();
                // The reply is not returned; ParseConfiguration stores the parsed result in
                // State.CurrentConfiguration.
                BoParsing.ParseConfiguration(result);
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                Monitor.Exit(readWrite);
            }


        }

        public static void SetConfiguration()
        {

            try
            {
                Monitor.Enter(readWrite);
                // Serialises whatever State.CurrentConfiguration currently holds, normally a
                // configuration loaded earlier by GetConfiguration.
                byte[] data = BoParsing.ParseConfiguration();
                //Remove the last checksum value
                byte[] newData = new byte[data.Length - 1];
                // Drops the final byte, so a 10-byte serialisation goes out as 9 bytes.
                Array.Copy(data, newData, data.Length - 1);

                BoConnection.WriteCommand(0x21, newData);
                byte[] result = BoConnection.Read();
                // The unit's reply is parsed back into State.CurrentConfiguration, so shared state
                // reflects what the unit reports rather than what was sent.
                BoParsing.ParseConfiguration(result);
                // Raised only after a successful reply and while the lock is still held, so
                // handlers run on this thread before any other command can start.
                OnCommandCompleted(new CommandCompletedEventArgs(CommandCompletedEventArgs.Command.SET_CONFIGURATION, true));
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                Monitor.Exit(readWrite);
            }
        }

        public static void UpdateFirmware(byte[] data)
        {


            try
            {
                Monitor.Enter(readWrite);
                disableSendingCommands = true;
                BoConnection.WriteCommand(0x50, data);
                BoConnection.Read();
                // Thirty-second wait with the lock held and sending disabled, so no command
                // reaches the unit during this period.
                Thread.Sleep(30000);
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                Monitor.Exit(readWrite);
                disableSendingCommands = false;
            }


        }
        public static void SetUnitTime(DateTime time)
        {

            string s_time = time.ToString("yyyy-MM-dd;HH:mm:ss;fff", System.Globalization.CultureInfo.InvariantCulture);
            // Payload is the same 23-character timestamp format as Download, without a terminator.
            byte[] data = Encoding.ASCII.GetBytes(s_time);
            try
            {
                Monitor.Enter(readWrite);
                BoConnection.WriteCommand(0x22, data);
                BoConnection.Read();
                OnCommandCompleted(new CommandCompletedEventArgs(CommandCompletedEventArgs.Command.SYNCHRONIZE_TIME, true));
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                Monitor.Exit(readWrite);
            }


        }

        public static PQSmartUnit GetSystemInfo()
        {
            try
            {
                Monitor.Enter(readWrite);
                BoConnection.WriteCommand(0x14);
                byte[] result = BoConnection.Read();
                // BoConnection.Connect stores this parsed unit in State.ConnectedUnit.
                return BoParsing.ParseSystemInfo(result);

            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                Monitor.Exit(readWrite);
            }
            return null;
        }

        private static void PrettyPrint(byte[] result)
        {


            StringBuilder sb = GetPrettyPrintBytes(result);

            // Appends the hex dump to the log file, creating the file if it does not exist.
            using (StreamWriter sw = new StreamWriter(new FileStream("C:\\usbwrapperlog\\systeminfo.txt", FileMode.Append, FileAccess.Write)))
            {
                sw.Write(sb.ToString());
            }
        }

        private static StringBuilder GetPrettyPrintBytes(byte[] result)
        {
            StringBuilder sb = new StringBuilder();
            // Each byte becomes two uppercase hex digits and a space, with a line break after
            // every 16 bytes; 20 bytes give one full line and a second line of four values with no
            // trailing break.
            int charsInARow = 0;
            for (int i = 0; i < result.Length; i++)
            {

                sb.Append(String.Format("{0:X2} ", result[i]));
                charsInARow++;
                if (charsInARow == 16)
                {
                    sb.AppendLine();
                    charsInARow = 0;
                }
            }

            return sb;
        }


        public static void SetSystemInfo(string serial, string model, float memory)
        {
            try
            {
                Monitor.Enter(readWrite);
                // Fixed 204-byte layout: null-terminated serial at offset 0, null-terminated model
                // at offset 100, and the 4-byte float memory size at offset 200; each string,
                // including its terminator, must fit in 100 bytes to stay in its slot.
                byte[] buf = new byte[204];
                byte[] ser = Encoding.ASCII.GetBytes(serial + '\0');
                byte[] mod = Encoding.ASCII.GetBytes(model + '\0');
                // BitConverter emits the float in the machine's byte order.
                byte[] mem = BitConverter.GetBytes(memory);
                Array.Copy(ser, 0, buf, 0, ser.Length);
                Array.Copy(mod, 0, buf, 100, mod.Length);
                Array.Copy(mem, 0, buf, 200, mem.Length);
                BoConnection.WriteCommand(0x52, buf);
                BoConnection.Read();
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                Monitor.Exit(readWrite);
            }
        }

        public static void Calibrate()
        {
            try
            {
                Monitor.Enter(readWrite);
                // Uses the serial of the currently connected unit, so State.ConnectedUnit must be
                // set before calling.
                string ser = State.ConnectedUnit.Serial + '\0';
                byte[] serial = Encoding.ASCII.GetBytes(ser);
                // Sent as a 100-byte zero-padded buffer that starts with the null-terminated
                // serial.
                byte[] buf = new byte[100];
                Array.Copy(serial, 0, buf, 0, serial.Length);
                BoConnection.WriteCommand(0x53, buf);
                BoConnection.Read();
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                Monitor.Exit(readWrite);
            }

        }
        #endregion

        public delegate void CommandCompletedEventHandler(CommandCompletedEventArgs ccea);
        public static event CommandCompletedEventHandler CommandCompleted;
        private static void OnCommandCompleted(CommandCompletedEventArgs e)
        {
            // Handlers run synchronously on the thread that completed the command.
            if (CommandCompleted != null) { CommandCompleted.Invoke(e); }
        }


        private static void HandleException(Exception exc)
        {
            // Unwraps only when both the exception and its inner exception are exactly
            // MetrumUsbHidConnectionException, since subclasses do not match GetType; a nonzero
            // error code becomes a message naming the code and byte 1 of ReplyToCommand, both as
            // two hex digits.
            if (exc.GetType().Equals(typeof(MetrumUsbHidConnectionException)) &&
                exc.InnerException != null &&
                exc.InnerException.GetType().Equals(typeof(MetrumUsbHidConnectionException)))
            {
                MetrumUsbHidConnectionException me = (MetrumUsbHidConnectionException)exc.InnerException;
                if (me.ErrorCode != 0x00)
                {
                    throw new PQSmartAppException(String.Format("Error code {0:X2} for command {1:X2}",
                        me.ErrorCode, me.ReplyToCommand[1]));
                }
            }

            // Reached in every other case, including an error code of zero, so this method never
            // returns normally and every command failure reaches the caller as
            // PQSmartAppException.
            throw new PQSmartAppException("Communication exception", exc);
        }


    }
}
