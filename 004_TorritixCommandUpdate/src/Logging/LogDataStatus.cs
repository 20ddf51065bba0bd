/*
 * The two status strings, Success and Failed, for log data entries.
 */
namespace Torritix.CommandUpdate.Logging {
    public static class LogDataStatus {
        public const string Success = "Success";
        public const string Failed = "Failed";
    }
}
