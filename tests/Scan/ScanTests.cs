/*
 * Tests the scan path: the nested Scan helper starts a ScanRunner against a copy of the sample
 * machine in a temporary settings folder. It blocks until the results or error callback fires, so
 * each test can assert right after constructing it. One theory instead parses a fixed inventory
 * document and checks how GetDevice picks a device.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Inventory;
using Torritix.CommandUpdate.Preferences;
using Torritix.CommandUpdate.Scan;
using Torritix.CommandUpdate.Tests.Foundation;
using Torritix.CommandUpdate.Tests.SystemInfo;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Scan
{
    /// <summary>
    /// Sharing this collection keeps xUnit from running these tests in parallel with others in it.
    /// That matters because the settings, the TORRITIX_HOST variable and InternalSettings.Default
    /// are process-wide.
    /// </summary>
    [Collection(GlobalSettingsCollection.Name)]
    public class ScanTests
    {
        /// <summary>
        /// Runs a scan as Commands.ScanSystem does and waits for its result or fatal error.
        /// </summary>
        private sealed class Scan
        {
            /// <summary>
            /// Starts unsignaled; whichever of the results or error callbacks the runner calls sets
            /// it.
            /// </summary>
            private readonly ManualResetEvent _done = new ManualResetEvent(false);

            /// <summary>
            /// Written by a runner callback and read only after the wait in the constructor
            /// returns.
            /// </summary>
            public ScanResults Results;
            public Exception Error;
            /// <summary>
            /// Progress callbacks lock the list because they can arrive on another thread while the
            /// scan runs.
            /// </summary>
            public readonly List<ScanProgress> Progress = new List<ScanProgress>();

            public Scan(string folder, int timeout)
            {
                InventoryFile = Path.Combine(folder, InternalSettings.Default.ScanInventoryFile);
                var arguments = new ScanArguments(InventoryFile, Path.Combine(folder, InternalSettings.Default.ScanErrorFile), Encoding.Unicode) { Timeout = timeout };
                new ScanRunner(arguments,
                    results => { Results = results; _done.Set(); },
                    progress => { lock (Progress) { Progress.Add(progress); } },
                    error => { Error = error; _done.Set(); }).Start();
                // A 60-second cap separate from the scan's own timeout; if neither callback fires,
                // the test fails here instead of hanging.
                Assert.True(_done.WaitOne(TimeSpan.FromSeconds(60)), "scan did not end");
            }

            public string InventoryFile { get; }
        }

        [Fact]
        public void ScanOfTheSampleMachineGivesItsInventory()
        {
            using (var settings = new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (new StandInMachine())
            {
                var scan = new Scan(settings.Directory, InternalSettings.Default.ScanTimeoutMilliseconds);

                Assert.Null(scan.Error);
                Assert.True(scan.Results.Exited);
                Assert.Equal(0, scan.Results.ExitCode);
                Assert.Equal(ScanExitStates.Success, scan.Results.ExitState);
                // Takes the final progress report; if none arrived, the index is -1 and the list
                // throws.
                ScanProgress last = scan.Progress[scan.Progress.Count - 1];
                // A finished scan reports as many completed inventory components as the total.
                Assert.Equal(last.TotalInvComponents, last.CompletedInvComponents);

                Assert.Equal("0A1B", new ScanInventory(File.ReadAllText(scan.InventoryFile)).GetSystemID());
            }
        }

        [Theory]
        [InlineData("9A49", "*", "", "8086", "", "Graphics")]        // sub IDs: "*" and empty match any
        [InlineData("9a49", "0a1b", "1f3c", "8086", "", "Graphics")] // IDs compare without case
        [InlineData("9A49", "0A1B", "FFFF", "8086", "", null)]       // another sub-vendor
        [InlineData("9A49", "0A1B", "1F3C", "10EC", "", null)]       // another vendor
        [InlineData("9A49", "", "", "8086", "bios", "BIOS")]         // component ID goes first
        [InlineData("", "", "", "", "", null)]                       // empty IDs match nothing
        public void GetDeviceMatchesComponentIdThenPciIds(string deviceID, string subDeviceID, string subVendorID, string vendorID, string componentID, string expected)
        {
            // Three devices: one with only an empty component ID, one with PCI IDs, and one with
            // component ID BIOS. The all-empty row returning null shows the first device never
            // matches empty input, and the "bios" row shows that component IDs also compare
            // without case.
            var inventory = new ScanInventory(
                "<?xml version=\"1.0\" encoding=\"utf-16\"?><Inventory>" +
                "<Device componentID=\"\" display=\"Unknown\"><Application componentType=\"DRVR\" version=\"1\"/></Device>" +
                "<Device componentID=\"\" vendorID=\"8086\" deviceID=\"9A49\" subVendorID=\"1F3C\" subDeviceID=\"0A1B\" display=\"Graphics\"/>" +
                "<Device componentID=\"BIOS\" display=\"BIOS\"/></Inventory>");

            // Arguments go in the order device, sub-device, sub-vendor, vendor, component ID,
            // unlike the order of the XML attributes.
            InvColDevice device = inventory.GetDevice(deviceID, subDeviceID, subVendorID, vendorID, componentID);

            Assert.Equal(expected, device == null ? null : device.Display);
        }

        public enum Failure { MachineMissing, TimedOut, CollectorMissing }

        [Theory]
        [InlineData(Failure.MachineMissing)]
        [InlineData(Failure.TimedOut)]
        [InlineData(Failure.CollectorMissing)]
        public void FailedScanIsReported(Failure failure)
        {
            using (var settings = new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (var machine = new StandInMachine())
            {
                int timeout = InternalSettings.Default.ScanTimeoutMilliseconds;
                switch (failure)
                {
                    case Failure.MachineMissing:
                        // TORRITIX_HOST still names the deleted file.
                        File.Delete(machine.File);
                        break;
                    case Failure.TimedOut:
                        // A timeout of 1 stops the scan before it can finish.
                        timeout = 1;
                        break;
                    case Failure.CollectorMissing:
                        // Points the collector name at a file that does not exist, which changes a
                        // process-wide setting.
                        InternalSettings.Default.InvColTempName = "Missing.exe";
                        break;
                }

                var scan = new Scan(settings.Directory, timeout);

                switch (failure)
                {
                    case Failure.MachineMissing:
                        // The scan still runs to an exit but reports total failure through the
                        // results callback.
                        Assert.True(scan.Results.Exited);
                        Assert.Equal(ScanExitStates.TotalFailure, scan.Results.ExitState);
                        break;
                    case Failure.TimedOut:
                        // A timeout is still delivered as results, not as an error.
                        Assert.False(scan.Results.Exited);
                        Assert.NotEqual(0, scan.Results.ExitCode);
                        Assert.Equal(ScanExitStates.Unknown, scan.Results.ExitState);
                        break;
                    case Failure.CollectorMissing:
                        // A missing collector never produces results; the runner reports it only
                        // through the error callback.
                        Assert.Null(scan.Results);
                        Assert.IsType<FileNotFoundException>(scan.Error);
                        break;
                }
            }
        }
    }
}
