/*
 * Installs driver folders of sample INF files through InfDriversInstall and checks the exit code
 * and state it reports for each driver. The Install helper builds one release folder under the
 * scope's directory, starts the install, and blocks until one of the two completion callbacks
 * fires, so each theory row sees a finished result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.CommandUpdate.Apply;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Tests.Foundation;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Apply
{
    [Collection(GlobalSettingsCollection.Name)]
    public class InfDriversInstallTests
    {
        /// <summary>
        /// Installs one driver folder holding the given INF files (from Apply/Data) through DPInst.
        /// </summary>
        private static InfDriver Install(ApplyScope scope, params string[] infFiles)
        {
            string folder = Path.Combine(scope.Directory, "Library", "Win10", "x64", "Network", "DRV01");
            Directory.CreateDirectory(folder);
            foreach (string inf in infFiles)
            {
                File.Copy(ApplyScope.DataPath(inf), Path.Combine(folder, inf));
            }
            ReleaseDriverInfo info = new ReleaseDriverInfo() { ReleaseID = "DRV01", Category = "Network", VendorVersion = "1.0", DriverFilePath = folder };

            // The first two callbacks both set the event, so WaitOne returns on either a result or
            // a fatal error. The 60-second limit turns a hang into a failed assertion instead of a
            // stuck test run.
            List<InfDriver> result = null;
            Exception fatal = null;
            ManualResetEvent done = new ManualResetEvent(false);
            InfDriversInstall installer = new InfDriversInstall(
                drivers => { result = drivers; done.Set(); },
                error => { fatal = error; done.Set(); },
                progress => { },
                driver => { },
                driver => { });
            installer.InstallDrivers(new List<ReleaseDriverInfo> { info });

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)), "install did not finish");
            Assert.Null(fatal);
            // Single fails the test unless exactly one driver comes back for the one folder passed
            // in.
            return result.Single();
        }

        [Theory]
        [InlineData(DriverUpdateState.Succeeded, 0x00000001, "wifi.inf")]
        [InlineData(DriverUpdateState.Failed, unchecked((int)0x80010000), "broken.inf")]
        [InlineData(DriverUpdateState.Failed, unchecked((int)0xC0010001), "audio.inf", "broken.inf")] // failed, with a restart required
        public void PackedResultGivesState(DriverUpdateState expected, int exitCode, params string[] infFiles)
        {
            using (ApplyScope scope = new ApplyScope())
            {
                InfDriver driver = Install(scope, infFiles);

                Assert.Equal(exitCode, driver.Results.ExitCode);
                Assert.Equal(expected, driver.State);
            }
        }
    }
}
