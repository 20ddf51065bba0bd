/*
 * Three download states: finished successfully, failed, or still in progress.
 */
namespace Torritix.CommandUpdate.Core
{
    public enum DownloadProgressStatus
    {
        Success,
        Failed,
        Progress,
    }
}
