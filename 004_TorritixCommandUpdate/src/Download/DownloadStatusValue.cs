/*
 * Six download outcome codes; SUCCESS is 0 and so the enum default.
 */
namespace Torritix.CommandUpdate.Download
{
    public enum DownloadStatusValue
    {
        SUCCESS,
        ERROR,
        WARNING,
        EXECUTION_EXCEPTION,
        COMMAND_UNAVAILABLE,
        CANCELLED
    }
}
