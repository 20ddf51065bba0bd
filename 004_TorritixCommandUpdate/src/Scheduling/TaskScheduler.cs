/*
 * Manages a Windows scheduled task through schtasks.exe and mirrors the chosen schedule into user
 * settings. SetSchedule deletes the current and legacy tasks, and only when scheduled execution is
 * on does it fill an XML template with program path, arguments, user, start time and a weekly or
 * monthly trigger, write it to a temporary file and register it; the settings are then saved.
 * GetSchedule rebuilds a ScheduleInfo from the settings and passes it back through SetSchedule, so
 * reading the schedule also recreates the task. schtasks results are judged by searching its
 * combined output for "ERROR:".
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Text;

using Logger = Torritix.CommandUpdate.Logging.Logger;
using LogEntry = Torritix.CommandUpdate.Logging.LogEntry;
using LogLevel = Torritix.CommandUpdate.Logging.LogLevel;

using Frequency = Torritix.CommandUpdate.Core.Frequency;
using InternalSettings = Torritix.CommandUpdate.Core.InternalSettings;
using UserSettings = Torritix.CommandUpdate.Core.UserSettings;
using ScheduledExecutionModes = Torritix.CommandUpdate.Core.ScheduledExecutionModes;
using TemporaryDirectory = Torritix.CommandUpdate.Utilities.TemporaryDirectory;

namespace Torritix.CommandUpdate.Scheduling
{
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.ControlThread)]
    public class TaskScheduler : IScheduler
    {
        private const string SCHEDULE_TASKS_EXE = "schtasks.exe";
        private Logger _logger = new Logger();
        /// <summary>
        /// The quotes keep the name a single argument when it is spliced into schtasks command
        /// lines, even if it contains spaces.
        /// </summary>
        private string _taskName = string.Format("\"{0}\"", InternalSettings.Default.ScheduleTaskName);

        public TaskScheduler()
        {
            try
            {
                // With scheduled execution off, merely creating this object deletes any existing
                // tasks.
                if (!IsScheduledExecutionEnabled())
                {
                    ClearSchedule();
                }
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        private bool IsScheduledExecutionEnabled()
        {
            bool enabled = (UserSettings.Default.ScheduledExecution == ScheduledExecutionModes.On);

            return enabled;
        }

        public void ClearSchedule()
        {
            this.DeleteTask(_taskName);
            this.DeleteTask(string.Format("\"{0}\"", InternalSettings.Default.AutoLaunchTaskName));

            // A task that does not exist only makes DeleteTask return false, which ClearSchedule
            // ignores; exceptions from running schtasks propagate for the first two names but are
            // only logged at debug level for these two.
            this.DeleteTask("\"Torritix\\Client System Aktualisierung\"", true);
            this.DeleteTask("\"Torritix\\Client System Update\"", true);
        }

        private bool DeleteTask(string taskName, bool suppressExceptions = false)
        {
            bool success = true;

            try
            {
                if (string.IsNullOrEmpty(taskName))
                {
                    // Thrown inside the try, so with suppressExceptions set an empty name becomes
                    // a false result instead of an exception.
                    throw new ArgumentNullException("taskName", "Cannot delete task with null or empty taskName!");
                }

                // /f deletes without a confirmation prompt, which a window-less process could not
                // answer.
                var schTasksDeleteArgs = string.Format("/delete /tn {0} /f", taskName);

                var runner = new CmdRunner();

                //// "schtasks.exe /delete /tn "ExecuteCA" /f"
                var cmd = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), TaskScheduler.SCHEDULE_TASKS_EXE);
                runner.Run(cmd, schTasksDeleteArgs);

                // The result depends only on this text in either stream, not on the exit code.
                var err = string.Format("{0} {1}", runner.StandardOut, runner.StandardError);
                if (err.Contains("ERROR:"))
                {
                    success = false;
                }
            }
            catch (Exception ex)
            {
                if (suppressExceptions)
                {
                    _logger.WriteToLog(ex.Message, LogLevel.Debug);
                    success = false;
                }
                else
                {
                    _logger.WriteToLog(ex);
                    throw;
                }
            }

            return success;
        }

        public IScheduleInfo GetSchedule()
        {
            try
            {
                // Uses the same defaults as the parameterless ScheduleInfo constructor: unparsable
                // hour or minute become 0, and an empty day list falls back to the default day.
                var occurrence = UserSettings.Default.ScheduledFrequency;
                var days = UserSettings.Default.ScheduledDays.GetDaysFromString(occurrence);
                if (days == null || days.Length <= 0)
                {
                    days = new[] { InternalSettings.Default.ScheduleDefaultDayOfMonth.GetIntFromString() };
                }
                var hour = UserSettings.Default.ScheduledHour.GetIntFromString();
                var minute = UserSettings.Default.ScheduledMinute.GetIntFromString();

                var info = new ScheduleInfo(occurrence, days, hour, minute);
                // Each read re-registers the task and saves the settings again, so any schtasks
                // failure surfaces from this getter.
                this.SetSchedule(info);

                return info;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }
        
        /// <summary>
        /// The order matters: clear first, so no stale task remains even when execution is
        /// disabled. When schtasks refuses the new task its error text is thrown and the settings
        /// are not saved.
        /// </summary>
        public void SetSchedule(IScheduleInfo schedule)
        {
            if (schedule == null)
            {
                throw new ArgumentNullException("schedule", "Cannot SetSchedule with null IScheduleInfo!");
            }

            try
            {
                this.ClearSchedule();
                if (this.IsScheduledExecutionEnabled())
                {
                    var created = this.CreateTask(schedule);
                    // CreateTask returns the schtasks output on failure and the filled XML on
                    // success, so the marker check tells the two apart.
                    if (created.Contains("ERROR:"))
                    {
                        throw new ApplicationException(created.Trim());
                    }
                }

                this.UpdateSettings(schedule);
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        private void UpdateSettings(IScheduleInfo schedule)
        {
            if (schedule == null)
            {
                throw new ArgumentNullException("schedule", "Cannot UpdateSettings with null IScheduleInfo!");
            }

            try
            {
                // Example: Monthly, days [1,15], hour 9, minute 5 are stored as "1,15", Monthly,
                // "9" and "5", which GetDaysFromString and GetIntFromString read back.
                var days = schedule.Days.GetDaysAsString();
                var frequency = schedule.Occurrence;
                var hour = schedule.Hour.ToString();
                var minute = schedule.Minute.ToString();

                UserSettings.Default.ScheduledDays = days;
                UserSettings.Default.ScheduledFrequency = frequency;
                UserSettings.Default.ScheduledHour = hour;
                UserSettings.Default.ScheduledMinute = minute;
                UserSettings.Default.Save();

                _logger.WriteToLog(string.Format("Updated Schedule Settings Frequency: {0}; Days: {1}; Hour: {2}; Minute: {3};", frequency, days, hour, minute), LogLevel.Diagnostic);

            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        private string CreateTask(IScheduleInfo schedule)
        {
            if (schedule == null)
                throw new ArgumentNullException("schedule", "Cannot CreateTask with null IScheduleInfo!");

            // Huge String: See inside for format arguments
            string taskXml = InternalSettings.Default.ScheduleTaskXmlTemplate;

            // QUOTED Task Command: "C:\\Program Files (x86)\\Torritix\\CommandUpdate\\TorritixCommandUpdate.exe"
            var taskCmd = "\"" + Path.Combine(InternalSettings.Default.AppInstallationPath, InternalSettings.Default.AppExeFile) + "\"";
            // String.Replace swaps every occurrence of a placeholder and leaves the template
            // unchanged when a placeholder is absent.
            taskXml = taskXml.Replace("$TASK_CMD$", taskCmd);
            taskXml = taskXml.Replace("$TASK_ARGS$", InternalSettings.Default.ScheduleCmdArgs);

            // Domain\Username: DOMAIN\USERNAME
            var userId = Environment.UserDomainName + "\\" + Environment.UserName;
            taskXml = taskXml.Replace("$USER_ID$", userId);

            // Start Time xx:xx:xx AM/PM
            var startTime = GetStartTime(schedule);
            taskXml = taskXml.Replace("$START_DATE_TIME$", startTime);

            // Occurrence based xml       
            string occurrenceXml = string.Empty;
            if (schedule.Occurrence == Frequency.Weekly)
            {
                // Only Days[0] becomes a trigger, so days [2,5] give a weekly task on Tuesday
                // alone.
                occurrenceXml = GetXmlScheduleByWeek(schedule.Days[0]);
            }
            else
            {
                occurrenceXml = GetXmlScheduleByMonth(schedule.Days[0]);
            }
            taskXml = taskXml.Replace("$SCHEDULE_BY_XML$", occurrenceXml);

            TemporaryDirectory temporaryDirectory = new TemporaryDirectory();

            // Create the task configuration xml
            var scheduleFile = Path.Combine(temporaryDirectory.Path, "TaskConfig" + Path.GetRandomFileName() + ".xml");

            // Encoding.Unicode writes UTF-16 little-endian with a byte order mark.
            File.WriteAllText(scheduleFile, taskXml, Encoding.Unicode);

            CmdRunner runner = new CmdRunner();
            // The quoted task name and path each stay a single argument even when they contain
            // spaces.
            var schTasksCreateArgs = $"/create /tn {_taskName} /xml \"{scheduleFile}\"";

            var cmd = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), TaskScheduler.SCHEDULE_TASKS_EXE);
            runner.Run(cmd, schTasksCreateArgs);

            var err = $"{runner.StandardOut} {runner.StandardError}";
            if (err.Contains("ERROR:"))
            {
                // The combined output is returned in place of the XML so SetSchedule can throw it
                // as the exception message.
                return err;
            }

            return taskXml;
        }

        private string GetStartTime(IScheduleInfo schedule)
        {
            if (schedule == null)
                throw new ArgumentNullException("schedule", "Cannot GetStartTime with null IScheduleInfo!");

            // Checked here so out-of-range values give an ArgumentException naming the field,
            // instead of the ArgumentOutOfRangeException the DateTime constructor would throw.
            if (schedule.Hour < 0 || schedule.Hour > 23)
                throw new ArgumentException("Must be between 0 and 23", "IScheduleInfo.Hour");
            if (schedule.Minute < 0 || schedule.Minute > 59)
                throw new ArgumentException("Must be between 0 and 59", "IScheduleInfo.Minute");

            var nowDate = DateTime.Now;
            // Seconds are fixed at 0; for example hour 7, minute 30 gives a value ending in
            // T07:30:00, and InvariantCulture keeps ":" as the separator whatever the user's
            // locale.
            var scheduledDate = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day, schedule.Hour, schedule.Minute, 0);

            //// <StartBoundary>yyyy-MM-ddTHH:mm:00</StartBoundary>
            var sbTimeFormat = scheduledDate.ToString("yyyy-MM-ddTHH:mm:00", System.Globalization.CultureInfo.InvariantCulture);

            return sbTimeFormat;
        }

        private string GetXmlScheduleByWeek(int day)
        {
            if (day > 6 || day < 0)
                throw new ArgumentException("day must be between 0 and 6", "day");

            // Index 0 is Sunday, so day 3 yields an empty Wednesday element.
            var daysOfWeek = new[] { "Sunday","Monday","Tuesday","Wednesday","Thursday","Friday","Saturday" };
            var dow = daysOfWeek[day];

            // Each chosen weekday is an empty element named after the day, and WeeksInterval 1
            // repeats the trigger every week.
            var scheduleByWeek = "<ScheduleByWeek>\r\n                <DaysOfWeek>\r\n                  <{0} />\r\n                </DaysOfWeek>\r\n                <WeeksInterval>1</WeeksInterval>\r\n              </ScheduleByWeek>";

            return string.Format(scheduleByWeek, dow);
        }

        private string GetXmlScheduleByMonth(int day)
        {
            if (day > 31 || day < 1)
                throw new ArgumentException("day must be between 1 and 31", "day");

            // All twelve months are listed so the trigger repeats every month; day 15 yields
            // <Day>15</Day>.
            var scheduleByMonth = "<ScheduleByMonth>\r\n                <DaysOfMonth>\r\n                  <Day>{0}</Day>\r\n                </DaysOfMonth>\r\n                <Months>\r\n                  <January />\r\n                  <February />\r\n                  <March />\r\n                  <April />\r\n                  <May />\r\n                  <June />\r\n                  <July />\r\n                  <August />\r\n                  <September />\r\n                  <October />\r\n                  <November />\r\n                  <December />\r\n                </Months>\r\n              </ScheduleByMonth>";
            
            return string.Format(scheduleByMonth, day);
        }

        public void PrintScheduleInfo()
        {
            try
            {
                // Going through GetSchedule means that logging the schedule also recreates the
                // task and saves the settings again.
                var schedule = this.GetSchedule();
                var days = string.Join(",", (from i in schedule.Days select i.ToString()).ToArray());
                var occurrence = schedule.Occurrence.ToString("G");
                var hour = schedule.Hour.ToString();
                var minute = schedule.Minute.ToString();

                LogEntry logEntry = new LogEntry { Level = LogLevel.Debug };
                logEntry.Message = "Current Schedule";
                logEntry.Data.Add("Days", days);
                logEntry.Data.Add("Frequency", occurrence);
                logEntry.Data.Add("Hour", hour);
                logEntry.Data.Add("Minutes", minute);
                _logger.WriteToLog(logEntry);
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }
    }
}
