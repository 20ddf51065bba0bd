using Torritix.CommandUpdate.Download;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when a driver library cab file download has completed.
    /// </summary>
    /// <param name="status">Download status of the package.</param>
    /// <param name="path">File path of the completed download (null if not successfully downloaded).</param>
    public delegate void DriverLibraryDownloadComplete(DownloadStatus status, string path);
}
