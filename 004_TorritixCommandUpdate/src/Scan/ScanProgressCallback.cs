namespace Torritix.CommandUpdate.Scan
{
    /// <summary>
    /// Callback provides progress feedback to the application.
    /// </summary>
    /// <param name="scanProgress">Progress type and percent complete.</param>
    public delegate void ScanProgressCallback(ScanProgress scanProgress);
}
