/*
 * Completion callback for a set of downloads, giving the overall status, the components that
 * succeeded, and each failed component mapped to its own status.
 */
using System.Collections.Generic;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Query;

namespace Torritix.CommandUpdate.Core
{
    public delegate void DownloadsComplete(DownloadStatus status, List<ComponentInfo> successful, Dictionary<ComponentInfo, DownloadStatus> failed);
}
