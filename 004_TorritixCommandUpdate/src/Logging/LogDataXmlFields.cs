/*
 * Field names for log data XML; every constant's text equals its member name, so renaming a member
 * in code leaves the text unchanged, while editing the string changes the field name itself.
 */
namespace Torritix.CommandUpdate.Logging {
    public static class LogDataXmlFields {
        public const string Type = "Type";
        public const string Reboot = "Reboot";
        public const string ReleaseID = "ReleaseID";
        public const string Description = "Description";
        public const string Version = "Version";
        public const string Criticality = "Criticality";
        public const string Date = "Date";
        public const string UpdateType = "UpdateType";
        public const string Category = "Category";
        public const string Status = "Status";
        public const string Data = "Data";
        public const string ExitCode = "ExitCode";
        public const string Name = "Name";
        /// <summary>
        /// Error, ErrorCode and ExitCode are three separate field names.
        /// </summary>
        public const string Error = "Error";
        public const string Framework = "Framework";
        public const string Size = "Size";
        public const string ErrorCode = "ErrorCode";
        public const string Process = "Process";
    }
}
