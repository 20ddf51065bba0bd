using System;

namespace Torritix.CommandUpdate.Download
{
    /// <summary>
    /// These are static fields shared by every DownloadManager in the process, so a setter called
    /// here changes later downloads everywhere.
    /// </summary>
    public static class Defaults
    {
        //This number controls how many concurrent downloads are done
        //It defaults to the current number of logical processors if multi-threaded download is enabled
        //Otherwise, it is 1 (aka single-threaded download mode)
        internal static int DEFAULT_MAX_CONNECTIONS = Environment.ProcessorCount;

        //This number controls how many KB are written to disk on a spin cycle
        internal static int CHUNK_SIZE = 16;

        //This number controls how many times we retry after an error before giving up
        internal static int DEFAULT_RETRY_COUNT = 5;

        //This number is how many seconds to sleep between retries
        internal static int DEFAULT_RETRY_DELAY_SEC = 13;

        //This number is the largest file we'll deal with. 5120*2^20 (or 5GB)
        internal static long MAX_DOWNLOAD_SIZE = 5368709120;

        //This is the number of seconds to wait before timing out the read operation for a stream
        internal static int DOWNLOAD_READ_TIMEOUT_SEC = 60;

        //This is the number of seconds to wait before timing out the request
        internal static int DOWNLOAD_REQUEST_TIMEOUT_SEC = 60;

        /// <summary>
        /// Setting true takes the logical processor count again, so any other value that was put in
        /// DEFAULT_MAX_CONNECTIONS is lost.
        /// </summary>
        public static bool IsDownloadMultiThreaded
        {
            // On a single-processor machine this reads false even after it was set to true, since
            // the count stays at 1.
            get { return DEFAULT_MAX_CONNECTIONS > 1; }
            set { DEFAULT_MAX_CONNECTIONS = (value) ? Environment.ProcessorCount : 1; }
        }

        /// <summary>
        /// No range check is made here, so a zero or negative value is stored as it is.
        /// </summary>
        public static int DownloadRetryCount
        {
            get { return DEFAULT_RETRY_COUNT; }
            set { DEFAULT_RETRY_COUNT = value; }
        }

        /// <summary>
        /// Seconds are stored here, so any conversion to the milliseconds HttpWebRequest expects
        /// has to be done by the code that reads the value.
        /// </summary>
        public static int DownloadRequestTimeout
        {
            get { return DOWNLOAD_REQUEST_TIMEOUT_SEC; }
            set { DOWNLOAD_REQUEST_TIMEOUT_SEC = value; }
        }

        public static int DownloadReadTimeout
        {
            get { return DOWNLOAD_READ_TIMEOUT_SEC; }
            set { DOWNLOAD_READ_TIMEOUT_SEC = value; }
        }
    }
}
