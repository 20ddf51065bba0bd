/*
 * XML root ISVCertifiedDrivers with a schemaVersion attribute that defaults to "1.0" and repeated
 * InventoriedDevice elements, held in a list that starts out empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.CLI
{
    [XmlRoot("ISVCertifiedDrivers")]
    public class ISVCertifiedDrivers : XmlSerialized
    {
        [XmlAttribute]
        public string schemaVersion = "1.0";

        [XmlElement("InventoriedDevice")]
        public List<InventoriedDevice> InventoriedDevice = new List<InventoriedDevice>();

       
    }
}
