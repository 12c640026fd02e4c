/*
 * Sends text and binary commands to a meter over a port wrapper and reads its replies, using one
 * of two wire protocols chosen by the meter's protocol type. The PQ100 protocol writes the serial
 * number plus an ASCII command, waits for a single OK byte and then reads data. The SC protocol
 * frames everything into fixed-size packages with a 16-byte header and an additive checksum, and
 * exchanges acknowledge packages. Queued commands and direct calls both end up in
 * ExecuteCommand_SC or ExecuteCommand_PQ100 while holding connectMonitor. Per-command state such
 * as READ_TIMEOUT and multipleOfEight is changed inside a command and restored in the callers'
 * finally blocks. Downloads stream into a file, and a real-time thread keeps queuing live-data
 * commands.
 */
namespace ZalraNo.Connection
{
	using System;
	using System.Threading;
	using System.Text;
	using System.Collections.Generic;
	using System.IO;
	using System.Diagnostics;
	using System.Globalization;
	using System.Configuration;
	using ZalraNo.Connection;
	using ZalraNo.Model;
	using ZalraNo.Parsing;
	using ZalraNo.Utils;

	/// <summary>
    /// Class for sending commands to Calrevel Energy and Power Quality Monitors and reading their replies.
    /// There are two top level method variants for running a command, one that queues the command, runs it on an internal thread
    /// and notifies the calling object of the command outcome using the CommandCompleted event and just returns nothing, and another one
    /// that runs the command on the calling thread and returns its data. The commands are just strings, the COMMAND-s defined
    /// in the class constants.
    /// Both variants share a lock on the connection, meaning for example that a timing demanding
    /// command always has to wait for a lengthy other command. Another task also
    /// executed on its own thread is the realtime data loop, that queues COMMAND_REALTIME at regular intervals.
    /// </summary>
    public class CommandController : IDisposable
    {
	// ===========================================================  CONSTANTS  ==================================================

		public const string COMMAND_REALTIME = "RealTime";
		public const string COMMAND_REALTIME_WAVEFORM = "RealTimeWaveform";
		public const string COMMAND_REALTIME_FLICKER_HARMONICS= "RealTimeFlickerHarmonics";
		public const string COMMAND_RESETENERGY = "ResetEnergy";
		public const string COMMAND_SYNCHRONIZE = "Synchronize";
		public const string COMMAND_WRITE_CONFIG = "WriteConfig";
		public const string COMMAND_READ_CONFIG = "ReadConfig";
		public const string COMMAND_ERASE_ALL_DATA = "EraseAllData";
		public const string COMMAND_ERASE_EVENT_DATA = "EraseEventData";
		public const string COMMAND_DOWNLOAD = "Download";
		public const string COMMAND_GENERIC_DOWNLOAD = "GenericDownload";
		public const string COMMAND_GETVERSION = "GetVersion";
		public const string COMMAND_UPLOAD__AVR = "UploadAvrFile";
		public const string COMMAND_UPLOAD__DSP = "UploadDspFile";
		public const string COMMAND_UPGRADE__DSP = "UpgradeDsp";
		public const string COMMAND_UPGRADE__PQX1_AVR = "UpgradePQX1Avr";
		public const string COMMAND_UPLOAD_FILE = "UploadFile";
		public const string COMMAND_GET_LICENSE = "GetLicense";
		public const string COMMAND_SET_LICENSE = "SetLicense";
		public const string COMMAND_USER_COMMAND = "USERCOMMAND";
		public const string COMMAND_USER_COMMAND_NO_DATA = "USERCOMMANDNODATA";
		public const string COMMAND_USER_COMMAND_BINARY = "USERCOMMANDBINARY";
		public const string COMMAND_GET_REAL_TIME_TEST_WAVEFORM = "GETREALTIMETESTWAVEFORM";
		public const string COMMAND_GET_VERSIONS_SC = "GetVersionsSC";
		public const string COMMAND_REBOOT = "Reboot";
		public const string COMMAND_TOPAVR = "TopAVRCommand";
		public const string COMMAND_TOPAVR_NODATA = "TopAVRCommandNoData";
		public const string COMMAND_SET_SYSTEM_INFO = "SetSystemInfo";
		public const string COMMAND_SET_SYSTEM_INFO_ADMIN = "SetSystemInfoAdmin";
		public const string COMMAND_GET_SYSTEM_INFO = "GetSystemInfo";
		public const string COMMAND_UPGRADE__TOP_AVR = "UpgradeTopAvr";
		public const string COMMAND_UPGRADE__MOTHERBOARD = "UpgradeMotherboard";
		/// <summary>
		/// Used as the acknowledge code that ReadReply_SC and Write_SC accept as success. It is
		/// also passed as the default source-format and destination-format byte of SC headers.
		/// </summary>
		const int ACK_OK = 0x30;
		const int ACK_RESEND = 0x40;
		const byte P_IDENTIFIER_NEW_COMMAND = 0x01;
		const byte P_IDENTIFIER_DATA = 0x02;
		/// <summary>
		/// ReadPackage_SC compares the type of a header's first identifier byte with this value to
		/// tell an acknowledge package (short body) from a data package (full body).
		/// </summary>
		const byte P_IDENTIFIER_RESPONSE = 0x03;
		const byte P_INFO_FIRST = 0x00;//							-00000000/-00 noOfPackages
		const byte P_INFO_NOT_LAST = 0x01; //					-00000001/-01 noOfPackages
		/// <summary>
		/// Write_SC keeps sending packages until it has written one whose package-info type is this
		/// value. ReadPackage_SC returns true when it receives one.
		/// </summary>
		const byte P_INFO_LAST = 0x07; //						-00000111/-07 noOfPackages
		const byte SOURCE_DEST__MOTHERBOARD_AVR = 0x37;
		const byte SOURCE_DEST__TOPBOARD_AVR = 0x38;
		const byte SOURCE_DEST__DSP= 0x39;
		const byte SOURCE_DEST_FORMAT__UNCOMPRESSED_PQX1 = 0x30;
		const byte SOURCE_DEST_FORMAT__RETREIVE_SYSTEM_INFO = 0x60;
		const byte SOURCE_DEST_FORMAT__SYSTEM_INFO = 0x61;
		const byte SOURCE_DEST_FORMAT__UPLOADING_DATA_LONGER_THAN_ONE_PACKET = 0x77;
		const byte SOURCE_DEST_FORMAT__AVR_COMMANDS = 0x63;
		/// <summary>
		/// Key put into exception Data by ReadPackage_SC when not a single header byte arrived.
		/// ReadWithAck uses it to answer with another OK instead of a resend request.
		/// </summary>
		const string EXC_DATA_NO_HEADER_RECEIVED = "exc. data: no header received";
		/// <summary>
		/// Key put into exception Data when a modem header or body contains the text NO CARRIER.
		/// ReadWithAck rethrows such exceptions at once instead of retrying.
		/// </summary>
		public const string EXC_DATA_NO_CARRIER = "exc. data: no carrier";
		string currentCommand = null;
		/// <summary>
		/// Set from any thread by AbortDownload and polled between packages in Read_SC and between
		/// blocks in ReadWithAck. It is cleared when consumed, so one request cancels one transfer.
		/// </summary>
		bool abortDataDownload = false;
		bool readAckOldWay = false;
		/// <summary>
		/// Only Read_SC and ReadWithAck check this flag, so an abort affects SC transfers. It does
		/// nothing to the PQ100 standard download loop or to the safe-mode handlers.
		/// </summary>
		public void AbortDownload()
		{
			this.abortDataDownload = true;
		}

		/// <summary>
		/// A package adds 18 bytes to its data: a 10-character serial, 6 header bytes and 2
		/// checksum bytes. That gives 274 bytes with the default 256 data bytes, or 2066 bytes with
		/// the 2048 used for SSR meters.
		/// </summary>
		private int PACKAGESIZE_READ { get { return(this.DATASIZE_READ+18); } }
		private int PACKAGESIZE_WRITE { get { return DATASIZE_WRITE+18; } }
		/// <summary>
		/// The constructor raises both data sizes to 2048 for SSR meters. Every SC package, read or
		/// written, carries exactly this many data bytes, padded with zeros when there is less
		/// data.
		/// </summary>
		private int DATASIZE_READ = 256;
		private int DATASIZE_WRITE = 256;
		/// <summary>
		/// Number of packages per acknowledged block in ReadWithAck. It is also encoded into the
		/// first identifier byte of written packages. ReadWithAckMode switches it between 1 and 8
		/// on non-SSR meters.
		/// </summary>
		private int NO_OF_PACKETS_BETWEEN_ACKS = 1;
		private int READ_TIMEOUT_GPRS = 5000;
		private int READ_TIMEOUT_MODEM = 30000;
		/// <summary>
		/// Working read timeout in milliseconds used by most reads. The constructor may replace it
		/// with the modem or GPRS value, and single commands raise it temporarily before
		/// ExecuteCommand or RunCommandNoThread restore the saved value.
		/// </summary>
		private int READ_TIMEOUT = 2500;
		/// <summary>
		/// When true, the PQ100 Download also checks for safe mode on TCP_SOCKET and ETHERNET
		/// connections. Otherwise only modem, serial and GPRS links are checked.
		/// </summary>
		bool safeModeTcp = false;
		public bool SafeModeTcp
		{
			get { return safeModeTcp; }
			set { safeModeTcp = value; }
		}

	// =====================================================  MEMBER VARIABLES  ==================================================

		private MeterInfoModel _connectedMeter;
		private IMCOM_PortWrapperInterface _connection;
		/// <summary>
		/// Held for the whole of each command by ExecuteCommand and RunCommandNoThread, so queued
		/// and direct commands never interleave bytes on the connection. Monitor locks are
		/// reentrant, which lets Download call RunCommandNoThread(COMMAND_GETVERSION) on the same
		/// thread without deadlocking.
		/// </summary>
		private object connectMonitor = new object();
		/// <summary>
		/// Serializes use of SafeModeDataHandler, whose ConnectedMeter, Connection and
		/// DownloadedPercent are reached through the type name and are shared by all controller
		/// instances.
		/// </summary>
		private object monitorSafeModeOld = new object();
		/// <summary>
		/// The queue object itself is the lock for every enqueue, dequeue and clear. Commands run
		/// in FIFO order.
		/// </summary>
		private Queue<CommandData> commandQueue = new Queue<CommandData>();

	// ===========================================================  EVENTS  ======================================================

		public event CommandCompletedEventHandler CommandCompleted; public delegate void CommandCompletedEventHandler(object sender, CommandCompletedEventArgs cea);
		/// <summary>
		/// Any exception from a subscriber is swallowed here, so a failing handler cannot escape
		/// into the finally block of ExecuteCommand or end the commands thread.
		/// </summary>
		protected virtual void OnCommandCompleted(CommandCompletedEventArgs e)
		{
			try
			{
				if(this.CommandCompleted != null)
				{
					this.CommandCompleted(this, e);
				}
			}catch(Exception){}
		}

		public event PercentEventHandler UploadedPercent; public delegate void PercentEventHandler(object sender, PercentEventArgs pe);
		/// <summary>
		/// Unlike OnCommandCompleted, a subscriber's exception propagates, into WritePQ100 or
		/// Write_SC, and turns into a failure of the command being written.
		/// </summary>
		protected virtual void OnUploadedPercent(PercentEventArgs pe)
		{
			if(this.UploadedPercent != null)
			{
				this.UploadedPercent(this, pe);
			}
		}

		public event PercentEventHandler DownloadedPercent;
		protected virtual void OnDownloadedPercent(PercentEventArgs pe)
		{
			if(this.DownloadedPercent != null)
			{
				this.DownloadedPercent(this, pe);
			}
		}

		/// <summary>
		/// Raised with empty arguments during long waits, namely each read turn of WaitReadUntil
		/// and each second of the PQX1 AVR upgrade pause, so listeners can see that the command is
		/// still running.
		/// </summary>
		public event EventHandler CommandProgress;
		protected virtual void OnCommandProgress(EventArgs ea)
		{
			if(this.CommandProgress != null)
			{
				this.CommandProgress(this, ea);
			}
		}

	// ===========================================================  CONSTRUCTOR  =================================================

