/*
 * Checks that DupFilters keeps only the components its user settings allow. Each case turns one
 * boolean filter setting off, filters the three components of Catalog.xml and compares the sorted
 * release IDs. The original value of the setting is restored in finally because
 * UserSettings.Default is shared.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Filter;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Utilities;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Catalog
{
    /// <summary>
    /// These tests run one after another within the collection because they change
    /// UserSettings.Default.
    /// </summary>
    [Collection(Foundation.GlobalSettingsCollection.Name)]
    public class DupFiltersTests
    {
        /// <summary>
        /// Catalog.xml holds AUD01 (Driver, Audio, Urgent), BIOS07 (BIOS, category BIOS,
        /// Recommended) and OUT01 (Application, System Utilities, Optional).
        /// </summary>
        [Theory]
        [InlineData(null, new[] { "AUD01", "BIOS07", "OUT01" })]
        [InlineData("FilterCriticality_Urgent", new[] { "BIOS07", "OUT01" })]
        [InlineData("FilterUpdateType_BIOS", new[] { "AUD01", "OUT01" })]
        [InlineData("FilterDeviceCategory_Audio", new[] { "BIOS07", "OUT01" })]
        [InlineData("FilterDeviceCategory_Other", new[] { "AUD01" })]
        public void GetFilteredComponents_KeepsComponentsTheFilterSettingsAllow(string settingTurnedOff, string[] expected)
        {
            // The manifest is deserialized directly rather than through DupCatalog, so all three
            // components reach the filter. The null case shows this.
            DupCatalogManifest manifest = XmlSerialized.LoadFromFile<DupCatalogManifest>(TestFiles.DataPath("Catalog.xml"));
            List<ComponentInfo> components = manifest.SoftwareComponents.ToComponentInfo();
            // The current value is kept as an object so it can be written back unchanged. Nothing
            // is saved when no setting is turned off.
            object saved = settingTurnedOff == null ? null : UserSettings.Default[settingTurnedOff];
            try
            {
                if (settingTurnedOff != null)
                {
                    UserSettings.Default[settingTurnedOff] = false;
                }

                List<ComponentInfo> kept = new DupFilters(components).GetFilteredComponents();

                // Sorting makes the check independent of the filter's output order. With
                // FilterDeviceCategory_Other off, both BIOS07 (BIOS) and OUT01 (System Utilities)
                // are dropped.
                Assert.Equal(expected, kept.Select(c => c.ReleaseID).OrderBy(id => id));
            }
            finally
            {
                if (settingTurnedOff != null)
                {
                    UserSettings.Default[settingTurnedOff] = saved;
                }
            }
        }
    }
}
