using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Tests.Foundation;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Oobe
{
    /// <summary>
    /// The out-of-box setup program (006) run as the RunOnce entry runs it. The names come from
    /// the settings, which other tests switch, so these run in their collection.
    /// </summary>
    [Collection(GlobalSettingsCollection.Name)]
    public class OutOfBoxSetupTests
    {
        private static readonly XNamespace Task = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        private static string Setup(Installation installation)
        {
            return Path.Combine(installation.Directory, InternalSettings.Default.AutoLaunchTaskSetup);
        }

        [Fact]
        public void TaskSwitchCreatesTheTaskThatStartsTheGuiForTheOutOfBoxExperience()
        {
            using (var installation = new Installation())
            {
                // A culture whose time separator is "." must still give an XML date-time.
                installation.Environment["LANG"] = "fi_FI.UTF-8";
                Assert.Equal(0, installation.Run(Setup(installation), "/task"));

                XDocument task = installation.QueryTask(InternalSettings.Default.AutoLaunchTaskName);
                Assert.NotNull(task);
                XElement exec = task.Descendants(Task + "Exec").Single();
                Assert.Equal("\"" + Path.Combine(installation.Directory, InternalSettings.Default.AppExeFile) + "\"", (string)exec.Element(Task + "Command"));
                Assert.Equal("/oobe", (string)exec.Element(Task + "Arguments"));
                Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:00$", (string)task.Descendants(Task + "TimeTrigger").Single().Element(Task + "StartBoundary"));
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("/tasks")]
        public void NoOrUnknownArgumentsGiveTheBadCommandExitCode(string arguments)
        {
            using (var installation = new Installation())
            {
                Assert.Equal(2, installation.Run(Setup(installation), arguments));
                Assert.Null(installation.QueryTask(InternalSettings.Default.AutoLaunchTaskName));
            }
        }

        [Fact]
        public void SchtasksErrorIsReportedAsError()
        {
            using (var installation = new Installation())
            {
                Assert.Equal(0, installation.Run(Setup(installation), "/task"));

                // The task exists now and the setup creates it without /f, so schtasks answers "ERROR:".
                Assert.Equal(1, installation.Run(Setup(installation), "-TASK"));
            }
        }
    }
}
