/*
 * Runs each job of the command-line program on a fresh CliMachine against the shared served
 * repository. Tests assert on exit codes, console text, written files and changes to the machine
 * file. Relative arguments such as "report.xml" resolve in the machine folder because Run starts
 * the process there. Each test disposes its machine, so state such as the ignore list or imported
 * policy carries across runs within a test only. The helpers write policy files, build
 * activity-log entries, collect release IDs and validate reports against schemas embedded in the
 * program.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Torritix.CommandUpdate.CLI;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Cli
{
    /// <summary>
    /// Each job of the command-line program, run as its own process (it ends with
    /// Environment.Exit) on a stand-in machine against the stand-in update server.
    /// </summary>
    [Collection(CliCollection.Name)]
    public class CliJobTests
    {
        /// <summary>
        /// These hardware IDs are looked up by DriverVersion in the machine file's
        /// Win32_PnPSignedDriver entries.
        /// </summary>
        private const string Graphics = @"PCI\VEN_8086&DEV_9A49&SUBSYS_0A1B1F3C&REV_01";
        private const string Wifi = @"PCI\VEN_8086&DEV_A0F0&SUBSYS_02748086&REV_20";
        private const string Audio = @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0257&SUBSYS_1F3C0A1B&REV_1000";
        /// <summary>
        /// This component ID in brace form is passed to /addToIgnoreList alongside the numeric
        /// 110120.
        /// </summary>
        private const string PowerManager = "{B84E2D90-17C5-4F6B-A3E2-9D5C1E0F7B38}";

        private readonly CliRepository _repository;

        /// <summary>
        /// xUnit injects the collection's shared CliRepository fixture.
        /// </summary>
        public CliJobTests(CliRepository repository)
        {
            _repository = repository;
        }

        [Fact]
        public void DefaultRun_RefusesEachUnsignedPackage_AndLeavesTheMachineAsItWas()
        {
            using (var machine = new CliMachine(_repository))
            {
                // Turning the audio filter off for this run leaves three updates instead of the
                // four selected at the end.
                WritePolicy(machine, "FilterDeviceCategory_Audio", "False");
                string original = File.ReadAllText(machine.MachineFile);

                // The log folder, catalog and policy are given as relative paths inside the
                // machine folder.
                var first = machine.Run("/log", "logs", "/catalog", "TorritixClientCatalog.cab", "/policy", "policy.xml", "/reboot");

                Assert.Equal((int)ReturnCodes.Normal, first.ExitCode);
                Assert.Contains("3 updates were selected.", first.Output);
                Assert.Contains("Validating digital signatures...", first.Output);
                Assert.Contains("Update package digital signature is not valid - VID42: Intel Iris Xe Graphics Driver", first.Output);
                Assert.Contains("Updates: 0 of 3 successful", first.Output);
                // An unchanged machine file means no package ran and no reboot was requested.
                Assert.Equal(original, File.ReadAllText(machine.MachineFile)); // no package ran, no reboot asked for
                Assert.True(File.Exists(machine.FullPath(Path.Combine("logs", CliMachine.LogFileName))));

                // /silent prints nothing at all to the console.
                Assert.Equal(string.Empty, machine.Run("/silent").Output.Trim());

                // The policy held for that run only: the audio update is selected now.
                Assert.Contains("4 updates were selected.", machine.Run().Output);
            }
        }

        [Fact]
        public void ForceUpdate_TakesOnlyThatRelease_AndRefusesAnInvalidId()
        {
            using (var machine = new CliMachine(_repository))
            {
                var invalid = machine.Run("/forceUpdate", "VID-42");
                Assert.Contains("Invalid release ID.", invalid.Output);

                var forced = machine.Run("/forceUpdate", "VID42");

                Assert.Equal((int)ReturnCodes.Normal, forced.ExitCode);
                Assert.Contains("1 update selected.", forced.Output);
                Assert.Contains("Update package digital signature is not valid - VID42: Intel Iris Xe Graphics Driver", forced.Output);
                Assert.Contains("Updates: 0 of 1 successful", forced.Output);
                // The graphics driver keeps its old version because the refused package never ran.
                Assert.Equal("30.0.101.1191", machine.DriverVersion(Graphics));
                Assert.Contains("The specified update was not found", machine.Run("/forceUpdate", "NOSUCH1").Output);
            }
        }

        [Fact]
        public void Report_ListsTheApplicableUpdates_InTheEmbeddedSchema()
        {
            using (var machine = new CliMachine(_repository))
            {
                // This is a default scan of the machine, with no inventory given.
                var report = machine.Run("/report", "report.xml");

                Assert.Equal((int)ReturnCodes.Normal, report.ExitCode);
                Assert.Contains("4 update(s) were found.", report.Output);
                // The report must validate against DCUReport.xsd embedded in the program.
                var updates = LoadValid(machine.FullPath("report.xml"), "DCUReport.xsd");
                Assert.Equal(new[] { "AUD95", "BIOS16", "PWR41", "VID42" }, Releases(updates));
                Assert.Empty(updates.Descendants("componentID"));
                Assert.Equal("1.1", (string)updates.Root.Attribute("schemaVersion"));

                // The inventory of that scan with the graphics driver already current: the report
                // takes it instead of scanning, and names the devices with /reportAll.
                var inventory = XDocument.Load(Path.Combine(machine.LogFolder, "Inventory.xml"));
                // The graphics application is given the version that driver restore installs, so
                // VID42 is no longer applicable.
                inventory.Descendants("Device").Single(d => (string)d.Attribute("deviceID") == "9A49")
                    .Element("Application").SetAttributeValue("version", "31.0.101.4502");
                inventory.Save(machine.FullPath("inventory.xml"));

                var all = machine.Run("/report", "all.xml", "/reportAll", "/inventory", "inventory.xml");

                // The missing scan message shows that the inventory file replaced the scan.
                Assert.DoesNotContain("Scanning system devices...", all.Output);
                var listed = LoadValid(machine.FullPath("all.xml"), "DCUReport.xsd");
                Assert.Equal(new[] { "AUD95", "BIOS16", "PWR41" }, Releases(listed));
                Assert.Equal("BIOS", (string)listed.Descendants("update").Single(u => (string)u.Element("release") == "BIOS16").Element("componentID"));
            }
        }

        [Fact]
        public void Report_WithAMissingCatalog_EndsWithAFatalError()
        {
            // With no catalog the program falls back to the Torritix catalog: here one the server lacks.
            using (var machine = new CliMachine(_repository, CliMachine.Setting("TorritixClientRepository", _repository.BaseUrl + "/none.cab")))
            {
                // With both the catalog file and the repository's none.cab missing, no catalog can
                // be found.
                File.Delete(machine.FullPath("TorritixClientCatalog.cab")); // the setting the missing one reverts to

                var run = machine.Run("/report", "report.xml", "/catalog", "missing.cab");

                Assert.Equal((int)ReturnCodes.FatalError, run.ExitCode);
                Assert.Contains("(Determining updates failed)", run.Output);
                // A fatal error leaves no report file behind.
                Assert.False(File.Exists(machine.FullPath("report.xml")));
            }
        }

        [Fact]
        public void ReportIsv_ListsTheCertifiedDriverForTheInventoriedDevice()
        {
            using (var machine = new CliMachine(_repository))
            {
                var run = machine.Run("/reportISV", "isv.xml");

                Assert.Equal((int)ReturnCodes.Normal, run.ExitCode);
                var report = LoadValid(machine.FullPath("isv.xml"), "DCUISVReport.xsd");
                Assert.Equal("1.0", (string)report.Root.Attribute("schemaVersion"));
                var device = report.Root.Elements("InventoriedDevice").Single();
                // 110120 is the graphics device's component ID, whose ignore-list description is
                // "Intel Iris Xe Graphics".
                Assert.Equal("110120", (string)device.Attribute("componentID"));
                Assert.Equal("30.0.101.1191", (string)device.Element("Driver").Attribute("version"));
                var update = device.Element("Update");
                Assert.Equal("ISV43", (string)update.Attribute("releaseID"));
                // Exactly one ISV product is listed for the update.
                Assert.Equal(new[] { "1001" }, update.Descendants("ISVProduct").Select(p => (string)p.Attribute("productID")));
            }
        }

        [Fact]
        public void Hidden_ListsTheHiddenUpdatesFromTheActivityLog()
        {
            // The hidden list names VID42 and AUD95.
            using (var machine = new CliMachine(_repository, CliMachine.Setting("HiddenUpdatesList", "VID42, AUD95")))
            {
                Directory.CreateDirectory(machine.LogFolder);
                // The log is written as UTF-16 to match its declared encoding.
                File.WriteAllText(Path.Combine(machine.LogFolder, CliMachine.LogFileName),
                    "<?xml version=\"1.0\" encoding=\"utf-16\" ?>\n<LogEntries version=\"1.0\" appname=\"Torritix Command Update\" appversion=\"1.0.0\">\n" +
                    HiddenEntry("VID42", "Intel Iris Xe Graphics Driver", "Urgent", "November 18, 2026") +
                    HiddenEntry("BIOS16", "Vantage Notebook 5420 System BIOS", "Urgent", "November 25, 2026") +
                    "</LogEntries>\n", Encoding.Unicode);

                var run = machine.Run("/hidden");

                Assert.Equal((int)ReturnCodes.Normal, run.ExitCode);
                // Only VID42 is both logged and listed. BIOS16 is logged but not listed, and AUD95
                // is listed but never logged.
                Assert.Contains("1 hidden update(s) were found.", run.Output);
                Assert.Contains("1)  Name: Intel Iris Xe Graphics Driver", run.Output);
                Assert.Contains("    Criticality: Urgent", run.Output);
                Assert.Contains("    Date: November 18, 2026", run.Output);
                Assert.DoesNotContain("System BIOS", run.Output);
                Assert.Contains("Note: One or more updates have been removed because they are no longer available", run.Output);
            }
        }

        [Fact]
        public void DriverRestore_InstallsTheDriverLibraryOfTheSystem_AndSwitchesItselfOff()
        {
            using (var machine = new CliMachine(_repository))
            {
                // With /reboot, a successful restore exits with RebootRequired.
                var run = machine.Run("/driverRestore", "/reboot");

                Assert.Equal((int)ReturnCodes.RebootRequired, run.ExitCode);
                Assert.Contains("Downloading driver library for Torritix Vantage Notebook-5420 (Vantage-Notebook-5420-win10-A01.cab) ...", run.Output);
                Assert.Contains("Drivers: 3 of 3 successful (Reboot Required)", run.Output);
                // All three drivers now report the versions from the system's driver library.
                Assert.Equal("31.0.101.4502", machine.DriverVersion(Graphics));
                Assert.Equal("23.40.0.4", machine.DriverVersion(Wifi));
                Assert.Equal("6.0.9500.1", machine.DriverVersion(Audio));
                // The program's reboot request is recorded as a Reboot element in the machine
                // file.
                Assert.NotNull(XDocument.Load(machine.MachineFile).Root.Element("Reboot")); // asked of the stand-in, not done
                var saved = File.ReadAllText(Path.Combine(machine.App, "Settings.xml"));
                // After a restore, the program writes IsAdvancedDriverRestoreEnabled as False into
                // its own Settings.xml.
                Assert.Matches("Name=\"IsAdvancedDriverRestoreEnabled\"[^>]*>False<", saved);
                Assert.Contains("File not found", machine.Run("/driverRestore", "http://127.0.0.1/none.cab").Output);
                File.WriteAllText(machine.FullPath("readme.txt"), "no manifest");
                // A cabinet holding only readme.txt has no manifest at all.
                Catalog.TestFiles.MakeCab(machine.Folder, "nomanifest.cab", "readme.txt");
                Assert.Contains("No manifest files were found in the system cab", machine.Run("/driverRestore", "nomanifest.cab").Output);
                File.WriteAllText(machine.FullPath("DriverLibraryManifest.xml"), "not a manifest");
                // This cabinet has a manifest file, but its contents cannot be loaded.
                Catalog.TestFiles.MakeCab(machine.Folder, "badmanifest.cab", "DriverLibraryManifest.xml");
                Assert.Contains("No manifest file in the system cab could be loaded", machine.Run("/driverRestore", "badmanifest.cab").Output);

                // Without its driver-pack catalog the system's library cannot be determined.
                File.Delete(machine.FullPath("DriverLibraryCatalog.xml"));
                // With its driver-pack catalog deleted, the plain restore ends in FatalError.
                var noCatalog = machine.Run("/driverRestore");
                Assert.Equal((int)ReturnCodes.FatalError, noCatalog.ExitCode);
                Assert.Contains("(Retrieve system driver library failed)", noCatalog.Output);
            }
        }

        [Fact]
        public void AddToIgnoreList_ExcludesTheDeviceFromTheNextReport()
        {
            using (var machine = new CliMachine(_repository))
            {
                var add = machine.Run("/addToIgnoreList", "110120");

                Assert.Equal((int)ReturnCodes.Normal, add.ExitCode);
                Assert.Contains("The component with component 110120 was added to the ignore list.", add.Output);
                // Adding the same ID again is reported, not duplicated. An ID that is not in the
                // catalog is refused.
                Assert.Contains("Component 110120 is already in the ignore list.", machine.Run("/addToIgnoreList", "110120").Output);
                Assert.Contains("Unable to find component 99999 in the catalog.", machine.Run("/addToIgnoreList", "99999").Output);
                machine.Run("/report", "report.xml");
                // Ignoring 110120 removes VID42 from the report.
                Assert.Equal(new[] { "AUD95", "BIOS16", "PWR41" }, Releases(XDocument.Load(machine.FullPath("report.xml"))));
            }
        }

        [Fact]
        public void RemoveFromIgnoreList_BringsTheDeviceBack()
        {
            using (var machine = new CliMachine(_repository))
            {
                machine.Run("/addToIgnoreList", "110120");
                // Both IDs are ignored here, so removing one leaves the other in effect.
                machine.Run("/addToIgnoreList", PowerManager);

                var remove = machine.Run("/removeFromIgnoreList", "110120");

                Assert.Equal((int)ReturnCodes.Normal, remove.ExitCode);
                Assert.Contains("Successfully removed the componentID 110120 from the ignore list.", remove.Output);
                machine.Run("/report", "report.xml");
                // VID42 is back, but PWR41 stays out, which shows the brace-form ID ignores PWR41.
                Assert.Equal(new[] { "AUD95", "BIOS16", "VID42" }, Releases(XDocument.Load(machine.FullPath("report.xml"))));
            }
        }

        [Fact]
        public void DeleteIgnoreList_EmptiesTheList()
        {
            using (var machine = new CliMachine(_repository))
            {
                machine.Run("/addToIgnoreList", "110120");

                var delete = machine.Run("/deleteIgnoreList");

                Assert.Equal((int)ReturnCodes.Normal, delete.ExitCode);
                Assert.Contains("The ignore list was successfully deleted.", delete.Output);
                Assert.Contains("There were no components in the ignore list.", machine.Run("/reportIgnoreList", "ignored.xml").Output);
                // With an empty list, no report file is written.
                Assert.False(File.Exists(machine.FullPath("ignored.xml")));
            }
        }

        [Fact]
        public void ReportIgnoreList_WritesTheListedComponents()
        {
            using (var machine = new CliMachine(_repository))
            {
                machine.Run("/addToIgnoreList", "110120");

                var run = machine.Run("/reportIgnoreList", "ignored.xml");

                Assert.Equal((int)ReturnCodes.Normal, run.ExitCode);
                var list = XDocument.Load(machine.FullPath("ignored.xml")).Root;
                // The ignore-list file carries a Version attribute on its root.
                Assert.Equal("1.0", (string)list.Attribute("Version"));
                var component = list.Elements("Component").Single();
                Assert.Equal("110120", (string)component.Element("ComponentID"));
                Assert.Equal("Intel Iris Xe Graphics", (string)component.Element("Description"));
            }
        }

        [Fact]
        public void ImportPolicy_KeepsThePolicyForLaterRuns()
        {
            using (var machine = new CliMachine(_repository))
            {
                WritePolicy(machine, "FilterDeviceCategory_Audio", "False");

                // /import keeps the policy in settings. A /policy given to a normal run holds for
                // that run only.
                var import = machine.Run("/import", "/policy", "policy.xml");

                Assert.Equal((int)ReturnCodes.Normal, import.ExitCode);
                Assert.Contains("Policy file policy.xml imported successfully.", import.Output);
                machine.Run("/report", "report.xml");
                // AUD95 stays filtered in a later run because the imported audio filter persisted.
                Assert.Equal(new[] { "BIOS16", "PWR41", "VID42" }, Releases(XDocument.Load(machine.FullPath("report.xml"))));

                var missing = machine.Run("/import", "/policy", "none.xml");
                // A missing policy file ends with Error, not FatalError.
                Assert.Equal((int)ReturnCodes.Error, missing.ExitCode);
                Assert.Contains("not found, action aborted.", missing.Output);
            }
        }

        [Fact]
        public void Version_PrintsTheProductVersion()
        {
            // The version printed comes from this Settings.xml setting.
            using (var machine = new CliMachine(_repository, CliMachine.Setting("AppDisplayProductVersion", "5.2.1")))
            {
                var run = machine.Run("/version");

                Assert.Equal((int)ReturnCodes.Normal, run.ExitCode);
                Assert.Equal("5.2.1", run.Output.Trim());
            }
        }

        private static void WritePolicy(CliMachine machine, string name, string value)
        {
            // This overwrites policy.xml with a collection holding just the one setting.
            File.WriteAllText(machine.FullPath("policy.xml"),
                "<SettingsCollection DocType=\"Settings\" DocVersion=\"1.0\">" + CliMachine.Setting(name, value) + "</SettingsCollection>");
        }

        private static string HiddenEntry(string releaseId, string name, string criticality, string date)
        {
            // Builds one LogEntry in the activity-log shape. The data element carries the hidden
            // update's type, ID, name, criticality and date.
            return new XElement("LogEntry",
                new XElement("level", "Normal"), new XElement("timestamp", "2026-12-10T09:00:00.0000000+00:00"),
                new XElement("source"), new XElement("message", "Hide Update: " + releaseId), new XElement("trace"),
                new XElement("data", new XElement("Type", "Hidden"), new XElement("ReleaseID", releaseId),
                    new XElement("Name", name), new XElement("Criticality", criticality), new XElement("Date", date)))
                .ToString(SaveOptions.DisableFormatting) + "\n";
        }

        private static string[] Releases(XDocument report)
        {
            // Releases are found at any depth and sorted, so the program's output order does not
            // matter.
            return report.Descendants("release").Select(r => (string)r).OrderBy(r => r).ToArray();
        }

        /// <summary>Loads a report and validates it against the schema embedded in the program.</summary>
        private static XDocument LoadValid(string path, string schema)
        {
            var schemas = new XmlSchemaSet();
            // The schema is an embedded resource of the program assembly, named with the CLI
            // namespace prefix and the schema file name.
            using (var stream = typeof(Program).Assembly.GetManifestResourceStream("Torritix.CommandUpdate.CLI." + schema))
            {
                schemas.Add(null, XmlReader.Create(stream));
            }
            var document = XDocument.Load(path);
            // Any schema error or warning fails the test with the schema name and message.
            document.Validate(schemas, (s, e) => Assert.Fail(schema + ": " + e.Message));
            return document;
        }
    }
}
