/*
 * Type strings for log data entries; each constant's text equals its own name, for example Install
 * is "Install".
 */
namespace Torritix.CommandUpdate.Logging {
    public static class LogDataType {
        public const string Install = "Install";
        public const string Download = "Download";
        public const string Log = "Log";
        public const string Error = "Error";
        public const string Hidden = "Hidden";
    }
}
