/*
 * Scan exit codes from -2 to 2; ScanComplete aliases Success (0).
 */
namespace Torritix.CommandUpdate.Scan
{
    public enum ScanExitStates
    {
        Unknown = -2,
        Success = 0,
        SomeFailures = 1,
        TotalFailure = 2,
        ScanComplete = Success,
    }
}
