/*
 * Runs the installer helper TaskSetup.exe in a temporary Installation whose settings have
 * ScheduledExecution set to On. With /u it must rebuild the scheduled task from the schedule saved
 * in the installation's settings. With /r it must delete both tasks and the application data and
 * temp folders.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Preferences;
using Torritix.CommandUpdate.Scheduling;
using Torritix.CommandUpdate.Tests.Foundation;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Oobe
{
    /// <summary>
    /// The installer helper (007): /u after an install or upgrade, /r at uninstall.
    /// </summary>
    [Collection(GlobalSettingsCollection.Name)]
    public class TaskSetupTests
    {
        private static readonly XNamespace Task = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        private static string TaskSetup(Installation installation)
        {
            return Path.Combine(installation.Directory, "TaskSetup.exe");
        }

        [Fact]
        public void UpdateRecreatesTheScheduledTaskFromTheSavedSchedule()
        {
            // The name-value pairs are written into the installation's settings file.
            using (var installation = new Installation("ScheduledExecution", "On"))
            {
                // The schedule is set as the program sets it, in the installation's settings.
                using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
                using (new ProcessEnvironment(installation.Environment))
                {
                    // Points the provider at the installation's settings file, so SetSchedule
                    // saves the schedule where TaskSetup will read it; the scope restores the path
                    // when it is disposed.
                    PreferencesSettingsProvider.SettingsFilePath = installation.SettingsFile;
                    new Core.Commands().SetSchedule(new ScheduleInfo(Frequency.Weekly, new[] { 3 }, 14, 45));
                }
                // The task is deleted, so only /u can bring it back, and it can do so only from
                // the saved schedule.
                installation.Run(Path.Combine(Installation.RepositoryRoot, "stubs", "schtasks", "schtasks.exe"), "/delete /tn \"" + InternalSettings.Default.ScheduleTaskName + "\" /f");
                Assert.Null(installation.QueryTask(InternalSettings.Default.ScheduleTaskName));

                Assert.Equal(0, installation.Run(TaskSetup(installation), "/u"));

                XDocument task = installation.QueryTask(InternalSettings.Default.ScheduleTaskName);
                Assert.NotNull(task);
                XElement trigger = task.Descendants(Task + "CalendarTrigger").Single();
                // 14 and 45 from the saved schedule give "T14:45:00".
                Assert.EndsWith("T14:45:00", (string)trigger.Element(Task + "StartBoundary"));
                // The rebuilt command points into the installation folder.
                Assert.Equal("\"" + Path.Combine(installation.Directory, InternalSettings.Default.AppExeFile) + "\"", (string)task.Descendants(Task + "Command").Single());
            }
        }

        [Fact]
        public void RemoveDeletesTheTasksAndTheApplicationFolders()
        {
            using (var installation = new Installation("ScheduledExecution", "On"))
            {
                // Both tasks are created first, so /r has something to delete.
                Assert.Equal(0, installation.Run(TaskSetup(installation), "/u"));
                Assert.Equal(0, installation.Run(Path.Combine(installation.Directory, InternalSettings.Default.AutoLaunchTaskSetup), "/task"));
                // The folders are given files, so /r must remove folders that are not empty.
                Directory.CreateDirectory(Path.Combine(installation.AppDataDirectory, "Logs"));
                File.WriteAllText(Path.Combine(installation.AppDataDirectory, "state.xml"), "<state />");
                Directory.CreateDirectory(installation.TempDataDirectory);
                File.WriteAllText(Path.Combine(installation.TempDataDirectory, "download.bin"), "x");
                Assert.NotNull(installation.QueryTask(InternalSettings.Default.ScheduleTaskName));

                // The exit code 0 is expected after the removal.
                Assert.Equal(0, installation.Run(TaskSetup(installation), "/r"));

                Assert.Null(installation.QueryTask(InternalSettings.Default.ScheduleTaskName));
                Assert.Null(installation.QueryTask(InternalSettings.Default.AutoLaunchTaskName));
                Assert.False(Directory.Exists(installation.AppDataDirectory));
                Assert.False(Directory.Exists(installation.TempDataDirectory));
            }
        }
    }
}
