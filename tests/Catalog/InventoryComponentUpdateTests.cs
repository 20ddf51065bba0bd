/*
 * Checks how InventoryComponentUpdate decides whether the inventory collector needs an update. A
 * copy of Catalog.xml has its vendorVersion rewritten, the PDK catalog setting is pointed at that
 * copy, and the cache is cleared. The test then compares the catalog's version with the version of
 * the collector installed beside the tests.
 */
using System.IO;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Utilities;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Catalog
{
    /// <summary>
    /// These tests run one after another within the collection because they change catalog settings
    /// and the DupCatalog cache.
    /// </summary>
    [Collection(Foundation.GlobalSettingsCollection.Name)]
    public class InventoryComponentUpdateTests
    {
        /// <summary>
        /// The local collector is the stand-in beside the tests; the catalog offers a newer, the
        /// same or an older version of it.
        /// </summary>
        [Theory]
        [InlineData("99.0.0.0", true)]
        [InlineData(null, true)]
        [InlineData("0.0.1", false)]
        public void IsICUpdateAvailable_InstallsNewerOrSameCatalogCollector_NotOlder(string catalogVersion, bool expected)
        {
            // The null case writes this same version into the catalog, which produces the
            // equal-version case.
            string localVersion = new InventoryCollector().GetCurrentInstalledVersion();
            string folder = TestFiles.NewFolder();
            string catalogPath = Path.Combine(folder, "Catalog.xml");
            // Only the literal vendorVersion="2.1.0" is replaced. If that text is missing from the
            // data, the catalog keeps its own version.
            File.WriteAllText(catalogPath, File.ReadAllText(TestFiles.DataPath("Catalog.xml")).Replace("vendorVersion=\"2.1.0\"", "vendorVersion=\"" + (catalogVersion ?? localVersion) + "\""));
            ClientCatalogType savedType = InternalSettings.Default.CatalogType;
            string savedCatalog = UserSettings.Default.Catalog;
            try
            {
                InternalSettings.Default.CatalogType = ClientCatalogType.PDK;
                UserSettings.Default.Catalog = catalogPath;
                // Clearing the cache makes the update check load the rewritten catalog.
                DupCatalog.ClearCache();

                InternalUpdateResults result = new InventoryComponentUpdate(null, null).IsICUpdateAvailable();

                // UpdateVersion always reports the catalog's version, whether or not an update is
                // available.
                Assert.Equal(catalogVersion ?? localVersion, result.UpdateVersion);
                Assert.Equal(expected, result.IsUpdateAvailable);
            }
            finally
            {
                InternalSettings.Default.CatalogType = savedType;
                UserSettings.Default.Catalog = savedCatalog;
                DupCatalog.ClearCache();
            }
        }
    }
}
