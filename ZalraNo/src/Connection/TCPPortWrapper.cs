/*
 * Meter connection over TCP. connect takes the IP and port from the meter model, opens a TcpClient
 * and keeps its stream. login waits, sends the serial number and answers text prompts. The two
 * readData overloads either drain text within a time window or do one byte read. writeData drops
 * pending input before sending ASCII. close sends a closing message, waits three seconds and
 * closes the stream and client.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Runtime;
using ZalraNo.Model;
using System.Net;
using System.Net.Sockets;
using ZalraNo.Parsing;

namespace ZalraNo.Connection
{
  public class TCPPortWrapper : IMeterConnection, IDisposable
  {
    protected virtual void OnDownloaded1K(EventArgs e)
    {
      if (Downloaded1K != null)
      {
        Downloaded1K(this, e);
      }
    }
    public event EventHandler Downloaded1K;
    #region variables
    private TcpClient client;
    private IPAddress remoteAddr;
    private int port;
    private NetworkStream stream;

    /// <summary>
    /// Set only after a socket opens; close does nothing while this is false.
    /// </summary>
    private bool cm_SocketOpened = false;

    //Flags used in aborting a connection attempt
    private bool abortConnect = false;
    private bool cm_login = false;
    #endregion

    public TCPPortWrapper() { }

    public void SetPort(int Port)
    {
      this.port = Port;
    }
    /// <summary>
    /// Returns 0 on a parsable address and -1 otherwise, instead of throwing.
    /// </summary>
    public int SetIP(string IP)
    {
      try
      {
        this.remoteAddr = IPAddress.Parse(IP);
        return 0;
      }
      catch
      {
        return -1;
      }
    }
    /// <summary>
    /// Any failure, including a port string that Int32.Parse rejects, closes the client and is
    /// rethrown wrapped. A client from an earlier connect is closed before the new one is made.
    /// </summary>
    public bool connect(MeterInfoModel meterInfoModel)
    {
      bool retVal = false;

      try
      {
        cm_SocketOpened = false;

        //set Port value
        this.SetPort(Int32.Parse(meterInfoModel.IpPort));
        //set IP value
        if (this.SetIP(meterInfoModel.IpAddress) != 0)
        {
          throw (new Exception("Wrong IP address"));
        }

        //Create an IPEndPoint , IP address + port
        IPEndPoint remoteEndPoint = new IPEndPoint(remoteAddr, port);
        //Create a TCP socket, closing the one of an earlier connect
        if (client != null) client.Close();
        client = new TcpClient(meterInfoModel.IpAddress, port);

        cm_SocketOpened = true;
        retVal = true;

        stream = client.GetStream();
      }
      catch (Exception ex)
      {
        try
        {
          client.Close();
        }
        catch { };
        throw (new CalrevelConnectionException("Failed to connect on TCP port", ex));
      }

      return retVal;
    }
    public bool ForceClose()
    {
      try
      {
        client.Close();
      }
      catch (Exception ex)
      {
        throw (new CalrevelConnectionException("Failed to force close TCP connection", ex));
      }
      return true;
    }
    /// <summary>
    /// Close control port sockets
    /// </summary>
    public bool close(MeterInfoModel meterInfoModel)
    {
      bool retVal = false;
      if (cm_SocketOpened)
      {
        try
        {
          // Sends the serial number plus "a0", then waits 3000 ms before closing.
          byte[] message = Encoding.ASCII.GetBytes(meterInfoModel.SerialNumber + "a0");
          stream.Write(message, 0, message.Length);
          System.Threading.Thread.Sleep(3000);
          stream.Close();
          client.Close();
          retVal = true;
        }
        catch (Exception ex)
        {
          stream.Close();
          throw (new CalrevelConnectionException("Failed to close TCP connection", ex));
        }
      }
      return retVal;

    }
    /// <summary>
    /// Spins until data arrives or waitTime ms pass, then reads 8192-byte chunks while data
    /// remains. It sleeps 250 ms after each chunk, all within waitTime counted from the start. With
    /// waitTime 100, only one chunk is read. Returns an empty string if nothing arrives.
    /// </summary>
    public string readData(int waitTime)
    {
      string retVal = String.Empty;
      int iStart = 0;
      var bytesRead = 0;

      try
      {
        Byte[] bytesIn = new Byte[8192];
        bytesRead = 0;
        client.ReceiveTimeout = waitTime;
        iStart = Environment.TickCount;

        //wait for the data to read
        do
        {
        } while (!stream.DataAvailable && Environment.TickCount - iStart < waitTime);

        if (stream.DataAvailable)
        {

          //read available data
          while (stream.DataAvailable && Environment.TickCount - iStart < waitTime)
          {
            bytesRead = stream.Read(bytesIn, 0, bytesIn.Length);
            retVal += Parser.GetEncoding().GetString(bytesIn, 0, bytesRead);

            //Wait a little, data may come again or modem may something
            Thread.Sleep(250);
          }
        }
      }
      catch (Exception ex)
      {
        throw (new CalrevelConnectionException("Failed to read data on TCP connection", ex));
      }
      return retVal;
    }
    /// <summary>
    /// A single Read can return fewer bytes than requested; the result is trimmed to the count
    /// actually read.
    /// </summary>
    public byte[] readData(int nrOfBytes, int waitTime)
    {
      byte[] bytesIn = new Byte[nrOfBytes];
      Byte[] readData = new Byte[0];
      int bytesRead = 0;

      try
      {
        client.ReceiveTimeout = waitTime;
        bytesRead = stream.Read(bytesIn, 0, nrOfBytes);

        readData = new Byte[bytesRead];

        for (int i = 0; i < bytesRead; i++)
        {
          readData[i] = bytesIn[i];
        }
      }
      catch (Exception ex)
      {
        throw (new CalrevelConnectionException("Failed to read data on TCP connection", ex));
      }
      return readData;
    }
    /// <summary>
    /// Pending input is read and dropped first with a 5 ms wait, so later reads see only the reply
    /// to this write.
    /// </summary>
    public void writeData(String inData)
    {
      try
      {
        //read everything waiting before writing
        if (stream.DataAvailable) readData(100000, 5);

        //convert to byte
        Byte[] usedData = Encoding.ASCII.GetBytes(inData);
        client.SendTimeout = 2000;
        stream.Write(usedData, 0, usedData.Length);

      }
      catch (Exception ex)
      {
        throw (new CalrevelConnectionException("Failed to write data on TCP connection", ex));
      }

    }
    private void writeByteData(String data)
    {
      writeData(data);
    }
    /// <summary>
    /// Waits 6.5 s, then sends the serial number and expects "Login", "Password:" and "Logged in"
    /// in turn. A missing prompt returns false, and exceptions are wrapped.
    /// </summary>
    public bool login(MeterInfoModel meterInfoModel)
    {
      bool retVal = false;
      string data = "";
      try
      {
        cm_login = true;

        //wait a bit longer for acap to boot
        System.Threading.Thread.Sleep(6500);

        data = readData(100);
        writeData(meterInfoModel.SerialNumber);

        data = readData(5000);

        if (data.IndexOf("Login") != -1)
        {
          writeData("Admin\r");

          //read password prompt
          data = readData(3000);

          if (data.IndexOf("Password:") != -1)
          {
            writeData("<password>\r");
            data = readData(3000);
            if (data.IndexOf("Logged in") != -1)
              retVal = true;
          }
        }
      }
      catch (Exception ex)
      {
        throw (new CalrevelConnectionException("Failed to login on TCP connection", ex));
      }
      finally
      {
        cm_login = false;
      }
      return retVal;
    }

    public bool AbortConnect
    {
      get { return abortConnect; }
      set { abortConnect = value; }
    }
    #region IDisposable Members

    public void Dispose()
    {
      throw new Exception("The method or operation is not implemented.");
    }

    #endregion
  }
}
