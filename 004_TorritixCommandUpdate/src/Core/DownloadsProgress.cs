/*
 * Callback type that reports download progress as a DownloadProgress value.
 */
using Torritix.CommandUpdate.Download;

namespace Torritix.CommandUpdate.Core
{
    public delegate void DownloadsProgress(DownloadProgress progress);
}