		public CommandController(MeterInfoModel mim, IMCOM_PortWrapperInterface conn)
		{
			// Settings are applied in order and later steps win. An SC meter over TCP_SOCKET
			// starts at 30000 ms, the readTimeOut setting overrides that, and a MODEM connection
			// (or SERIAL with treatSerialAsModem) then takes READ_TIMEOUT_MODEM regardless.
			// Example: SC over TCP_SOCKET with readTimeOut 5000 ends at 5000, while a MODEM link
			// ends at 30000 unless timeoutSCModem is set.
			this._connectedMeter = mim;
			this._connection = conn;
			if(mim.Protocol == MeterInfoModel.ProtocolType.SC && mim.ConnType == "TCP_SOCKET")
			{
				READ_TIMEOUT = 30000;
			}

			if(mim.IsSSR)
			{
				DATASIZE_READ = 2048;
				DATASIZE_WRITE = 2048;
			}

			// Values that fail to parse are ignored by the empty catch blocks, which leaves the
			// field defaults in place.
			if(ConfigurationManager.AppSettings["readAckOldWay"] != null)
			{
				try{readAckOldWay = bool.Parse(ConfigurationManager.AppSettings["readAckOldWay"]);}catch{}
			}

			if(ConfigurationManager.AppSettings["timeoutSCModem"] != null)
			{
				try
				{
					READ_TIMEOUT_MODEM = int.Parse(ConfigurationManager.AppSettings["timeoutSCModem"]);
				}
				catch{}
			}

			if(ConfigurationManager.AppSettings["readTimeOut"] != null)
			{
				try
				{
					READ_TIMEOUT = int.Parse(ConfigurationManager.AppSettings["readTimeOut"]);
					Logger.LogPackage("Read timeout set to "+READ_TIMEOUT);
				}
				catch{}
			}

			if(ConfigurationManager.AppSettings["skipAckModemSerial"] != null)
			{
				try
				{
					// The setting is inverted: skipAckModemSerial=true turns off acknowledged
					// block reading for SC downloads over modem, serial and GPRS.
					USE_ACKMODE_MODEM_SERIAL = !bool.Parse(ConfigurationManager.AppSettings["skipAckModemSerial"]);
				}
				catch{}
			}

			if(ConfigurationManager.AppSettings["treatSerialAsModem"] != null)
			{
				try
				{
					treatSerialAsModem = bool.Parse(ConfigurationManager.AppSettings["treatSerialAsModem"]);
				}
				catch{}
			}

			if(ConfigurationManager.AppSettings["safeModeTcp"] != null)
			{
				try{safeModeTcp = bool.Parse(ConfigurationManager.AppSettings["safeModeTcp"]);}catch{}
			}

			// This must come after the configuration reads, so that treatSerialAsModem and
			// timeoutSCModem from the settings take effect.
			if(
				(_connectedMeter.ConnType == "MODEM") ||
				(_connectedMeter.ConnType == "SERIAL" && treatSerialAsModem)
			)
			{
				READ_TIMEOUT = READ_TIMEOUT_MODEM;
			}
			else if(_connectedMeter.ConnType == "GPRS")
			{
				READ_TIMEOUT = READ_TIMEOUT_GPRS;
			}

			// Debug.AutoFlush is a process-wide setting, so creating a controller changes it for
			// all Debug output.
			Debug.AutoFlush = true;
		}

	// ==========================================================  PROPERTY METHODS  =============================================

		public MeterInfoModel ConnectedMeter
		{
			get{return(this._connectedMeter);}
			set{this._connectedMeter = value;}
		}

		public IMCOM_PortWrapperInterface Connection
		{
			get{return(this._connection);}
			set{this._connection = value;}
		}

		public bool UpdateRealTime
		{
			get{return this.updateRealTime;}
			set{this.updateRealTime = value;}
		}

		public bool UpdateWaveform
        {
            get { return updateWaveForm; }
            set { updateWaveForm = value; }
        }

		public bool UpdateFlickerHarmonics
		{
            get { return updateFlickerHarmonics; }
            set { updateFlickerHarmonics = value; }
        }

		public string[] UpdateFlickerHarmonicsChannels
		{
			get{return updateFlickerHarmArgs;}
			set{updateFlickerHarmArgs = value;}
		}

		public string[] UpdateWaveformChannels
		{
			get{return updateWaveformArgs;}
			set{updateWaveformArgs = value;}
		}

	// =========================================================  CREATE THREADS  ================================================

		private void FlushAndSleepBeforeNewCommand()
		{
			// SSR meters skip the flush entirely. For other meters the method waits 100 ms, then
			// reads up to 10000 bytes, waiting 300 ms (1500 ms on a modem), so leftover bytes from
			// an earlier exchange are logged and dropped instead of being taken as the next reply.
			// Read errors are only logged.
			if(ConnectedMeter.IsSSR)
			{
				return;
			}

			Thread.Sleep(100);
			int sleep = 300;
			if(ConnectedMeter.ConnType == "MODEM")
			{
				sleep = 1500;
			}

			Logger.Log("nothread 6");
			try
			{
				byte[] data = this.Connection.ReadDataBytes(10000, sleep);
				Logger.Log("nothread 7");
				if(data.Length > 0)
				{
					Logger.LogBytesPackage("FLUSH GARBAGE BEFORE COMMAND", data);
				}
			}
			catch(Exception ex)
			{
				Logger.Log("FlushAndSleepBeforeNewComman " + ex);
			}
		}

		/// <summary>
		/// realTimeAlreadyQueued is set here and cleared only in the finally block of the protocol
		/// executor that runs COMMAND_REALTIME, so a new batch is queued only after the previous
		/// real-time read has finished. Example: a 2-second exchange on a 400 ms loop means about
		/// four loop turns queue nothing.
		/// </summary>
		private void RealTimeDataLoop()
		{
			while(!shutDown)
			{
				if(updateRealTime)
				{
					if(!realTimeAlreadyQueued)
					{
						realTimeAlreadyQueued = true;
						// Waveform and flicker/harmonics requests are queued ahead of
						// COMMAND_REALTIME in the same batch, and only when their flag is on and
						// their channel array is not null.
						if(updateFlickerHarmonics && updateFlickerHarmArgs != null)
						{
							RunCommand(CommandController.COMMAND_REALTIME_FLICKER_HARMONICS, updateFlickerHarmArgs);
						}
						if(updateWaveForm && updateWaveformArgs != null)
						{
							RunCommand(CommandController.COMMAND_REALTIME_WAVEFORM, updateWaveformArgs);
						}
						RunCommand(CommandController.COMMAND_REALTIME);
					}
				}

				// TCP_SOCKET links poll every 700 ms, all others every 400 ms. The timing counts
				// from when the previous batch was queued, not from when it finished executing.
				if (ConnectedMeter.ConnType == "TCP_SOCKET")
				{
					Thread.Sleep(700);
				}
				else
				{
					Thread.Sleep(400);
				}
			}
		}

		/// <summary>
		/// Each call creates and starts a new commands thread. The real-time thread is created only
		/// when withRealTime is true. The new threads copy the caller's culture and UI culture, so
		/// formatting and messages on them match the calling thread. updateRealTime is set before
		/// the real-time thread starts, so its first loop turn already queues a batch.
		/// </summary>
		public void StartUpdate(bool withRealTime)
		{
			shutDown = false;
			if(commandsThread != null)
			{
				commandsThread = null;
			}
			commandsThread = new Thread(CommandsLoop);
			commandsThread.IsBackground = true;
			commandsThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
			commandsThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
			commandsThread.Start();

			if(realTimeThread != null)
			{
				realTimeThread = null;
			}
			if(withRealTime)
			{
				realTimeThread = new Thread(RealTimeDataLoop);
				realTimeThread.IsBackground = true;
				realTimeThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
				realTimeThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
				updateRealTime = true;
				realTimeThread.Start();
			}
		}

		public void StartUpdate()
		{
			StartUpdate(true);
		}

		/// <summary>
		/// Setting shutDown ends both loops after their current turn, and clearing the queue drops
		/// pending commands without raising CommandCompleted for them. A command that is already
		/// running finishes and still reports its outcome.
		/// </summary>
		public void StopUpdate()
		{
			shutDown = true;
			Monitor.Enter(commandQueue);
			commandQueue.Clear();
			try{Monitor.Exit(commandQueue);}catch{}
		}

		/// <summary>
		/// At most one command is taken per 50 ms turn. The queue lock is held only for the
		/// dequeue, so other threads can keep queuing while a long command runs.
		/// </summary>
		private void CommandsLoop()
		{
			while(!shutDown)
			{
				CommandData cd = null;
				try
				{
					Monitor.Enter(commandQueue);
					if(commandQueue.Count > 0)
					{
						cd = commandQueue.Dequeue();
					}
				}catch(Exception){}
				finally
				{
					try{Monitor.Exit(commandQueue);}catch{}
				}
				// Run outside the queue lock, so callers can queue commands meanwhile.
				if(cd != null)
				{
					ExecuteCommand(cd);
				}
				Thread.Sleep(50);
			}
		}

	// =======================================================  INDEPENDENT THREAD  =============================================

		public void RunDownloadCommand(string filePath, bool reqMedMinMax, bool reqHarmonics, bool reqFreq, bool interHarm, DateTime from, DateTime to)
		{
			RunDownloadCommand(filePath, reqMedMinMax, reqHarmonics, reqFreq, interHarm, false, from, to);
		}

		public void RunDownloadCommand(string filePath, bool reqMedMinMax, bool reqHarmonics, bool reqFreq, bool interHarm, bool reqEnergy, DateTime from, DateTime to)
		{
			RunDownloadCommand(filePath, reqMedMinMax, reqHarmonics, reqFreq, interHarm, reqEnergy, false, from, to);
		}

		/// <summary>
		/// The download is only queued here. Download runs it on the commands thread and writes the
		/// file, and the caller learns the outcome through CommandCompleted.
		/// </summary>
		public void RunDownloadCommand(string filePath, bool reqMedMinMax, bool reqHarmonics, bool reqFreq, bool interHarm, bool reqEnergy, bool reqAllExceptEnergy, DateTime from, DateTime to)
		{
			try
			{
				CommandData cd = new CommandData();
				cd.Command = COMMAND_DOWNLOAD;
				cd.FilePath = filePath;
				cd.ReqMedMinMax = reqMedMinMax;
				cd.ReqHarmonics = reqHarmonics;
				cd.ReqFreq= reqFreq;
				cd.InterHarm = interHarm;
				cd.ReqEnergy = reqEnergy;
				cd.ReqAllExceptEnergy = reqAllExceptEnergy;
				cd.From = from;
				cd.To = to;
				Monitor.Enter(commandQueue);
				commandQueue.Enqueue(cd);
			}
			finally
			{
				try{Monitor.Exit(commandQueue);}catch{}
			}
		}

		public void RunCommand(string command)
		{
			RunCommand(command, new string[0]);
		}

		public void RunCommand(string command, string[] arguments)
		{
			CommandData cd = new CommandData();
			cd.Command = command;
			cd.Arguments = arguments;
			RunCommand(cd);
		}

		/// <summary>
		/// Returns as soon as the command is queued. Its result arrives later through
		/// CommandCompleted, with Attachment set to the reply bytes on success.
		/// </summary>
		public void RunCommand(CommandData commandData)
		{
			try
			{
				Monitor.Enter(commandQueue);
				this.commandQueue.Enqueue(commandData);
			}
			finally
			{
				try{Monitor.Exit(commandQueue);}catch{}
			}
		}

		/// <summary>
		/// Any exception is stored in cea.Exception with Success still false. A protocol type other
		/// than SC or DEFAULT runs nothing and also reports failure. The finally block restores
		/// READ_TIMEOUT and multipleOfEight, which some commands change, then releases the
		/// connection lock and only then raises CommandCompleted, so handlers may issue new
		/// commands.
		/// </summary>
		private void ExecuteCommand(CommandData cd)
		{
			CommandCompletedEventArgs cea = new CommandCompletedEventArgs();
			cea.Success = false;
			int origRT = READ_TIMEOUT;
			try
			{
				Monitor.Enter(connectMonitor);
				switch(this.ConnectedMeter.Protocol)
				{
					case MeterInfoModel.ProtocolType.SC:
						ExecuteCommand_SC(cd, cea);
						break;
					case MeterInfoModel.ProtocolType.DEFAULT:
						ExecuteCommand_PQ100(cd, cea);
						break;
				}
			}
			catch(Exception ex)
			{
				cea.Exception = ex;
			}
			finally
			{
				READ_TIMEOUT = origRT;
				multipleOfEight = true;
				try{Monitor.Exit(connectMonitor);}catch{}
				this.OnCommandCompleted(cea);
			}
		}

		// =========================================================  OWN THREAD  =====================================================

		public byte[] RunCommandNoThread(string command)
		{
			return RunCommandNoThread(command, new string[0]);
		}

		public byte[] RunCommandNoThread(string command, string[] arguments)
		{
			CommandData cd = new CommandData();
			cd.Command = command;
			cd.Arguments = arguments;
			return RunCommandNoThread(cd);
		}

		/// <summary>
		/// Runs on the calling thread under the same connection lock as queued commands, so it
		/// waits for any command in progress. It returns cea.Attachment, which is an empty array
		/// for commands that return no data. Any failure becomes a thrown connection exception
		/// carrying cea.Message, or the inner exception when there is one.
		/// </summary>
		public byte[] RunCommandNoThread(CommandData cd)
		{
			CommandCompletedEventArgs cea = new CommandCompletedEventArgs();
			cea.Success = false;
			int origRT = READ_TIMEOUT;
			Logger.Log("nothread 1");
			try
			{
				Monitor.Enter(connectMonitor);
				Logger.Log("nothread 2");
				switch(this.ConnectedMeter.Protocol)
				{
					case MeterInfoModel.ProtocolType.SC:
						ExecuteCommand_SC(cd, cea);
						break;
					case MeterInfoModel.ProtocolType.DEFAULT:
						Logger.Log("nothread 3");
						ExecuteCommand_PQ100(cd, cea);
						break;
				}
			}
			catch(Exception ex)
			{
				throw new CalrevelConnectionException(cd.Command+" failed", ex);
			}
			finally
			{
				READ_TIMEOUT = origRT;
				multipleOfEight = true;
				try{Monitor.Exit(connectMonitor);}catch{}
			}

			if(cea.Success)
			{
				return((byte[])cea.Attachment);
			}
			else
			{
				CalrevelConnectionException mce = new CalrevelConnectionException(cd.Command+" failed "+cea.Message);
				if(cea.Exception != null)
				{
					mce = new CalrevelConnectionException(cd.Command+" failed "+cea.Message, cea.Exception);
				}
				throw mce;
			}
		}

