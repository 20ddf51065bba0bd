using Torritix.CommandUpdate.Scan;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when the current scan progress has changed.
    /// </summary>
    /// <param name="progress">Progress of scanning.</param>
    public delegate void ScanSystemProgress(ScanProgress progress);
}
