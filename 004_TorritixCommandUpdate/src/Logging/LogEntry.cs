using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Torritix.CommandUpdate.Logging
{
    /// <summary>
    /// One entry of the XML log. <see cref="ToXml"/> writes it as one line, in the layout the log
    /// readers parse (element names from <see cref="LogEntryXmlFields"/>).
    /// </summary>
    public class LogEntry
    {
        private LogLevel _level = LogLevel.Normal;

        /// <summary>
        /// Initializes an entry stamped with the current local time and an empty data set.
        /// </summary>
        public LogEntry()
        {
            Timestamp = DateTime.Now;
            Data = new Dictionary<string, string>();
        }

        /// <summary>
        /// Level of the entry. The names Information, Info, Warning and Verbose are kept as
        /// Normal, Diagnostic, Diagnostic and Debug, the levels the readers know.
        /// </summary>
        public LogLevel Level
        {
            get { return _level; }
            set
            {
                switch (value)
                {
                    case LogLevel.Information: _level = LogLevel.Normal; break;
                    case LogLevel.Info:
                    case LogLevel.Warning: _level = LogLevel.Diagnostic; break;
                    case LogLevel.Verbose: _level = LogLevel.Debug; break;
                    default: _level = value; break;
                }
            }
        }

        public DateTime Timestamp { get; set; }

        public string Source { get; set; }

        public string Message { get; set; }

        public string Trace { get; set; }

        public Dictionary<string, string> Data { get; set; }

        /// <summary>
        /// Serializes the entry as one line of XML ending with a line feed. Data keys that are not
        /// valid XML names are encoded; the data element is always written, even when empty.
        /// </summary>
        public string ToXml()
        {
            XElement data = new XElement(LogEntryXmlFields.data);
            if (Data != null)
            {
                foreach (KeyValuePair<string, string> item in Data)
                {
                    data.Add(new XElement(XmlConvert.EncodeLocalName(item.Key), item.Value ?? string.Empty));
                }
            }

            XElement entry = new XElement(LogEntryXmlFields.LogEntry,
                new XElement(LogEntryXmlFields.level, Level.ToString()),
                new XElement(LogEntryXmlFields.timestamp, Timestamp.ToString("o")),
                new XElement(LogEntryXmlFields.source, Source ?? string.Empty),
                new XElement(LogEntryXmlFields.message, Message ?? string.Empty),
                new XElement(LogEntryXmlFields.trace, Trace ?? string.Empty),
                data);

            // Line breaks inside values are written as character references, so one entry is one line.
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment, NewLineHandling = NewLineHandling.Entitize };
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                entry.WriteTo(writer);
            }
            return sb.Replace("\n", "&#xA;").Append('\n').ToString();
        }
    }
}
