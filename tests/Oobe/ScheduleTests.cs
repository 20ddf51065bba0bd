using System;
using System.Globalization;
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
    /// The scheduled update task that the schedule API (Commands.SetSchedule) writes through schtasks.
    /// </summary>
    [Collection(GlobalSettingsCollection.Name)]
    public class ScheduleTests
    {
        private static readonly XNamespace Task = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        /// <summary>
        /// The days are saved with duplicates dropped: {15,1,15} is saved as "15,1". The expected
        /// task XML names only the first day: Monday for {1,5} and day 15 for {15,1,15}.
        /// </summary>
        [Theory]
        [InlineData(Frequency.Weekly, new[] { 1, 5 }, 9, 30, "1,5",
            "<ScheduleByWeek><DaysOfWeek><Monday /></DaysOfWeek><WeeksInterval>1</WeeksInterval></ScheduleByWeek>")]
        [InlineData(Frequency.Monthly, new[] { 15, 1, 15 }, 23, 5, "15,1",
            "<ScheduleByMonth><DaysOfMonth><Day>15</Day></DaysOfMonth><Months><January /><February /><March /><April /><May /><June /><July /><August /><September /><October /><November /><December /></Months></ScheduleByMonth>")]
        public void SetScheduleWritesTheTaskForItsFrequencyAndSavesTheSchedule(Frequency frequency, int[] days, int hour, int minute, string savedDays, string expectedSchedule)
        {
            // The current culture is saved here and put back in the finally block, so later tests
            // do not run under fi-FI.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Disposal runs in reverse order: the environment is restored first, then the
            // settings, then the installation folder is removed.
            using (var installation = new Installation())
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            using (new ProcessEnvironment(installation.Environment))
            {
                // Scheduled execution is switched on and saved before the schedule is set.
                UserSettings.Default.ScheduledExecution = ScheduledExecutionModes.On;
                UserSettings.Default.Save();

                try
                {
                    // Under a "." time separator, the start boundary must still use colons, which
                    // is checked below.
                    CultureInfo.CurrentCulture = new CultureInfo("fi-FI"); // time separator "."
                    new Core.Commands().SetSchedule(new ScheduleInfo(frequency, days, hour, minute));
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }

                XDocument task = installation.QueryTask(InternalSettings.Default.ScheduleTaskName);
                Assert.NotNull(task);
                XElement trigger = task.Descendants(Task + "CalendarTrigger").Single();
                // For example, 9 and 30 give "T09:30:00".
                Assert.EndsWith(string.Format("T{0:00}:{1:00}:00", hour, minute), (string)trigger.Element(Task + "StartBoundary"));
                // The schedule element is the trigger's last child. It is stripped of its
                // namespace so that it compares with the XML in the inline data.
                Assert.Equal(expectedSchedule, WithoutNamespace(trigger.Elements().Last()).ToString(SaveOptions.DisableFormatting));
                XElement exec = task.Descendants(Task + "Exec").Single();
                // The command comes from AppInstallationPath in the settings, not from the
                // installation folder.
                Assert.Equal("\"" + Path.Combine(InternalSettings.Default.AppInstallationPath, InternalSettings.Default.AppExeFile) + "\"", (string)exec.Element(Task + "Command"));
                Assert.Equal(InternalSettings.Default.ScheduleCmdArgs, (string)exec.Element(Task + "Arguments"));

                UserSettings.Default.Reload();
                Assert.Equal(frequency, UserSettings.Default.ScheduledFrequency);
                Assert.Equal(savedDays, UserSettings.Default.ScheduledDays);
                // The hour and minute are saved as plain strings without padding: 9 is saved as
                // "9".
                Assert.Equal(hour.ToString(), UserSettings.Default.ScheduledHour);
                Assert.Equal(minute.ToString(), UserSettings.Default.ScheduledMinute);
            }
        }

        /// <summary>
        /// A command whose output overfills the pipe still ends, and its output is kept.
        /// </summary>
        [Fact]
        public void CmdRunnerKeepsOutputLargerThanThePipe()
        {
            // The scope provides fresh settings and a temporary log folder while the runner works.
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            {
                var runner = new CmdRunner();

                // The run happens on a task with a 60-second wait, so a runner blocked on a full
                // pipe fails the test instead of hanging it.
                Assert.True(System.Threading.Tasks.Task.Run(() => runner.Run("python3", "-c \"print('x' * 100000)\"")).Wait(TimeSpan.FromSeconds(60)), "the command did not end");
                // TrimEnd removes the newline that print adds, leaving exactly 100000 characters.
                Assert.Equal(100000, runner.StandardOut.TrimEnd().Length);
            }
        }

        /// <summary>
        /// The element with its children and values, in no namespace.
        /// </summary>
        private static XElement WithoutNamespace(XElement element)
        {
            // Rebuilds the element recursively under its local name. A leaf with no content
            // becomes an empty element such as <Monday />; otherwise the leaf keeps its text.
            return new XElement(element.Name.LocalName, element.HasElements ? element.Elements().Select(WithoutNamespace) : (object)(element.IsEmpty ? null : element.Value));
        }
    }
}
