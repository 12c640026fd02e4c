/*
 * a mutable set of settings for one server command: text or raw bytes, a replacement string with
 * its flag, arguments, a file path, request flags and a time window, all through plain unchecked
 * properties.
 */
using System;

namespace ZalraNo.Connection {
	/// <summary>
	/// holds data for sending commands to the server
	/// </summary>
	public class CommandData {
		/// <summary>
		/// string and array fields start empty rather than null, so readers see zero length until a
		/// value is set.
		/// </summary>
		private string command = "";
		/// <summary>
		/// the flag and its string are stored separately; setting one leaves the other unchanged.
		/// </summary>
		private bool overrideCommand = false;
		private string overrideCommandString = "";
		private byte[] commandBytes = new byte[0];

		private string[] arguments = new string[0];
		private string filePath = "";

		/// <summary>
		/// the request flags are independent, so any combination can be set at once.
		/// </summary>
		private bool reqMedMinMax = false;
		private bool reqHarmonics = false;
		private bool reqFreq = false;
		private bool interHarm = false;
		private bool reqEnergy = false;
		private bool reqAllExceptEnergy = false;

		/// <summary>
		/// defaults put From after To, an inverted window, until both are set.
		/// </summary>
		private DateTime from = DateTime.MaxValue;
		private DateTime to = DateTime.MinValue;

		public bool OverrideCommand { get { return overrideCommand; } set { overrideCommand = value; } }
		public string OverrideCommandString { get { return overrideCommandString; } set { overrideCommandString = value; } }
		public string Command { get { return command; } set { command = value; } }
		public byte[] CommandBytes { get { return commandBytes; } set { commandBytes = value; } }
		public string[] Arguments { get { return arguments; } set { arguments = value; } }
		public string FilePath { get { return filePath; } set { filePath = value; } }

		public bool ReqMedMinMax { get { return reqMedMinMax; } set { reqMedMinMax = value; } }
		public bool ReqHarmonics { get { return reqHarmonics; } set { reqHarmonics = value; } }
		public bool ReqFreq { get { return reqFreq; } set { reqFreq = value; } }
		public bool InterHarm { get { return interHarm; } set { interHarm = value; } }
		public bool ReqEnergy { get { return reqEnergy; } set { reqEnergy = value; } }
		public bool ReqAllExceptEnergy { get { return reqAllExceptEnergy; } set { reqAllExceptEnergy = value; } }
		public DateTime From { get { return from; } set { from = value; } }
		public DateTime To { get { return to; } set { to = value; } }
	}
}
