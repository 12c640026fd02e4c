/*
 * Downloads a stretch of measurement data from a meter over the current connection with a packet
 * protocol and writes the received data to a file. Download sends a request built from the meter
 * serial number and the chosen data flags. It then keeps calling ReadWithResend, which gets
 * 132-byte packets through ReadWithCheck and ReadOnePackage and answers each one with an OK,
 * resend or abort byte. StripGarbage trims each payload according to a state counter that advances
 * across calls. The payload bytes are buffered in memory and written to the file in a finally
 * block, so they are written even after a failure. The packet index, strip state and first-package
 * flag are shared static fields that Download resets at its start, and Connection and
 * ConnectedMeter must be set beforehand.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.IO;
using System.Threading;
using ZalraNo.Utils;
using System.Configuration;
using ZalraNo.Model;

namespace ZalraNo.Connection {
    public static class SafeModeDataHandler {
        #region static fields
        /// <summary>
        /// Index of the last accepted packet; -1 means none yet, so the first packet of a download
        /// must carry index 0.
        /// </summary>
        private static int indexCounter = -1;
        /// <summary>
        /// Read timeouts in milliseconds for serial, TCP and modem reads; Download may replace them
        /// from app settings.
        /// </summary>
        private static int TIMEOUT_SERIAL = 3000;
        private static int TIMEOUT_TCP = 5000;
        private static int TIMEOUT_MODEM = 5000;
        /// <summary>
        /// Number of failed reads ReadWithResend allows before it sends abort.
        /// </summary>
        private static int MAX_ATTEMPTS = 20;
        /// <summary>
        /// State of StripGarbage: 1 until the marker byte is found, 2 and 4 drop a leading byte, 3
        /// searches for the empty-register pattern, and 5 or more pass data unchanged.
        /// </summary>
        private static int garbageStripFix = 1;
        /// <summary>
        /// Makes the first serial read of a download use a 60000 ms timeout instead of
        /// TIMEOUT_SERIAL.
        /// </summary>
        private static bool firstPackage = true;
        private static IMCOM_PortWrapperInterface conn;
        private static MeterInfoModel connectedMeter;
        /// <summary>
        /// Text of the previous block, kept by StripGarbage state 3 so that a pattern split across
        /// two blocks is still found; the 'x' filler cannot form part of that pattern.
        /// </summary>
        private static string latestBlockString = "xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx";

        #endregion

        #region private-fields

        public delegate void PercentEventHandler(PercentEventArgs pe);
        private static event PercentEventHandler DownloadedPercent_Event;

        #endregion

        #region puplic properties
        /// <summary>
        /// Must be set before Download; its exact runtime type decides whether reads take the
        /// serial or the non-serial path.
        /// </summary>
        public static IMCOM_PortWrapperInterface Connection {
            get { return conn; }
            set { conn = value; }
        }

        /// <summary>
        /// Download reads SerialNumber and ConnType from this meter, so it must be set first.
        /// </summary>
        public static MeterInfoModel ConnectedMeter {
            get { return connectedMeter; }
            set { connectedMeter = value; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Same as the full overload with shortFlicker false.
        /// </summary>
        public static void Download(string filePath, bool reqMedMinMax, bool reqHarmonics, bool reqFreq, bool interHarm, DateTime from, DateTime to) {
            Download(filePath, reqMedMinMax, reqHarmonics, reqFreq, interHarm, false, from, to);
        }
        public static void Download(string filePath, bool reqMedMinMax, bool reqHarmonics, bool reqFreq, bool interHarm, bool shortFlicker, DateTime from, DateTime to) {
            // Reset all per-download state so that the previous run's packet index, strip state
            // and remembered text do not affect this one.
            firstPackage = true;
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            int loaded = 0;
            int blockSize = 0;
            indexCounter = -1;
            garbageStripFix = 1;
            latestBlockString = new string('x', 128);

            // A modem connection gets a 5000 ms serial timeout, but a SafeModeTimeoutSerial
            // setting below still overrides it.
            if (ConnectedMeter.ConnType == "MODEM") {
                TIMEOUT_SERIAL = 5000;
            }

            // A setting that is missing or fails to parse leaves the current value unchanged.
            if (ConfigurationManager.AppSettings["SafeModeTimeoutSerial"] != null) {
                try {
                    TIMEOUT_SERIAL = int.Parse(ConfigurationManager.AppSettings["SafeModeTimeoutSerial"]);
                } catch { }
            }

            if (ConfigurationManager.AppSettings["SafeModeTimeoutModem"] != null) {
                try {
                    TIMEOUT_MODEM = int.Parse(ConfigurationManager.AppSettings["SafeModeTimeoutModem"]);
                } catch { }
            }

            if (ConfigurationManager.AppSettings["SafeModeTimeoutTCP"] != null) {
                try {
                    TIMEOUT_TCP = int.Parse(ConfigurationManager.AppSettings["SafeModeTimeoutTCP"]);
                } catch { }
            }

            try {
                // A from date before 2005-01-01 selects the Q commands, which carry no date range;
                // later dates select the R_ commands with the range appended. The flags are tested
                // in order: shortFlicker, then interHarm, then reqMedMinMax combined with
                // reqHarmonics and reqFreq. For example, reqMedMinMax with reqFreq but no
                // harmonics sends Q10 or R_0.
                if (from < new DateTime(2005, 1, 1)) {
                    //Send command
                    if (shortFlicker) {
                        conn.WriteData(connectedMeter.SerialNumber + "Q18");
                    } else if (interHarm) {
                        conn.WriteData(connectedMeter.SerialNumber + "Q15");
                    } else if (reqMedMinMax) {
                        if (reqHarmonics) {
                            if (reqFreq) {
                                conn.WriteData(connectedMeter.SerialNumber + "Q11");
                            } else {
                                conn.WriteData(connectedMeter.SerialNumber + "Q14");
                            }
                        } else {
                            if (reqFreq) {
                                conn.WriteData(connectedMeter.SerialNumber + "Q10");
                            } else {
                                conn.WriteData(connectedMeter.SerialNumber + "Q13");
                            }
                        }
                    } else {
                        conn.WriteData(connectedMeter.SerialNumber + "Q12");
                    }
                } else {
                    // Both dates use the invariant 23-character format yyyy-MM-dd;HH:mm:ss;fff and
                    // are joined with no separator, so the range adds 46 characters after the
                    // command.
                    string fromToStr = from.ToString("yyyy-MM-dd;HH:mm:ss;fff", System.Globalization.CultureInfo.InvariantCulture) + to.ToString("yyyy-MM-dd;HH:mm:ss;fff", System.Globalization.CultureInfo.InvariantCulture);
                    if (shortFlicker) {
                        conn.WriteData(connectedMeter.SerialNumber + "R_8" + fromToStr);
                    } else if (interHarm) {
                        conn.WriteData(connectedMeter.SerialNumber + "R_5" + fromToStr);
                    } else if (reqMedMinMax) {
                        if (reqHarmonics) {
                            if (reqFreq) {
                                conn.WriteData(connectedMeter.SerialNumber + "R_1" + fromToStr);
                            } else {
                                conn.WriteData(connectedMeter.SerialNumber + "R_4" + fromToStr);
                            }
                        } else {
                            if (reqFreq) {
                                conn.WriteData(connectedMeter.SerialNumber + "R_0" + fromToStr);
                            } else {
                                conn.WriteData(connectedMeter.SerialNumber + "R_3" + fromToStr);
                            }
                        }
                    } else {
                        conn.WriteData(connectedMeter.SerialNumber + "R_2" + fromToStr);
                    }
                }

                // Start time for the progress timer; a percent event fires at most once per 500
                // ms.
                int t0 = System.Environment.TickCount;

                //Wait so that meter has a chance to respond
                Thread.Sleep(100);

                //Read first block
                byte[] block = ReadWithResend();
                Utils.Logger.LogBytes(block);

                //Remove possible garbage
                block = StripGarbage(block);
                Utils.Logger.LogBytes(block);

                //Check that the first block is OK
                if (block[0] != '1') throw new Exception("No OK code received");

                //Check if the request was invalid
                if (block[1] == 'C') block[1] = (byte)'0';

                //Read number of samples
                string numberOfSamplesString = ASCIIEncoding.ASCII.GetString(block, 1, 8);
                // After the '1' status byte, bytes 1 to 8 hold the total data length as hex
                // digits; for example '00000200' gives 512. A 'C' in the first digit is replaced
                // by '0' just above, so this parse does not fail.
                blockSize = Int32.Parse(numberOfSamplesString, System.Globalization.NumberStyles.HexNumber);

                // exclude startindex and unused configdata (already read earlier)
                loaded = block.Length - 11;
                //Write data to file
                bw.Write(block, 11, Math.Min(blockSize, block.Length - 11));

                // The first payload carries 11 header bytes, so loaded counts only the data
                // written after them; the loop then reads further blocks until loaded reaches
                // blockSize.
                while (loaded < blockSize) {

                    //Read next block
                    byte[] nextBlock = ReadWithResend();

                    //Remove possible garbage
                    nextBlock = StripGarbage(nextBlock);

                    //Remove possible ending garbage
                    if (blockSize - loaded < 128) {
                        ZalraNo.Utils.Logger.LogPackage("Stripping end bytes");
                        // Cut the last block to the bytes still missing: with blockSize 512 and
                        // loaded 472, (512-472)%128 = 40 bytes are kept.
                        Array.Resize<byte>(ref nextBlock, (blockSize - loaded) % 128);
                    }

                    #region percentEvent
                    int t1 = System.Environment.TickCount;
                    // Progress is loaded over blockSize before this block is added; for example
                    // 256 of 512 reports 50.
                    if (t1 - t0 > 500) {
                        t0 = t1;
                        double divideResult = ((double)loaded / (double)blockSize);
                        PercentEventArgs pe = new PercentEventArgs();
                        pe.PercentDouble = divideResult * 100;
                        OnDownloadedPercent(pe);
                    }

                    #endregion

                    //Write data to file
                    bw.Write(nextBlock);
                    // loaded grows by the bytes actually written, which StripGarbage and the end
                    // trim can make fewer than 128.
                    loaded += nextBlock.Length;
                    bw.Flush();
                }

            } catch (Exception ex) {
                // Any failure, the header checks included, is rethrown with the original exception
                // as its inner exception.
                throw new CalrevelConnectionException("Safe mode download failed", ex);
            } finally {
                // Runs on success and on failure alike, so a partial download still writes
                // whatever was buffered and replaces any existing file.
                using (FileStream fs = new FileStream(filePath, FileMode.Create)) {
                    Byte[] bytes = ms.ToArray();
                    fs.Write(bytes, 0, bytes.Length);

                }

                try {
                    // Read 2 bytes with a 2000 ms timeout and discard them, ignoring any error,
                    // before the writer and its memory stream are closed.
                    Connection.ReadDataBytes(2, 2000);
                } catch { }
                bw.Close();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Trims a payload according to garbageStripFix, which advances as markers are found, so
        /// the same call treats successive blocks of one download differently.
        /// </summary>
        private static byte[] StripGarbage(byte[] data) {
            // State 1 keeps the bytes up to and including the first byte equal to 36 and moves to
            // state 2; if no such byte exists, the block is returned whole and the state stays 1.
            if (garbageStripFix == 1) {
                int index = 0;
                int dailyStartIndex = -1;
                foreach (byte b in data) {
                    if (b.Equals((byte)36)) {
                        garbageStripFix++;
                        dailyStartIndex = index;
                        break;
                    }
                    index++;
                }

                if (dailyStartIndex != -1) {
                    //Get special copy
                    byte[] block = new byte[dailyStartIndex + 1];
                    Array.Copy(data, block, dailyStartIndex + 1);
                    return block;
                }

            } else if (garbageStripFix == 2 || garbageStripFix == 4) {
                // States 2 and 4 drop the first byte, which leaves 127 of the 128 payload bytes;
                // the step from 2 to 3 also runs the state-3 search on that shortened block.
                byte[] withoutStartFlag = new byte[0x7F];
                Array.Copy(data, 1, withoutStartFlag, 0, 0x7F);

                garbageStripFix++;


                if (garbageStripFix == 3) {
                    withoutStartFlag = StripGarbage(withoutStartFlag);
                }

                return withoutStartFlag;

            } else if (garbageStripFix == 3) {
                // State 3 joins the previous block's text with this one, so a pattern spanning the
                // boundary between them is still found.
                string dataAsString = ASCIIEncoding.ASCII.GetString(data);
                string combinedString = latestBlockString + dataAsString;

                string emptyRegisterString = "0000\r\n0000\r\n00\r\n00000000\r\n+0.000E+00\r\n+0.000E+00\r\n+0.000E+00\r\n+0.000E+00\r\n";

                if (combinedString.Contains(emptyRegisterString)) {

                    // The pattern is 74 characters long, so adding 73 points at its last
                    // character; subtracting the previous text length turns that into an index in
                    // data. The copy keeps everything up to and including the pattern, and the
                    // state moves to 4.
                    int firstRegisterIndex = combinedString.IndexOf(emptyRegisterString) + 73 - latestBlockString.Length;

                    byte[] withoutEmptyRegister = new byte[firstRegisterIndex + 1];
                    Array.Copy(data, withoutEmptyRegister, firstRegisterIndex + 1);
                    garbageStripFix++;
                    return withoutEmptyRegister;
                }

                // With no match, this block is remembered for the next search. States 5 and above
                // fall through and return the data unchanged.
                latestBlockString = dataAsString;
            }

            return data;
        }

        /// <summary>
        /// Reads one verified payload and answers the meter after each try: OK on success, resend
        /// on failure, and abort once MAX_ATTEMPTS tries have failed.
        /// </summary>
        private static byte[] ReadWithResend() {
            try {
                int attempts = 0;
                bool okReceived = false;
                byte[] block = new byte[0];

                while (attempts < MAX_ATTEMPTS && okReceived == false) {

                    try {

                        block = ReadWithCheck();
                        okReceived = true;
                        WriteOK();
                    } catch {
                        Thread.Sleep(1);
                        // On a serial port, unread input is cleared so that leftover bytes of the
                        // failed packet are not read as part of the resent one.
                        if (conn.GetType() == typeof(MCOM_SerialPort)) {
                            MCOM_SerialPort msp = (MCOM_SerialPort)conn;
                            msp.SerialPort.DiscardInBuffer();
                            msp.SerialPort.BaseStream.Flush();
                        }
                        WriteResend();
                        attempts++;
                    }
                }

                if (okReceived == false) {
                    WriteAbort();
                    throw new Exception("Read aborted after " + attempts.ToString() + " attempts");
                }

                return block;
            } catch (Exception e) {
                // Every error, the abort included, is wrapped together with the last accepted
                // packet index.
                throw new CalrevelConnectionException("Safe mode read with resend failed, latest package index " + indexCounter.ToString(), e);
            }
        }

        /// <summary>
        /// Packet layout is a 2-byte big-endian index, then 128 payload bytes, then a 2-byte
        /// big-endian checksum of the first 130 bytes.
        /// </summary>
        private static byte[] ReadWithCheck() {

            #region reading and control
            try {

                byte[] wholePacket = ReadOnePackage(132);

                if (wholePacket.Length < 132) throw new Exception("Only " + wholePacket.Length.ToString() + " bytes read");

                // Example: bytes 0x01 and 0x02 give index 258.
                int packetIndex = ((int)wholePacket[0] << 8) + wholePacket[1];
                int receivedCheckSum = ((int)wholePacket[130] << 8) + wholePacket[131];

                byte[] block = new byte[128];
                Array.Copy(wholePacket, 2, block, 0, 128);

                byte[] wholePacketWithoutCheck = new byte[130];
                Array.Copy(wholePacket, 0, wholePacketWithoutCheck, 0, 130);

                Utils.Logger.LogPackage("P index " + packetIndex.ToString());
                Utils.Logger.LogBytesPackage("SM_OLD_PACK>", wholePacket);

                // The index must be one more than the last accepted one; the only exception is 0
                // following 0xFFFF, which is accepted as wrap-around.
                if (indexCounter == 0xffff && packetIndex == 0) {
                } else {
                    if (packetIndex != indexCounter + 1) throw new Exception("Unexpected package index: " + packetIndex.ToString() + ", latest index: " + indexCounter.ToString());
                }

                // indexCounter is stored only after the checksum passes, so a rejected packet can
                // be resent with the same index.
                if (!CheckSumOK(wholePacketWithoutCheck, receivedCheckSum)) throw new Exception("Check sum not OK");

                indexCounter = packetIndex;

                return block;

            } catch (Exception e) {
                Utils.Logger.LogPackage("ReadWithCheck exception, last package index " + indexCounter.ToString() + e.ToString());
                throw new CalrevelConnectionException("Read with check failed", e);
            }
            #endregion
        }

        /// <summary>
        /// The comparison checks the exact type, so only MCOM_SerialPort itself takes the serial
        /// branch; every other connection reads with TIMEOUT_TCP.
        /// </summary>
        private static byte[] ReadOnePackage(int size) {
            if (Connection.GetType().Equals(typeof(MCOM_SerialPort))) {
                #region serial
                // Only the exact setting value "true" uses the wrapper read; otherwise bytes are
                // read directly from the SerialPort.
                if (ConfigurationManager.AppSettings["SafeModeUseMCOMRead"] != null && ConfigurationManager.AppSettings["SafeModeUseMCOMRead"].Equals("true")) {
                    if (ConnectedMeter.ConnType == "MODEM" || ConnectedMeter.ConnType == "ETHERNET") {
                        return Connection.ReadDataBytes(size, TIMEOUT_MODEM);
                    }
                    return Connection.ReadDataBytes(size, TIMEOUT_SERIAL);
                } else {
                    MCOM_SerialPort msp = (MCOM_SerialPort)Connection;
                    SerialPort sp = msp.SerialPort;
                    return ReadOnePackageSerial(sp, size);

                }
                #endregion
            } else {
                #region tcp
                return Connection.ReadDataBytes(size, TIMEOUT_TCP);
                #endregion
            }
        }

        /// <summary>
        /// Reads one byte per call until size bytes have arrived; a timeout is logged and rethrown,
        /// which makes ReadWithResend request a resend.
        /// </summary>
        private static byte[] ReadOnePackageSerial(SerialPort port, int size) {
            int count = 0;

            // Only the first packet of a download may wait up to 60000 ms; every later one uses
            // TIMEOUT_SERIAL.
            if (firstPackage) {
                port.ReadTimeout = 60000;
            } else {
                port.ReadTimeout = TIMEOUT_SERIAL;
            }

            firstPackage = false;

            byte[] data = new byte[size];
            try {
                while (count < size) {
                    count += port.Read(data, count, 1);
                }
            } catch (Exception e) {
                Utils.Logger.Log(e.ToString());
                throw;
            }

            return data;
        }

        /// <summary>
        /// Reply bytes to the meter: '0' accepts a packet, '1' asks for a resend and '2' aborts.
        /// </summary>
        private static void WriteOK() {
            conn.WriteData("0");
            ZalraNo.Utils.Logger.LogPackage("---OK");
        }

        private static void WriteResend() {
            conn.WriteData("1");
            ZalraNo.Utils.Logger.LogPackage("---Resend");
        }

        private static void WriteAbort() {
            conn.WriteData("2");
            ZalraNo.Utils.Logger.LogPackage("---Abort");
        }

        /// <summary>
        /// Sums the 130 bytes as unsigned values; the largest possible sum, 130*255 = 33150, fits
        /// in the 16-bit received value, so the two are compared directly.
        /// </summary>
        private static bool CheckSumOK(byte[] block, int receivedCheckSum) {
            int sum = 0;
            for (int i = 0; i < block.Length; i++) {
                sum += block[i];
            }

            if (sum == receivedCheckSum) {
                return true;
            }

            return false;
        }


        #endregion

        #region events

        /// <summary>
        /// Forwards subscriptions to the private event that OnDownloadedPercent raises during
        /// Download.
        /// </summary>
        public static event PercentEventHandler DownloadedPercent {
            add { DownloadedPercent_Event += value; }
            remove { DownloadedPercent_Event -= value; }
        }

        private static void OnDownloadedPercent(PercentEventArgs pe) {
            // The event is raised only when at least one handler is attached.
            if (DownloadedPercent_Event != null) {
                DownloadedPercent_Event(pe);
            }
        }


        #endregion

        /// <summary>
        /// Requires exactly 4 version numbers. It returns true for major 4 or higher, or for major
        /// 1 or 3 with minor 2 or higher: {3,2,0,0} gives true, while {3,1,0,0} and {2,9,0,0} give
        /// false.
        /// </summary>
        public static bool SafeModeAvailable(int[] avrVersion) {
            if (avrVersion.Length != 4) {
                throw new Exception("Version number array should consist of 4 integers");
            }


            //If it's safe mode with new standard
            if (avrVersion[0] >= 4) {
                return true;
            }
            //If it's safe mode test software
            if (avrVersion[0] == 1 && avrVersion[1] >= 2) {
                return true;
            }
            //If it's MAP branch with safe mode
            if (avrVersion[0] == 3 && avrVersion[1] >= 2) {
                return true;
            }

            return false;

        }

    }

}
