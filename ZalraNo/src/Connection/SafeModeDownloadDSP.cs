/*
 * Downloads a measurement file from a meter in fixed-size packets and writes the payload bytes to
 * disk. Download sends one command built from the option flags and a time range, then reads the
 * first packet, whose first 8 bytes give the file length in hex. It then keeps requesting the next
 * packet until that length is reached or a stop flag is set. Every packet goes through
 * ReadWithResend, which retries ReadWithCheck; ReadWithCheck finds the header, reads the data, and
 * checks the packet index and checksum. The aborted, noCarrierDetected and dataTransferStopped
 * flags and indexCounter are shared state across these calls, and any set flag ends both loops.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ZalraNo.Connection;
using ZalraNo.Utils;

namespace ZalraNo.Connection
{
  public class SafeModeDownloadDsp
  {
    public delegate void PercentEventHandler(object sender, PercentEventArgs pe);
    /// <summary>
    /// Raises DownloadedPercent; Download calls this at most once per 500 ms of tick count.
    /// </summary>
    private void OnDownloadedPercent(PercentEventArgs pe)
    {
      if (DownloadedPercent != null)
      {
        DownloadedPercent(this, pe);
      }
    }
    public event PercentEventHandler DownloadedPercent;

    public const string ARG_PACKET_LENGTH_NA = "0";

    /// <summary>
    /// Payload bytes per packet after the header: 2048 - 7 = 2041.
    /// </summary>
    private int PacketDataSize
    {
      get { return this.PACKET_SIZE_FULL - this.HEADER_SIZE; } 
    }

    /// <summary>
    /// One of these values is stored under Data["ErrorCause"] on the exception that Download
    /// throws.
    /// </summary>
    public enum ErrorCause { ABORTED, NO_CARRIER, DATA_TRANSFER_STOPPED };

    private IMCOM_PortWrapperInterface conn;
    private Model.MeterInfoModel connectedMeter;
    private bool aborted;
    private bool noCarrierDetected;
    private bool dataTransferStopped;

    public IMCOM_PortWrapperInterface Connection
    {
      get { return conn; }
      set { conn = value; }
    }
    public Model.MeterInfoModel ConnectedMeter
    {
      get { return connectedMeter; }
      set { connectedMeter = value; }
    }
    private int READ_TIMEOUT = 40000;
    private int WAIT_BEFORE_RESEND = 2000;
    private int MAX_ATTEMPTS = 10;
    private int PACKET_SIZE_FULL = 2048;
    private int HEADER_SIZE = 7;

    /// <summary>
    /// Index of the last accepted packet. Starting at -1 lets the first packet, index 0, pass the
    /// indexCounter + 1 check.
    /// </summary>
    private int indexCounter = -1;
    private bool firstPackage = true;

    public SafeModeDownloadDsp(ZalraNo.Model.MeterInfoModel meter, IMCOM_PortWrapperInterface connection)
    {
      this.connectedMeter = meter;
      this.conn = connection;
    }

    public bool Aborted
    {
      get { return aborted; }
      set { aborted = value; }
    }
    public bool NoCarrierDetected
    {
      get { return noCarrierDetected; }
    }
    public bool DataTransferStopped
    {
      get { return dataTransferStopped; }
      set { dataTransferStopped = value; }
    }
    /// <summary>
    /// Checked by the Download loop and by the ReadWithResend retry loop, so setting Aborted from
    /// another caller stops both.
    /// </summary>
    private bool StopDownload
    {
      get
      {
        if (aborted || noCarrierDetected || dataTransferStopped) { return true; }
        else { return false; }
      }
    }

    public void Download(string filePath, bool reqMedMinMax, bool reqHarmonics, bool reqFreq, bool interHarm, bool shortFlicker, DateTime from, DateTime to)
    {
      Download(filePath, reqMedMinMax, reqHarmonics, reqFreq, interHarm, shortFlicker, false, from, to);
    }
    /// <summary>
    /// Precedence for the command digit is hourValues, then shortFlickerEverything, then interHarm,
    /// then the reqMedMinMax combinations. For example, reqMedMinMax true, reqHarmonics false and
    /// reqFreq true gives "0".
    /// </summary>
    public void Download(string filePath, bool reqMedMinMax, bool reqHarmonics, bool reqFreq, bool interHarm, bool shortFlickerEverything, bool hourValues, DateTime from, DateTime to)
    {
      // Clears leftover input so the first header read does not pick up stale bytes; flags and
      // index state are reset for the new transfer.
      Flush();
      this.aborted = false;
      this.noCarrierDetected = false;
      this.dataTransferStopped = false;
      this.firstPackage = true;
      long fileLength = 0;
      int bytesReceived = 0;

      indexCounter = -1;

      try
      {
        // Send packet meter command
        //'A' = PT_READ_MEAS_CONT = Readout of measured values continuous (nonstop, no resend)
        string cmd = "A`";
        if (hourValues) { cmd += "9"; }
        else if (shortFlickerEverything) { cmd += "8"; }
        else if (interHarm) { cmd += "5"; }
        else if (reqMedMinMax)
        {
          if (reqHarmonics) { if (reqFreq) { cmd += "1"; } else { cmd += "4"; } }
          else if (reqFreq) { cmd += "0"; } else { cmd += "3"; }
        }
        else { cmd += "2"; }
        cmd += ARG_PACKET_LENGTH_NA;
        // Both dates use the invariant culture and are joined with no separator between them.
        string arguments = from.ToString("yyyy-MM-dd;HH:mm:ss;fff", System.Globalization.CultureInfo.InvariantCulture) + to.ToString("yyyy-MM-dd;HH:mm:ss;fff", System.Globalization.CultureInfo.InvariantCulture);
        cmd += arguments;
        this.Connection.WriteData(this.connectedMeter.SerialNumber + cmd);
        Logger.LogBytes(Encoding.ASCII.GetBytes(connectedMeter.SerialNumber + cmd));
        int nextLoggedTime = Environment.TickCount;

        byte[] readBytes = this.ReadWithResend();

        Logger.LogBytes(readBytes);

        // The first packet's payload starts with the file length as 8 ASCII hex digits, for
        // example "00001000" = 4096 bytes.
        string fileLengthString = Encoding.ASCII.GetString(readBytes, 0, 8);
        fileLength = long.Parse(fileLengthString, System.Globalization.NumberStyles.HexNumber);

        // The first packet spends 10 payload bytes on its prefix, so it carries only 2041 - 10 =
        // 2031 file bytes.
        bytesReceived = this.PacketDataSize - 10;

        using (FileStream fs = new FileStream(filePath, FileMode.Create))
        {
          using (BinaryWriter bw = new BinaryWriter(fs))
          {
            // For a 4096-byte file this writes 2031 bytes, leaving 2065 bytes still to come.
            bw.Write(readBytes, 10, (int)Math.Min(fileLength, bytesReceived));

            while (!this.StopDownload && bytesReceived < fileLength)
            {
              this.WriteSendNext();

              byte[] data = this.ReadWithResend();

              // if all bytes has been read, remove end bytes (checksum etc)
              if (fileLength - bytesReceived < this.PacketDataSize)
              {
                Logger.LogPackage("Stripping end bytes");
                Array.Resize(ref data, (int)((fileLength - bytesReceived) % this.PacketDataSize));
              }

              // Report progress
              int ticksNow = Environment.TickCount;
              // Progress uses bytesReceived from before this packet is added.
              if (ticksNow - nextLoggedTime > 500)
              {
                nextLoggedTime = ticksNow;
                double perc = (double)bytesReceived / (double)fileLength;
                var e = new PercentEventArgs();
                e.PercentDouble = perc * 100.0;
                this.OnDownloadedPercent(e);
              }

              bw.Write(data);
              bytesReceived += data.Length;
              bw.Flush();
            }

            // Check if completed file
            if (bytesReceived < fileLength)
            {
            
              throw new CalrevelConnectionException("Transfer interrupted");
            }
            else
            {
              // A failure to send the completion message is ignored, because the file is already
              // complete.
              try
              {
                this.DownloadComplete();
              }
              catch { }
            }
          }
        }
      }
      catch (Exception ex)
      {

        // Every failure is rewrapped. The message and ErrorCause follow the first flag set, in the
        // order aborted, no carrier, data stopped.
        string message = "Download failed (Safe mode Dsp)";
        if (this.aborted) { message = "Download aborted by user (Safe mode Dsp)"; }
        else if (this.noCarrierDetected) { message = "Download interrupted - NO CARRIER (Safe mode Dsp)"; }
        else if (this.dataTransferStopped) { message = "Download interrupted - no data coming (Safe mode Dsp)"; }

        CalrevelConnectionException mce = new CalrevelConnectionException(message, ex);

        if (this.aborted) { mce.Data["ErrorCause"] = ErrorCause.ABORTED; }
        else if (this.noCarrierDetected) { mce.Data["ErrorCause"] = ErrorCause.NO_CARRIER; }
        else if (this.dataTransferStopped) { mce.Data["ErrorCause"] = ErrorCause.DATA_TRANSFER_STOPPED; }

        throw mce;
      }
      finally
      {
        this.Flush();
      }
    }
    /// <summary>
    /// Tries ReadWithCheck up to MAX_ATTEMPTS times. After each failure it flushes input, then
    /// requests either the next packet or a resend. Two header timeouts in a row set
    /// dataTransferStopped, which ends the loop early. Every failure, including running out of
    /// attempts, surfaces as a CalrevelConnectionException.
    /// </summary>
    private byte[] ReadWithResend()
    {
      try
      {
        int attempts = 0;
        int timeoutsInARow = 0;
        bool success = false;
        byte[] data = new byte[0];

        while (!this.StopDownload && attempts < this.MAX_ATTEMPTS && !success)
        {
          try
          {
            data = this.ReadWithCheck();
            success = true;
          }
          catch (Exception ex)
          {
            System.Threading.Thread.Sleep(1);
            this.Flush();

            // Any failure other than a header timeout resets the count, so only consecutive
            // timeouts stop the transfer.
            if (ExcSaysHeaderTimeout(ex)) { timeoutsInARow++; } else { timeoutsInARow = 0; }
            if (timeoutsInARow > 1) { this.dataTransferStopped = true; }

            // The meter repeated the packet already accepted, so this asks for the next one
            // instead of a resend.
            if (this.ExcSaysSamePacket(ex))
            {
              WriteSendNext();
              Logger.LogPackage("SAME PACKAGE AS LAST: Send next!");
            }
            else
            {
              this.WriteResend();
            }

            attempts++;
          }
        }
        if (!success) { throw new Exception("Read aborted after " + attempts.ToString() + " attempts"); }

        return data;
      }
      catch (Exception ex)
      {
        throw new CalrevelConnectionException("Safe mode read with resend failed");
      }
    }
    /// <summary>
    /// Header bytes after the start byte hold a big-endian packet index in [0..1] and a checksum in
    /// [4..5]; for example, 0x00 0x05 gives index 5. A short payload read is checked for "NO
    /// CARRIER". indexCounter advances only after both the index check and the checksum check pass.
    /// </summary>
    private byte[] ReadWithCheck()
    {
      try
      {
        byte[] header = this.ReadHeaderDiscardLeftovers();

        byte[] data = this.ReadPacket(this.PacketDataSize);

        Logger.LogBytesPackage("READ PACKET DATA", data);


        if (data.Length < this.PacketDataSize)
        {
          string trailingReadData = Encoding.ASCII.GetString(data);

          if (trailingReadData.Contains("NO CARRIER")) { this.noCarrierDetected = true; }

          throw new Exception("Only " + data.Length.ToString() + "data bytes read");
        }


        int nextIndex = header[0] * 256 + header[1];
        int checksum = header[4] * 256 + header[5];
        // Accepts the wrap from 65535 back to 0 as the next index.
        if (!(indexCounter == 65535 && nextIndex == 0))
        {
          if (nextIndex != indexCounter + 1)
          {
            Exception ex = new Exception("Unexpected package index: " + nextIndex.ToString() + ", latest index: " + indexCounter.ToString());
            // Marks a repeat of the last index so that ReadWithResend sends "next" rather than
            // "resend".
            if (nextIndex == indexCounter) { ex.Data.Add("samePacketAsLast", true); }
            throw ex;
          }
        }

        if (!CheckSumOK(data, checksum))
        {
          throw new Exception("Check sum not OK");
        }

        indexCounter = nextIndex;
        return data;
      }
      catch (Exception ex)
      {
        Logger.LogPackage("ReadWithCheck exception , last package index " + indexCounter.ToString() + ex.ToString());
        throw new CalrevelConnectionException("Read with check failed", ex);
      }
    }
    /// <summary>
    /// Plain byte sum compared modulo 65536. For example, 2041 bytes of 0xFF sum to 520455, and
    /// 520455 % 65536 = 61703.
    /// </summary>
    private static bool CheckSumOK(byte[] block, int receivedCheckSum)
    {
      int checkSum = 0;
      for (int i = 0; i < block.Length; i++)
      {
        checkSum += block[i];
      }
      Logger.LogPackage("Received: " + receivedCheckSum.ToString() + " calc: " + checkSum.ToString());
      if (checkSum % 65536 == receivedCheckSum)
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Reads one byte at a time until the ASCII '1' start byte, then reads the remaining 6 header
    /// bytes. Skipped bytes are logged and scanned for "NO CARRIER". A failure with nothing skipped
    /// is tagged headerTimeout.
    /// </summary>
    private byte[] ReadHeaderDiscardLeftovers()
    {
      List<byte> discarded = new List<byte>();

      try
      {
        bool headerFound = false;
        while (!headerFound)
        {
          byte[] b = this.Connection.ReadDataBytes(1, this.READ_TIMEOUT);
          if (b[0] == '1') // packet start header
          {
            headerFound = true; // ignore leftovers
          }
          else
          {
            discarded.Add(b[0]);
          }
        }

        // Should only be HEADER_SIZE - 1 bytes left now
        byte[] header = this.ReadPacket(this.HEADER_SIZE - 1);
        Logger.LogBytesPackage("READ HEADER", header);
        return header;
      }
      catch (Exception ex)
      {
        Exception ex2 = new Exception("Readin header failed", ex);
        if (discarded.Count == 0) { ex2.Data.Add("headerTimeout", true); }
        throw ex2;
      }
      finally
      {
        if (discarded.Count > 0)
        {
          byte[] discardedArray = discarded.ToArray();
          Logger.LogBytesPackage("DISCARDED " + discarded.Count.ToString() + " bytes!", discardedArray);

          string discardedString = Encoding.ASCII.GetString(discardedArray);
          if (discardedString.Contains("NO CARRIER")) { this.noCarrierDetected = true; }

        }
      }
    }
    /// <summary>
    /// Any read exception yields an empty array; ReadWithCheck then treats it as a short read.
    /// </summary>
    private byte[] ReadPacket(int noOfBytes)
    {

      try
      {
        return this.Connection.ReadDataBytes(noOfBytes, this.READ_TIMEOUT);
      }
      catch { }
      return new byte[0];
    }

    /// <summary>
    /// Waits 20 ms, then sends the serial number followed by "C200".
    /// </summary>
    private void WriteSendNext()
    {
      System.Threading.Thread.Sleep(20);

      Logger.LogPackage("-> SEND NEXT AT INDEX: " + indexCounter.ToString());
      string ss = this.ConnectedMeter.SerialNumber + "C200";
      this.Connection.WriteData(ss);
      Logger.LogBytesPackage("WRITE SEND NEXT", Encoding.ASCII.GetBytes(ss));
    }
    /// <summary>
    /// Waits WAIT_BEFORE_RESEND (2000 ms) before asking for the packet again.
    /// </summary>
    private void WriteResend()
    {
      System.Threading.Thread.Sleep(this.WAIT_BEFORE_RESEND);

      Logger.LogPackage("-> RESEND AT INDEX: " + indexCounter.ToString());
      string ss = this.ConnectedMeter.SerialNumber + "C210";
      this.Connection.WriteData(ss);
      Logger.LogBytesPackage("WRITE RESEND", Encoding.ASCII.GetBytes(ss));
    }
    private void DownloadComplete()
    {
      Logger.LogPackage("-> COMPLETE AT INDEX: " + indexCounter.ToString());

      string ss = this.ConnectedMeter.SerialNumber + "C220";
      this.Connection.WriteData(ss);
      Logger.LogBytesPackage("WRITE COMPLETE", Encoding.ASCII.GetBytes(ss));
    }

    /// <summary>
    /// Walks the InnerException chain, because ReadWithCheck and ReadHeaderDiscardLeftovers wrap
    /// the tagged exception.
    /// </summary>
    private bool ExcSaysSamePacket(Exception exc)
    {
      if (exc.Data != null)
      {
        if (exc.Data.Contains("samePacketAsLast"))
        {
          return true;
        }
      }

      if (exc.InnerException != null) { return this.ExcSaysSamePacket(exc.InnerException); }
      else { return false; }

    }
    private bool ExcSaysHeaderTimeout(Exception exc)
    {

      if (exc.Data != null)
      {
        if (exc.Data.Contains("headerTimeout"))
        {
          return true;
        }
      }

      if (exc.InnerException != null) { return this.ExcSaysHeaderTimeout(exc.InnerException); }
      else { return false; }

    }

    /// <summary>
    /// Runs only when the connection's exact runtime type is MCOM_SerialPort. It reads up to 10000
    /// bytes with a 2000 ms wait, then discards the input buffer.
    /// </summary>
    private void Flush()
    {
      if (this.Connection.GetType() == typeof(MCOM_SerialPort))
      {
        MCOM_SerialPort sp = (MCOM_SerialPort)this.Connection;
        sp.ReadDataBytes(10000, 2000);
        sp.SerialPort.DiscardInBuffer();
        sp.SerialPort.BaseStream.Flush();
      }
    }
    public static bool SafeModeAvailable(int[] dspVersion, int[] avrVersion, string serial)
    {
      if (dspVersion.Length != 4 || avrVersion.Length != 4)
      {
        throw new Exception("Each version number array should consist of 4 integers");
      }

      if (!CommandsUtil.IsVersionHigherOrEqualTo(dspVersion, new int[] { 0, 4, 4, 2 })) { return false; }
      else
      {
        // Number 7 must not be zero (by default, when customer does not buy any communication module)
        // if there is no communication module, then the GUI crash.
        if (serial.StartsWith("050801") && serial[6].Equals('0'))
        {
          if (!CommandsUtil.IsVersionHigherOrEqualTo(avrVersion, new int[] { 1, 3, 0, 1 }))
          {
            return false;
          }
        }
        else if (!CommandsUtil.IsVersionHigherOrEqualTo(avrVersion, new int[] { 3, 3, 1, 48 })) { return false; }
      }

      return true;
    }


  }
}
