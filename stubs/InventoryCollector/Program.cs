// Stand-in for the maker's inventory collector (the scan tool ScanRunner starts). It reads the
// stand-in machine file named by TORRITIX_HOST with plain XML code and writes the inventory XML
// in the format that Torritix.CommandUpdate.Inventory.ScanInventory defines and reads.
//
//   InventoryCollector.exe /inventory=FILE /errors=FILE [/encoding=NAME]
//
// Prints "PROGRESS done/total" after each inventory component, writes the problems it met to the
// error file (<InventoryErrors><Error>text</Error>*</InventoryErrors>) and exits 0 (all collected),
// 1 (some components failed) or 2 (no inventory written), the values of ScanExitStates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Torritix.Stubs.InventoryCollector
{
    public static class Program
    {
        private const int Success = 0;
        private const int SomeFailures = 1;
        private const int TotalFailure = 2;

        private const string WmiNamespace = @"root\CIMV2";

        public static int Main(string[] args)
        {
            string inventoryFile = Argument(args, "inventory");
            string errorFile = Argument(args, "errors");
            string encodingName = Argument(args, "encoding") ?? "utf-16";
            var errors = new List<string>();

            if (string.IsNullOrEmpty(inventoryFile) || string.IsNullOrEmpty(errorFile))
            {
                Console.Error.WriteLine("usage: InventoryCollector.exe /inventory=FILE /errors=FILE [/encoding=NAME]");
                return TotalFailure;
            }

            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding(encodingName);
                if (File.Exists(errorFile))
                {
                    File.Delete(errorFile);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return TotalFailure;
            }

            int exitCode;
            try
            {
                XElement cimv2 = LoadMachine();
                var components = new List<Func<XElement, XElement>>();
                components.Add(m => CollectSystem(m));
                components.Add(m => CollectOperatingSystem(m));
                components.Add(m => CollectBios(m));
                foreach (XElement driver in Instances(cimv2, "Win32_PnPSignedDriver"))
                {
                    components.Add(m => CollectDriver(driver));
                }
                foreach (XElement product in Instances(cimv2, "Win32_Product"))
                {
                    components.Add(m => CollectProduct(product));
                }

                var inventory = new XElement("Inventory");
                for (int i = 0; i < components.Count; i++)
                {
                    try
                    {
                        inventory.Add(components[i](cimv2));
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex.Message);
                    }
                    Console.WriteLine("PROGRESS {0}/{1}", i + 1, components.Count);
                }

                var settings = new XmlWriterSettings { Encoding = encoding, Indent = true };
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(inventoryFile)));
                using (XmlWriter writer = XmlWriter.Create(inventoryFile, settings))
                {
                    new XDocument(inventory).Save(writer);
                }
                exitCode = errors.Count == 0 ? Success : SomeFailures;
            }
            catch (Exception ex)
            {
                errors.Add(ex.Message);
                exitCode = TotalFailure;
            }

            if (errors.Count > 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(errorFile)));
                using (XmlWriter writer = XmlWriter.Create(errorFile, new XmlWriterSettings { Encoding = encoding, Indent = true }))
                {
                    new XDocument(new XElement("InventoryErrors", errors.Select(e => new XElement("Error", e)))).Save(writer);
                }
                errors.ForEach(Console.Error.WriteLine);
            }
            return exitCode;
        }

        /// <summary>Value of "/name=value" (or "-name=value"), null when absent.</summary>
        private static string Argument(string[] args, string name)
        {
            foreach (string arg in args)
            {
                Match m = Regex.Match(arg, @"^[/-](\w+)[=:](.*)$");
                if (m.Success && string.Equals(m.Groups[1].Value, name, StringComparison.OrdinalIgnoreCase))
                {
                    return m.Groups[2].Value.Trim('"');
                }
            }
            return null;
        }

        private static XElement LoadMachine()
        {
            string path = Environment.GetEnvironmentVariable("TORRITIX_HOST");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new FileNotFoundException("Machine file not found (TORRITIX_HOST): " + path);
            }
            XDocument doc;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                doc = XDocument.Load(stream);
            }
            XElement ns = doc.Root.Elements("Namespace").FirstOrDefault(e =>
                string.Equals(((string)e.Attribute("name") ?? string.Empty).Trim('\\'), WmiNamespace, StringComparison.OrdinalIgnoreCase));
            if (ns == null)
            {
                throw new InvalidDataException("Machine file has no " + WmiNamespace + " namespace: " + path);
            }
            return ns;
        }

        private static List<XElement> Instances(XElement ns, string className)
        {
            return ns.Elements().Where(e => string.Equals(e.Name.LocalName, className, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static XElement Single(XElement ns, string className)
        {
            XElement instance = Instances(ns, className).FirstOrDefault();
            if (instance == null)
            {
                throw new InvalidDataException("No " + className + " instance");
            }
            return instance;
        }

        /// <summary>A property's text; empty when the instance lacks it.</summary>
        private static string Property(XElement instance, string name)
        {
            XElement p = instance.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            return p == null ? string.Empty : p.Value.Trim();
        }

        private static string Required(XElement instance, string name)
        {
            string value = Property(instance, name);
            if (value.Length == 0)
            {
                throw new InvalidDataException(string.Format("{0} without {1}: {2}", instance.Name.LocalName, name, instance.ToString(SaveOptions.DisableFormatting)));
            }
            return value;
        }

        private static XElement CollectSystem(XElement cimv2)
        {
            return new XElement("System", new XAttribute("systemID", Required(Single(cimv2, "Win32_ComputerSystem"), "SystemSKUNumber")));
        }

        private static XElement CollectOperatingSystem(XElement cimv2)
        {
            XElement os = Instances(cimv2, "Win32_OperatingSystem").FirstOrDefault(i => Property(i, "Primary").Equals("true", StringComparison.OrdinalIgnoreCase))
                          ?? Single(cimv2, "Win32_OperatingSystem");
            string[] version = Required(os, "Version").Split('.');
            string architecture = Required(os, "OSArchitecture");
            string arch = architecture.IndexOf("ARM", StringComparison.OrdinalIgnoreCase) >= 0 ? "arm64"
                        : architecture.Contains("64") ? "x64" : "x86";
            return new XElement("OperatingSystem",
                new XAttribute("vendor", Required(os, "Manufacturer").Split(' ')[0]),
                new XAttribute("arch", arch),
                new XAttribute("majorVersion", version[0]),
                new XAttribute("minorVersion", version.Length > 1 ? version[1] : "0"),
                new XAttribute("spMajorVersion", Property(os, "ServicePackMajorVersion")),
                new XAttribute("spMinorVersion", Property(os, "ServicePackMinorVersion")),
                new XElement("DMDisplay", Property(os, "Caption")));
        }

        /// <summary>The system BIOS is the device with component ID "BIOS" and one BIOS application.</summary>
        private static XElement CollectBios(XElement cimv2)
        {
            XElement bios = Single(cimv2, "Win32_BIOS");
            string model = Property(Single(cimv2, "Win32_ComputerSystem"), "Model");
            string display = (model + " System BIOS").Trim();
            return new XElement("Device",
                new XAttribute("componentID", "BIOS"),
                new XAttribute("display", display),
                new XElement("DMDisplay", display),
                Application("BIOS", Required(bios, "SMBIOSBIOSVersion"), display));
        }

        /// <summary>
        /// A device with its driver. A PCI device gets its PCI IDs and bus location and no component
        /// ID; any other device has its hardware ID as component ID.
        /// </summary>
        private static XElement CollectDriver(XElement driver)
        {
            string hardwareId = Required(driver, "HardWareID");
            string name = Property(driver, "DeviceName");
            var device = new XElement("Device");
            Match pci = Regex.Match(hardwareId, @"^PCI\\VEN_(?<ven>[0-9A-F]{4})&DEV_(?<dev>[0-9A-F]{4})(&SUBSYS_(?<subdev>[0-9A-F]{4})(?<subven>[0-9A-F]{4}))?", RegexOptions.IgnoreCase);
            if (pci.Success)
            {
                device.Add(new XAttribute("componentID", string.Empty),
                           new XAttribute("vendorID", pci.Groups["ven"].Value.ToUpperInvariant()),
                           new XAttribute("deviceID", pci.Groups["dev"].Value.ToUpperInvariant()),
                           new XAttribute("subVendorID", pci.Groups["subven"].Value.ToUpperInvariant()),
                           new XAttribute("subDeviceID", pci.Groups["subdev"].Value.ToUpperInvariant()));
                Match location = Regex.Match(Property(driver, "Location"), @"PCI bus (\d+), device (\d+), function (\d+)", RegexOptions.IgnoreCase);
                if (location.Success)
                {
                    device.Add(new XAttribute("bus", location.Groups[1].Value),
                               new XAttribute("device", location.Groups[2].Value),
                               new XAttribute("function", location.Groups[3].Value));
                }
            }
            else
            {
                device.Add(new XAttribute("componentID", hardwareId));
            }
            device.Add(new XAttribute("componentInstance", Property(driver, "DeviceID")),
                       new XAttribute("display", name),
                       new XElement("DMDisplay", name),
                       Application("DRVR", Required(driver, "DriverVersion"), name));
            return device;
        }

        /// <summary>An installed application is a device whose component ID is its product code.</summary>
        private static XElement CollectProduct(XElement product)
        {
            string name = Property(product, "Name");
            return new XElement("Device",
                new XAttribute("componentID", Required(product, "IdentifyingNumber")),
                new XAttribute("display", name),
                Application("APAC", Required(product, "Version"), name));
        }

        private static XElement Application(string componentType, string version, string display)
        {
            return new XElement("Application",
                new XAttribute("componentType", componentType),
                new XAttribute("version", version),
                new XAttribute("packageVersion", string.Empty),
                new XAttribute("display", display));
        }
    }
}
