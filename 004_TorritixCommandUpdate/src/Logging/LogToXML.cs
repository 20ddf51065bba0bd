using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using Torritix.CommandUpdate.Core;

namespace Torritix.CommandUpdate.Logging
{
    /// <summary>
    /// Defines a class that represents the XML implemetation of a log writer.
    /// </summary>
    public class LogToXML
    {
        internal string _xmlHeader;
        internal string _xmlFooter;
        /// <summary>
        /// Every byte count and the XML declaration depend on this encoding. Encoding.Unicode is
        /// UTF-16, so changing it breaks appending to files written before the change.
        /// </summary>
        internal Encoding _encoder = Encoding.Unicode; // always set to unicode encoding

        /// <summary>
        /// Initializes an instance of the <b>LogToXML</b>.
        /// </summary>
        public LogToXML()
        {            
            // The declared encoding comes from _encoder.WebName, so it always matches the bytes
            // written. The root element stays open here and is closed only by _xmlFooter.
            _xmlHeader = "<?xml version=\"1.0\" encoding=\"" + _encoder.WebName + "\" ?>\n" +
                            "<LogEntries version=\"" + InternalSettings.Default.LogVersion + "\"" +
                            " appname=\"" + InternalSettings.Default.LogAppName + "\"" +
                            " appversion=\"" + InternalSettings.Default.AppDisplayProductVersion + "\">\n";            
            
            // A log file must end with exactly this footer and nothing after it, because the
            // append path overwrites it by seeking back its byte length.
            _xmlFooter = "</LogEntries>";
        }        

