using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Torritix.CommandUpdate.Inventory
{
    /// <summary>
    /// The system inventory written by the inventory collector. Format (every attribute optional,
    /// a missing one reads as empty):
    /// <code>
    /// &lt;Inventory&gt;
    ///   &lt;System systemID="0A1B"/&gt;
    ///   &lt;OperatingSystem code="" vendor="Microsoft" arch="x64" majorVersion="10" minorVersion="0"
    ///                    spMajorVersion="0" spMinorVersion="0"&gt;
    ///     &lt;DMDisplay&gt;Microsoft Windows 10 Pro&lt;/DMDisplay&gt;*
    ///   &lt;/OperatingSystem&gt;
    ///   &lt;Device componentID="" vendorID="8086" deviceID="9A49" subVendorID="1F3C" subDeviceID="0A1B"
    ///           bus="0" device="2" function="0" componentInstance="PCI\VEN_8086&amp;..." display="..."&gt;*
    ///     &lt;DMDisplay&gt;Intel(R) Iris(R) Xe Graphics&lt;/DMDisplay&gt;
    ///     &lt;Application componentType="DRVR" version="30.0.101.1191" packageVersion="" subComponentID=""
    ///                  display="..."&gt;* &lt;DMDisplay&gt;..&lt;/DMDisplay&gt; &lt;/Application&gt;
    ///   &lt;/Device&gt;
    /// &lt;/Inventory&gt;
    /// </code>
    /// PCI IDs are 4-digit hex. A device without PCI IDs is known by its componentID (the
    /// collector uses "BIOS" for the system BIOS, the hardware ID for other devices and the
    /// product code for installed applications). Application component types: DRVR, BIOS, APAC.
    /// </summary>
    public class ScanInventory
    {
        private readonly InvColSystem _system = new InvColSystem();
        private readonly InvColOperatingSystem _operatingSystem = new InvColOperatingSystem();
        private readonly List<InvColDevice> _devices = new List<InvColDevice>();

        /// <summary>
        /// Parses the inventory; malformed XML or another root element throws XmlException.
        /// </summary>
        public ScanInventory(string xml)
        {
            XElement root = XDocument.Parse(xml).Root;
            if (root.Name.LocalName != "Inventory")
            {
                throw new XmlException("Not an inventory: root element " + root.Name.LocalName);
            }

            XElement system = root.Element("System");
            if (system != null)
            {
                _system.SystemID = Attribute(system, "systemID");
            }

            XElement os = root.Element("OperatingSystem");
            if (os != null)
            {
                _operatingSystem.Code = Attribute(os, "code");
                _operatingSystem.Vendor = Attribute(os, "vendor");
                _operatingSystem.Arch = Attribute(os, "arch");
                _operatingSystem.MajorVersion = Attribute(os, "majorVersion");
                _operatingSystem.MinorVersion = Attribute(os, "minorVersion");
                _operatingSystem.SPMajorVersion = Attribute(os, "spMajorVersion");
                _operatingSystem.SPMinorVersion = Attribute(os, "spMinorVersion");
                _operatingSystem.DMDisplays = os.Elements("DMDisplay").Select(d => new InvColDisplay { Text = d.Value }).ToList();
            }

            foreach (XElement device in root.Elements("Device"))
            {
                _devices.Add(new InvColDevice
                {
                    ComponentID = Attribute(device, "componentID"),
                    VendorID = Attribute(device, "vendorID"),
                    DeviceID = Attribute(device, "deviceID"),
                    SubVendorID = Attribute(device, "subVendorID"),
                    SubDeviceID = Attribute(device, "subDeviceID"),
                    Bus = Attribute(device, "bus"),
                    Device = Attribute(device, "device"),
                    Function = Attribute(device, "function"),
                    ComponentInstance = Attribute(device, "componentInstance"),
                    Display = Attribute(device, "display"),
                    DMDisplay = new InvColDisplay { Text = (string)device.Element("DMDisplay") },
                    DeviceApplications = device.Elements("Application").Select(application => new InvColApplication
                    {
                        ComponentType = Attribute(application, "componentType"),
                        Version = Attribute(application, "version"),
                        PackageVersion = Attribute(application, "packageVersion"),
                        SubComponentID = Attribute(application, "subComponentID"),
                        Display = Attribute(application, "display"),
                        DMDisplay = new InvColDisplay { Text = (string)application.Element("DMDisplay") },
                    }).ToList(),
                });
            }
        }

        private static string Attribute(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? string.Empty;
        }

        public string GetSystemID()
        {
            return _system.SystemID;
        }

        public InvColOperatingSystem GetOperatingSystemInfo()
        {
            return _operatingSystem;
        }

        public List<InvColDevice> GetSystemDevices()
        {
            return _devices;
        }

        /// <summary>
        /// The first device with the given component ID, else the first whose PCI IDs match (an
        /// empty or "*" sub-device or sub-vendor ID matches any); null when none does. Empty IDs
        /// match nothing.
        /// </summary>
        public InvColDevice GetDevice(string deviceID, string subDeviceID, string subVendorID, string vendorID, string componentID)
        {
            InvColDevice device = null;
            if (!string.IsNullOrEmpty(componentID))
            {
                device = _devices.FirstOrDefault(d => string.Equals(d.ComponentID, componentID, StringComparison.OrdinalIgnoreCase));
            }
            if (device == null && !string.IsNullOrEmpty(deviceID) && !string.IsNullOrEmpty(vendorID))
            {
                device = _devices.FirstOrDefault(d =>
                    string.Equals(d.DeviceID, deviceID, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(d.VendorID, vendorID, StringComparison.OrdinalIgnoreCase) &&
                    (string.IsNullOrEmpty(subDeviceID) || subDeviceID == "*" || string.Equals(d.SubDeviceID, subDeviceID, StringComparison.OrdinalIgnoreCase)) &&
                    (string.IsNullOrEmpty(subVendorID) || subVendorID == "*" || string.Equals(d.SubVendorID, subVendorID, StringComparison.OrdinalIgnoreCase)));
            }
            return device;
        }
    }
}
