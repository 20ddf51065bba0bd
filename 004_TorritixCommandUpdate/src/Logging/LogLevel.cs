namespace Torritix.CommandUpdate.Logging 
{
    /// <summary>
    /// Higher values mean more detailed logging.
    /// </summary>
    public enum LogLevel
    {
        Normal = 0,
        Debug = 1,
        Diagnostic = 2
    }
}
