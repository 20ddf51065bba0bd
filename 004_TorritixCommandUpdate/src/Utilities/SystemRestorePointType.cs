/*
 * Restore point type codes with explicit values declared out of numeric order; Restore is 6
 * although it is listed after 13.
 */
namespace Torritix.CommandUpdate.Utilities
{
    public enum SystemRestorePointType
    {
        ApplicationInstall = 0,
        ApplicationUninstall = 1,
        ModifySettings = 12,
        CancelledOperation = 13,
        Restore = 6,
        Checkpoint = 7,
        DeviceDriverInstall = 10,
        FirstRun = 11,
        BackupRecovery = 14
    }
}
