/*
 * Drives Commands end to end against a sample repository built into the folder of each test's
 * SettingsScope. SetUp builds the repository, saves user settings naming its catalog and a
 * download folder, then constructs Commands. Scan and DetermineUpdates turn the callback-based
 * calls into blocking ones by waiting on a ManualResetEvent and failing on the error callback, and
 * they must run in that order, since Scan checks that no further scan is required. The tests then
 * check the ignore list, downloads, a check started after a cancel, a nested driver library
 * download, and the one-time move of legacy log files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Preferences;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Scan;
using Torritix.CommandUpdate.Tests.Catalog;
using Torritix.CommandUpdate.Tests.Foundation;
using Torritix.CommandUpdate.Tests.SystemInfo;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Commands
{
    /// <summary>
    /// xUnit does not run tests in parallel if they share a collection, so the static settings and
    /// registry values changed here are not touched by another test in it at the same time.
    /// </summary>
    [Collection(GlobalSettingsCollection.Name)]
    public class CommandsTests
    {
        /// <summary>
        /// This is the upper bound for every wait, so a call that never reports fails its assertion
        /// instead of hanging the run.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(120);

        /// <summary>
        /// A component ID in the ignore list keeps its updates out only while ignored devices are
        /// excluded (the report, /reportAll, /reportISV and /forceUpdate switch that off); the
        /// excluded case is the ignore-list job's test.
        /// </summary>
        [Fact]
        public void IgnoredDevicesStayWhileIgnoredDevicesAreNotExcluded()
        {
            // This is the value name written into the ignore-list key.
            string name = "110120";
            var registry = new Torritix.CommandUpdate.Utilities.SystemRegistry();
            // This records whether the name was already listed, so that the finally block removes
            // only a value this test added.
            bool listed = registry.GetAllValueNamesAndAllValueDataFromAKey(InternalSettings.RegistryIgnoreListPath).ContainsKey(name);
            // ExcludeIgnoredDevices is static and outlives this test, so it is saved here and
            // restored in the finally block.
            bool savedExclude = Torritix.CommandUpdate.Core.Commands.ExcludeIgnoredDevices;
            using (var settings = new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (new StandInMachine())
            {
                try
                {
                    // The value is written before the scan and the check run, so both see it in
                    // the ignore list.
                    registry.SetRegValue(InternalSettings.RegistryIgnoreListPath, name, "Intel Iris Xe Graphics", RegistryValueKind.String);
                    // With exclusion off, the listed ID must filter nothing, and the check still
                    // offers every update.
                    Torritix.CommandUpdate.Core.Commands.ExcludeIgnoredDevices = false;
                    var commands = SetUp(settings);
                    Scan(commands);
                    bool supported;

                    List<ComponentInfo> updates = DetermineUpdates(commands, out supported);

                    // The IDs are sorted because the order of the returned list is not what is
                    // being tested.
                    Assert.Equal(new[] { "AUD95", "BIOS16", "PWR41", "VID42" }, updates.Select(u => u.ReleaseID).OrderBy(id => id));
                }
                finally
                {
                    Torritix.CommandUpdate.Core.Commands.ExcludeIgnoredDevices = savedExclude;
                    if (!listed)
                    {
                        // Registry.LocalMachine.OpenSubKey takes a path below the hive, so the
                        // leading "HKEY_LOCAL_MACHINE\" is cut off the configured path.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InternalSettings.RegistryIgnoreListPath.Substring(@"HKEY_LOCAL_MACHINE\".Length), true))
                        {
                            // Passing false means no exception is thrown if the value is already
                            // gone.
                            key.DeleteValue(name, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The offered updates are fetched from the repository (served on loopback) into the
        /// download folder that CreateSandboxDirectory makes.
        /// </summary>
        [Fact]
        public void DownloadUpdatesFetchesTheOfferedPackagesFromTheRepository()
        {
            // This maps request paths to file bytes. It is filled only after SetUp, because the
            // repository does not exist until then, but the server must start first because its
            // port goes into the repository.
            var served = new Dictionary<string, byte[]>();
            using (var server = new LoopbackServer(served))
            using (var settings = new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (new StandInMachine())
            {
                // The server's port is passed so that the repository's download locations point at
                // the loopback server.
                var commands = SetUp(settings, new Uri(server.BaseUrl).Port);
                string repository = Path.Combine(settings.Directory, "repository");
                foreach (string file in Directory.GetFiles(repository, "*", SearchOption.AllDirectories))
                {
                    // For example, repository\sub\pkg.exe becomes the key "sub/pkg.exe", since the
                    // + 1 skips the separator after the repository folder.
                    served[file.Substring(repository.Length + 1).Replace(Path.DirectorySeparatorChar, '/')] = File.ReadAllBytes(file);
                }
                Scan(commands);
                bool supported;
                List<ComponentInfo> updates = DetermineUpdates(commands, out supported);

                // The sandbox directory is created before the download starts.
                Assert.Equal(CreateSandboxDirectoryResult.Success, commands.CreateSandboxDirectory());
                var downloaded = new ManualResetEvent(false);
                List<ComponentInfo> fetched = null;
                Dictionary<ComponentInfo, DownloadStatus> failed = null;
                // The complete callback keeps the fetched and failed lists. The error callback
                // also sets the event, so a failure ends the wait at once. Progress is ignored.
                commands.DownloadUpdates(commands.DetermineUpdatesToInstall(updates), (status, ok, errors) => { fetched = ok; failed = errors; downloaded.Set(); }, progress => { }, e => downloaded.Set());
                Assert.True(downloaded.WaitOne(Wait), "download did not end");

                Assert.Empty(failed);
                Assert.Equal(updates.Select(u => u.ReleaseID).OrderBy(id => id), fetched.Select(u => u.ReleaseID).OrderBy(id => id));
                foreach (ComponentInfo update in fetched)
                {
                    // Appending the separator means a sibling folder whose name merely starts with
                    // the download path does not pass.
                    Assert.StartsWith(UserSettings.Default.TempDownloadDirectory + Path.DirectorySeparatorChar, update.FilePath);
                    // ManifestPath has the same form as the served keys, so each downloaded file
                    // must match the bytes served for it.
                    Assert.Equal(served[update.SoftwareComponent.ManifestPath], File.ReadAllBytes(update.FilePath));
                }
            }
        }

        /// <summary>
        /// A check started right after a cancel reports its own result, while the cancelled one
        /// is still unwinding (here: in the finally block of its complete callback).
        /// </summary>
        [Fact]
        public void DetermineUpdatesStartedAfterACancelReportsItsResult()
        {
            using (var settings = new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (new StandInMachine())
            {
                var commands = SetUp(settings);
                Scan(commands);
                var reporting = new ManualResetEvent(false);
                var restarted = new ManualResetEvent(false);
                // Thread.Sleep(Timeout.Infinite) never returns on its own. The finally block runs
                // only if the thread is interrupted or aborted, and it then holds the cancelled
                // check inside its callback until restarted is set.
                commands.DetermineUpdates((u, s, r) => { try { reporting.Set(); Thread.Sleep(Timeout.Infinite); } finally { restarted.WaitOne(Wait); } }, e => { });
                Assert.True(reporting.WaitOne(Wait), "the first check did not report");
                // The cancel arrives while the first check is blocked inside its complete
                // callback.
                commands.DetermineUpdates_Cancel();

                var determined = new ManualResetEvent(false);
                Exception error = null;
                commands.DetermineUpdates((u, s, r) => determined.Set(), e => { error = e; determined.Set(); });
                // The first check is released only after the second has started, so the two
                // overlap.
                restarted.Set();

                Assert.True(determined.WaitOne(Wait), "the second check did not report");
                Assert.Null(error);
            }
        }

        /// <summary>
        /// A second driver library download started from the complete callback of the first
        /// reports its own end.
        /// </summary>
        [Fact]
        public void DriverLibraryDownloadStartedOnCompletionReportsItsEnd()
        {
            using (var settings = new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            {
                // The library written below is plain text, so the signature check is switched off.
                InternalSettings.Default.EnableCabSignatureCheck = false;
                UserSettings.Default.DownloadPath = Path.Combine(settings.Directory, "Downloads");
                string library = Path.Combine(settings.Directory, "Library.cab");
                File.WriteAllText(library, "driver library");
                var commands = new Torritix.CommandUpdate.Core.Commands();
                var second = new ManualResetEvent(false);

                // The second download is started from inside the first one's complete callback,
                // and only its own completion sets the event. No progress callback is given.
                commands.DownloadDriverLibrary(library,
                    (status, path) => commands.DownloadDriverLibrary(library, (again, againPath) => second.Set(), null, e => { }),
                    null, e => { });

                Assert.True(second.WaitOne(Wait), "the second download did not report its end");
            }
        }

        /// <summary>
        /// The files of the legacy data folder are moved once: a later start keeps the current ones.
        /// </summary>
        [Fact]
        public void FixupExistingLogMovesTheLegacyFilesOnce()
        {
            using (var settings = new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            {
                var commands = new Torritix.CommandUpdate.Core.Commands();
                // AppDataDirectory is the legacy source folder and AppProgramDataDirectory is the
                // destination.
                InternalSettings.Default.AppDataDirectory = Directory.CreateDirectory(Path.Combine(settings.Directory, "Legacy")).FullName;
                InternalSettings.Default.AppProgramDataDirectory = Directory.CreateDirectory(Path.Combine(settings.Directory, "Data")).FullName;
                InternalSettings.Default.DefaultTempDataDirectory = Path.Combine(settings.Directory, "Temp");
                string current = Path.Combine(InternalSettings.Default.AppProgramDataDirectory, "CommandUpdateLog.xml");
                File.WriteAllText(Path.Combine(InternalSettings.Default.AppDataDirectory, "CommandUpdateLog.xml"), "legacy");

                // The first call moves the legacy file to the current location.
                commands.FixupExistingLog();
                Assert.Equal("legacy", File.ReadAllText(current));
                File.WriteAllText(current, "current");
                // The second call must leave the rewritten current file alone, even though the
                // legacy folder is checked again.
                commands.FixupExistingLog();

                Assert.Equal("current", File.ReadAllText(current));
            }
        }

        /// <summary>
        /// Makes the sample repository and saves settings naming its catalog, then starts Commands.
        /// </summary>
        private static Torritix.CommandUpdate.Core.Commands SetUp(SettingsScope settings, int port = 8765)
        {
            // The port is baked into the generated repository, so it must match the server that
            // will serve it.
            string repository = SampleRepository.Make(Path.Combine(settings.Directory, "repository"), port);
            UserSettings.Default.Catalog = Path.Combine(repository, "TorritixClientCatalog.xml");
            UserSettings.Default.DownloadPath = Path.Combine(settings.Directory, "Downloads");
            // The settings are saved before Commands is constructed.
            UserSettings.Default.Save();
            return new Torritix.CommandUpdate.Core.Commands();
        }

        private static void Scan(Torritix.CommandUpdate.Core.Commands commands)
        {
            var scanned = new ManualResetEvent(false);
            ScanResults scan = null;
            Exception error = null;
            // No progress callback is given. The event is set on success or error, so the wait
            // ends either way.
            commands.ScanSystem(r => { scan = r; scanned.Set(); }, null, e => { error = e; scanned.Set(); });
            Assert.True(scanned.WaitOne(Wait), "scan did not end");
            Assert.Null(error);
            Assert.Equal(0, scan.ExitCode);
            // A later DetermineUpdates depends on this scan having been recorded.
            Assert.False(commands.IsScanSystemRequired);
        }

        /// <summary>
        /// This blocks until the update check ends and returns the offered updates. The report
        /// argument of the callback is ignored.
        /// </summary>
        private static List<ComponentInfo> DetermineUpdates(Torritix.CommandUpdate.Core.Commands commands, out bool supported)
        {
            var determined = new ManualResetEvent(false);
            List<ComponentInfo> updates = null;
            bool isSupported = false;
            Exception error = null;
            commands.DetermineUpdates((u, s, report) => { updates = u; isSupported = s; determined.Set(); }, e => { error = e; determined.Set(); });
            Assert.True(determined.WaitOne(Wait), "determine updates did not end");
            Assert.Null(error);
            // C# forbids using an out parameter inside a lambda, so the value is captured in a
            // local and copied out after the wait.
            supported = isSupported;
            return updates;
        }
    }
}
