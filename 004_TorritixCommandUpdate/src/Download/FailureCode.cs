/*
 * Integer download failure codes, where 0 means no error.
 */
namespace Torritix.CommandUpdate.Download
{
    public static class FailureCode
    {
        public const int NoError = 0;
        public const int DownloadFileSignatureInvalid = 1;
        /// <summary>
        /// No constant uses 2, so the codes run 0, 1, then 3 to 8.
        /// </summary>
        public const int LocalAccessDenied = 3;
        public const int UnknownProtocol = 4;
        public const int UnknownError = 5;
        public const int MaxDownloadSizeExceeded = 6;
        public const int DownloadFileSizeMismatch = 7;
        public const int DownloadFileMD5Mismatch = 8;
    }
}
