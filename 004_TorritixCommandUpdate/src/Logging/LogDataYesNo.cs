/*
 * Yes and No strings for two-valued log data fields.
 */
namespace Torritix.CommandUpdate.Logging {
    public static class LogDataYesNo {
        public const string No = "No";
        public const string Yes = "Yes";
    }
}
