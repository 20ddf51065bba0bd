/*
 * Checks that CurrentSystem reads model, firmware, power, encryption and restore-point details
 * from the machine file that StandInMachine copies and names through TORRITIX_HOST. Theories edit
 * the XML copy in the StandInMachine callback before it is saved. They then build a new
 * CurrentSystem so it reads the changed file.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Torritix.CommandUpdate.Preferences;
using Torritix.CommandUpdate.Tests.Foundation;
using Torritix.CommandUpdate.Utilities;
using Xunit;

namespace Torritix.CommandUpdate.Tests.SystemInfo
{
    /// <summary>
    /// Shares the collection with the scan tests, since each test changes the process-wide
    /// TORRITIX_HOST variable and settings.
    /// </summary>
    [Collection(GlobalSettingsCollection.Name)]
    public class CurrentSystemTests
    {
        [Fact]
        public void SystemIsDescribedByTheMachine()
        {
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (new StandInMachine())
            {
                var system = new CurrentSystem();

                // All expected values come from the sample machine file copied from the host
                // directory of the output folder.
                Assert.True(system.IsTorritixSystem());
                Assert.True(system.IsTorritixBrandedSystem());
                Assert.Equal("Torritix Vantage Notebook 5420", system.GetModelName());
                Assert.Equal("TX5K42Q", system.GetServiceTag());
                Assert.Equal("1.4.2", system.GetBiosVersion());
                Assert.Equal("Microsoft Windows 10 Pro", system.GetOperatingSystemTitle());
                Assert.True(system.IsNotebook());
                Assert.False(system.IsServer());
                Assert.Equal(SystemChassisType.Notebook, system.GetChassisType());
                Assert.Equal(new DateTime(2026, 12, 14, 5, 15, 0, 500, DateTimeKind.Utc), system.LastRebootTime());
            }
        }

        [Theory]
        [InlineData("2", true)]  // on AC power
        [InlineData("7", true)]  // charging
        [InlineData("1", false)] // discharging
        [InlineData(null, true)] // no battery: runs on AC power
        public void PowerAdapterStateComesFromTheBattery(string batteryStatus, bool expected)
        {
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (new StandInMachine(machine =>
            {
                // Instance finds the namespace by name, ignoring case, and throws if it is not
                // there exactly once; it then returns that namespace's first Win32_Battery
                // element.
                XElement battery = StandInMachine.Instance(machine, @"root\CIMV2", "Win32_Battery");
                if (batteryStatus == null)
                {
                    // Removing the whole instance is how the machine reports having no battery.
                    battery.Remove();
                }
                else
                {
                    battery.Element("BatteryStatus").Value = batteryStatus;
                }
            }))
            {
                // A fresh CurrentSystem per row, so it reads this row's edited file.
                Assert.Equal(expected, new CurrentSystem().IsPowerAdapterConnected());
            }
        }

        [Theory]
        [InlineData("0", "true", false)]
        [InlineData("1", "true", true)]
        [InlineData("2", "true", true)]  // unknown protection counts as locked
        [InlineData("1", "false", false)] // a TPM that is not owned is not used
        [InlineData(null, "true", false)] // a volume whose status can't be read is not protected
        [InlineData("1", null, false)]    // nor is a TPM whose flag can't be read owned
        public void BitLockerWithTpmNeedsAProtectedVolumeAndAnOwnedTpm(string protectionStatus, string tpmOwned, bool expected)
        {
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (new StandInMachine(machine =>
            {
                // Each edit targets a different WMI namespace, so both lookups must find their own
                // namespace in the file.
                SetOrRemove(StandInMachine.Instance(machine, @"root\cimv2\Security\MicrosoftVolumeEncryption", "Win32_EncryptableVolume").Element("ProtectionStatus"), protectionStatus);
                SetOrRemove(StandInMachine.Instance(machine, @"root\cimv2\Security\MicrosoftTpm", "Win32_Tpm").Element("IsOwned_InitialValue"), tpmOwned);
            }))
            {
                var system = new CurrentSystem();

                // && short-circuits, so rows whose volume is not protected never query the TPM at
                // all.
                Assert.Equal(expected, system.IsBitLockerEnabled() && system.IsTrustedPlatformModuleUtilized());
            }
        }

        /// <summary>
        /// Sets a property of the machine file, or removes it (its WMI method then fails) for null.
        /// </summary>
        private static void SetOrRemove(XElement property, string value)
        {
            if (value == null)
            {
                property.Remove();
            }
            else
            {
                property.Value = value;
            }
        }

        [Fact]
        public void RebootAndRestorePointsReachTheMachine()
        {
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (var machine = new StandInMachine())
            {
                var system = new CurrentSystem();

                Assert.True(system.Reboot());
                // Reboot records a Reboot element in the machine file; Read reloads the file from
                // disk, and Single requires exactly one such element.
                Assert.Single(machine.Read().Root.Elements("Reboot"));

                Assert.True(system.StartRestorePoint("Torritix Command Update"));
                Assert.True(system.EndRestorePoint("Torritix Command Update"));
                // Single fails if ending the point left none, or several, with that name.
                SystemRestorePointInfo point = system.ExistingRestorePoints().Single(p => p.Name == "Torritix Command Update");
                // Cast to int to match the type of RestorePointType.
                Assert.Equal((int)SystemRestorePointType.DeviceDriverInstall, point.RestorePointType);
            }
        }
    }
}
