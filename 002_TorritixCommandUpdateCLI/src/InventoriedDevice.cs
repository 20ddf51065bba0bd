namespace Torritix.CommandUpdate.CLI
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Torritix.CommandUpdate.Core;
    using Torritix.CommandUpdate.Download;
    using Torritix.CommandUpdate.Query;
    using Torritix.CommandUpdate.Utilities;

    /// <summary>
    /// This class defines the InventoryCollector inventoried devices for ISV reporting
    /// </summary>
    public class InventoriedDevice
    {
        /// <summary>
        /// Gets or sets device name
        /// </summary>
        [XmlElement("Name")]
        public CDataString Name = new CDataString();

        /// <summary>
        /// Gets or sets device driver mapping
        /// </summary>
        [XmlElement("Driver")]
        public Driver Driver = null;

        /// <summary>
        /// Gets or sets device component id
        /// </summary>
        [XmlAttribute("componentID")]
        public UInt64 componentID = 0;

        /// <summary>
        /// Gets or sets the Update data
        /// </summary>
        [XmlElement("Update", IsNullable = false)]
        public List<Update> Update = new List<Update>();
    }
}
