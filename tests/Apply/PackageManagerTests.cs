using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.CommandUpdate.Apply;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Tests.Foundation;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Apply
{
    [Collection(GlobalSettingsCollection.Name)]
    public class PackageManagerTests
    {
        private const string WifiId = @"PCI\VEN_8086&DEV_A0F0&SUBSYS_02748086&REV_20";

        private static string[] WifiDriver(string version)
        {
            return new[] { "Class=Win32_PnPSignedDriver", "Match=HardWareID=" + WifiId, "Property=DriverVersion", "Version=" + version };
        }

        /// <summary>
        /// Runs the installer on the components (ApplyUpdates, with its pre-check) and returns the packages.
        /// </summary>
        private static List<TorritixUpdatePackage> Apply(List<ComponentInfo> components, List<UpdatesProgress> progress)
        {
            List<TorritixUpdatePackage> result = null;
            Exception fatal = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // progress.Add records every progress step, so a test can check that only the
            // signature step was reached.
            PackageManager manager = new PackageManager(
                packages => { result = packages; done.Set(); },
                error => { fatal = error; done.Set(); },
                progress.Add, null, null, false);

            manager.ApplyUpdates(components);

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(120)), "install did not finish");
            Assert.Null(fatal);
            return result;
        }

        /// <summary>
        /// Installs the components in install order as the run does behind the pre-check (the
        /// signature check refuses every unsigned stand-in package); returns the packages in the
        /// order they finished.
        /// </summary>
        private static List<TorritixUpdatePackage> Install(List<ComponentInfo> components)
        {
            List<TorritixUpdatePackage> completed = new List<TorritixUpdatePackage>();
            // Only the fourth callback is given; it adds each package as it completes, so the list
            // order is the finish order the order tests assert.
            PackageManager manager = new PackageManager(null, null, null, completed.Add, null, false);
            manager.InstallPackages(PackageManager.GetInstallOrder(components.Select(PackageManager.CreatePackage).ToList()));
            return completed;
        }

        /// <summary>
        /// Makes the first component need the second, as the catalog comparison records it.
        /// </summary>
        private static void DependsOn(ComponentInfo component, ComponentInfo prerequisite)
        {
            // The prerequisite becomes a child of the component's dependency tree, and the flags
            // are set on both sides.
            component.Dependency = new DependencyTreeNode(component, component.ReleaseID);
            component.Dependency.AddChild(prerequisite, prerequisite.ReleaseID, null, null);
            component.HasDependency = true;
            prerequisite.IsDependency = true;
        }

        [Theory]
        [InlineData(0, DriverUpdateState.Succeeded, true, false)]
        [InlineData(2, DriverUpdateState.RequiresReboot, true, false)]
        [InlineData(1, DriverUpdateState.ExitedWithErrors, false, false)]
        [InlineData(10, DriverUpdateState.ExitedWithErrors, false, true)]
        public void ExitCodeGivesState(int exitCode, DriverUpdateState expected, bool installed, bool retriedWithoutLogFile)
        {
            using (ApplyScope scope = new ApplyScope())
            {
                string file = scope.MakePackage("WIFI1", exitCode, WifiDriver("23.10.0.2"));

                TorritixUpdatePackage package = Install(new List<ComponentInfo> { ApplyScope.Component("WIFI1", "Driver", file) }).Single();

                Assert.Equal(expected, package.State);
                Assert.Equal(exitCode, package.Results.ExitCode);
                Assert.Equal(installed, scope.Machine("Win32_PnPSignedDriver", "DriverVersion").Contains("23.10.0.2"));
                Assert.Equal(retriedWithoutLogFile, package.Results.ConsoleOutput.Contains("started: /s" + Environment.NewLine));
                Assert.Contains("Exit code = " + exitCode, package.Results.LogOutput);
            }
        }

        [Fact]
        public void UnsignedPackageIsRefusedBeforeItRuns()
        {
            // GONE1 points at a file that is never made and is reported FileNotFound. WIFI1 exists
            // but is unsigned, so it is refused before running: Results stays null, the machine
            // file is unchanged, and only the AuthenticodeValidate step is recorded.
            using (ApplyScope scope = new ApplyScope())
            {
                List<ComponentInfo> components = new List<ComponentInfo>
                {
                    ApplyScope.Component("GONE1", "Driver", Path.Combine(scope.Directory, "Packages", "GONE1.exe")),
                    ApplyScope.Component("WIFI1", "Driver", scope.MakePackage("WIFI1", 0, WifiDriver("23.10.0.2")))
                };
                string machine = File.ReadAllText(scope.MachineFile);
                List<UpdatesProgress> progress = new List<UpdatesProgress>();

                Dictionary<string, TorritixUpdatePackage> packages = Apply(components, progress).ToDictionary(p => p.ReleaseID);

                Assert.Equal(DriverUpdateState.FileNotFound, packages["GONE1"].State);
                Assert.Equal(DriverUpdateState.InvalidDigitalSignature, packages["WIFI1"].State);
                Assert.Equal("Update package digital signature is not valid", packages["WIFI1"].Message);
                Assert.Null(packages["WIFI1"].Results);
                Assert.Equal(new[] { UpdatesProgress.AuthenticodeValidate }, progress.ToArray());
                Assert.Equal(machine, File.ReadAllText(scope.MachineFile)); // not run, no restore point
                Assert.Contains("<State>InvalidDigitalSignature</State>", new LogManager().ReadLog());
            }
        }

        [Fact]
        public void EveryPackageIsTriedAndReportedInTheLog()
        {
            using (ApplyScope scope = new ApplyScope())
            {
                List<ComponentInfo> components = new List<ComponentInfo>
                {
                    ApplyScope.Component("FAIL1", "Driver", scope.MakePackage("FAIL1", 1)),
                    ApplyScope.Component("WIFI1", "Driver", scope.MakePackage("WIFI1", 0, WifiDriver("23.10.0.2"))),
                    ApplyScope.Component("APP01", "Application", scope.MakePackage("APP01", 2,
                        "Class=Win32_Product", "Match=Name=Torritix Power Manager", "Property=Version", "Version=4.0.1"))
                };

                Dictionary<string, TorritixUpdatePackage> packages = Install(components).ToDictionary(p => p.ReleaseID);

                Assert.Equal(DriverUpdateState.ExitedWithErrors, packages["FAIL1"].State);
                Assert.Equal(DriverUpdateState.Succeeded, packages["WIFI1"].State);
                Assert.Equal(DriverUpdateState.RequiresReboot, packages["APP01"].State);
                Assert.Contains("4.0.1", scope.Machine("Win32_Product", "Version"));
                // The machine file gains a SystemRestore instance with the description ApplyScope
                // set, so a restore point was made.
                Assert.Contains("Install tests", scope.Machine("SystemRestore", "Description"));

                string log = new LogManager().ReadLog();
                foreach (string installed in new[] { "FAIL1", "WIFI1", "APP01" })
                {
                    Assert.Contains("<ReleaseID>" + installed + "</ReleaseID>", log);
                }
            }
        }

        [Fact]
        public void PrerequisitesInstallBeforeTheUpdatesThatNeedThem()
        {
            using (ApplyScope scope = new ApplyScope())
            {
                // APP01 is listed first, yet UTL01, which has no dependency, finishes first, and
                // DRV01, the prerequisite, finishes before APP01.
                ComponentInfo application = ApplyScope.Component("APP01", "Application", scope.MakePackage("APP01", 0));
                ComponentInfo driver = ApplyScope.Component("DRV01", "Driver", scope.MakePackage("DRV01", 0));
                ComponentInfo utility = ApplyScope.Component("UTL01", "Utility", scope.MakePackage("UTL01", 0));
                DependsOn(application, driver);

                List<TorritixUpdatePackage> order = Install(new List<ComponentInfo> { application, driver, utility });

                Assert.Equal(new[] { "UTL01", "DRV01", "APP01" }, order.Select(p => p.ReleaseID));
            }
        }

        [Fact]
        public void UpdateWaitsForTheRebootItsPrerequisiteNeeds()
        {
            using (ApplyScope scope = new ApplyScope())
            {
                ComponentInfo application = ApplyScope.Component("APP01", "Application", scope.MakePackage("APP01", 0));
                ComponentInfo driver = ApplyScope.Component("DRV01", "Driver", scope.MakePackage("DRV01", 0));
                DependsOn(application, driver);
                // Because the prerequisite needs a reboot, only DRV01 completes and APP01 does not
                // run in this pass.
                driver.RequiresRebootToContinue = true;

                List<TorritixUpdatePackage> completed = Install(new List<ComponentInfo> { application, driver });

                Assert.Equal(new[] { "DRV01" }, completed.Select(p => p.ReleaseID));
            }
        }
    }
}
