namespace Torritix.CommandUpdate.CLI
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Torritix.CommandUpdate.Core;
    using Torritix.CommandUpdate.Query;
    using Torritix.CommandUpdate.Utilities;

    /// <summary>
    /// This class defines the Driver element within InventoriedDevice
    /// </summary>
    public class Driver
    {
        /// <summary>
        /// Gets or sets the driver name
        /// </summary>
        [XmlElement("Name")]
        public CDataString Name = new CDataString();

        /// <summary>
        /// Gets or sets the driver version
        /// </summary>
        [XmlAttribute("version")]
        public String version = null;

        /// <summary>
        /// Gets or sets the driver package version
        /// </summary>
        [XmlAttribute("packageVersion")]
        public String packageVersion = null;
    }

    /// <summary>
    /// This class defines the Update element within InventoriedDevice
    /// </summary>
    public class Update
    {
        /// <summary>
        /// Gets or sets update name
        /// </summary>
        [XmlElement("Name")]
        public CDataString Name = new CDataString();

        /// <summary>
        /// Gets or sets criticality
        /// </summary>
        [XmlElement("Criticality")]
        public Criticality Criticality = null;

        /// <summary>
        /// Gets or sets the release ID attribute
        /// </summary>
        [XmlAttribute("releaseID")]
        public string releaseID = null;

        /// <summary>
        /// Gets or sets the release date attribute
        /// </summary>
        [XmlAttribute("releaseDate")]
        public string releaseDate = null;

        /// <summary>
        /// Gets or sets the vendor version
        /// </summary>
        [XmlAttribute("vendorVersion")]
        public string vendorVersion = null;

        /// <summary>
        /// Gets or sets the ISVCertification data
        /// </summary>
        [XmlElement("ISVCertification")]
        public List<ISVCertification> ISVCertification = new List<ISVCertification>();
    }

    /// <summary>
    /// This class defines the Criticality element within Update
    /// </summary>
    public class Criticality
    {
        /// <summary>
        /// Gets or sets the criticality flag attribute
        /// </summary>
        [XmlAttribute("value")]
        public Int16 value = 0;
    }

    /// <summary>
    /// This class defines the ISVCertification element within Update
    /// </summary>
    public class ISVCertification
    {
        /// <summary>
        /// Gets or sets the certification name
        /// </summary>
        [XmlElement("Name")]
        public CDataString Name = new CDataString();

        /// <summary>
        /// Gets or sets the ISVProducts properties
        /// </summary>
        [XmlElement("ISVProduct")]
        public List<ISVProduct> ISVProduct = new List<ISVProduct>();
    }

    /// <summary>
    /// This class defines the ISVProduct within the ISVCertification element
    /// </summary>
    public class ISVProduct
    {
        /// <summary>
        /// Gets or sets the product name
        /// </summary>
        [XmlElement("Name")]
        public CDataString Name = new CDataString();

        /// <summary>
        /// Gets or sets the product id
        /// </summary>
        [XmlAttribute("productID")]
        public UInt64 productID = 0;

        /// <summary>
        /// Gets or sets a value of true for all versions and false for a specific version
        /// </summary>
        [XmlAttribute("allVersions")]
        public bool allVersions = false;

        /// <summary>
        /// Gets or sets the version
        /// </summary>
        [XmlAttribute("version")]
        public string version = null;
    }
}
