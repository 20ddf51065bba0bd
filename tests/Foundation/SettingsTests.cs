/*
 * Checks that settings survive a save and a reload in both file and registry storage, that saving
 * one named setting leaves the other changes unsaved, that a policy collection overrides user
 * values until it is removed, and that an exported collection imports back. Each test works inside
 * a SettingsScope, so it starts from an empty store and the defaults come back afterward. Every
 * test follows the same pattern: change values, save, reload, then assert on what the reload read
 * back from storage.
 */
using System.IO;
using System.Text;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Preferences;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Foundation
{
    /// <summary>
    /// The scope changes the static storage mode, settings path and the shared UserSettings.Default
    /// and InternalSettings.Default, so this class must not overlap with other tests that read
    /// them.
    /// </summary>
    [Collection(GlobalSettingsCollection.Name)]
    public class SettingsTests
    {
        /// <summary>
        /// Each case runs once with the settings file and once with the registry key that the scope
        /// created.
        /// </summary>
        [Theory]
        [InlineData(PreferencesSettingsProviderModes.SettingFileStorage)]
        [InlineData(PreferencesSettingsProviderModes.RegistryStorage)]
        public void SavedSettingsReloadFromTheStorage(PreferencesSettingsProviderModes mode)
        {
            using (new SettingsScope(mode))
            {
                // Checked first, so a store that cannot be written fails here and not later as a
                // value mismatch after the reload.
                Assert.True(PreferencesSettingsProvider.CanSaveSettings());
                UserSettings.Default.HiddenUpdatesList = "R1,R2";
                UserSettings.Default.LogViewLastDays = 3;
                UserSettings.Default.InterfaceMode = InterfaceModes.Silent;
                // The angle brackets check that the value survives XML escaping as well as the
                // encryption.
                UserSettings.Default.ProxyPassword = "pa<ss>";
                UserSettings.Default.Save();
                // InternalSettings is saved by name, so only DemoMode is written for it.
                InternalSettings.Default.DemoMode = "demo.xml";
                InternalSettings.Default.Save("DemoMode");

                // Reload drops the values held in memory and reads them again from storage, so the
                // asserts below check what was actually stored.
                UserSettings.Default.Reload();
                InternalSettings.Default.Reload();

                Assert.Equal("R1,R2", UserSettings.Default.HiddenUpdatesList);
                Assert.Equal(3, UserSettings.Default.LogViewLastDays);
                Assert.Equal(InterfaceModes.Silent, UserSettings.Default.InterfaceMode);
                Assert.Equal("pa<ss>", UserSettings.Default.ProxyPassword);
                Assert.Equal("demo.xml", InternalSettings.Default.DemoMode);
                // The password is kept encrypted.
                Assert.NotEqual("pa<ss>", PreferencesSettingsProvider.SavedSettingsCollection.ValueAs<string>("ProxyPassword"));
            }
        }

        /// <summary>
        /// Uses file storage only.
        /// </summary>
        [Fact]
        public void SavingOneSettingLeavesTheOtherChangesUnsaved()
        {
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            {
                UserSettings.Default.IsAdvancedDriverRestoreEnabled = false;
                UserSettings.Default.HiddenUpdatesList = "R9";
                // The named save writes just this one setting, and the HiddenUpdatesList change is
                // left in memory only.
                UserSettings.Default.Save("IsAdvancedDriverRestoreEnabled");

                // The reload discards the unsaved "R9", so the list returns to its default, which
                // the assert below expects to be empty.
                UserSettings.Default.Reload();

                Assert.False(UserSettings.Default.IsAdvancedDriverRestoreEnabled);
                Assert.Equal(string.Empty, UserSettings.Default.HiddenUpdatesList);
            }
        }

        [Theory]
        [InlineData(PreferencesSettingsProviderModes.SettingFileStorage)]
        [InlineData(PreferencesSettingsProviderModes.RegistryStorage)]
        public void PolicyOverridesUserValuesUntilRemoved(PreferencesSettingsProviderModes mode)
        {
            using (new SettingsScope(mode))
            {
                // The user's own values are saved before any policy exists, so they can come back
                // once the policy entry is removed.
                UserSettings.Default.DownloadPath = @"D:\Mine";
                UserSettings.Default.InterfaceMode = InterfaceModes.Normal;
                UserSettings.Default.Save();
                Assert.Null(UserSettings.Default.GetPolicy());

                // The values are typed as strings; "Silent" and "False" must still convert to the
                // enum and to the boolean. EnableCabSignatureCheck belongs to InternalSettings, so
                // the same collection is given to both classes.
                SettingsCollection policy = new SettingsCollection();
                policy.ImportFromXml(
                    "<SettingsCollection DocType=\"Policy\" DocVersion=\"1.0\">" +
                    "<Setting Name=\"DownloadPath\" Type=\"System.String\">E:\\Enforced</Setting>" +
                    "<Setting Name=\"InterfaceMode\" Type=\"System.String\">Silent</Setting>" +
                    "<Setting Name=\"EnableCabSignatureCheck\" Type=\"System.String\">False</Setting>" +
                    "</SettingsCollection>");
                UserSettings.Default.SetPolicy(policy);
                InternalSettings.Default.SetPolicy(policy);
                UserSettings.Default.Reload();
                InternalSettings.Default.Reload();

                Assert.Equal(@"E:\Enforced", UserSettings.Default.DownloadPath);
                Assert.Equal(InterfaceModes.Silent, UserSettings.Default.InterfaceMode);
                Assert.False(InternalSettings.Default.EnableCabSignatureCheck);
                // GetPolicy reports only the names the policy lists; LoggingPath, which the scope
                // set, is not among them.
                Assert.True(UserSettings.Default.GetPolicy().Contains("DownloadPath"));
                Assert.False(UserSettings.Default.GetPolicy().Contains("LoggingPath"));

                // Saving does not turn the policy value into the user's value.
                UserSettings.Default.Save();
                // Removes only DownloadPath from the active policy and applies it again;
                // InterfaceMode stays enforced.
                SettingsCollection current = UserSettings.Default.GetPolicy();
                current.Remove("DownloadPath");
                UserSettings.Default.SetPolicy(current);
                UserSettings.Default.Reload();

                // The saved user value D:\Mine is read again, which shows that the save made while
                // the policy was active did not store E:\Enforced.
                Assert.Equal(@"D:\Mine", UserSettings.Default.DownloadPath);
                Assert.Equal(InterfaceModes.Silent, UserSettings.Default.InterfaceMode);
                Assert.False(UserSettings.Default.GetPolicy().Contains("DownloadPath"));
            }
        }

        [Theory]
        [InlineData(PreferencesSettingsProviderModes.SettingFileStorage)]
        [InlineData(PreferencesSettingsProviderModes.RegistryStorage)]
        public void ExportedSettingsImportBack(PreferencesSettingsProviderModes mode)
        {
            using (SettingsScope scope = new SettingsScope(mode))
            {
                // The ampersand and the angle brackets check XML escaping on export and import.
                UserSettings.Default.Catalog = @"C:\Catalogs\A&B <1>.xml";
                UserSettings.Default.ScheduledExecution = ScheduledExecutionModes.On;
                // Checks that an empty value is kept as empty after the round trip.
                UserSettings.Default.ProxyServer = string.Empty;
                UserSettings.Default.Save();
                string exportFile = Path.Combine(scope.Directory, "export.xml");
                // The export is encoded as Unicode and written with the same encoding, so the
                // file's bytes match the declared encoding.
                File.WriteAllText(exportFile, PreferencesSettingsProvider.SavedSettingsCollection.ExportToXml(Encoding.Unicode), Encoding.Unicode);

                // Reset puts the defaults back; the default catalog is expected to equal
                // TorritixSymbol.
                UserSettings.Default.Reset();
                UserSettings.Default.Reload();
                Assert.Equal(InternalSettings.Default.TorritixSymbol, UserSettings.Default.Catalog);

                SettingsCollection imported = new SettingsCollection();
                imported.ImportFromXml(File.ReadAllText(exportFile));
                // The imported collection replaces the saved collection directly, without a file
                // or registry write, and the reload reads the settings from it.
                PreferencesSettingsProvider.SavedSettingsCollection = imported;
                UserSettings.Default.Reload();

                Assert.Equal(@"C:\Catalogs\A&B <1>.xml", UserSettings.Default.Catalog);
                Assert.Equal(ScheduledExecutionModes.On, UserSettings.Default.ScheduledExecution);
                Assert.Equal(string.Empty, UserSettings.Default.ProxyServer);
                // The import must neither add nor drop entries.
                Assert.Equal(imported.Count, PreferencesSettingsProvider.SavedSettingsCollection.Count);
            }
        }
    }
}
