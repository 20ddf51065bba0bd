/*
 * Process name strings, DUP and Dpinst, for log data.
 */
namespace Torritix.CommandUpdate.Logging {
    public static class LogDataProcess {
        public const string Dup = "DUP";
        public const string Dpinst = "Dpinst";
    }
}
