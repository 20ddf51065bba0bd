using Torritix.CommandUpdate.Scan;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when scanning is complete.
    /// </summary>
    /// <param name="result">Scan data if scanning succeeds.</param>
    public delegate void ScanSystemComplete(ScanResults result);
}
