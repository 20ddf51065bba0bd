using System;
using System.Collections;

namespace Torritix.CommandUpdate.Logging
{
    /// <summary>
    /// Writes entries, messages and exceptions to the XML log through <see cref="LogToXML"/>.
    /// </summary>
    public class Logger
    {
        public void WriteToLog(LogEntry entry)
        {
            new LogToXML().Write(entry);
        }

        public void WriteToLog(string msg, LogLevel level)
        {
            new LogToXML().Write(msg, level);
        }

        public void WriteToLog(string msg)
        {
            WriteToLog(msg, LogLevel.Diagnostic);
        }

        /// <summary>
        /// Logs an exception at Diagnostic level with its full text as trace and the items of
        /// <see cref="Exception.Data"/> as data.
        /// </summary>
        public void WriteToLog(Exception ex)
        {
            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Diagnostic,
                Message = ex.Message,
                Source = ex.Source ?? (ex.TargetSite == null ? null : ex.TargetSite.ToString()),
                Trace = ex.ToString()
            };
            foreach (DictionaryEntry item in ex.Data)
            {
                entry.Data[item.Key.ToString()] = item.Value == null ? null : item.Value.ToString();
            }
            WriteToLog(entry);
        }
    }
}
