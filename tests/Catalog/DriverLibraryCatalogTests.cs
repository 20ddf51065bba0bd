/*
 * Loads the driver pack catalog and a driver library cab from test data and checks what they yield
 * for the sample system. The catalog tests point the global CabCatalogPath setting at test files
 * and restore it in finally, so later tests in the collection see the saved value again.
 */
using System;
using System.IO;
using System.Linq;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Utilities;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Catalog
{
    [Collection(Foundation.GlobalSettingsCollection.Name)]
    public class DriverLibraryCatalogTests
    {
        [Fact]
        public void LoadDriverCabCatalog_ReadsDriverPackCatalog_AndFindsThePackageOfTheSystem()
        {
            string saved = InternalSettings.Default.CabCatalogPath;
            try
            {
                // A plain XML copy of the catalog is accepted and read; the next test shows that a
                // cab built without a signature is refused.
                InternalSettings.Default.CabCatalogPath = TestFiles.CopyData("DriverPackCatalog.xml", TestFiles.NewFolder());

                DriverLibraryCatalog catalog = DriverLibraryCatalog.LoadDriverCabCatalog();
                var packages = catalog.GetDriverPackages();

                Assert.Equal("DPC-2026-01", catalog.Manifest.ReleaseID);
                DriverPackage package = Assert.Single(packages);
                Assert.Equal("http://127.0.0.1:8000/driverlibrary/Notebook-5510-win10-A01.cab", package.FilePath);
                Assert.Equal("Notebook-5510-win10-A01.cab", (string)package.DriverCabFileName.Display);
                Assert.Equal("5510", package.SupportedSystems.Brands[0].Models[0].ModelDisplayName);

                // The analyzer gets the system ID, OS version, architecture and vendor.
                // Assert.Same shows it returns the very package object from the list, not an equal
                // copy.
                DriverLibraryCatalogAnalyzer analyzer = new DriverLibraryCatalogAnalyzer(packages, "00A1B", "10.0", "x64", "microsoft");
                Assert.Same(package, analyzer.GetDriverPackageForCurrentSystem());
            }
            finally
            {
                InternalSettings.Default.CabCatalogPath = saved;
            }
        }

        [Fact]
        public void LoadDriverCabCatalog_RefusesUnsignedCab()
        {
            string saved = InternalSettings.Default.CabCatalogPath;
            try
            {
                string folder = TestFiles.NewFolder();
                File.Copy(TestFiles.DataPath("DriverPackCatalog.xml"), Path.Combine(folder, InternalSettings.Default.CabCatalogManifestFileName));
                // The cab holds the same catalog under the manifest file name the loader expects,
                // so the FileNotFoundException comes from the cab being refused, not from missing
                // content.
                InternalSettings.Default.CabCatalogPath = TestFiles.MakeCab(folder, "DriverPackCatalog.cab", InternalSettings.Default.CabCatalogManifestFileName);

                Assert.Throws<FileNotFoundException>(() => DriverLibraryCatalog.LoadDriverCabCatalog());
            }
            finally
            {
                InternalSettings.Default.CabCatalogPath = saved;
            }
        }

        [Fact]
        public void DriverLibraryCab_ExtractsAndListsTheDriversOfTheSystem()
        {
            string folder = TestFiles.NewFolder();
            string manifestName = InternalSettings.Default.DriverLibraryManifestFileName;
            File.Copy(TestFiles.DataPath("DriverLibraryManifest.xml"), Path.Combine(folder, manifestName));
            Directory.CreateDirectory(Path.Combine(folder, "Win10", "x64", "Audio", "AUD01"));
            File.WriteAllText(Path.Combine(folder, "Win10", "x64", "Audio", "AUD01", "audio.inf"), "[Version]");
            // The cab stores the manifest and one INF under Win10/x64/Audio/AUD01, the folder
            // layout that GetDrivers later returns as DriverFilePath.
            string cab = TestFiles.MakeCab(folder, "Notebook-5510-win10-A01.cab", manifestName, "Win10/x64/Audio/AUD01/audio.inf");
            string extracted = TestFiles.NewFolder();

            // ExpandAllFiles returns 0 when extraction works; the manifest is then read from the
            // extracted copy, not from the source folder.
            Assert.Equal(0, CabExtract.ExpandAllFiles(cab, extracted));
            DriverLibraryManifest manifest = XmlSerialized.LoadFromFile<DriverLibraryManifest>(Path.Combine(extracted, manifestName));
            // This analyzer takes the system ID 0A1B without the leading zero used with the
            // catalog analyzer above.
            DriverLibraryAnalyzer analyzer = new DriverLibraryAnalyzer("0A1B", "10.0", "x64", manifest);

            Assert.True(analyzer.IsSystemModelSupported());
            Assert.True(analyzer.IsOperatingSystemSupported());
            Assert.True(analyzer.IsSystemMatchingDriverDataFound());
            ReleaseDriverInfo driver = Assert.Single(analyzer.GetDrivers(extracted));
            Assert.Equal("AUD01", driver.ReleaseID);
            Assert.True(File.Exists(Path.Combine(driver.DriverFilePath, "audio.inf")), driver.DriverFilePath);
        }
    }
}
