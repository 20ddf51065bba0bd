namespace Torritix.CommandUpdate.Download
{
    /// <summary>
    /// Callback fro indicating the progress of the current ISV File download.
    /// </summary>
    /// <param name="progress">Describes the progress of the download.</param>
    public delegate void DownloadProgressDelegate(DownloadProgress progress);

    /// <summary>
    /// Callback that DownloadTask calls for a specifiyed download task.
    /// </summary>
    /// <param name="token">Describes the current download task.</param>
    /// <param name="status">Describes the status of the download.</param>
    public delegate void DownloadTaskCompleteDelegate(Token token, DownloadStatus status);

    /// <summary>
    /// Callback that DownloadTask calls when the catalog file has completed that option.
    /// </summary>
    /// <param name="status">Describes the status of the caltalog file download.</param>
    public delegate void DownloadEndedDelegate(DownloadStatus status);
}
