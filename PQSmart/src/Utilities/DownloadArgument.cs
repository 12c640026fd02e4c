/*
 * Holds the settings for one download: the time range from Start to Stop, the target file path,
 * and whether to open the file once the download completes. None of the values are checked.
 */
using System;

namespace PQSmart.Utilities
{
    public class DownloadArgument
    {
        DateTime start;
        DateTime stop;
        string filePath;
        bool openFileOnCompletedDownload;

        public DateTime Start { get { return start; } set { start = value; } }
        public DateTime Stop { get { return stop; } set { stop = value; } }
        public string FilePath { get { return filePath; } set { filePath = value; } }
        public bool OpenFileOnCompletedDownload { get { return openFileOnCompletedDownload; } set { openFileOnCompletedDownload = value; } }
    }
}