		/// <summary>
		/// Cleared by the skipAckModemSerial setting. When true, SC downloads over modem, serial or
		/// GPRS on non-SSR meters read in acknowledged blocks.
		/// </summary>
		private bool USE_ACKMODE_MODEM_SERIAL = true;
		/// <summary>
		/// When true, ReadPackage_SC rejects a package whose header serial matches neither the
		/// connected meter's serial nor the first serial this controller ever received.
		/// </summary>
		private bool checkSerialInSCHeader = true;

		public bool CheckSerialInSCHeader
		{
			get{return checkSerialInSCHeader;}
			set{checkSerialInSCHeader = value;}
		}

		/// <summary>
		/// Setting it also sets the block size on non-SSR meters: 8 packages per acknowledge when
		/// on, 1 when off. SSR meters keep their current NO_OF_PACKETS_BETWEEN_ACKS. Read_SC checks
		/// it to choose ReadWithAck.
		/// </summary>
		private bool ReadWithAckMode
		{
			get{return _readWithAckMode;}
			set
			{
				_readWithAckMode = value;
				if(!ConnectedMeter.IsSSR)
				{
					NO_OF_PACKETS_BETWEEN_ACKS = _readWithAckMode ? 8 : 1;
				}
			}
		}
		private bool _readWithAckMode = false;

		[
			Obsolete
		]
		private void GenericDownload(CommandData cd)
		{
			Download(cd);
			return;
		}

		/// <summary>
		/// Write_SC writes one package at most this many times while it waits for ACK_OK, then
		/// gives up.
		/// </summary>
		int NO_WRITE_RESENDS = 10;
		bool treatSerialAsModem = false;

