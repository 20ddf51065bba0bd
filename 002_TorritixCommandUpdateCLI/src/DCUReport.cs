namespace Torritix.CommandUpdate.CLI
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using Torritix.CommandUpdate.Utilities;

    /// <summary>
    /// This class defines the DCUReport object returned by the report command
    /// </summary>
    [XmlRoot("updates")]
    public class ReportData : XmlSerialized
    {
        /// <summary>
        /// Gets or sets the version
        /// </summary>
        [XmlAttribute("version")]
        public string Version = "1.1";

        /// <summary>
        /// Gets or sets the schema version
        /// </summary>
        [XmlAttribute("schemaVersion")]
        public string schemaVersion = "1.1";

        /// <summary>
        /// Gets or sets the list of updates.
        /// </summary>
        [XmlElement("update")]
        public List<UpdateData> Updates = new List<UpdateData>();
    }

    /// <summary>
    /// This class defines the Update data for the report object.
    /// </summary>
    public class UpdateData
    {
        [XmlElement("release")]
        public string ReleaseID;

        [XmlElement("name")]
        public string Name;

        [XmlElement("version")]
        public string Version;

        [XmlElement("date")]
        public string Date;

        [XmlElement("urgency")]
        public string Urgency;

        [XmlElement("type")]
        public string Type;

        [XmlElement("category")]
        public string Category;

        [XmlElement("file")]
        public string File;

        [XmlElement("bytes")]
        public string Bytes;

        /// <summary>
        /// A null list writes no componentID elements at all; an empty list also writes none.
        /// </summary>
        [XmlElement("componentID")]
        public List<string> ComponentID;
    }
}
