/*
 * Checks which catalog components DupCatalogAnalyzer offers for a fixed inventory. Each test
 * writes catalog entries built by Component, loads them as a custom PDK catalog together with the
 * inventory (whose graphics driver version is filled in per test), and compares the offered
 * release IDs, sorted, or their applicability or install order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Inventory;
using Torritix.CommandUpdate.Query;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Catalog
{
    /// <summary>
    /// The comparison rules on a small inventory (system 0A1B, Windows 10 x64, one PCI device with
    /// driver 2.0.0, one application) and catalogs written per test.
    /// </summary>
    [Collection(Foundation.GlobalSettingsCollection.Name)]
    public class DupCatalogAnalyzerRulesTests
    {
        /// <summary>
        /// The {0} placeholder takes the installed graphics driver version, the only part of the
        /// inventory that changes between tests.
        /// </summary>
        private const string Inventory =
            "<Inventory><System systemID=\"0A1B\"/>" +
            "<OperatingSystem vendor=\"Microsoft\" arch=\"x64\" majorVersion=\"10\" minorVersion=\"0\"/>" +
            "<Device componentID=\"\" vendorID=\"8086\" deviceID=\"9A49\" subVendorID=\"1F3C\" subDeviceID=\"0A1B\">" +
            "<Application componentType=\"DRVR\" version=\"{0}\" display=\"Graphics\"/></Device>" +
            "<Device componentID=\"APP1\"><Application componentType=\"APAC\" version=\"3.0.0\" display=\"Power Manager\"/></Device>" +
            "</Inventory>";

        /// <summary>
        /// A catalog entry for the PCI device (or, with device, for that component ID).
        /// </summary>
        private static string Component(string releaseID, string version, string pci = "vendorID=\"8086\" deviceID=\"9A49\" subVendorID=\"1F3C\" subDeviceID=\"0A1B\"",
            string systemID = "0A1B", string os = "vendor=\"Microsoft\" version=\"10.0\" cpuArchitecture=\"x64\"",
            string type = "DRVR", string device = "110120", string dependency = "")
        {
            // The defaults describe a driver for the inventory's PCI device on model 0A1B under
            // Windows 10 x64. Passing null for pci, systemID or os leaves that element out, so the
            // component is not tied to it. The type picks the display name: APAC gives
            // Application, anything else gives Driver.
            return string.Format(
                "<SoftwareComponent identifier=\"id-{0}\" releaseID=\"{0}\" packageType=\"LW64\" vendorVersion=\"{1}\" path=\"p/{0}.exe\" size=\"1\" hashMD5=\"\">" +
                "<Name><Display>{0}</Display></Name><ComponentType value=\"{2}\"><Display>{3}</Display></ComponentType>" +
                "<Category value=\"VI\"><Display>Video</Display></Category><Criticality value=\"1\"/>" +
                "<SupportedDevices><Device componentID=\"{4}\">{5}{6}</Device></SupportedDevices>" +
                "{7}{8}</SoftwareComponent>",
                releaseID, version, type, type == "APAC" ? "Application" : "Driver", device,
                pci == null ? "" : "<PCI " + pci + "/>", dependency,
                systemID == null ? "" : "<SupportedSystems><Brand><Model systemID=\"" + systemID + "\"/></Brand></SupportedSystems>",
                os == null ? "" : "<SupportedOperatingSystems><OperatingSystem " + os + "/></SupportedOperatingSystems>");
        }

        private static DupCatalogAnalyzer Analyzer(string installedDriver, params string[] components)
        {
            string file = Path.Combine(TestFiles.NewFolder(), "Catalog.xml");
            File.WriteAllText(file, "<Manifest releaseID=\"T\">" + string.Concat(components) + "</Manifest>");
            // CatalogType is a global setting, so it is set again before each analyzer is built.
            InternalSettings.Default.CatalogType = ClientCatalogType.PDK;
            return new DupCatalogAnalyzer(new ScanInventory(string.Format(Inventory, installedDriver)), DupCatalog.LoadCustomCatalog(file));
        }

        private static string[] Offered(DupCatalogAnalyzer analyzer)
        {
            // Sorting makes the result independent of the order the analyzer returns updates in.
            return analyzer.GetSystemUpdates().Select(u => u.ReleaseID).OrderBy(id => id).ToArray();
        }

        [Theory]
        [InlineData("0A1B", true)]
        [InlineData("00A1B", true)]  // leading zeros do not count
        [InlineData("0B2C", false)]
        public void OnlyComponentsOfTheModelAreOffered(string systemID, bool supported)
        {
            // ANY has no SupportedSystems and its own component ID, 110130, so it is offered on
            // every model, while MODEL is offered only when its system ID matches. For example,
            // 00A1B matches the inventory's 0A1B.
            DupCatalogAnalyzer analyzer = Analyzer("1.0.0", Component("MODEL", "2.0.0", systemID: systemID), Component("ANY", "2.0.0", systemID: null, device: "110130"));

            Assert.Equal(supported, analyzer.IsSystemSupported());
            Assert.Equal(supported ? new[] { "ANY", "MODEL" } : new[] { "ANY" }, Offered(analyzer));
        }

        [Theory]
        [InlineData("vendor=\"Microsoft\" version=\"10.0\" cpuArchitecture=\"x64\"", true)]
        [InlineData("vendor=\"microsoft\" version=\"10.0\" cpuArchitecture=\"X64\"", true)]
        [InlineData("vendor=\"Microsoft\" version=\"10.0\" cpuArchitecture=\"any\"", true)]
        [InlineData("vendor=\"Microsoft\" version=\"6.3\" cpuArchitecture=\"x64\"", false)]
        [InlineData("vendor=\"Microsoft\" version=\"10.0\" cpuArchitecture=\"x86\"", false)]
        [InlineData("vendor=\"Microsoft\" version=\"10.0\"", false)]  // no architecture: x86
        [InlineData("vendor=\"Other\" version=\"10.0\" cpuArchitecture=\"x64\"", false)]
        public void OnlyComponentsForTheOperatingSystemAreOffered(string os, bool offered)
        {
            // Vendor and architecture compare without case, and "any" matches every architecture.
            // Version 6.3, x86 and another vendor do not match the inventory's Microsoft 10.0 x64.
            DupCatalogAnalyzer analyzer = Analyzer("1.0.0", Component("DRV", "2.0.0", os: os));

            Assert.Equal(offered ? new[] { "DRV" } : new string[0], Offered(analyzer));
        }

        /// <summary>
        /// A driver matched by PCI IDs is a configuration update when the installed one is older;
        /// a component whose PCI IDs match no device is offered as a platform package of the model.
        /// </summary>
        [Theory]
        [InlineData("1.9.0", "1F3C", "0A1B", SystemApplicabilityType.Config)]
        [InlineData("1.9.0", "", "*", SystemApplicabilityType.Config)]
        [InlineData("1.9.0", "FFFF", "0A1B", SystemApplicabilityType.Platform)]
        [InlineData("2.0.0", "1F3C", "0A1B", null)]  // installed equal
        [InlineData("2.1.0", "1F3C", "0A1B", null)]  // installed newer
        public void PciMatchAndInstalledVersionDecide(string installed, string subVendorID, string subDeviceID, SystemApplicabilityType? applicability)
        {
            // An empty subVendorID with "*" as subDeviceID still matches the device. FFFF matches
            // no device, so the component comes back as Platform. With 2.0.0 or newer installed
            // nothing is offered, and SingleOrDefault gives null.
            DupCatalogAnalyzer analyzer = Analyzer(installed,
                Component("DRV", "2.0.0", pci: string.Format("vendorID=\"8086\" deviceID=\"9A49\" subVendorID=\"{0}\" subDeviceID=\"{1}\"", subVendorID, subDeviceID)));

            List<ComponentInfo> updates = analyzer.GetSystemUpdates();

            Assert.Equal(applicability, updates.Select(u => (SystemApplicabilityType?)u.SystemApplicability).SingleOrDefault());
        }

        [Fact]
        public void OnlyTheNewestVersionForADeviceIsOffered()
        {
            // All three versions are above the installed 1.0.0 for the same device, but only the
            // highest, 2.1.0 in DRV2, is offered, whatever the catalog order.
            DupCatalogAnalyzer analyzer = Analyzer("1.0.0", Component("DRV1", "1.5.0"), Component("DRV2", "2.1.0"), Component("DRV3", "2.0.0"));

            Assert.Equal(new[] { "DRV2" }, Offered(analyzer));
        }

        /// <summary>
        /// The application depends on the driver: the driver comes first; with a reboot between
        /// them the application waits for the next run.
        /// </summary>
        [Theory]
        [InlineData("false", new[] { "DRV", "APP", "SOLO" })]
        [InlineData("true", new[] { "DRV", "SOLO" })]
        public void DependenciesAreInstalledFirst(string rebootFlag, string[] order)
        {
            // APP depends on DRV through prerequisiteID id-DRV, the identifier Component gives
            // DRV. With rebootFlag false the order is DRV, APP, SOLO; with true, APP is left out
            // of this run.
            DupCatalogAnalyzer analyzer = Analyzer("1.0.0",
                Component("APP", "3.1.0", pci: null, type: "APAC", device: "APP1",
                    dependency: "<Dependency componentID=\"110120\" componentType=\"DRVR\" version=\"2.0.0\" prerequisiteID=\"id-DRV\" rebootFlag=\"" + rebootFlag + "\"/>"),
                Component("DRV", "2.0.0"),
                Component("SOLO", "1.0.0", pci: null, device: "110130"));

            // GetDependencyInformation links each dependency before DetermineUpdatesToInstall
            // orders the list, and the second call must give the same order.
            List<ComponentInfo> updates = analyzer.GetDependencyInformation(analyzer.GetSystemUpdates());

            Assert.Equal(order, analyzer.DetermineUpdatesToInstall(updates).Select(u => u.ReleaseID));
            Assert.Equal(order, analyzer.DetermineUpdatesToInstall(updates).Select(u => u.ReleaseID)); // asked again
        }
    }
}
