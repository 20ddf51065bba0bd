namespace Torritix.CommandUpdate.OutOfBoxExperience.Setup
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    using Torritix.CommandUpdate.Core;
    using Torritix.CommandUpdate.Logging;
    using Torritix.CommandUpdate.Preferences;
    using Torritix.CommandUpdate.Scheduling;
    using Torritix.CommandUpdate.Utilities;

    /// <summary>
    /// Exit codes for the CommandUpdate application.
    /// </summary>
    public enum ReturnCodes
    {
        /// <summary>
        /// Normal Completion.
        /// </summary>
        Normal = 0,      

        /// <summary>
        /// Error occurred.
        /// </summary>
        Error = 1,

        /// <summary>
        /// Invalid command line specified (or argument missing).
        /// </summary>
        BadCmdSpec = 2,

        /// <summary>
        /// Fatal Error.
        /// </summary>
        FatalError = 3
    }

    /// <summary>
    /// Encapsulates the common application entry methods.
    /// </summary>
    internal static class Program
    {
        #region Fields

        private const string OPTION_TASK = "Task";
        private const string REGEX_TASK = @"^(?:/|-){1}task$";

        private static Dictionary<string, string> __cmdLineOptions = new Dictionary<string, string>();
        private static ReturnCodes __exitCode = ReturnCodes.Normal;
        #endregion

        #region Constants
        private const string SCHEDULE_TASKS_EXE = "schtasks.exe";
        #endregion
        #region Methods

        /// <summary>
        /// The main entry method for the Out-of-Box-Experience setup application.
        /// </summary>        
        /// <param name="args">Command line arguments list.</param>
        /// <returns>
        /// Returns value is a ReturnCodes enumeration member.
        /// </returns>
        [STAThread]
        static public int Main(string[] args)
        {
            #region main var
            string exitDetail = string.Empty;
            Logger logger;
            LogEntry entry;

            logger = new Logger();
            #endregion
            entry = new LogEntry()
            {
                Level = LogLevel.Info,
                Message = "Enter function"
            };
            logger.WriteToLog(entry);
            // Execution continues after this with no arguments. ParseCommandLine then finds no
            // option, so the else branch below sets BadCmdSpec again and the exit detail stays as
            // set here.
            if (args.Length == 0)
            {
                exitDetail = "No command arguments specified";
                __exitCode = ReturnCodes.BadCmdSpec;
            }
            PreferencesSettingsProvider.SettingsRegistryPath = (Core.InternalSettings.Default.RegistryPreferences);
            PreferencesSettingsProvider.Mode = PreferencesSettingsProviderModes.RegistryStorage;

            try
            {
                ParseCommandLine(args);

                if (__cmdLineOptions.ContainsKey(OPTION_TASK))
                {
                    entry = new LogEntry()
                    {
                        Level = LogLevel.Info,
                        Message = "Create Scheduled Task..."
                    };
                    logger.WriteToLog(entry);
                    if (!CreateTask())
                    {
                        __exitCode = ReturnCodes.Error;
                    }
                }
                else
                {
                    __exitCode = ReturnCodes.BadCmdSpec;
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing, settings or task creation ends here, including a
                // repeated /task switch. Its message becomes the logged exit detail.
                __exitCode = ReturnCodes.FatalError;
                exitDetail = ex.Message;

                logger.WriteToLog(ex);
            }
            entry = new LogEntry()
            {
                Level = LogLevel.Verbose,
                Message = "Exit function"
            };
            entry.Data.Add("Result", __exitCode.ToString());
            entry.Data.Add("ExitCode", ((int)(__exitCode)).ToString());
            entry.Data.Add("Message", exitDetail);
            logger.WriteToLog(entry);
            // The enum value is the process exit code: 0 normal, 1 error, 2 bad command line, 3
            // fatal.
            return (int)(__exitCode);
        }
        private static bool CreateTask()
        {
            bool result = false;
            Logger logger = new Logger();
            LogEntry entry;
            string xmlTask, startTime, quotedAppExePath;
            TemporaryDirectory tmpTaskDir;
            string tmpTaskXmlPath;
            CmdRunner cmdRunner;
            string taskName, arguments, schedulePath, taskOutput;

            entry = new LogEntry()
            {
                Level = LogLevel.Info,
                Message = "Enter function"
            };
            logger.WriteToLog(entry);

            xmlTask = InternalSettings.Default.AutoLaunchTaskXml;
            // The quotes keep an installation path that contains spaces as one command in the task
            // XML.
            quotedAppExePath = "\"" + (Path.Combine(InternalSettings.Default.AppInstallationPath, InternalSettings.Default.AppExeFile)) + "\"";
            xmlTask = xmlTask.Replace("$TASK_CMD$", (quotedAppExePath));
            xmlTask = xmlTask.Replace("$TASK_ARGS$", (InternalSettings.Default.AutoLaunchTaskCmdArg));
            xmlTask = xmlTask.Replace("$USER_ID$", (Environment.UserDomainName + @"\" + Environment.UserName));
            // The task starts two minutes from now in local time, with seconds forced to zero. At
            // 14:05:37 this gives 14:07:00 with today's date in yyyy-MM-ddTHH:mm:00 form.
            startTime = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-ddTHH:mm:00", System.Globalization.CultureInfo.InvariantCulture);
            xmlTask = xmlTask.Replace("$START_DATE_TIME$",startTime);

            tmpTaskDir = new TemporaryDirectory();

            tmpTaskXmlPath = Path.Combine(tmpTaskDir.Path, InternalSettings.Default.AutoLaunchTaskConfigurationFileName);
            // Encoding.Unicode writes UTF-16 little-endian with a byte order mark. The file stays
            // in the temporary directory while schtasks reads it.
            File.WriteAllText(tmpTaskXmlPath, xmlTask, Encoding.Unicode);
            
            cmdRunner = new CmdRunner();
            taskName = string.Format("\"{0}\"", (InternalSettings.Default.AutoLaunchTaskName));
            // The task name and XML path are quoted so values with spaces reach schtasks as single
            // arguments.
            arguments = string.Format("/create /tn {0} /xml \"{1}\"" , taskName, tmpTaskXmlPath);
            // This uses the full path in the system folder, so schtasks.exe is not looked up
            // through PATH.
            schedulePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), SCHEDULE_TASKS_EXE);
            cmdRunner.Run(schedulePath, arguments);
            taskOutput = string.Format("{0} {1}", cmdRunner.StandardOut, cmdRunner.StandardError);
            // Success needs both: no text "ERROR:" in stdout or stderr, and exit code 0, since a
            // localized schtasks prints its error in other words.
            if (!taskOutput.Contains("ERROR:") && cmdRunner.ExitCode == 0)
            {
                result = true;
            }
            entry = new LogEntry()
            {
                Level = LogLevel.Verbose,
                Message = "Exit function"
            };
            entry.Data.Add("Result", result.ToString());
            entry.Data.Add("Output", taskOutput);
            logger.WriteToLog(entry);
            return result;
        }
        /// <summary>
        /// This method parses the command line.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        private static void ParseCommandLine(string[] args)
        {
            for (int idx = 0; idx < args.Length; idx++)
            {
                string currArg = args[idx];
                string value = null;

                try
                {
                    // On the last argument this read runs past the array, and the exception is
                    // swallowed so value stays null.
                    value = args[idx + 1];
                }
                catch (Exception)
                {
                  
                }                
                // Only a whole argument of "/task" or "-task" in any letter case counts. Passing
                // it twice makes Dictionary.Add throw ArgumentException, which Main catches and
                // reports as FatalError.
                if (MatchOption(currArg, REGEX_TASK))
                {
                    __cmdLineOptions.Add(OPTION_TASK, string.Empty);
                }                
            }
        }

        /// <summary>
        /// This method verifies that the command line contains the option.
        /// </summary>
        /// <param name="argText">Text to evaluate.</param>
        /// <param name="regexOption">Regex pattern to evaluate the argText.</param>
        /// <returns>True if the regex pattern matches else, false.</returns>
        private static bool MatchOption(string argText, string regexOption)
        {
                      
            // IgnoreCase lets "/TASK" and "-Task" match as well. Compiled is applied to every
            // call, even though this pattern is used once per argument.
            return Regex.IsMatch(argText, regexOption,
            RegexOptions.IgnoreCase | RegexOptions.Compiled
            | RegexOptions.Singleline);
        }
        #endregion
    }
}