        /// <summary>
        /// Log the <see cref="Logging.LogEntry">LogEntry</see> into xml.
        /// </summary>
        /// <param name="logEntry">Specifies the <see cref="Logging.LogEntry">LogEntry</see> to be written.</param>
        public void Write(LogEntry logEntry)
        {
            string logFilePath = string.Empty;

            // Prevent from failure when an illegal character is in the log path
            try
            {
                logFilePath = System.IO.Path.Combine(UserSettings.Default.LoggingPath, InternalSettings.Default.LogFileName);
            } catch (Exception)
            {
                LogEntry logEntryError = new LogEntry()
                {
                    Level = LogLevel.Diagnostic,
                    Message = "A illegal log path was encountered, reverting to the default log path value."
                };
                logEntryError.Data.Add("Illegal", UserSettings.Default.LoggingPath);
                // Cleared before the nested Write so that call builds its path from the reset
                // value instead of failing the same way. The entry records both the old and the
                // reset value.
                UserSettings.Default.LoggingPath = null;
                logEntryError.Data.Add("Default", UserSettings.Default.LoggingPath);
                // This nested Write runs before the lock below is taken.
                Write(logEntryError);
                logFilePath = System.IO.Path.Combine(UserSettings.Default.LoggingPath, InternalSettings.Default.LogFileName);
            }            
            
            // Do not log the level debug if debug mode is off.
            if ((logEntry.Level == LogLevel.Debug) && (InternalSettings.Default.DebugMode != DebugModes.On))
            {
                return;   
            }                         
            
            // Synchronize writing the the log file.
            lock (LogManager.FileLock)
            {

                // Determine if we should append.
                bool emptyFile;
                // When append is false the file is rewritten from scratch. emptyFile decides
                // whether recent entries are carried into the new file.
                bool append = LogManager.ShouldAppendEntry(logFilePath, out emptyFile);
                
                // Perform case that a new log file is written.
                if (!append)
                {
                    // get/restore existing log entries
                    List<string> logEntries = new List<string>();
                    if (emptyFile)
                    {
                        logEntries = LogManager.GetRecentLogEntries(0, InternalSettings.Default.LogPreserveEntries);
                        // Written in the reverse of the order GetRecentLogEntries returns them.
                        logEntries.Reverse();
                    }                    

                    // create the log file and directory if not existing
                    // make 3 attempts to write the file in case it's in use
                    int attemptsLeft = 3;
                    // Ends on the first success or after three failures. After the third failure
                    // the entry is dropped without an exception.
                    while (attemptsLeft > 0)
                    {                        
                        try
                        {
                            string dir = Path.GetDirectoryName(logFilePath);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            // append is always false in this branch, so the file is created or
                            // overwritten, not extended.
                            using (StreamWriter writer = new StreamWriter(logFilePath, append, _encoder))
                            {                                
                                writer.Write(_xmlHeader);                                
                                if (logEntries.Count > 0)
                                {
                                    foreach (string line in logEntries)
                                    {
                                        // Preserved lines can include the old footer. Skipping it
                                        // leaves a single closing tag at the end.
                                        if (line != _xmlFooter)
                                        {
                                            writer.WriteLine(line);
                                        }
                                    }                                                                        
                                }
                                writer.Write(logEntry.ToXml());
                                writer.Write(_xmlFooter);
                                writer.Flush();
                                attemptsLeft = 0;
                            }                            
                        }
                        catch (Exception)
                        {
                            attemptsLeft -= 1;
                            Random r = new Random();
                            // Next's upper bound is exclusive, so this pauses for a random 33 to
                            // 332 ms. Competing writers are then less likely to retry in step.
                            System.Threading.Thread.Sleep(r.Next(33, 333));
                        }
                    }
                } // close new file
                else
                {                                        
                    // attempt writhing the log entry 3 times
                    int attemptsLeft = 3;
                    while (attemptsLeft > 0)
                    {
                        try
                        {
                            // FileShare.None makes the open fail while another handle has the
                            // file, which leads to the retry pause.
                            using (FileStream fStream = new FileStream(logFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                            {
                                // For example, the 13-char footer is 26 bytes in UTF-16, so the
                                // write starts 26 bytes before the end and replaces the old footer
                                // with the entry and a new footer.
                                long posDelta = _encoder.GetByteCount(_xmlFooter);
                                posDelta = -(posDelta);

                                // GetBytes emits no byte-order mark, so nothing extra lands
                                // mid-file.
                                byte[] encodedLogEntryAndLogFooter = _encoder.GetBytes(logEntry.ToXml() +_xmlFooter);                             

                                fStream.Seek(posDelta, SeekOrigin.End);
                                fStream.Write(encodedLogEntryAndLogFooter, 0, encodedLogEntryAndLogFooter.Length);                              
                                fStream.Flush();
                                attemptsLeft = 0;
                            }
                        }
                        catch (Exception)
                        {
                            attemptsLeft -= 1;
                            Random r = new Random();
                            System.Threading.Thread.Sleep(r.Next(33, 333));
                        }                        
                    }                      
                } // close append

            } // end lock           
        }

        /// <summary>
        /// Log an entry in the given <param name="msg">message</param> with the given <param name="loglevel">loglevel.</param>
        /// </summary>
        /// <param name="msg">Message to log.</param>
        /// <param name="loglevel">Log Level for the trace.</param>
        public void Write(string msg, LogLevel loglevel)
        {
            LogEntry entry = new LogEntry();
            string source = string.Empty;
            // Frame 1 is the caller of this method.
            int frameLevel = 1; // Frame 0 is at this level

            if (InternalSettings.Default.DebugMode == DebugModes.On)
            {
                // Get the stack frame for the source program.
                StackTrace t = new StackTrace();
                StackFrame sf = t.GetFrame(frameLevel);
                source = sf.GetMethod().ReflectedType.FullName + "." + sf.GetMethod().Name;

                // Walks outward past every frame whose type name contains the logging namespace,
                // so Source names the first caller outside it. Outside debug mode Source stays
                // empty.
                while (!string.IsNullOrEmpty(source) && source.Contains("Torritix.CommandUpdate.Logging"))
                {
                    frameLevel++;
                    sf = t.GetFrame(frameLevel);
                    source = sf.GetMethod().ReflectedType.FullName + "." + sf.GetMethod().Name;
                }
            }
            entry.Source = source;
            entry.Message = msg;            
            entry.Level = loglevel;
            this.Write(entry);
        }
    }
}
