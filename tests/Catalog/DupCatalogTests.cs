/*
 * Tests catalog loading and saving. They read a custom catalog from XML or from a cabinet made
 * with gcab, and load the catalog chosen by settings, which merges the ISV catalog into the PDK
 * one when both flags are set. They also save a catalog as a downloads catalog that fetches
 * packages from a LoopbackServer. The tests change static InternalSettings and UserSettings values
 * and the DupCatalog cache, so each one saves those values first and restores them, then clears
 * the cache, in a finally block. Downloads run in the background, so WaitForDownloads polls the
 * DownloadManager before the test asserts or ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Query;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Catalog
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which these tests need because
    /// they change global settings singletons.
    /// </summary>
    [Collection(Foundation.GlobalSettingsCollection.Name)]
    public class DupCatalogTests
    {
        /// <summary>
        /// Puts an (empty) package file for each main component beside the catalog, so a resolved
        /// FilePath can be checked by its existence.
        /// </summary>
        private static void AddPackages(string folder)
        {
            // Each relative path has a subfolder, and each file's text is its own path, so each
            // package file exists and is not empty.
            foreach (string package in new[] { "drivers/Audio_AUD01_WIN64_A03.exe", "bios/Notebook_BIOS07_1.7.0.exe", "isv/Video_VID42_WIN64_A07.exe" })
            {
                string path = Path.Combine(folder, package);
                // The subfolder has to exist before WriteAllText can create the file.
                // CreateDirectory does nothing when the folder is already there.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, package);
            }
        }

        /// <summary>
        /// The theory runs twice: once on the plain XML and once on the same XML packed into a
        /// cabinet.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadCustomCatalog_ReadsXmlOrCab_ResolvesPathsAndDropsPathsLeavingTheBase(bool fromCab)
        {
            string folder = TestFiles.NewFolder();
            string path = TestFiles.CopyData("Catalog.xml", folder);
            if (fromCab)
            {
                // The cabinet is built from the Catalog.xml copied just above and sits beside it.
                // From here on, the test loads the cabinet instead.
                path = TestFiles.MakeCab(folder, "Catalog.cab", "Catalog.xml");
            }

            DupCatalog catalog = DupCatalog.LoadCustomCatalog(path);
            var components = catalog.GetComponents();

            // The filters test shows that Catalog.xml also holds OUT01. GetComponents leaves it
            // out, so only two of its components come back.
            Assert.Equal(new[] { "AUD01", "BIOS07" }, components.Select(c => c.ReleaseID));
            // FilePath is BaseLocation, a literal backslash and ManifestPath joined together. For
            // example, folder + "\" + the audio package's relative path.
            Assert.All(components, c => Assert.Equal(catalog.Manifest.BaseLocation + "\\" + c.ManifestPath, c.FilePath));
            // When loading from a cabinet, the base is the folder of the manifest's own FilePath
            // rather than the test folder that holds the cabinet.
            Assert.Equal(fromCab ? Path.GetDirectoryName(catalog.Manifest.FilePath) : folder, catalog.Manifest.BaseLocation);

            // ComponentInfo wraps the raw component to expose its name, update type, urgency and
            // category.
            ComponentInfo audio = new ComponentInfo(components[0]);
            Assert.Equal("Torritix Audio Driver", audio.Name);
            Assert.Equal(ComponentUpdateType.Driver, audio.UpdateType);
            Assert.Equal(ComponentUrgencyType.Urgent, audio.Urgency);
            Assert.Equal("Audio", audio.Category);
            // This reads the first PCI entry of the first supported device. ToString on that
            // device returns its display name.
            Assert.Equal("0295", components[0].SupportedDevices.Devices[0].PCI[0].DeviceID);
            Assert.Equal("High Definition Audio Controller", components[0].SupportedDevices.Devices[0].ToString());
            // PRE01 is not in the GetComponents list, yet lookup by identifier still finds it.
            Assert.Equal("PRE01", catalog.GetComponentByIdentifier("3a1d7c52-0100").ReleaseID);
        }

        /// <summary>
        /// The three cases are PDK alone, ISV alone and both flags combined.
        /// </summary>
        [Theory]
        [InlineData(ClientCatalogType.PDK, new[] { "AUD01", "BIOS07" })]
        [InlineData(ClientCatalogType.ISV, new[] { "VID42" })]
        [InlineData(ClientCatalogType.PDK | ClientCatalogType.ISV, new[] { "AUD01", "BIOS07", "VID42" })]
        public void LoadFirstAvailableUpdateCatalog_MergesIsvIntoPdkWhenBothAreAsked(ClientCatalogType catalogType, string[] expected)
        {
            string pdkFolder = TestFiles.NewFolder();
            string isvFolder = TestFiles.NewFolder();
            AddPackages(pdkFolder);
            // Both folders get all three packages, so the File.Exists check passes whichever
            // catalog a component came from.
            AddPackages(isvFolder);
            // These three globals are changed below and restored in the finally block.
            ClientCatalogType savedType = InternalSettings.Default.CatalogType;
            string savedCatalog = UserSettings.Default.Catalog;
            string savedIsv = InternalSettings.Default.IsvCatalog;
            try
            {
                InternalSettings.Default.CatalogType = catalogType;
                UserSettings.Default.Catalog = TestFiles.CopyData("Catalog.xml", pdkFolder);
                InternalSettings.Default.IsvCatalog = TestFiles.CopyData("IsvCatalog.xml", isvFolder);
                // Without this, the loader could return a catalog cached by an earlier test.
                DupCatalog.ClearCache();

                DupCatalog catalog = DupCatalog.LoadFirstAvailableUpdateCatalog();
                var components = catalog.GetComponents();

                // In the merged case the PDK components come first and VID42 from the ISV catalog
                // is appended.
                Assert.Equal(expected, components.Select(c => c.ReleaseID));
                // VID42 resolves under the ISV folder and every other component under the PDK
                // folder.
                Assert.All(components, c => Assert.StartsWith(c.ReleaseID == "VID42" ? isvFolder : pdkFolder, c.FilePath));
                Assert.All(components, c => Assert.True(File.Exists(c.FilePath), c.FilePath));
                // IsvUpdate is set only in the merged case. Loading the ISV catalog alone returns
                // VID42 with IsvUpdate false.
                Assert.Equal(catalogType == (ClientCatalogType.PDK | ClientCatalogType.ISV), components.Any(c => c.IsvUpdate));

                // Saving it for a download leaves the shared catalog as it was.
                string baseLocation = catalog.Manifest.BaseLocation;
                // Save returns a DownloadManager whose downloads continue in the background.
                DownloadManager manager = catalog.Save(Path.Combine(TestFiles.NewFolder(), "DownloadsCatalog.xml"));
                // The reload goes through the cache, so an unchanged BaseLocation shows that
                // saving did not rewrite the shared catalog.
                Assert.Equal(baseLocation, DupCatalog.LoadFirstAvailableUpdateCatalog().Manifest.BaseLocation);
                // Waiting here keeps downloads from running after the finally block restores
                // settings and clears the cache.
                WaitForDownloads(manager);
            }
            finally
            {
                InternalSettings.Default.CatalogType = savedType;
                UserSettings.Default.Catalog = savedCatalog;
                InternalSettings.Default.IsvCatalog = savedIsv;
                // The cache is cleared again so later tests do not get this test's catalog.
                DupCatalog.ClearCache();
            }
        }

        /// <summary>
        /// The catalog's base points at a LoopbackServer, so "downloading" means fetching the
        /// served byte arrays over HTTP.
        /// </summary>
        [Fact]
        public void Save_WritesDownloadsCatalogAndDownloadsThePackagesInsideTheFolder()
        {
            // Keys are request paths without a leading slash. The "outside" entry backs OUT01,
            // whose package must not be fetched.
            var files = new Dictionary<string, byte[]>
            {
                { "drivers/Audio_AUD01_WIN64_A03.exe", Encoding.ASCII.GetBytes("audio package") },
                { "bios/Notebook_BIOS07_1.7.0.exe", Encoding.ASCII.GetBytes("bios package") },
                { "outside/OUT01.exe", Encoding.ASCII.GetBytes("outside package") }
            };
            // Disposing the server closes its listener, which ends the serving thread.
            using (LoopbackServer server = new LoopbackServer(files))
            {
                string folder = TestFiles.NewFolder();
                string catalogPath = Path.Combine(folder, "Catalog.xml");
                // A baseLocation attribute naming the server is inserted into the Manifest
                // element. The URL's trailing slash is trimmed so the base ends without a
                // separator.
                File.WriteAllText(catalogPath, File.ReadAllText(TestFiles.DataPath("Catalog.xml")).Replace("<Manifest ", "<Manifest baseLocation=\"" + server.BaseUrl.TrimEnd('/') + "\" "));
                DupCatalog catalog = DupCatalog.LoadCustomCatalog(catalogPath);
                string target = Path.Combine(TestFiles.NewFolder(), "Downloads");
                // The target folder exists before Save writes DownloadsCatalog.xml into it.
                Directory.CreateDirectory(target);

                // A new custom catalog is built from all of the manifest's components and saved
                // into the target, which starts the downloads.
                DownloadManager manager = DupCatalog.CreateCustomCatalog(catalog.Manifest.SoftwareComponents).Save(Path.Combine(target, "DownloadsCatalog.xml"));
                WaitForDownloads(manager);

                Assert.False(manager.IsDownloading);
                // Each download is a Token<Component>. Only AUD01 and BIOS07 are downloaded, and
                // OUT01 is not.
                Assert.Equal(new[] { "AUD01", "BIOS07" }, manager.GetDownloads().Select(t => ((Token<Component>)t).Object.ReleaseID));
                Assert.All(manager.GetDownloads(), t => Assert.Equal(Result.Success, t.Result));
                // The package lands under the target at its relative path, with the bytes the
                // server sent.
                Assert.Equal("audio package", File.ReadAllText(Path.Combine(target, "drivers", "Audio_AUD01_WIN64_A03.exe")));
                // No "outside" folder appears beside the target, so nothing was written outside
                // the Downloads folder.
                Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(target), "outside")));
                DupCatalog saved = DupCatalog.LoadCustomCatalog(Path.Combine(target, "DownloadsCatalog.xml"));
                // The saved catalog's base is the target folder, so reloading it resolves packages
                // to the downloaded copies.
                Assert.Equal(target, saved.Manifest.BaseLocation);
            }
        }

        /// <summary>
        /// Waits up to 30 seconds for the manager's downloads to end.
        /// </summary>
        private static void WaitForDownloads(DownloadManager manager)
        {
            // The wait is at most 300 polls of 100 ms, or 30 seconds, and stops as soon as
            // IsDownloading is false. A timeout does not throw; the test simply goes on.
            for (int wait = 0; manager.IsDownloading && wait < 300; wait++)
            {
                Thread.Sleep(100);
            }
        }
    }
}