		/// <summary>
		/// Builds a request string from a two-letter prefix and a one-digit selector. For the new
		/// format it appends both time bounds. Example: From 2010-03-01 00:00, To 2010-03-02 00:00,
		/// ReqMedMinMax and ReqFreq true, ReqHarmonics false gives "I_0" +
		/// "2010-03-01;00:00:00;000" + "2010-03-02;00:00:00;000". The request then goes through the
		/// SC packet protocol, a safe-mode handler or the standard PQ100 stream.
		/// </summary>
		private void Download(CommandData cd)
		{
			string dest = cd.FilePath;
			try
			{
				int length = 0;
				// A From date before 2005-01-01 selects the old "F1" prefix, and no dates are
				// appended to the request.
				bool oldFormat = cd.From < new DateTime(2005,1,1);
				string req = oldFormat ? "F1" : "I_";
				//if target < 2005-01-01, old format is used
				if(cd.OverrideCommand)
				{
					req = cd.OverrideCommandString;
				}
				else
				{
					// Selector precedence is energy, then all-except-energy (digit depends on
					// protocol), then interharmonics, then the four med/min/max combinations of
					// harmonics and frequency, and otherwise "2".
					if(cd.ReqEnergy)
					{
						req+= "9";//energy min max
					}
					else if(cd.ReqAllExceptEnergy)
					{
						if(ConnectedMeter.Protocol == MeterInfoModel.ProtocolType.SC)
						{
							req+= "5";//all except energy
						}
						else
						{
							req+= "8";//all except energy
						}
					}
					else if(cd.InterHarm)
					{
						req += "5";
					}
					else if(cd.ReqMedMinMax)
					{
						//met freq
						if(cd.ReqHarmonics)
						{
							if(cd.ReqFreq)
							{
								req+= "1";//met and optional historical data - hist minmax, historical harmonics and interharm set to zero
							}
							else
							{
								req+= "4";//met no frequency
							}
						}
						else
						{
							if(cd.ReqFreq)
							{
								req+= "0";//met and optional historical data - hist minmax, historical harmonics and interharm set to zero
							}
							else
							{
								req+= "3";//met no frequency
							}
						}
					}
					else
					{
						req+= "2";
					}
					if(!oldFormat)
					{
						req+= cd.From.ToString("yyyy-MM-dd;HH:mm:ss;fff", CultureInfo.InvariantCulture)+cd.To.ToString("yyyy-MM-dd;HH:mm:ss;fff", CultureInfo.InvariantCulture);
					}
				}

				// On SC, binWriter_SCdownload is kept in a field, so Read_SC and ReadWithAck can
				// write the bytes they already hold into the file when a transfer fails. The -1
				// count takes the length from the reply header. ReadWithAckMode is always reset in
				// the finally block.
				if(ConnectedMeter.Protocol == MeterInfoModel.ProtocolType.SC)
				{
					downloading = true;
					byte[] bytes = new byte[0];
					try
					{
						if(ConnectedMeter.ConnType == "MODEM" || ConnectedMeter.ConnType == "SERIAL" || ConnectedMeter.ConnType == "GPRS")
						{
							if(!ConnectedMeter.IsSSR && USE_ACKMODE_MODEM_SERIAL)
							{
								ReadWithAckMode = true;
							}
						}
						this.binWriter_SCdownload = new BinaryWriter(new FileStream(dest, FileMode.Create, FileAccess.Write));
						bytes = ExecuteCommandExplicit(req, -1);
						binWriter_SCdownload.Write(bytes);
					}
					finally
					{
						try{if(binWriter_SCdownload != null)binWriter_SCdownload.Close();}catch{}
						ReadWithAckMode = false;
					}
				}
				else
				{
					//check if safe mode is available

					bool safeModeAvailable = false;
					// Safe mode needs the firmware versions. If they are not cached yet, a nested
					// GETVERSION runs on this thread (the connection lock is reentrant) and fills
					// versionsPQ100. If the versions are still unknown after that, the download
					// fails.
					if(
						ConnectedMeter.ConnType == "MODEM" ||
						ConnectedMeter.ConnType == "SERIAL" ||
						ConnectedMeter.ConnType == "GPRS" ||
						(
							safeModeTcp &&
							(
								ConnectedMeter.ConnType == "TCP_SOCKET" ||
								ConnectedMeter.ConnType == "ETHERNET"
							)
						)
					)
					{
						if(!this.SafeModeAvailable.HasValue)
						{
							RunCommandNoThread(COMMAND_GETVERSION);
						}
						if(!this.SafeModeAvailable.HasValue)
						{
							throw new Exception("Failed to get firmware versions from meter");
						}
						safeModeAvailable = SafeModeAvailable.Value;
					}

					//run safe mode
					if(safeModeAvailable && !this.safeModeDisabled)
					{
						SafeModeDownloadDsp smdDsp = new SafeModeDownloadDsp(ConnectedMeter, this.Connection);
						smdDsp.DownloadedPercent += new SafeModeDownloadDsp.PercentEventHandler(smdDsp_DownloadedPercent);
						smdDsp.Download(cd.FilePath, cd.ReqMedMinMax, cd.ReqHarmonics, cd.ReqFreq, cd.InterHarm, cd.ReqAllExceptEnergy, cd.ReqEnergy, cd.From, cd.To);
					}
					else
					{
						// The older safe-mode handler is used only on SERIAL links, with safe mode
						// not disabled and known AVR firmware that supports it. In every other
						// case the standard stream below runs.
						bool safeModeOldUsed = false;
						if(!this.safeModeDisabled && this.ConnectedMeter.ConnType=="SERIAL" && this.SafeModeOldAvailable.HasValue)
						{
							if(this.SafeModeOldAvailable.Value)
							{
								safeModeOldUsed = true;
								Monitor.Enter(this.monitorSafeModeOld);
								try
								{
									SafeModeDataHandler.ConnectedMeter = this.ConnectedMeter;
									SafeModeDataHandler.Connection = this.Connection;
									SafeModeDataHandler.DownloadedPercent += new SafeModeDataHandler.PercentEventHandler(SafeModeDataHandler_DownloadedPercent);
									SafeModeDataHandler.Download(cd.FilePath, cd.ReqMedMinMax, cd.ReqHarmonics, cd.ReqFreq, cd.InterHarm, false, cd.From, cd.To);
								}
								finally
								{
									// The progress handler is removed in finally so repeated
									// downloads do not stack subscriptions on the shared static
									// event. A new delegate for the same method and target removes
									// the earlier one.
									SafeModeDataHandler.DownloadedPercent -= new SafeModeDataHandler.PercentEventHandler(SafeModeDataHandler_DownloadedPercent);
									try{Monitor.Exit(this.monitorSafeModeOld);}catch{}
								}
							}
						}
						if(!safeModeOldUsed)
						{
							//run standard mode							
							//WRITE DOWNLOAD-TRANSFER COMMAND
							Logger.LogBytesPackage("WRITE PQ100 DOWNLOAD", Encoding.ASCII.GetBytes(ConnectedMeter.SerialNumber+req));
							// Standard PQ100 stream: serial number plus request, a 100 ms pause,
							// then a single '1' within 5 s. After that come 8 ASCII hex digits of
							// total length and 2 more bytes that are read and discarded.
							Connection.WriteData(ConnectedMeter.SerialNumber+req);
							Thread.Sleep(100);
												
							//READ SUCCES
							byte[] succes = Connection.ReadDataBytes(1, 5000, out length);
							Logger.LogBytesPackage("READ PQ100 DOWNLOAD OK", succes);
							if(succes.Length < 1 || succes[0] != '1')
							{
								throw new Exception("Failed to get OK after sending transfer command");
							}

							byte[] header = Connection.ReadDataBytes(8, 5000, out length); 
							Logger.LogBytesPackage("READ PQ100 DOWNLOAD HEADER", header);  
							// A leading 'C' in the length header is replaced by '0' before the hex
							// parse. Example: "C0000A00" is parsed as "00000A00", which is 2560
							// bytes.
							if(header[0] == 'C')
							{
								header[0] = (byte)'0';
							}
							int totalNoOfBytes = Int32.Parse(Encoding.ASCII.GetString(header), NumberStyles.HexNumber); 
							int time = Environment.TickCount;
							Connection.ReadDataBytes(2, 5000, out length);
							Logger.LogBytesPackage("READ PQ100 DOWNLOAD", header);  

							int noOfDataBytesPerRead = 250;
							int noFails = 0;
							int noRead = 0;
							int noOfDataBytesThisRead = 0;
							//READ DATA BLOCKS
							using(BinaryWriter bw = new BinaryWriter(new FileStream(dest, FileMode.Create, FileAccess.Write)))
							{
								// On a modem the whole transfer is delegated to the serial port's
								// own Download, with its progress forwarded. Whatever arrives is
								// written to the file before the length check can throw.
								if(ConnectedMeter.ConnType == "MODEM")
								{
									MCOM_SerialPort msp = (MCOM_SerialPort)Connection;
									msp.DownloadedPercent += new ZalraNo.Connection.PercentEventHandler(p_DownloadedPercent);
									byte[] data = msp.Download(totalNoOfBytes, 6000, 5000);
									msp.DownloadedPercent -= new ZalraNo.Connection.PercentEventHandler(p_DownloadedPercent);
									bw.Write(data);
									if(data.Length < totalNoOfBytes)
									{
										throw new Exception(String.Format("Expected {0} bytes, received {1}", totalNoOfBytes, data.Length));
									}
								}
								else
								{
									// Reads up to 250 bytes per turn and writes exactly the count
									// that arrived. Example: 1000 bytes need four reads of 250.
									// noFails counts consecutive empty reads, and the fourth one
									// in a row aborts the download.
									while(noRead < totalNoOfBytes)
									{
										int resterendeData = totalNoOfBytes-noRead;
			
										if(resterendeData < noOfDataBytesPerRead)
										{
											noOfDataBytesThisRead = resterendeData;
										}
										else
										{
											noOfDataBytesThisRead = noOfDataBytesPerRead;
										}
			
										succes = Connection.ReadDataBytes(noOfDataBytesThisRead, 8000, out length);
			
										Logger.LogBytesPackage("READ PQ100 DOWNLOAD OK", succes);
										System.Threading.Thread.Sleep(1);
										if(length == 0)
										{
											if(noFails == 3)
											{
												throw new Exception(String.Format("Download interrupted, no data received at {0} of {1} expected bytes received", noRead, totalNoOfBytes));
											}
											noFails++;
										}
										else
										{
											noFails = 0;
										}
										noRead = noRead + length;

										int time2 = Environment.TickCount;

										// Progress is raised at most about twice a second,
										// measured with Environment.TickCount, as the share of
										// bytes read so far times 100.
										if(time2 - time > 500)
										{
											time = time2; 
											double perc = (double)noRead / (double)totalNoOfBytes;
											PercentEventArgs pa = new PercentEventArgs();
											pa.PercentDouble = perc*100;
											this.OnDownloadedPercent(pa);
										}

										bw.Write(succes, 0, length);
										bw.Flush();
										System.Threading.Thread.Sleep(10);
									}
									if(noRead != totalNoOfBytes)
									{
										throw new Exception(String.Format("Part of file not downloaded - expected {0} bytes, got {1} bytes", totalNoOfBytes, noRead));
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Every failure is rethrown wrapped. downloading is cleared in finally, so later
				// reads stop using download-only behaviour (ReadSimple, ReadTo on the serial,
				// partial file writes and progress events).
				throw new Exception("Download failed ", ex);
			}
			finally
			{
				downloading = false;
			}
		}

		private void SafeModeDataHandler_DownloadedPercent(PercentEventArgs pe)
		{
			OnDownloadedPercent(pe);
		}

		private void smdDsp_DownloadedPercent(object sender, PercentEventArgs pe)
		{
			OnDownloadedPercent(pe);
		}

		private void p_DownloadedPercent(object sender, PercentEventArgs pa)
		{
			OnDownloadedPercent(pa);
		}

		public bool SafeModeDisabled
		{
			get{return this.safeModeDisabled;}
			set{this.safeModeDisabled = value;}
		}
		bool safeModeDisabled = false;

		/// <summary>
		/// Returns null until a successful PQ100 GETVERSION has cached versionsPQ100, and also when
		/// the cached version strings cannot be parsed.
		/// </summary>
		public bool? SafeModeAvailable
		{
			get
			{
				bool? sm = null;
				if(versionsPQ100 != null)
				{
					try
					{
						sm = SafeModeDownloadDsp.SafeModeAvailable(Parser.VersionStringToIntArray(versionsPQ100.DspVersion), Parser.VersionStringToIntArray(versionsPQ100.AvrVersion), ConnectedMeter.SerialNumber);
					}
					catch
					{
					}
				}
				return sm;
			}
		}

		public bool? SafeModeOldAvailable
		{
			get
			{
				bool? sm = null;
				if(versionsPQ100 != null)
				{
					try
					{
						sm = SafeModeDataHandler.SafeModeAvailable(Parser.VersionStringToIntArray(versionsPQ100.AvrVersion));
					}
					catch
					{
					}
				}
				return sm;
			}
		}

	// =========================================================  PQ100 PROTOCOL  ================================================

		private void ExecuteCommand_PQ100(CommandData cd, CommandCompletedEventArgs cea)
		{
			try
			{
				string cmd = cd.Command;
				string[] args = cd.Arguments;
				Logger.Log("nothread 4");

				// Modem links, and serial links treated as modems, get a 20 s write timeout on the
				// underlying serial port before anything is written.
				if(
					_connectedMeter.ConnType == "MODEM"
					||
					(
						_connectedMeter.ConnType == "SERIAL" && treatSerialAsModem
					)
				)
				{
					(_connection as MCOM_SerialPort).SerialPort.WriteTimeout = 20000;
					Logger.Log("nothread 5");
				}

				cea.Method=cd.Command;
				FlushAndSleepBeforeNewCommand();
				Logger.Log("nothread 8");

				byte[] data = new byte[0];
				int noOfExpectedBytes = -1;

				currentCommand = cmd;
				Logger.Log("nothread 9");

				switch(cmd)
				{
					case COMMAND_REALTIME:
						Logger.Log("nothread 10");
						noOfExpectedBytes = 212;
						data = ExecutePQ100Internal("J0", noOfExpectedBytes);
						break;
					case COMMAND_SYNCHRONIZE:
						noOfExpectedBytes = 0;
						ExecutePQ100Internal("LG"+DateTime.Now.ToString("yyyy-MM-dd;HH:mm:ss;fff", CultureInfo.InvariantCulture), noOfExpectedBytes);
						break;
					case COMMAND_WRITE_CONFIG:
						noOfExpectedBytes = 0;
						ExecutePQ100Internal("D0"+args[0], noOfExpectedBytes);
						break;
					case COMMAND_READ_CONFIG:
						data = ExecutePQ100Internal("E0", noOfExpectedBytes);
						break;
					case COMMAND_ERASE_ALL_DATA:
						noOfExpectedBytes = 0;
						ExecutePQ100Internal("G0", noOfExpectedBytes);
						break;
					case COMMAND_ERASE_EVENT_DATA:
						noOfExpectedBytes = 0;
						ExecutePQ100Internal("KG2100-09-25;19:02:03;000", noOfExpectedBytes);
						break;
					case COMMAND_RESETENERGY:
						ExecutePQ100Internal("?1C", noOfExpectedBytes);
						break;
					case COMMAND_DOWNLOAD:
						// Download raises the read timeout to at least 10000 ms. The caller's
						// finally block restores the previous value.
						this.READ_TIMEOUT = Math.Max(10000, this.READ_TIMEOUT);
						this.Download(cd);
						break;
					case COMMAND_GETVERSION:
						noOfExpectedBytes = 80;
						this.READ_TIMEOUT = Math.Max(10000, this.READ_TIMEOUT);
						data = ExecutePQ100Internal("l0", noOfExpectedBytes);
						break;
					case COMMAND_REBOOT:
						noOfExpectedBytes = -2;
						ExecutePQ100Internal("B0", noOfExpectedBytes);
						if(!WaitReadUntil("Rebooting system...", 10000, "READING REPLY REBOOT"))
						{
							throw new Exception("Expected reboot reply not received");
						}
						break;
					case COMMAND_GET_REAL_TIME_TEST_WAVEFORM:
						int noSeconds = int.Parse(args[0]);
						// Reply size grows linearly with the number of seconds requested. Example:
						// args[0] = "2" gives 26 + 14336*2 + 26 = 28724 expected bytes.
						noOfExpectedBytes = 26 + 14336*noSeconds + 27-1;
						READ_TIMEOUT = 4000;
						data = ExecutePQ100Internal("?2D"+args[0], noOfExpectedBytes);
						break;
					case COMMAND_REALTIME_WAVEFORM:
						data = ExecutePQ100Internal("<5"+CommandsUtil.GetChannelArgumentString(args)+"3", noOfExpectedBytes);
						cea.Info = args;
						break;
					case COMMAND_REALTIME_FLICKER_HARMONICS:
						data = ExecutePQ100Internal("=4"+CommandsUtil.GetChannelArgumentString(args), noOfExpectedBytes);
						cea.Info = args;
						break;
					case COMMAND_UPGRADE__PQX1_AVR:
						noOfExpectedBytes = -2;
						ExecutePQ100Internal("m0", noOfExpectedBytes);
						if(!WaitReadUntil("DSP...", 10000, "READ/WAIT AVR UPGRADE PRINTOUT"))
						{
							throw new Exception("Expected upgrade printout not received");
						}
						// After the printout, the connection lock stays held for about 25 more
						// seconds, with one CommandProgress event per second, so no other command
						// reaches the meter meanwhile.
						for(int i = 0; i < 25; i++)
						{
							Thread.Sleep(1000);
							this.OnCommandProgress(new EventArgs());
						}
						break;
					case COMMAND_UPGRADE__DSP:
						noOfExpectedBytes = -2;
						ExecutePQ100Internal("q0", noOfExpectedBytes);
						if(!WaitReadUntil(">", 70000, "READ/WAIT DSP UPGRADE PRINTOUT"))
						{
							throw new Exception("Expected upgrade printout not received");
						}
						break;
					case COMMAND_UPLOAD__AVR:
						noOfExpectedBytes = -2;
						byte[] avr = new byte[cd.CommandBytes.Length+2];
						Array.Copy(Encoding.ASCII.GetBytes("k0"), avr, 2);
						Array.Copy(cd.CommandBytes, 0, avr, 2, cd.CommandBytes.Length);
						ExecutePQ100Internal(avr, noOfExpectedBytes);
						if(!WaitReadUntil("Counter value:", 70000, "READ/WAIT DSP UPLOAD PRINTOUT"))
						{
							throw new Exception("Expected upload printout not received");
						}
						break;
					case COMMAND_UPLOAD__DSP:
						noOfExpectedBytes = -2;
						byte[] dsp = new byte[cd.CommandBytes.Length+2];
						Array.Copy(Encoding.ASCII.GetBytes("n0"), dsp, 2);
						Array.Copy(cd.CommandBytes, 0, dsp, 2, cd.CommandBytes.Length);
						ExecutePQ100Internal(dsp, noOfExpectedBytes);
						if(!WaitReadUntil("1", 70000, "READ/WAIT DSP UPLOAD PRINTOUT"))
						{
							throw new Exception("Expected upload printout not received");
						}
						break;
					case COMMAND_UPLOAD_FILE:
						noOfExpectedBytes = 0;
						byte[] uploadBytes = new byte[cd.CommandBytes.Length];
						Array.Copy(cd.CommandBytes, 0, uploadBytes, 0, cd.CommandBytes.Length);
						ExecutePQ100Internal(uploadBytes, noOfExpectedBytes);
						break;
					case COMMAND_GET_LICENSE:
						noOfExpectedBytes = -1;
						data = ExecutePQ100Internal("?3F00", noOfExpectedBytes);
						break;
					case COMMAND_SET_LICENSE:
						noOfExpectedBytes = -1;
						// Both arguments are checked for length, 2 and 4 characters. The checksum
						// adds the first 10 serial bytes and the 6 license bytes into one byte,
						// which wraps modulo 256, and is sent as two lowercase hex digits.
						// Example: a byte total of 700 becomes 700 - 512 = 188, sent as "bc". A
						// serial number shorter than 10 characters makes the loop throw.
						string licenseArg0 = cd.Arguments[0];
						string licenseArg1 = cd.Arguments[1];
						if(licenseArg0.Length != 2)
						{
							throw new Exception("Invalid arg0 " + licenseArg0);
						}
						if(licenseArg1.Length != 4)
						{
							throw new Exception("Invalid arg1 " + licenseArg1);
						}
						string license = licenseArg0 + licenseArg1;
						byte checksum = 0;
						byte[] serialBytes = Encoding.ASCII.GetBytes(ConnectedMeter.SerialNumber);
						byte[] licenseBytes = Encoding.ASCII.GetBytes(license);
						for(int i = 0; i < 10; i++)
						{
							checksum += serialBytes[i];
						}
						for(int i = 0; i < 6; i++)
						{
							checksum += licenseBytes[i];
						}
						string licenseCommand = "?9G" + checksum.ToString("x2") + license;
						data = ExecutePQ100Internal(licenseCommand, noOfExpectedBytes);
						break;
					case COMMAND_USER_COMMAND:
						noOfExpectedBytes = -1;
						data = ExecutePQ100Internal(args[0], noOfExpectedBytes);
						break;
					case COMMAND_USER_COMMAND_NO_DATA:
						noOfExpectedBytes = 0;
						data = ExecutePQ100Internal(args[0], noOfExpectedBytes);
						break;
					case COMMAND_USER_COMMAND_BINARY:
						noOfExpectedBytes = -1;
						data = ExecutePQ100Internal(cd.CommandBytes, noOfExpectedBytes);
						break;
					default:
						data = ExecutePQ100Internal(cd.Command, noOfExpectedBytes);
						break;
				}

				//check that the number of bytes returned is appropriate given the command
				if(data.Length < noOfExpectedBytes)
				{
					cea.Message = String.Format("Expected {0} bytes of data, received {1}", noOfExpectedBytes, data.Length);
				}
				else
				{
					cea.Success = true;
					try
					{
						// The version cache changes only after a successful GETVERSION. A parse
						// failure keeps the previous cached versions.
						if(cmd == COMMAND_GETVERSION)
						{
							versionsPQ100 = Parser.ParseVersionsPQ100(data);
						}
					}
					catch
					{
					}
					cea.Attachment = data;
				}
			}
			catch(Exception ex)
			{
				// A failed real-time read over modem or GPRS waits 10 s before rethrowing. The
				// connection lock is still held then, so queued commands are delayed by the same
				// amount.
				if(cd.Command == COMMAND_REALTIME)
				{
					if(ConnectedMeter.ConnType == "MODEM" || ConnectedMeter.ConnType == "GPRS")
					{
						Thread.Sleep(10000);
					}
				}
				Logger.LogPackage(ex.ToString());
				throw;
			}
			finally
			{
				// Cleared whether the command succeeded or failed, so RealTimeDataLoop can queue
				// the next batch.
				if(cd.Command == COMMAND_REALTIME)
				{
					this.realTimeAlreadyQueued = false;
				}
			}
		}

		private byte[] ExecutePQ100Internal(string command, int noOfExpectedDataBytes)
		{
			return ExecutePQ100Internal(Encoding.ASCII.GetBytes(command), noOfExpectedDataBytes);
		}
		/// <summary>
		/// Writes the command, then, unless the count is -2, requires a '1' within READ_TIMEOUT.
		/// After the OK byte it reads a fixed count, or chooses a variable-length reader from the
		/// command text. Every failure is wrapped with the first 20 characters of the command.
		/// </summary>
		private byte[] ExecutePQ100Internal(byte[] command, int noOfExpectedDataBytes)
		{
			byte[] retBytes = new byte[0];
			string beginOfCommand = "";
			try
			{
				beginOfCommand = GetFirstTwentyPrintout(command);

				//write command
				WritePQ100(command);

				if(noOfExpectedDataBytes > -2)
				{
					//READ OK-BYTE
					byte[] ok = Connection.ReadDataBytes(1, READ_TIMEOUT);
					Logger.LogBytesPackage("READ PQ100 OKBYTE", ok);
					if(ok.Length == 0)
					{
						throw new Exception("No reply on command "+beginOfCommand);
					}
					else if(ok[0] != '1')
					{
						throw new Exception("Expected OK (0x31) from AVR, received 0x"+ok[0].ToString("X2"));
					}
					if(noOfExpectedDataBytes > 0)
					{
						//read bytes as expected
						retBytes = Connection.ReadDataBytes(noOfExpectedDataBytes, READ_TIMEOUT);
					}
					else if(noOfExpectedDataBytes < 0)
					{
						// A configuration reply is read as one string and must end with '$'.
						// Otherwise the error shows at most its last 20 characters.
						if(beginOfCommand.Equals("E0"))//read config
						{
							string s =  Connection.ReadDataString(READ_TIMEOUT, 10000);
							Logger.LogBytesPackage("READ PQ100 CONFIG DATA", Encoding.ASCII.GetBytes(s));
							if(s[s.Length-1] != '$')
							{
								int len = Math.Min(20, s.Length);
								throw new Exception("Configuration ended unexpectedly: " + s.Substring(s.Length - len, len));
							}
							retBytes = Encoding.ASCII.GetBytes(s);
						}
						else if(beginOfCommand == "?3F00" || beginOfCommand == "?9G")
						{
							// This command's reply arrives as event blocks with headers and is
							// collected by ReadEvBlocks. Any other variable reply is a single read
							// of up to 10000 bytes.
							retBytes = ReadEvBlocks();
						}
						else
						{
							retBytes = Connection.ReadDataBytes(10000, READ_TIMEOUT);
							Logger.LogBytesPackage("READ PQ100 DATA", retBytes);
						}
					}
				}
			}
			catch(Exception ex)
			{
				throw new CalrevelConnectionException("Command "+beginOfCommand+" failed ", ex);
			}
			return(retBytes);
		}

		#region Event Data
		/// <summary>
		/// Reads a 26-byte header, then DataLength bytes, and repeats while the header reports
		/// blocks left. A header reporting zero blocks left ends the reply, and blocks of zero
		/// length add nothing. Example: headers with 2, 1 and 0 blocks left and lengths 100 and 50
		/// yield 150 bytes.
		/// </summary>
		private byte[] ReadEvBlocks()
		{
			byte[] ret = new byte[0];
			bool moreBlocks = true;
			while(moreBlocks)
			{
				BlockHeader bh = ReadEvBlockHeader();
				if(bh.NoOfBlocksLeft > 0)
				{
					int count = (int)bh.DataLength;
					if(count > 0)
					{
						byte[] bytes = ReadEvBlock(count);
						byte[] newRet = new byte[bytes.Length+ret.Length];
						Array.Copy(ret, 0, newRet, 0, ret.Length);
						Array.Copy(bytes, 0, newRet, ret.Length, bytes.Length);
						ret = newRet;
					}
				}
				else
				{
					moreBlocks = false;
				}
			}
			return ret;
		}
		private byte[] ReadEvBlock(int noOfBytes)
		{
			return Connection.ReadDataBytes(noOfBytes, READ_TIMEOUT);
		}

		private BlockHeader ReadEvBlockHeader()
		{
			byte[] rb = Connection.ReadDataBytes(26, READ_TIMEOUT);
			return Parser.ParseBlockHeader(rb);
		}
		#endregion

		#region PQ100 Write helper methods
		/// <summary>
		/// NUL bytes become spaces and "..." is added past 20 bytes. ExecutePQ100Internal also
		/// compares this text with command strings to choose a reply reader, so it only matches
		/// commands of 20 bytes or fewer.
		/// </summary>
		private static string GetFirstTwentyPrintout(byte[] command)
		{
			byte[] trunc = new byte[Math.Min(command.Length, 20)];
			Array.Copy(command, trunc, trunc.Length);

			string ret = Encoding.ASCII.GetString(trunc).Replace((char)0, (char)32);
			if(command.Length > 20)
			{
				ret+="...";
			}
			return ret;
		}

		/// <summary>
		/// Each read waits up to 1 s and appends its text to everything read before, so a marker
		/// split across two reads is still found. It returns false once timeOut milliseconds have
		/// passed without a match, and it raises CommandProgress after every read.
		/// </summary>
		private bool WaitReadUntil(string findString, int timeOut, string logLabel)
		{
			string acc = string.Empty;
			bool foundIt = false;
			int startTime = Environment.TickCount;
			while(!foundIt && Environment.TickCount-startTime < timeOut)
			{
				byte[] wr = this.Connection.ReadDataBytes(10000, 1000);
				acc += Encoding.ASCII.GetString(wr);
				if(acc.Contains(findString))
				{
					foundIt = true;
				}
				Logger.LogBytesPackage(logLabel, wr);
				this.OnCommandProgress(new EventArgs());
				System.Threading.Thread.Sleep(1);
			}
			return foundIt;
		}
		private void WritePQ100(byte[] command)
		{
			//attach serial number
			byte[] data = new byte[10+command.Length];
			// The first 10 serial characters form the prefix, so a shorter serial number makes
			// this copy throw.
			Array.Copy(Encoding.ASCII.GetBytes(ConnectedMeter.SerialNumber), data, 10);
			Array.Copy(command, 0, data, 10, command.Length);

			//chunk up command including serial number in 1000 byte chunks
			List<byte[]> list = ChunkUpData(data, 1000);

			//write chunks with 1 ms pause
			for(int i = 0; i < list.Count; i++)
			{
				// Progress uses integer division before each chunk. Example: 3 chunks report 0, 33
				// and 66, followed by 100 after the loop.
				double pn = ((i*100)/list.Count);
				OnUploadedPercent(new PercentEventArgs(pn,ConnectedMeter.SerialNumber));
				Connection.WriteData(list[i]);
				Logger.LogBytesPackage("WRITE PQ100", list[i]);
				System.Threading.Thread.Sleep(1);
			}
			OnUploadedPercent(new PercentEventArgs(100,ConnectedMeter.SerialNumber));
		}

		/// <summary>
		/// Splits the data into consecutive blocks with only the last one shorter. Example: 2500
		/// bytes with blockSize 1000 give 1000, 1000 and 500. Empty data gives an empty list.
		/// </summary>
		private List<byte[]> ChunkUpData(byte[] data, int blockSize)
		{
			List<byte[]> l = new List<byte[]>();
			for(int i = 0; i < data.Length; i += blockSize)
			{
				int bs = Math.Min(blockSize, data.Length-i);
				byte[] b = new byte[bs];
				Array.Copy(data, i, b, 0, bs);
				l.Add(b);
			}
			return l;
		}
		#endregion

	// =========================================================  SC PROTOCOL  ================================================

		bool multipleOfEight = true;
		/// <summary>
		/// Mirrors ExecuteCommand_PQ100 but sends each command as SC packages. The dest byte routes
		/// it to the DSP (the default), the motherboard AVR or the top-board AVR. noOfExpectedBytes
		/// here means: positive, the header length must equal it; -1, take the length from the
		/// header; 0, expect only an acknowledge.
		/// </summary>
		private void ExecuteCommand_SC(CommandData cd, CommandCompletedEventArgs cea)
		{
			try
			{
				string cmd = cd.Command;
				string[] args = cd.Arguments;

				if(
					_connectedMeter.ConnType == "MODEM"
					||
					(
						_connectedMeter.ConnType == "SERIAL" && treatSerialAsModem
					)
				)
				{
					(_connection as MCOM_SerialPort).SerialPort.WriteTimeout = 20000;
				}

				cea.Method=cd.Command;
				FlushAndSleepBeforeNewCommand();

				byte[] data = new byte[0];
				int noOfExpectedBytes = -1;

				currentCommand = cmd;

				switch(cmd)
				{
					case COMMAND_REALTIME:
						noOfExpectedBytes = 212;
						data = ExecuteCommandExplicit("J0", noOfExpectedBytes);
						break;
					case COMMAND_RESETENERGY:
						noOfExpectedBytes = 19;
						data = ExecuteCommandExplicit("V210", noOfExpectedBytes);
						break;
					case COMMAND_SYNCHRONIZE:
						noOfExpectedBytes = 0;
						ExecuteCommandExplicit("LG"+DateTime.Now.ToString("yyyy-MM-dd;HH:mm:ss;fff", CultureInfo.InvariantCulture), noOfExpectedBytes, (byte)0x33, SOURCE_DEST__MOTHERBOARD_AVR, ACK_OK, ACK_OK);
						break;
					case COMMAND_WRITE_CONFIG:
						noOfExpectedBytes = 0;
						ExecuteCommandExplicit("D0"+args[0], noOfExpectedBytes, (byte)0x33, SOURCE_DEST__DSP, ACK_OK, SOURCE_DEST_FORMAT__UPLOADING_DATA_LONGER_THAN_ONE_PACKET);
						break;
					case COMMAND_READ_CONFIG:
						data = ExecuteCommandExplicit("E0", noOfExpectedBytes);
						break;
					case COMMAND_ERASE_ALL_DATA:
						noOfExpectedBytes = 0;
						ExecuteCommandExplicit("G0", noOfExpectedBytes);
						break;

					case COMMAND_ERASE_EVENT_DATA:
						noOfExpectedBytes = 0;
						ExecuteCommandExplicit("KG2100-09-25;19:02:03;000", noOfExpectedBytes);
						break;

					case COMMAND_DOWNLOAD:
						this.READ_TIMEOUT = Math.Max(10000, this.READ_TIMEOUT);
						this.Download(cd);
						break;

					case COMMAND_GENERIC_DOWNLOAD:
						this.READ_TIMEOUT = Math.Max(10000, this.READ_TIMEOUT);
						this.GenericDownload(cd);
						break;

					case COMMAND_GETVERSION:
						noOfExpectedBytes = 40;
						data = ExecuteCommandExplicit("l0", noOfExpectedBytes);
						break;
					case COMMAND_GET_VERSIONS_SC:
						data = ExecuteCommandExplicit("l11", noOfExpectedBytes);
						break;
					case COMMAND_TOPAVR:
						multipleOfEight = false;
						ExecuteCommandExplicit(cd.Arguments[0], noOfExpectedBytes, (byte)0x33, SOURCE_DEST__TOPBOARD_AVR, ACK_OK, SOURCE_DEST_FORMAT__AVR_COMMANDS);
						break;

					case COMMAND_TOPAVR_NODATA:
						multipleOfEight = false;
						noOfExpectedBytes = 0;
						ExecuteCommandExplicit(cd.Arguments[0], noOfExpectedBytes, (byte)0x33, SOURCE_DEST__TOPBOARD_AVR, ACK_OK, SOURCE_DEST_FORMAT__AVR_COMMANDS);
						break;

						
					case COMMAND_REBOOT:
						multipleOfEight = false;
						noOfExpectedBytes = 0;
						//to top avr
						ExecuteCommandExplicit("B0", noOfExpectedBytes, (byte)0x33, SOURCE_DEST__TOPBOARD_AVR, ACK_OK, SOURCE_DEST_FORMAT__AVR_COMMANDS);
						break;

					case COMMAND_REALTIME_WAVEFORM:
						data = ExecuteCommandExplicit("<5"+CommandsUtil.GetChannelArgumentString(args), noOfExpectedBytes);
						cea.Info = args;
						break;

					case COMMAND_REALTIME_FLICKER_HARMONICS:
						data = ExecuteCommandExplicit("=4"+CommandsUtil.GetChannelArgumentString(args), noOfExpectedBytes);
						cea.Info = args;
						break;

					case COMMAND_SET_SYSTEM_INFO:
					case COMMAND_SET_SYSTEM_INFO_ADMIN:
						multipleOfEight = false;
						noOfExpectedBytes = 0;
						// System-info commands also set READ_TIMEOUT to 10000 ms, restored after
						// the command by the caller.
						READ_TIMEOUT = 10000;
						ExecuteCommandExplicit(CommandsUtil.GetSystemInfoBytes(args, cmd == COMMAND_SET_SYSTEM_INFO_ADMIN), noOfExpectedBytes, (byte)0x33, SOURCE_DEST__TOPBOARD_AVR, ACK_OK, SOURCE_DEST_FORMAT__SYSTEM_INFO);
						break;
					case COMMAND_GET_SYSTEM_INFO:
						multipleOfEight = false;
						noOfExpectedBytes = -1;
						READ_TIMEOUT = 10000;
						data = ExecuteCommandExplicit(string.Empty, noOfExpectedBytes, (byte)0x33, SOURCE_DEST__TOPBOARD_AVR, ACK_OK, SOURCE_DEST_FORMAT__RETREIVE_SYSTEM_INFO);
						break;

					case COMMAND_UPGRADE__TOP_AVR:
						multipleOfEight = false;
						noOfExpectedBytes = 0;
						// Firmware upgrades skip normal reply parsing. ExecuteCommandExplicit
						// instead logs whatever arrives until a 10-second read returns nothing.
						ExecuteCommandExplicit(Encoding.ASCII.GetBytes("m10"), noOfExpectedBytes, (byte)0x33, SOURCE_DEST__DSP, ACK_OK, (byte)0x62, true);
						break;

					case COMMAND_UPGRADE__MOTHERBOARD:
						multipleOfEight = false;
						noOfExpectedBytes = 0;
						ExecuteCommandExplicit(Encoding.ASCII.GetBytes("m11"), noOfExpectedBytes, (byte)0x33, SOURCE_DEST__DSP, ACK_OK, ACK_OK, true);
						break;

					case COMMAND_UPGRADE__DSP:
						multipleOfEight = false;
						noOfExpectedBytes = 0;
						ExecuteCommandExplicit("q0", noOfExpectedBytes);
						// The connection lock stays held for 20 s after the DSP upgrade is
						// acknowledged, so queued commands wait.
						System.Threading.Thread.Sleep(20000);
						break;

					case COMMAND_UPLOAD__AVR:
						multipleOfEight = false;
						noOfExpectedBytes = 0;
						byte[] avr = new byte[cd.CommandBytes.Length+2];
						Array.Copy(Encoding.ASCII.GetBytes("k0"), avr, 2);
						Array.Copy(cd.CommandBytes, 0, avr, 2, cd.CommandBytes.Length);
						ExecuteCommandExplicit(avr, noOfExpectedBytes, (byte)0x33, SOURCE_DEST__DSP, ACK_OK, (byte)0x78);
						break;
					case COMMAND_UPLOAD__DSP:
						multipleOfEight = false;
						noOfExpectedBytes = 0;
						byte[] dsp = new byte[cd.CommandBytes.Length+2];
						Array.Copy(Encoding.ASCII.GetBytes("n0"), dsp, 2);
						Array.Copy(cd.CommandBytes, 0, dsp, 2, cd.CommandBytes.Length);
						ExecuteCommandExplicit(dsp, noOfExpectedBytes, (byte)0x33, SOURCE_DEST__DSP, ACK_OK, (byte)0x78);
						break;

					case COMMAND_UPLOAD_FILE:
						noOfExpectedBytes = 0;
						byte[] uploadBytes = new byte[cd.CommandBytes.Length];
						Array.Copy(cd.CommandBytes, 0, uploadBytes, 0, cd.CommandBytes.Length);
						ExecuteCommandExplicit(uploadBytes, noOfExpectedBytes, (byte)0x33, SOURCE_DEST__DSP, ACK_OK, (byte)0x78);
						break;

					case COMMAND_GET_REAL_TIME_TEST_WAVEFORM:
						int noSeconds = int.Parse(args[0]);
						noOfExpectedBytes = 26 + 14336*noSeconds + 27-1;
						READ_TIMEOUT = 4000;
						data = ExecuteCommandExplicit("?2D"+args[0], noOfExpectedBytes);
						break;

					case COMMAND_USER_COMMAND:
						noOfExpectedBytes = -1;
						data = ExecuteCommandExplicit(args[0], noOfExpectedBytes);
						break;

					case COMMAND_USER_COMMAND_NO_DATA:
						noOfExpectedBytes = 0;
						data = ExecuteCommandExplicit(args[0], noOfExpectedBytes);
						break;

					case COMMAND_USER_COMMAND_BINARY:
						noOfExpectedBytes = -1;
						data = ExecuteCommandExplicit(cd.CommandBytes, noOfExpectedBytes, (byte)0x33, SOURCE_DEST__DSP, ACK_OK, ACK_OK);
						break;

					default:
						data = ExecuteCommandExplicit(cmd, noOfExpectedBytes);
						break;
				}

				//check that the number of bytes returned is appropriate given the command
				if(data.Length < noOfExpectedBytes)
				{
					cea.Message = String.Format("Expected {0} bytes of data, received {1}", noOfExpectedBytes, data.Length);
				}
				else
				{
					cea.Success = true;
					switch(cmd)
					{
						case COMMAND_READ_CONFIG:
							string sss = Encoding.ASCII.GetString(data);
							//Check that configuration is complete
							string cmdString = sss.TrimEnd((char)0);//trim end of payload 
							if(!cmdString.EndsWith("$"))
							{
								cea.Message = "Configuration data ended unexpectedly. Length: "+ cmdString.Length + " Last bytes: " + 
									cmdString.Substring( Math.Max(cmdString.Length-10,0), Math.Min(10,cmdString.Length));
								cea.Success = false;
							}
							else
							{
								cea.Attachment = data;
							}
							break;

						default:
							cea.Attachment = data;
							break;
					}
				}
			}
			catch(Exception ex)
			{
				if(
					cd.Command == COMMAND_REALTIME ||
					cd.Command == COMMAND_REALTIME_FLICKER_HARMONICS ||
					cd.Command == COMMAND_REALTIME_WAVEFORM)
				{
					if(ConnectedMeter.ConnType == "MODEM" || ConnectedMeter.ConnType == "GPRS")
					{
						Thread.Sleep(10000);
					}
				}
				Logger.LogPackage(ex.ToString());
				throw;
			}
			finally
			{
				if(cd.Command == COMMAND_REALTIME)
				{
					this.realTimeAlreadyQueued = false;
				}
			}
		}

		public void SetTEST_READ_WITH_ACK(bool withAck)
		{
			this.ReadWithAckMode = withAck;
		}

		public void SetTEST_SERIAL_AS_MODEM()
		{
			this.treatSerialAsModem = true;
		}

		/// <summary>
		/// The short overloads fill in the default header: source byte 0x33, the DSP as
		/// destination, and ACK_OK for both format bytes.
		/// </summary>
		private byte[] ExecuteCommandExplicit(string command, int noOfExpectedBytes)
		{
			return ExecuteCommandExplicit(command, noOfExpectedBytes, (byte)0x33, SOURCE_DEST__DSP, ACK_OK, ACK_OK);
		}
		private byte[] ExecuteCommandExplicit(string command, int noOfExpectedBytes, byte source, byte dest, byte sourceFormat, byte destFormat)
		{
			return ExecuteCommandExplicit(Encoding.ASCII.GetBytes(command), noOfExpectedBytes, source, dest, sourceFormat, destFormat);
		}
		private byte[] ExecuteCommandExplicit(byte[] command, int noOfExpectedBytes, byte source, byte dest, byte sourceFormat, byte destFormat)
		{
			return ExecuteCommandExplicit(command, noOfExpectedBytes, source, dest, sourceFormat, destFormat, false);
		}

		/// <summary>
		/// When skipReplyFirmwareUpdateHack is set, it keeps reading (up to 10000 bytes with a 10 s
		/// wait each time), logging and pausing 300 ms, until a read returns nothing, and then
		/// returns an empty array. Errors are wrapped with at most the first 20 characters of the
		/// command.
		/// </summary>
		private byte[] ExecuteCommandExplicit(byte[] command, int noOfExpectedBytes, byte source, byte dest, byte sourceFormat, byte destFormat, bool skipReplyFirmwareUpdateHack)
		{
			byte[] retBytes = new byte[0];
			try
			{
				Write_SC(command, source, dest, sourceFormat, destFormat);
				if(skipReplyFirmwareUpdateHack)
				{
					byte[] readBytes = new byte[1];
					while(readBytes.Length > 0)
					{
						readBytes = Connection.ReadDataBytes(10000,10000);
						Logger.LogPackage(Encoding.ASCII.GetString(readBytes));
						Thread.Sleep(300);
					}
				}
				else
				{
					retBytes = ReadReply_SC(noOfExpectedBytes);
				}
			}
			catch (Exception ex)
			{
				string beginOfCommand = Encoding.ASCII.GetString(command).Replace((char)0, (char)32);
				if(beginOfCommand.Length > 20)
				{
					beginOfCommand = beginOfCommand.Substring(0, 20) + "...";
				}
				throw new CalrevelConnectionException("Command "+beginOfCommand+" failed", ex);
			}
			return retBytes;
		}

		/// <summary>
		/// A count of 0 reads one acknowledge package and fails unless its code is ACK_OK. Any
		/// other count, including -1, goes to Read_SC.
		/// </summary>
		private byte[] ReadReply_SC(int noOfBytesExpected)
		{
			byte[] bytes = new byte[0];
			try
			{
				if(noOfBytesExpected != 0)
				{
					bytes = Read_SC(noOfBytesExpected);
				}
				else
				{
					int ackCode = ReadAckCode();
					if(ackCode != ACK_OK)
					{
						throw new Exception("Recevied error ack code " + ackCode.ToString("X2"));
					}
				}
			}
			catch (Exception ex)
			{
				throw new CalrevelConnectionException("Reading reply failed", ex);
			}
			return bytes;
		}

		/// <summary>
		/// Prepends the data length as 8 lowercase hex digits, then sends the result in
		/// DATASIZE_WRITE slices. Every package except the last must be answered with ACK_OK, and
		/// any other code resends the same package, up to NO_WRITE_RESENDS writes. Example: 300
		/// data bytes become "0000012c" plus 300 bytes, 308 in all, sent as a first package of 256
		/// followed by a last package of 52 without waiting for an acknowledge.
		/// </summary>
		public void Write_SC(byte[] data, byte source, byte dest, byte sourceFormat, byte destFormat)
		{
			int count = 1;
			try
			{
				//variables that are needed in the while loop
				byte package_info = 0x00;

				byte[] noOfDataBytes = Encoding.ASCII.GetBytes(data.LongLength.ToString("x8"));
								
				byte[] buffer = new byte[data.LongLength+8];
				Array.Copy(noOfDataBytes, buffer, 8);
				Array.Copy(data, 0, buffer, 8, data.LongLength);

				// A payload of up to DATASIZE_WRITE-8 bytes fits in one package that is both the
				// first (new-command identifier) and the last. An empty payload still sends the
				// 8-digit length "00000000".
				long currentData = 0;
				OnUploadedPercent(new PercentEventArgs(0,ConnectedMeter.SerialNumber));
				//loop through packages
				while(CommandsUtil.GetType(package_info) != P_INFO_LAST)
				{
					byte[] restHeader = new byte[6]; 
					//main identifier - P_IDENTIFIER_NEW_COMMAND if first package, else P_IDENTIFIER_DATA
					byte firstIden = currentData == 0 ? P_IDENTIFIER_NEW_COMMAND : P_IDENTIFIER_DATA;
					// The first identifier byte carries the package kind together with the
					// ack-mode flag and the packages-per-ack count, so the meter knows how the
					// reply will be acknowledged.
					firstIden = CommandsUtil.MakeIdentifierPacketInfo(firstIden, ReadWithAckMode, this.NO_OF_PACKETS_BETWEEN_ACKS);

					//package information - first, last, xx packages after this one
					byte secondIden = currentData == 0 ? P_INFO_FIRST : P_INFO_NOT_LAST;
					// When the bytes still to send fit in one package, this package is marked
					// last. That also ends the outer loop after it is written.
					long noOfRemainingBytes = buffer.LongLength-currentData;						

					if(noOfRemainingBytes <= DATASIZE_WRITE)
					{
						secondIden = P_INFO_LAST;
					}
				
					package_info = CommandsUtil.MakeIdentifierPacketInfo(secondIden, true, 1);
				
					restHeader[0] = firstIden;
					restHeader[1] = package_info;
					restHeader[2] = source;
					restHeader[3] = dest;
					restHeader[4] = sourceFormat;
					restHeader[5] = destFormat;

					bool writeOk = false;
					int writeRuns = 0;
					while(!writeOk)
					{
						if(writeRuns >= NO_WRITE_RESENDS)
						{
							throw new Exception("Write aborted after " + writeRuns + " resends");
						}
						writeRuns++;
						WritePackage_SC
						(
							buffer,
							currentData, 
							(int)Math.Min(noOfRemainingBytes, DATASIZE_WRITE),
							restHeader
						);

						// Upload progress is the share already sent before this package. Example:
						// the second package of the 308-byte case reports 256/308, about 83
						// percent.
						PercentEventArgs pe = new PercentEventArgs();
						pe.PercentDouble = ((double)currentData/(double)buffer.LongLength)*100;
						pe.SerialNumber = ConnectedMeter.SerialNumber;
						this.OnUploadedPercent(pe);

						//LAST PACKAGE DOESN'T HAVE ACK CODE
						if(CommandsUtil.GetType(package_info) != P_INFO_LAST) 
						{
							// An acknowledge other than ACK_OK leaves writeOk false, so the same
							// package is written again. A read failure throws out of the loop
							// instead.
							int readOkCode = ReadAckCode();
							if(readOkCode == ACK_OK)
							{
								writeOk = true;
							}
						}
						else
						{
							writeOk = true;
						}
					}
					count++;				
					// Advances by a full slice even after the last package. The loop ends by the
					// package-info type, not by position.
					currentData = currentData + DATASIZE_WRITE;
				}
			}
			catch (Exception ex)
			{
				throw new CalrevelConnectionException("SC: Write failed at package "+count, ex);
			}
		}
		private void WritePackage_SC(byte[] totalData, long index, int noOfDataBytes, byte[] restHeader)
		{
			this.Connection.Flush();
			// Package layout: serial text, 6 header bytes, DATASIZE_WRITE data bytes zero-padded
			// past noOfDataBytes, and a 2-byte checksum. The checksum lands in the last two bytes
			// only when the serial is 10 characters long.
			byte[] buffer = new byte[PACKAGESIZE_WRITE];
			int j = 0;

			//serial number
			AddBytes(Encoding.ASCII.GetBytes(this.ConnectedMeter.SerialNumber), buffer, ref j);
			AddBytes(restHeader, buffer, ref j);

			//Get data bytes for this package from buffer containing all data
			byte[] dataBytes = new byte[DATASIZE_WRITE];
			Array.Copy(totalData, index, dataBytes, 0, noOfDataBytes);

			AddBytes(dataBytes, buffer, ref j);

			
   
			// The checksum is a 16-bit sum that wraps, taken over every byte except the last two,
			// and is appended with BitConverter's machine byte order. ReadPackage_SC verifies
			// incoming packages the same way.
			Int16 sum_crc = 0;
   
			for(int i = 0 ; i < PACKAGESIZE_WRITE-2 ; i++)
			{
				sum_crc += buffer[i];
			}
			
			AddBytes(BitConverter.GetBytes(sum_crc), buffer, ref j);

			//write it
			Connection.WriteData(buffer);
			Logger.LogPackage(Environment.NewLine+String.Format(" >WRITE at data index {0}", index));
			Logger.LogBytesPackage(">> WRITE", buffer);
		}

		/// <summary>
		/// Builds a 22-byte acknowledge package: the serial, 6 fixed header bytes, then the code
		/// followed by five ACK_OK bytes. It carries no checksum.
		/// </summary>
		private void WriteAck(byte code)
		{
			byte[] buffer = new byte[22];
			int j = 0;
			AddBytes(Encoding.ASCII.GetBytes(ConnectedMeter.SerialNumber), buffer, ref j);
			byte[] header = new byte[]{
									0x33, 0x37, //main ident

									//sub  ident, '8' == Top AVR 
									0x33, 0x38,

									ACK_OK,
									ACK_OK
			};
			byte[] ack = new byte[] {code, ACK_OK, ACK_OK, ACK_OK, ACK_OK, ACK_OK};
			AddBytes(header, buffer, ref j);
			AddBytes(ack, buffer, ref j);
			Logger.LogPackage("Writing ack...");
			this.Connection.WriteData(buffer);
			Logger.LogPackage(Environment.NewLine+"WROTE ACK " + (char)code);
			Logger.LogBytesPackage(">> WRITE ACK", buffer);
		}

		private void WriteAbort()
		{
			this.WriteAck((byte)67);
		}

		/// <summary>
		/// Open only while Download runs for SC. Read_SC and ReadWithAck write the data received so
		/// far into it when they fail, so a broken transfer leaves a partial file, and Download
		/// closes it in finally.
		/// </summary>
		BinaryWriter binWriter_SCdownload;

		/// <summary>
		/// Without ack mode, reads the first package and takes the 8 hex length digits from it. It
		/// then reads all remaining packages raw in batches of ten into memory and parses them from
		/// readStream, checking headers and checksums. Example: 1000 bytes at 256 per package need
		/// ceil(1008/256) = 4 packages, so 248 bytes come from the first and 256, 256 and 240 from
		/// the parsed ones.
		/// </summary>
		public byte[] Read_SC(long noOfExpectedBytes)
		{
			if(this.ReadWithAckMode)
			{
				return ReadWithAck(noOfExpectedBytes);
			}

			int count = 1;
			byte[] bytes = new byte[0];
			long noOfTotalBytes = 0;
			int origTimeout = READ_TIMEOUT;
			try
			{
				#region first package
				//firste pakke i L format, som skal indeholde længden, hentes først
				byte[] buffer = new byte[DATASIZE_READ];
				byte[] headerBytes = new byte[8];
				bool last = ReadPackage_SC(buffer, 0, DATASIZE_READ, false);

				Array.Copy(buffer, headerBytes, 8);

				// A positive expected count must match the header exactly. With -1 the header's
				// count is accepted as is.
				long noTotal = long.Parse(Encoding.ASCII.GetString(headerBytes), NumberStyles.HexNumber);
				if(noOfExpectedBytes > -1 && noTotal != noOfExpectedBytes)
				{
					throw new Exception("Expected " + noOfExpectedBytes + " bytes, header says "+noTotal);
				}
				else
				{
					noOfExpectedBytes = noTotal;
				}

				bytes = new byte[noTotal];
				noOfTotalBytes = Math.Min(DATASIZE_READ-8, noTotal);
				Array.Copy(buffer, 8, bytes, 0, noOfTotalBytes);
				#endregion

				#region from second package to last package
				int noOfPackages = (int)Math.Ceiling((noTotal + headerBytes.Length)/(double)DATASIZE_READ);
				int packagesToRead = noOfPackages-1;
				int byteCount = packagesToRead*this.PACKAGESIZE_READ;
				byte[] retBytes = new byte[byteCount];
				int pr = 0;
				int packagesPerRead = 10;
				// Raw batch reads fill progress from 0 to 70 percent during downloads. Parsing the
				// buffered packages then fills 70 to 100 percent.
				while(pr < packagesToRead)
				{
					int j = Math.Min(packagesToRead-pr, packagesPerRead);
					byte[] bs = this.Connection.ReadDataBytes(j*this.PACKAGESIZE_READ, this.READ_TIMEOUT);
					Array.Copy(bs, 0, retBytes, pr*this.PACKAGESIZE_READ, bs.Length);
					pr+=j;
					if(this.downloading)
					{
						PercentEventArgs pe = new PercentEventArgs();
						pe.PercentDouble = ((double)pr/packagesToRead)*70;
						this.OnDownloadedPercent(pe);
					}
				}
				// While readStream is set, ReadWithAppropriateOperation serves every read from
				// this buffer instead of the connection, so ReadPackage_SC parses packages that
				// have already arrived.
				this.readStream = new MemoryStream(retBytes);
				this.readStream.Seek(0, SeekOrigin.Begin);
				while(noOfTotalBytes < noTotal)
				{
					Logger.DebugLogPackage("ZALRANO => ReadSC First in read while loop...");
					// A requested abort is consumed, then the method waits 11 s before throwing,
					// which keeps the connection lock held for that time.
					if(this.abortDataDownload)
					{
						this.abortDataDownload = false;
						Thread.Sleep(11000);
						throw new CalrevelConnectionException("Data transfer aborted by user");
					}
					count++;

					int noOfDataBytesAfterZero = (int)Math.Min(this.DATASIZE_READ, noTotal-noOfTotalBytes);
					last = ReadPackage_SC(bytes, noOfTotalBytes, noOfDataBytesAfterZero, false);
					noOfTotalBytes = noOfTotalBytes+noOfDataBytesAfterZero;
					if(this.downloading)
					{
						PercentEventArgs pe = new PercentEventArgs();
						pe.PercentDouble = ((double)noOfTotalBytes/(double)noTotal)*30+70;
						OnDownloadedPercent(pe);
					}
					// SSR meters stop as soon as a package is marked last, even if the byte count
					// from the header has not been reached.
					if(this.ConnectedMeter.IsSSR)
					{
						if(last)
						{
							break;
						}
					}
				}
				// For non-SSR meters, when the packages read are not a multiple of eight, the rest
				// of the group is read and dropped so it is not taken as the next reply. Example:
				// 4 packages leave 8 - 4 = 4 packages, 4 * 274 bytes at the default size.
				if(multipleOfEight && !ConnectedMeter.IsSSR && count % 8 != 0)
				{
					Logger.DebugLogPackage("ZALRANO => ReadSC MultipleOfEight = true");
					// if not multiple of eigth, we will end up with junk in the buffer. Reading it here.
    				int noTo8 = 8 - count % 8;
					this.Connection.ReadDataBytes(noTo8*this.PACKAGESIZE_READ, this.READ_TIMEOUT);
				}
				#endregion
				Logger.DebugLogPackage("ZALRANO => Exiting Read_SC");
				return(bytes);
			}
			catch (Exception ex)
			{
				// During a download the bytes received so far are written to the open file before
				// the wrapped exception is thrown, and a failing write is noted in the message.
				string message = "SC: Read failed at package "+count+".";
				try
				{
					if(downloading)
					{
						binWriter_SCdownload.Write(bytes, 0, (int)noOfTotalBytes);
					}
				}
				catch
				{
					message += " - Tried to write existing data to file, but failed.";
				}
				throw new CalrevelConnectionException(message, ex);
			}
			finally
			{
				// The timeout is restored and readStream is cleared, so later reads go back to the
				// live connection even after a failure.
				READ_TIMEOUT = origTimeout;
				if(this.readStream != null)
				{
					readStream.Close();
					readStream.Dispose();
				}
				readStream = null;
			}
		}

		MemoryStream readStream = null;

		/// <summary>
		/// Set after an OK has been sent in response to a block that produced no header at all. A
		/// good block or a resend request clears it.
		/// </summary>
		bool keepSendingOK = false;
		/// <summary>
		/// The first package is tried up to 5 times, with a resend request between attempts. The
		/// rest is read in blocks of NO_OF_PACKETS_BETWEEN_ACKS packages, and each complete block
		/// is answered with OK. A failed block is requested again as a whole, up to 30 attempts. A
		/// NO CARRIER failure is rethrown at once.
		/// </summary>
		private byte[] ReadWithAck(long noOfExpectedBytes)
		{
			byte[] allBytes = null;
			long noOfDataBytesSoFar = 0L;
			try
			{
				byte[] buffer = new byte[DATASIZE_READ];
				byte[] headerBytes = new byte[8];

				Logger.LogPackage(Environment.NewLine + "---------" + Environment.NewLine + "READ WITH ACK:");

				//FIRST PACKET (contains no of bytes)
				int attemptCount = 0;
				bool ok = false;
				while(!ok && attemptCount < 5)
				{
					try
					{
						ReadPackage_SC(buffer, 0, DATASIZE_READ, false);
						ok = true;
					}
					catch(Exception ex)
					{
						if(ex.Data[CommandController.EXC_DATA_NO_CARRIER] != null)
						{
							throw ex;
						}
						Logger.LogPackage(String.Format("FAILED at first package, attempts {0}", attemptCount) + Environment.NewLine + ex);
						if(attemptCount >= 4)
						{
							throw new CalrevelConnectionException("Read with ack failed at first package after 5 attempts", ex);
						}
						attemptCount++;
						WriteResend();
					}
				}

				Array.Copy(buffer, headerBytes, 8);

				long noTotal = long.Parse(Encoding.ASCII.GetString(headerBytes), NumberStyles.HexNumber);
				if(noOfExpectedBytes > -1 && noTotal != noOfExpectedBytes)
				{
					throw new Exception("Expected " + noOfExpectedBytes + " bytes, header says "+noTotal);
				}
				else
				{
					noOfExpectedBytes = noTotal;
				}

				allBytes = new byte[noTotal];
				noOfDataBytesSoFar = Math.Min(DATASIZE_READ-8, noTotal);
				Array.Copy(buffer, 8, allBytes, 0, noOfDataBytesSoFar);

				//determine no of blocks looking at total number of bytes (and header)
				int noOfBlocks = (int)Math.Ceiling((noTotal + headerBytes.Length)/(double)(DATASIZE_READ*NO_OF_PACKETS_BETWEEN_ACKS));

				// The block count includes the 8 length digits. Example: 5000 bytes with 256-byte
				// packages and 8 per block give ceil(5008/2048) = 3 blocks, and data grows to 248
				// + 1792, then 4088, then 5000.
				for(int i = 0; i < noOfBlocks; i++)
				{
					if(this.abortDataDownload)
					{
						this.abortDataDownload = false;
						Thread.Sleep(11000);
						throw new CalrevelConnectionException("Data transfer aborted by user");
					}
					// Block 0 already contains the first package, so it reads one package fewer
					// into its buffer. When block 0 is repeated, the meter sends the first package
					// again and it is read into a scratch array and dropped.
					int packagesToGetNow = (i == 0 ? (NO_OF_PACKETS_BETWEEN_ACKS-1) : NO_OF_PACKETS_BETWEEN_ACKS);
					attemptCount = 0;
					ok = false;
					//buffer to hold all daa for each block
					byte[] tmpAllBytes = new byte[DATASIZE_READ*packagesToGetNow];

					while(!ok && attemptCount < 30)
					{
						int j = 0;
						try
						{
							for(j = 0; j < NO_OF_PACKETS_BETWEEN_ACKS; j++)
							{
								Logger.LogPackage("attempt "+attemptCount+" fin. bl: "+i+" fin. p: "+j);
								
								if(i == 0)
								{
									if(j == 0)
									{
										if(attemptCount != 0)
										{
											ReadPackage_SC(new byte[DATASIZE_READ], 0, DATASIZE_READ, false);
										}
									}
									else
									{
										ReadPackage_SC(tmpAllBytes, (j-1)*DATASIZE_READ, DATASIZE_READ, false);
									}
								}
								else
								{
									ReadPackage_SC(tmpAllBytes, j*DATASIZE_READ, DATASIZE_READ, false);
								}
							}
				            ok = true;
							this.WriteOK();
							this.keepSendingOK = false;
						}
						catch(CalrevelConnectionException ex)
						{
							if(ex.Data[CommandController.EXC_DATA_NO_CARRIER] != null)
							{
								throw ex;
							}
							else
							{
								Logger.LogPackage(String.Format("FAILED at blocks finished {0}/{1} attempts {2}", i, noOfBlocks, attemptCount) + Environment.NewLine + ex);
								if(attemptCount >= 29)
								{
									throw new CalrevelConnectionException("Read with ack failed at blocks finished "+ i + " after "+attemptCount+" attempts", ex);
								}
								else
								{
									// When not even a header arrived for a block's first package,
									// the OK may not have reached the meter, so OK is sent again
									// instead of a resend request. Tracing attemptCount 0, 1 and 2
									// shows that the third failure of this kind in a row aborts
									// the read.
									if(j == 0)
									{
										//no package read at all?
										if(ex.Data != null && ex.Data[EXC_DATA_NO_HEADER_RECEIVED] != null && (bool)ex.Data[EXC_DATA_NO_HEADER_RECEIVED])
										{
											if(attemptCount == 0 || this.keepSendingOK)
											{
												WriteOK();
												if(attemptCount < 2)
												{
													keepSendingOK = true;
													attemptCount++;
													continue;
												}
												else
												{
													throw new CalrevelConnectionException("Read with ack aborted, no data received on ACK OK");
												}
											}
										}
									}
								}
								WriteResend();
								this.keepSendingOK = false;
								attemptCount++;
							}
						}
					}

					// The last block copies only what remains. In the 5000-byte example its
					// 2048-byte buffer contributes 912 bytes.
					long datasum = Math.Min(noTotal-noOfDataBytesSoFar, tmpAllBytes.Length);
					Array.Copy(tmpAllBytes, 0, allBytes, noOfDataBytesSoFar, datasum);
					noOfDataBytesSoFar += datasum;
					if(this.downloading)
					{
						PercentEventArgs pe = new PercentEventArgs();
						pe.PercentDouble = ((double)i/(double)noOfBlocks)*100;
						this.OnDownloadedPercent(pe);
					}
				}
				return allBytes;
			}
			catch
			{
				// A failure during a download first writes the bytes collected so far to the
				// download file, then rethrows the original exception.
				if(this.downloading && allBytes != null && allBytes.Length > 0)
				{
					try
					{
						byte[] b = new byte[noOfDataBytesSoFar];
						Array.Copy(allBytes, b, noOfDataBytesSoFar);
						this.binWriter_SCdownload.Write(b);
					}
					catch{}
				}
				throw;
			}
		}

		/// <summary>
		/// True only while Download runs. It enables progress events, ReadSimple on serial and
		/// modem links, the ReadTo header search on modems, and partial-file writes on failure.
		/// </summary>
		private bool downloading = false;

		private void ResendLatestAck()
		{
			if(latestAckOk)
			{
				WriteOK();
			}
			else
			{
				WriteResend();
			}
		}

		private void WriteResend()
		{
			WriteAck((byte)49);
		}

		private void WriteOK()
		{
			WriteAck((byte)ACK_OK);
		}

		/// <summary>
		/// Reads one acknowledge package whose 6 code bytes are copied into header, and returns the
		/// second of them. When readAckOldWay is set, up to 168 further bytes are also read with a
		/// 50 ms wait and dropped.
		/// </summary>
		private int ReadAckCode()
		{
			byte[] header = new byte[6];
			ReadPackage_SC(header, 0, 6, true);

			if(this.readAckOldWay)
			{
				ReadWithAppropriateOperation(168, 50);
			}
			byte b = header[1];
			Logger.LogPackage("Reading acknowledge code: "+header[0].ToString("X2"));
			return b;
		}

		/// <summary>
		/// Reads a 16-byte header (10-character serial, then identifier, package info, source,
		/// destination and two format bytes). It then reads an 8-byte body for an acknowledge
		/// package or DATASIZE_READ+2 bytes for a data package, and verifies the checksum. It
		/// returns true when the package is marked last.
		/// </summary>
		private bool ReadPackage_SC(byte[] buffer, long position, int noOfDataBytes, bool expectingAckCode)
		{
			byte[] header = new byte[0];
			byte[] dataBytes = new byte[0];

			try
			{
				header = ReadHeader();
				Logger.LogPackage(Environment.NewLine+" READ: HEADER");
				Logger.LogBytesPackage("<< READ HEADER", header);
				if(ConnectedMeter.ConnType == "MODEM" && Encoding.ASCII.GetString(header).Contains("NO CARRIER"))
				{
					Exception ex = new Exception("NO CARRIER");
					ex.Data.Add(EXC_DATA_NO_CARRIER, true);
					throw ex;
				}
				
				// A modem header containing NO CARRIER is reported above this check. Any other
				// short header fails here.
				if(header.Length != 16)
				{
					throw new Exception("Failed to read header");
				}
				
				int j = 0;
				string packageSerial = Parser.ParseStringWithNullTrunc(header, ref j, 10);
				// The first serial seen is kept for the life of the controller and is accepted
				// from then on, alongside the meter's configured serial.
				if(this.firstHeaderSerial == null)
				{
					this.firstHeaderSerial = packageSerial;
				}
				if(this.checkSerialInSCHeader)
				{
					if(!packageSerial.Equals(ConnectedMeter.SerialNumber) && !packageSerial.Equals(this.firstHeaderSerial))
					{
						throw new Exception("Unexpected header - serial is "+packageSerial);
					}
				}

				byte fi = Parser.ParseByte(header, ref j);
				byte si = Parser.ParseByte(header, ref j);
				byte srcAVR = Parser.ParseByte(header, ref j);
				byte destAVR = Parser.ParseByte(header, ref j);
				byte srcFormat = Parser.ParseByte(header, ref j);
				byte destFormat = Parser.ParseByte(header, ref j);

				bool isCodePackage = CommandsUtil.GetType(fi) == P_IDENTIFIER_RESPONSE;

				int bytesToRead = isCodePackage ? 8 : DATASIZE_READ+2;

				j = 0;
				dataBytes = ReadWithAppropriateOperation(bytesToRead, READ_TIMEOUT);
				Logger.LogPackage(" READ: PACKAGE");
				Logger.LogBytesPackage("<< READ PACKAGE", dataBytes);

				if(dataBytes.Length != bytesToRead)
				{
					throw new Exception("Only " + dataBytes.Length + " + 16 header bytes read, package size should be " + (16+bytesToRead));
				}

				//if response / ack - first byte is the first byte of ack code - add put the other ack bytes into the buffer
				if(isCodePackage == expectingAckCode)
				{
					// Copies noOfDataBytes from the body into buffer at position only when the
					// package kind matches what the caller expects. This happens before the
					// checksum test, so a retried read overwrites the same place.
					Array.Copy(dataBytes, j, buffer, position, noOfDataBytes);
				}
				j+=(bytesToRead-2);
				Int16 receivedCRC = BitConverter.ToInt16(dataBytes, j);

				Int16 calculatedCRC = 0;

				// Same wrapping 16-bit sum as WritePackage_SC, over the 16 header bytes and the
				// body without its last two bytes, compared with the received value read in
				// machine byte order.
				for(int i = 0 ; i < 16 ; i++)
				{
					calculatedCRC += header[i];
				}
				for(int i = 0 ; i < bytesToRead-2 ; i++)
				{
					calculatedCRC += dataBytes[i];
				}
				if(receivedCRC != calculatedCRC)
				{
					throw new Exception("Checksum " + receivedCRC + " received, " + calculatedCRC + " calculated");
				}

				if(isCodePackage != expectingAckCode)
				{
					throw new Exception(String.Format("Expecting {0}, received {1}", expectingAckCode ? "ack code" : "data", isCodePackage ? "ack code" : "data"));
				}

				if(ConnectedMeter.ConnType == "MODEM" && Encoding.ASCII.GetString(dataBytes).Contains("NO CARRIER"))
				{
					Exception ex = new Exception("NO CARRIER");
					ex.Data.Add(EXC_DATA_NO_CARRIER, true);
					throw ex;
				}

				Logger.DebugLogPackage("PacketInfo: "+si.ToString("X2"));
				Logger.DebugLogPackage("PacketInfo (parsed): "+CommandsUtil.GetType(si));
				if(CommandsUtil.GetType(si) == P_INFO_LAST)
				{
					Logger.DebugLogPackage("LAST PACKET!");
				}
				return CommandsUtil.GetType(si) == P_INFO_LAST;
			}
			catch(Exception ex)
			{
				// The wrapper carries the position, a no-header flag when nothing was read, and
				// every Data key of the inner exception. That way NO_CARRIER survives the nested
				// wrapping done by the callers.
				CalrevelConnectionException mex = new CalrevelConnectionException("Reading package failed at position "+position, ex);
				if(header.Length == 0)
				{
					mex.Data.Add(CommandController.EXC_DATA_NO_HEADER_RECEIVED, true);
					Logger.LogPackage("EXC_DATA_NO_HEADER_RECEIVED");
				}
				if(ex.Data != null)
				{
					foreach(object o in ex.Data.Keys)
					{
						mex.Data.Add(o, ex.Data[o]);
					}
				}
				throw mex;
			}
		}

		/// <summary>
		/// For modem downloads in ack mode, everything up to and including the serial number text
		/// is consumed with ReadTo, then 6 header bytes are read. The 16-byte header is rebuilt
		/// from the meter's serial, so stray bytes ahead of a header are skipped.
		/// </summary>
		private byte[] ReadHeader()
		{
			byte[] bytes = new byte[0];
			//Because of vodafone 3G network 
			if(ConnectedMeter.ConnType == "MODEM" && this.downloading && this.ReadWithAckMode)
			{
				((MCOM_SerialPort)this.Connection).SerialPort.ReadTimeout = this.READ_TIMEOUT;
				((MCOM_SerialPort)this.Connection).SerialPort.ReadTo(this.ConnectedMeter.SerialNumber);
				byte[] b = ReadWithAppropriateOperation(6, this.READ_TIMEOUT);
				bytes = new byte[16];
				Array.Copy(Encoding.ASCII.GetBytes(this.ConnectedMeter.SerialNumber), bytes, 10);
				Array.Copy(b, 0, bytes, 10, 6);
			}
			else
			{
				bytes = ReadWithAppropriateOperation(16, READ_TIMEOUT);
			}
			return bytes;
		}

		/// <summary>
		/// Reads come first from the in-memory readStream when Read_SC has set it, then from
		/// ReadSimple for serial and modem downloads, and otherwise from ReadDataBytes. The
		/// buffered path always returns noOfBytes bytes, and any it cannot fill stay zero.
		/// </summary>
		private byte[] ReadWithAppropriateOperation(int noOfBytes, int timeout)
		{
			if(this.readStream != null)
			{
				byte[] bytes = new byte[noOfBytes];
				this.readStream.Read(bytes, 0, noOfBytes);
				return bytes;
			}
			if(this.downloading)
			{
				if(this.ConnectedMeter.ConnType == "SERIAL" || this.ConnectedMeter.ConnType == "MODEM")
				{
					return ((MCOM_SerialPort)this.Connection).ReadSimple(noOfBytes, timeout);
				}
			}		
			return this.Connection.ReadDataBytes(noOfBytes, timeout);
		}
		#region Support methods SC

		/// <summary>
		/// Copies the whole source array to dest at index and moves index past it, so successive
		/// calls lay fields out back to back.
		/// </summary>
		private void AddBytes(byte[] source, byte[] dest, ref int index)
		{
			Array.Copy(source, 0, dest, index, source.Length);
			index = index + source.Length;
		}
		#endregion

	// =========================================================  DISPOSE  ====================================================

		public void Dispose()
		{
			this.StopUpdate();
			if(this.commandsThread != null && this.commandsThread.IsAlive)
			{
				this.commandsThread.Join(5000);
			}
			if(this.Connection != null)
			{
				try{this.Connection.Close(this.ConnectedMeter);}catch{}
			}
		}

	// ===============================================  PRIVATE MEMBERS  =======================================================

		private Thread commandsThread;
		private string[] updateFlickerHarmArgs = new string[0];
		private string[] updateWaveformArgs = new string[0];
		private bool shutDown = false;
		private bool updateRealTime = false;
		private bool updateFlickerHarmonics = false;
		private bool updateWaveForm = false;
		private Thread realTimeThread = null;
		/// <summary>
		/// Guards against queuing a new real-time batch before the previous COMMAND_REALTIME has
		/// run; see RealTimeDataLoop.
		/// </summary>
		private bool realTimeAlreadyQueued = false;

		public int TEST_READTIMEOUT = 15000;
		public int TEST_MINIMUM_WAIT_BEFORE_NEW_WRITE = 10000;
		public bool TEST_READ_MISSING_BYTES_WITH_NEXT_BLOCK = true;
		public int TEST_NO_OF_EMPTY_BLOCK_READS = 4;
		public bool TEST_ABORTED = false;
		public bool TEST_PAUSED = false;

		#region PQ100 Dashboard members
		bool latestAckOk = false;
		/// <summary>
		/// Filled by a successful PQ100 GETVERSION. SafeModeAvailable and SafeModeOldAvailable read
		/// it to decide how Download transfers data.
		/// </summary>
		Versions_PQ100 versionsPQ100 = null;
		#endregion
		#region SC Dashboard members
		string firstHeaderSerial = null;
		#endregion
    }
}
