/*
 * Writes timestamped text lines and raw byte dumps to two append-only files, each kind gated by
 * its own flag. The static constructor reads the log directory and both flags from app settings
 * and, if either flag is on, calls SetLogPath with a timestamped default name. SetLogPath derives
 * the companion "_bytes" file from the text file and deletes both. Log and LogPackage append to
 * the text file, while LogBytes and LogBytesPackage append to the bytes file. Every write opens
 * and closes its file and swallows any exception, so logging never throws to callers.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Configuration;

namespace ZalraNo.Utils
{
    /// <summary>
    /// Static class Logger. Takes call to log in string or byte format. Stores in log directory.
    /// </summary>
    public static class Logger
    {
        #region Members

        /// <summary>
        /// Starts as LocalApplicationData\Calrevel or the logPath setting, and becomes the
        /// directory of whatever path SetLogPath receives.
        /// </summary>
        private static string logDir = "";
        /// <summary>
        /// Both paths stay empty until SetLogPath runs; a write to an empty path makes FileStream
        /// throw, and the catch drops that entry.
        /// </summary>
        private static string logFilePath = "";
        private static string logFileBytesPath = "";

        /// <summary>
        /// doLog gates Log and LogBytes, and doLogPackage gates LogPackage and LogBytesPackage, so
        /// the two kinds can be switched independently.
        /// </summary>
        private static bool doLog = false;
        private static bool doLogPackage = false;

        //Time of last tick
        private static int ticker = System.Environment.TickCount;

        /// <summary>
        /// Call to this function with package log off is made negligible by the compiler,
        /// that will leave this function call out eventually if there is no package log.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugLogPackage(string s)
        {
        }

        #endregion

        #region Properties

        public static string LogFilePath
        {
            get { return logFilePath; }
        }

        public static string LogFileBytesPackagePath
        {
            get { return logFileBytesPath; }
        }

        public static bool DoLogPackage
        {
            get { return doLogPackage; }
        }

        public static bool DoLog
        {
            get { return doLog; }
        }

        #endregion

        #region Public Static

        /// <summary>
        /// Fields are assigned in order inside the try, so a failure partway keeps those already
        /// set: if the directory cannot be created, logFilePath is new while logFileBytesPath keeps
        /// its previous value.
        /// </summary>
        public static void SetLogPath(string fullFilePath)
        {
            try
            {
                logFilePath = fullFilePath;
                logDir = Path.GetDirectoryName(logFilePath);
                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }
                string extension = Path.GetExtension(logFilePath);
                string fileName = Path.GetFileNameWithoutExtension(logFilePath);
                string appendFileName = fileName + "_bytes";
                // Example: "C:\logs\run.txt" gives "C:\logs\run_bytes.txt", and "C:\logs\run" with
                // no extension gives "C:\logs\run_bytes".
                if (!string.IsNullOrEmpty(extension))
                {
                    appendFileName += extension;
                }
                logFileBytesPath = Path.Combine(logDir, appendFileName);
                // Deleting both files makes each new path start empty, since every write appends.
                if (File.Exists(logFilePath))
                {
                    File.Delete(logFilePath);
                }
                if (File.Exists(logFileBytesPath))
                {
                    File.Delete(logFileBytesPath);
                }
            }
            catch { }
        }

        /// <summary>
        /// Only flips the flag; if no setting enabled logging at startup, no path was set, so
        /// SetLogPath must also be called before entries are kept.
        /// </summary>
        public static void ForceEnableLog(bool enable)
        {
            doLog = enable;
        }

        public static void ForceEnablePackageLog(bool enable)
        {
            doLogPackage = enable;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor sets path for log directory which is constant for all instances.
        /// The path for the log file is set every time SetLogPath is called.
        /// </summary>
        static Logger()
        {
            try
            {
                logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calrevel");
                //Check the config file in case the path has been set there.
                if (ConfigurationManager.AppSettings["logPath"] != null && ConfigurationManager.AppSettings["logPath"].Length > 0)
                {
                    logDir = ConfigurationManager.AppSettings["logPath"];
                }
                // Only "true" in any letter case enables logging; a missing setting or any other
                // value leaves it off.
                if (ConfigurationManager.AppSettings["logZalraNo"] != null && ConfigurationManager.AppSettings["logZalraNo"].ToLower().Equals("true"))
                {
                    doLog = true;
                }
                if (ConfigurationManager.AppSettings["logPackage"] != null && ConfigurationManager.AppSettings["logPackage"].ToLower().Equals("true"))
                {
                    doLogPackage = true;
                }
                // With both flags off, the constructor neither creates the directory nor deletes
                // any file.
                if (doLogPackage || doLog)
                {
                    //Provide an initial path until the path is set explicitly with SetLogPath.
                    SetLogPath(Path.Combine(logDir, "log_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".txt"));
                }
            }
            catch
            { }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Log call is file I/O. This is slow. Better to call it only when explicitly debugged.
        /// </summary>
        public static void Log(string s)
        {
            try
            {
                if (doLog)
                {
                    // Each line is "yyyy-MM-dd HH:mm:ss fff>" followed by the text; the file is
                    // reopened per call, so no handle is held between calls.
                    using (StreamWriter sw = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write)))
                    {
                        sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + ">" + s);
                    }
                }
            }
            catch
            { }
        }

        public static void LogBytes(byte[] data)
        {
            try
            {
                if (doLog)
                {
                    // The header's StreamWriter is closed, and so flushed, before the second
                    // stream appends the raw bytes, keeping the header ahead of its data in the
                    // file.
                    using (StreamWriter sw = new StreamWriter(new FileStream(logFileBytesPath, FileMode.Append, FileAccess.Write)))
                    {
                        sw.WriteLine();
                        sw.WriteLine(" * " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "> ");
                    }
                    using (FileStream fs = new FileStream(logFileBytesPath, FileMode.Append, FileAccess.Write))
                    {
                        fs.Write(data, 0, data.Length);
                        // CR LF ends each dump so the next header starts on a new line.
                        fs.Write(new byte[] { 0xD, 0xA }, 0, 2);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Writes a labelled, timestamped header followed by the data and a CRLF.
        /// </summary>
        public static void LogBytesPackage(string label, byte[] data)
        {
            try
            {
                if (doLogPackage)
                {
                    // Same layout as LogBytes, but with the caller's label in place of "*" and
                    // gated by doLogPackage, writing into the same bytes file.
                    using (StreamWriter sw = new StreamWriter(new FileStream(logFileBytesPath, FileMode.Append, FileAccess.Write)))
                    {
                        sw.WriteLine();
                        sw.WriteLine(label + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "> ");
                    }
                    using (FileStream fs = new FileStream(logFileBytesPath, FileMode.Append, FileAccess.Write))
                    {
                        fs.Write(data, 0, data.Length);
                        fs.Write(new byte[] { 0xD, 0xA }, 0, 2);
                    }
                }
            }
            catch
            { }
        }

        public static void LogPackage(string s)
        {
            try
            {
                if (doLogPackage)
                {
                    // Shares the text file with Log, so the two kinds of entry interleave in call
                    // order.
                    using (StreamWriter sw = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write)))
                    {
                        sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + ">" + s);
                    }
                }
            }
            catch
            { }
        }

        public static int Tick
        {
            get
            {
                // Returns milliseconds since the previous read, or since class initialisation on
                // the first read; integer subtraction still gives the right difference after
                // TickCount wraps.
                int deltaT = Environment.TickCount - ticker;
                ticker = Environment.TickCount;
                return deltaT;
            }
        }

        #endregion
    }
}
