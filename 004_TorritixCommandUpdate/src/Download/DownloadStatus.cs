namespace Torritix.CommandUpdate.Download
{
    /// <summary>
    /// Outcome of one download task or of a whole download run; Code is a FailureCode value.
    /// </summary>
    public class DownloadStatus
    {
        public DownloadStatus(DownloadStatusValue status, string message, int code)
        {
            Status = status;
            Message = message;
            Code = code;
        }

        public DownloadStatusValue Status { get; private set; }

        public string Message { get; private set; }

        public int Code { get; private set; }
    }
}
