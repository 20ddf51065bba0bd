using System.Collections.Generic;

namespace Torritix.CommandUpdate.Download
{
    /// <summary>
    /// Class to store the download progress of a download item
    /// </summary>
    public class DownloadProgress
    {
        /// <summary>
        /// The dictionary is kept by reference, not copied, so callers pass in a new copy to keep
        /// the snapshot from changing under the handler.
        /// </summary>
        public DownloadProgress(int dlCurrent, int dlTotal, long bytesDownloaded, long bytesTotal, Dictionary<Token, DownloadStatus> errors)
        {
            CurrentDownloads = dlCurrent;
            TotalDownloads = dlTotal;
            DownloadedBytes = bytesDownloaded;
            TotalBytes = bytesTotal;
            // Status is never set here, so it keeps its default of null.
            Errors = errors;
        }

        /// <summary>
        /// The number of downloads processed
        /// </summary>
        public int CurrentDownloads { get; private set; }

        /// <summary>
        /// The total number of downloads
        /// </summary>
        public int TotalDownloads { get; private set; }

        /// <summary>
        /// The amount of bytes currently downloaded
        /// </summary>
        public long DownloadedBytes { get; private set; }

        /// <summary>
        /// The total number of bytes
        /// </summary>
        public long TotalBytes { get; private set; }

        /// <summary>
        /// The current status of the download task
        /// </summary>
        public DownloadStatus Status { get; private set; }

        /// <summary>
        /// The list of errors recorded
        /// </summary>
        public Dictionary<Token, DownloadStatus> Errors { get; private set; }
    }
}
