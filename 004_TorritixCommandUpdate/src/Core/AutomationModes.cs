/*
 * Automation levels numbered 1 to 4, where a higher value names more of scan, download, apply and
 * reboot.
 */
namespace Torritix.CommandUpdate.Core
{
    public enum AutomationModes
    {
        /// <summary>
        /// No member is 0, so an unset field holds an unnamed value.
        /// </summary>
        ScanNotify = 1,
        ScanDownloadNotify = 2,
        ScanDownloadApplyNotify = 3,
        ScanDownloadApplyReboot = 4,
    }
}
