/*
 * Names for log entry XML; every constant's text equals its member name except logversion, whose
 * text is "version".
 */
namespace Torritix.CommandUpdate.Logging {
    public static class LogEntryXmlFields {
        public const string LogEntries = "LogEntries";
        /// <summary>
        /// Named logversion in code but written as version, so search by the text when tracing the
        /// XML.
        /// </summary>
        public const string logversion = "version";
        public const string appname = "appname";
        public const string appversion = "appversion";
        public const string LogEntry = "LogEntry";
        public const string level = "level";
        public const string timestamp = "timestamp";
        public const string source = "source";
        public const string message = "message";
        public const string trace = "trace";
        public const string data = "data";
    }
}
