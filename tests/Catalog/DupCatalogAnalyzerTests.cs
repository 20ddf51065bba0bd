using System.IO;
using System.Linq;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Inventory;
using Torritix.CommandUpdate.Query;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Catalog
{
    [Collection(Foundation.GlobalSettingsCollection.Name)]
    public class DupCatalogAnalyzerTests
    {
        /// <summary>
        /// The inventory has an older audio driver than AUD01 and a newer BIOS than BIOS07.
        /// </summary>
        [Fact]
        public void GetSystemUpdates_OffersComponentsNewerThanTheInventory()
        {
            ClientCatalogType savedType = InternalSettings.Default.CatalogType;
            try
            {
                InternalSettings.Default.CatalogType = ClientCatalogType.PDK;
                DupCatalog catalog = DupCatalog.LoadCustomCatalog(TestFiles.CopyData("Catalog.xml", TestFiles.NewFolder()));
                ScanInventory inventory = new ScanInventory(File.ReadAllText(TestFiles.DataPath("Inventory.xml")));
                DupCatalogAnalyzer analyzer = new DupCatalogAnalyzer(inventory, catalog);

                Assert.True(analyzer.IsSystemSupported());
                Assert.Equal(new[] { "AUD01" }, analyzer.GetSystemUpdates().Select(u => u.ReleaseID));
            }
            finally
            {
                InternalSettings.Default.CatalogType = savedType;
            }
        }
    }
}
