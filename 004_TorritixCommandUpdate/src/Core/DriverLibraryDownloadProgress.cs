using Torritix.CommandUpdate.Download;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback fro indicating the progress of the current DriverLibrary cab file download.
    /// </summary>
    /// <param name="progress">Describes the progress of the download.</param>
    public delegate void DriverLibraryDownloadProgress(DownloadProgress progress);
}
