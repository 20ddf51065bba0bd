namespace Torritix.CommandUpdate.Logging 
{
    /// <summary>
    /// Higher values mean more detailed logging.
    /// </summary>
    public enum LogLevel
    {
        Normal = 0,
        Debug = 1,
        Diagnostic = 2,

        // Names other parts write; LogEntry stores them as one of the three levels above
        // (Information as Normal, Info and Warning as Diagnostic, Verbose as Debug).
        Info = 3,
        Information = 4,
        Warning = 5,
        Verbose = 6
    }
}
