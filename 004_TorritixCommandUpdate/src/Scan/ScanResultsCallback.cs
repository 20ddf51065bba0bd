namespace Torritix.CommandUpdate.Scan
{
    /// <summary>
    /// Callback called when the scan results are available.
    /// </summary>
    /// <param name="scanResults">Container object for all scan results.</param>
    public delegate void ScanResultsCallback(ScanResults scanResults);
}
