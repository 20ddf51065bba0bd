using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Torritix.CommandUpdate.Core;

namespace Torritix.CommandUpdate.Logging
{
    /// <summary>
    /// Reads, repairs, clears and exports the XML log that <see cref="LogToXML"/> writes at
    /// LoggingPath\LogFileName.
    /// </summary>
    public class LogManager
    {
        /// <summary>
        /// A log larger than this is rewritten with its most recent LogPreserveEntries entries.
        /// </summary>
        private const long MaxLogFileBytes = 10 * 1024 * 1024;

        /// <summary>
        /// Serializes every access to the log file within the process.
        /// </summary>
        public static object FileLock = new object();

        private static string LogFilePath
        {
            get { return Path.Combine(UserSettings.Default.LoggingPath, InternalSettings.Default.LogFileName); }
        }

        /// <summary>
        /// True when the log exists, is not too large and ends exactly with the closing
        /// LogEntries tag, so an entry can be written over the footer. Otherwise
        /// <paramref name="emptyFile"/> tells whether a file exists that must be rewritten (it is
        /// false when there is no file yet).
        /// </summary>
        public static bool ShouldAppendEntry(string path, out bool emptyFile)
        {
            emptyFile = false;
            if (!File.Exists(path))
            {
                return false;
            }

            byte[] footer = Encoding.Unicode.GetBytes("</" + LogEntryXmlFields.LogEntries + ">");
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (stream.Length >= footer.Length && stream.Length <= MaxLogFileBytes)
                    {
                        byte[] tail = new byte[footer.Length];
                        stream.Seek(-footer.Length, SeekOrigin.End);
                        int read = 0;
                        while (read < tail.Length)
                        {
                            int n = stream.Read(tail, read, tail.Length - read);
                            if (n == 0) break;
                            read += n;
                        }
                        if (read == tail.Length && Convert.ToBase64String(tail) == Convert.ToBase64String(footer))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (IOException)
            {
            }

            emptyFile = true;
            return false;
        }

        /// <summary>
        /// Returns up to <paramref name="count"/> entries of the current log, newest first, after
        /// skipping <paramref name="start"/> entries. Each string is one complete LogEntry element;
        /// damaged entries are left out.
        /// </summary>
        public static List<string> GetRecentLogEntries(int start, int count)
        {
            List<string> entries = new List<string>();
            string path = LogFilePath;
            if (!File.Exists(path))
            {
                return entries;
            }

            string[] lines = ReadText(path).Split('\n');
            for (int i = lines.Length - 1; i >= 0 && entries.Count < count; i--)
            {
                string line = lines[i].Trim();
                int end = line.IndexOf("</" + LogEntryXmlFields.LogEntry + ">", StringComparison.Ordinal);
                if (!line.StartsWith("<" + LogEntryXmlFields.LogEntry + ">", StringComparison.Ordinal) || end < 0)
                {
                    continue;
                }
                line = line.Substring(0, end + LogEntryXmlFields.LogEntry.Length + 3);
                try
                {
                    XElement.Parse(line);
                }
                catch (Exception)
                {
                    continue;
                }
                if (start > 0)
                {
                    start--;
                    continue;
                }
                entries.Add(line);
            }
            return entries;
        }

        /// <summary>
        /// Returns the whole log text.
        /// </summary>
        /// <exception cref="FileNotFoundException">The log does not exist.</exception>
        public string ReadLog()
        {
            lock (FileLock)
            {
                string path = LogFilePath;
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("The log file was not found.", path);
                }
                return ReadText(path);
            }
        }

        /// <summary>
        /// Rewrites a damaged log with every entry that is still whole.
        /// </summary>
        /// <exception cref="FileNotFoundException">The log does not exist.</exception>
        public void RecoverLog()
        {
            lock (FileLock)
            {
                string path = LogFilePath;
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("The log file was not found.", path);
                }

                List<string> entries = GetRecentLogEntries(0, int.MaxValue);
                entries.Reverse();

                LogToXML writer = new LogToXML();
                StringBuilder sb = new StringBuilder(writer._xmlHeader);
                foreach (string entry in entries)
                {
                    sb.Append(entry).Append('\n');
                }
                sb.Append(writer._xmlFooter);
                File.WriteAllText(path, sb.ToString(), writer._encoder);
            }
        }

        /// <summary>
        /// Removes the log with all its entries.
        /// </summary>
        public void ClearLog()
        {
            lock (FileLock)
            {
                string path = LogFilePath;
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Writes the log as plain text, one line per entry. A destination that is a folder gets
        /// a file named log.txt.
        /// </summary>
        public void ExportLog(string destination)
        {
            if (Directory.Exists(destination))
            {
                destination = Path.Combine(destination, "log.txt");
            }

            StringBuilder sb = new StringBuilder();
            XDocument doc = XDocument.Parse(ReadLog());
            foreach (XElement e in doc.Root.Elements(LogEntryXmlFields.LogEntry))
            {
                sb.AppendFormat("{0}\t{1}\t{2}\t{3}", (string)e.Element(LogEntryXmlFields.timestamp), (string)e.Element(LogEntryXmlFields.level), (string)e.Element(LogEntryXmlFields.source), (string)e.Element(LogEntryXmlFields.message));
                XElement data = e.Element(LogEntryXmlFields.data);
                if (data != null)
                {
                    foreach (XElement item in data.Elements())
                    {
                        sb.AppendFormat("\t{0}={1}", item.Name.LocalName, item.Value);
                    }
                }
                string trace = (string)e.Element(LogEntryXmlFields.trace);
                if (!string.IsNullOrEmpty(trace))
                {
                    sb.Append('\t').Append(trace.Replace("\r", string.Empty).Replace('\n', ' '));
                }
                sb.AppendLine();
            }
            File.WriteAllText(destination, sb.ToString());
        }

        /// <summary>
        /// Sets the appversion of an existing log's header to the running version.
        /// </summary>
        public static void UpdateIfExistsCurrentLogWithAppVersion()
        {
            lock (FileLock)
            {
                string path = LogFilePath;
                if (!File.Exists(path))
                {
                    return;
                }

                string text = ReadText(path);
                Regex header = new Regex("(<" + LogEntryXmlFields.LogEntries + "\\b[^>]*\\s" + LogEntryXmlFields.appversion + "=\")[^\"]*(\")");
                string updated = header.Replace(text, "${1}" + System.Security.SecurityElement.Escape(InternalSettings.Default.AppDisplayProductVersion) + "${2}", 1);
                if (updated != text)
                {
                    File.WriteAllText(path, updated, Encoding.Unicode);
                }
            }
        }

        private static string ReadText(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream, Encoding.Unicode, true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
