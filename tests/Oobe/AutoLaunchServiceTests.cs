using System.IO;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.OutOfBoxExperience.Service;
using Torritix.CommandUpdate.Tests.Foundation;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Oobe
{
    /// <summary>
    /// The auto-launch service (005) started at each boot by the service control stand-in, then the
    /// logon that runs what it armed.
    /// </summary>
    [Collection(GlobalSettingsCollection.Name)]
    public class AutoLaunchServiceTests
    {
        /// <summary>
        /// The first case has three different boot times and expects the setup to be armed. The
        /// second case repeats its first time, so it has only two distinct boots and expects
        /// nothing to be armed.
        /// </summary>
        [Theory]
        [InlineData(true, "20261201080000.000000+000", "20261202073000.000000+000", "20261203091500.000000+000")]
        [InlineData(false, "20261201080000.000000+000", "20261201080000.000000+000", "20261202073000.000000+000")]
        public void ThirdBootArmsTheSetupToRunOnceAndDisablesTheService(bool armed, params string[] bootTimes)
        {
            using (var installation = new Installation())
            {
                string service = InternalSettings.Default.AutoLaunchServiceName;
                // The service program is this test build's copy of the assembly that holds
                // AutoLaunchService, inside the installation folder.
                string exe = Path.Combine(installation.Directory, Path.GetFileName(typeof(AutoLaunchService).Assembly.Location));
                string sc = Installation.Stub("sc.exe");
                string output;
                // sc syntax needs the space after "binPath=" and "start=".
                Assert.Equal(0, installation.Run(sc, string.Format("create {0} binPath= \"{1}\" start= auto", service, exe)));

                foreach (string bootTime in bootTimes)
                {
                    installation.SetBootTime(bootTime);
                    Assert.Equal(0, installation.Run(sc, "start " + service));
                }

                installation.Run(sc, "qc " + service, out output);
                // "4   DISABLED" is how qc prints a disabled start type.
                Assert.Equal(armed, output.Contains("4   DISABLED"));

                // The logon runs the armed setup, which creates the out-of-box task.
                installation.Run(Installation.Stub("runonce.exe"), string.Empty);
                Assert.Equal(armed, installation.QueryTask(InternalSettings.Default.AutoLaunchTaskName) != null);
            }
        }
    }
}
