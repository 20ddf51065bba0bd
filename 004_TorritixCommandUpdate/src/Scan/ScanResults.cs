namespace Torritix.CommandUpdate.Scan
{
    /// <summary>
    /// How the inventory collector ended. Exited is false when it was stopped at the timeout; then
    /// ExitCode is -1 and ExitState Unknown.
    /// </summary>
    public class ScanResults
    {
        public bool Exited { get; internal set; }

        public int ExitCode { get; internal set; } = -1;

        public ScanExitStates ExitState { get; internal set; } = ScanExitStates.Unknown;

        /// <summary>
        /// What the collector printed.
        /// </summary>
        public string StandardOut { get; internal set; } = string.Empty;
    }
}
