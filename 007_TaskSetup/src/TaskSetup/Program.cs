/*
 * Runs as a command-line tool that removes or refreshes a scheduled task through a shared Commands
 * object and returns a numeric exit code. Main parses the arguments into an option set, takes
 * debug mode from it, then runs removal before update when both are given. Progress and errors go
 * to the Windows event log through TryWriteLogText. Each exception type adds its own offset to the
 * exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Text.RegularExpressions;

namespace TaskSetup
{
    static class Program
    {
        /// <summary>
        /// Each option name is a key in __cmdLineOptions and pairs with the pattern below it; a
        /// pattern matches one slash or dash followed by the letter, so "-r" and "/R" match but
        /// "--r" does not.
        /// </summary>
        private const string OPTION_REMOVETASK = "Remove";
        private const string REGEX_REMOVETASK = @"^(?:/|-){1}r$";

        private const string OPTION_UPDATETASK = "Update";
        private const string REGEX_UPDATETASK = @"^(?:/|-){1}u$";

        private const string OPTION_DEBUG = "Debug";
        private const string REGEX_DEBUG = @"^(?:/|-){1}d$";

        private static Torritix.CommandUpdate.Core.Commands ApiCommand = new Torritix.CommandUpdate.Core.Commands();
        private static Dictionary<string, string> __cmdLineOptions = new Dictionary<string, string>();
        private static Boolean __debugMode = false;
        /// <summary>
        /// Starts at -1 and becomes 0 once an action runs; a catch then adds its offset, so a
        /// SecurityException before any action gives 399, while a general exception after a
        /// finished removal gives 100.
        /// </summary>
        private static int __exitCode = -1;

        /// <summary>
        /// Only TRACE is filtered, and only when debug mode is off; INFO and ERROR are always
        /// written.
        /// </summary>
        private enum LogLevel
        {
            INFO,
            TRACE,
            ERROR
        }

        [STAThread] 
        private static int Main(string[] args)
        {
            System.AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
            // __debugMode is still false here, so this trace message, and the one before parsing,
            // is never written.
            TryWriteLogText(String.Format("{0}: Setting domain principal policy to Windows Principal", Process.GetCurrentProcess().ProcessName), EventLogEntryType.Information, Program.LogLevel.TRACE);

            try
            {
                TryWriteLogText(String.Format("{0}: Parsing command line arguments", Process.GetCurrentProcess().ProcessName), EventLogEntryType.Information, Program.LogLevel.TRACE);
                ParseCommandLine(args);
                // Debug mode is set only after parsing, so only trace messages from this point on
                // can appear.
                __debugMode = (__cmdLineOptions.ContainsKey(OPTION_DEBUG));

                TryWriteLogText(String.Format("{0} Start", Process.GetCurrentProcess().ProcessName), EventLogEntryType.Information, Program.LogLevel.INFO);
                // Both blocks run when both options are given: removal first, then update.
                if (__cmdLineOptions.ContainsKey(OPTION_REMOVETASK))
                {
                    TryWriteLogText(String.Format("{0}: Remove scheduled task", Process.GetCurrentProcess().ProcessName), EventLogEntryType.Information, Program.LogLevel.INFO);
                    Program.ApiCommand.ClearSchedule();
                    __exitCode = 0;
                }

                if (__cmdLineOptions.ContainsKey(OPTION_UPDATETASK))
                {
                    TryWriteLogText(String.Format("{0}: Update scheduled task", Process.GetCurrentProcess().ProcessName), EventLogEntryType.Information, Program.LogLevel.INFO);
                    Program.ApiCommand.GetCurrentSchedule();
                    __exitCode = 0;
                }
                TryWriteLogText(String.Format("Exit Code: {0}{1} {2} Complete", __exitCode, Environment.NewLine, Process.GetCurrentProcess().ProcessName), EventLogEntryType.Information, Program.LogLevel.INFO);
            }
            catch (SecurityException sex)
            {
                // The offset identifies the exception type: 400 for security, 300 for access, 200
                // for null reference and 100 for anything else.
                __exitCode += 400;
                TryWriteLogText(String.Format("{0}: A security exception has occured {1} {2} {3}", Process.GetCurrentProcess().ProcessName, Environment.NewLine, __exitCode, sex.Message), EventLogEntryType.Error, Program.LogLevel.ERROR);
            }
            catch (UnauthorizedAccessException uex)
            {
                __exitCode += 300;
                TryWriteLogText(String.Format("{0}: An unauthorized access exception has occured {1} {2} {3}", Process.GetCurrentProcess().ProcessName, Environment.NewLine, __exitCode, uex.Message), EventLogEntryType.Error, Program.LogLevel.ERROR);
            }
            catch (NullReferenceException nex)
            {
                __exitCode += 200;
                TryWriteLogText(String.Format("{0}: A null reference exception has occured {1} {2} {3}", Process.GetCurrentProcess().ProcessName, Environment.NewLine, __exitCode, nex.Message), EventLogEntryType.Error, Program.LogLevel.ERROR);
            }
            catch (Exception ex)
            {
                __exitCode += 100;
                TryWriteLogText(String.Format("{0}: An exception has occured {1} {2} {3}", Process.GetCurrentProcess().ProcessName, Environment.NewLine, __exitCode, ex.Message), EventLogEntryType.Error, Program.LogLevel.ERROR);
            }
            return __exitCode;
        }

        /// <summary>
        /// Trace messages are dropped unless debug mode is on. Any failure to write the entry is
        /// swallowed, so logging can never change the exit code.
        /// </summary>
        private static void TryWriteLogText(String message, EventLogEntryType type, LogLevel logLevel)
        {
            if ((LogLevel.TRACE == logLevel) && (!__debugMode))
                return;

            try
            {
                // Entries are written under the "MsiInstaller" event source.
                EventLog.WriteEntry("MsiInstaller", message, type);
            }
            catch { }
        }

        /// <summary>
        /// Arguments that match no pattern are ignored. Repeating an option, such as "-r /R", makes
        /// Dictionary.Add throw ArgumentException; Main's general catch then returns 99.
        /// </summary>
        private static void ParseCommandLine(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                try
                {
                    var value = args[i + 1];
                }
                catch (Exception) { }

                if (MatchOption(arg, REGEX_REMOVETASK))
                {
                    __cmdLineOptions.Add(OPTION_REMOVETASK, string.Empty);
                }
                else if (MatchOption(arg, REGEX_UPDATETASK))
                {
                    __cmdLineOptions.Add(OPTION_UPDATETASK, string.Empty);
                }
                else if (MatchOption(arg, REGEX_DEBUG))
                {
                    // The debug flag also switches the core library's internal settings to the
                    // Info debug mode before any command runs.
                    Torritix.CommandUpdate.Core.InternalSettings.Default.DebugMode = Torritix.CommandUpdate.Core.DebugModes.Info;
                    __cmdLineOptions.Add(OPTION_DEBUG, string.Empty);
                }
            }
        }

        private static bool MatchOption(String argText, String regexOption)
        {
            // The match ignores case, so "/D" sets debug mode just as "/d" does.
            return Regex.IsMatch(argText, regexOption, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        }
    }
}
