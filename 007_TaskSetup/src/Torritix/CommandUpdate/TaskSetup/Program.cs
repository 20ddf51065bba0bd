/*
 * Runs as a command-line helper that removes or refreshes a scheduled task through the Commands
 * class, logging to the Windows event log. Main parses the arguments into the shared option
 * dictionary, sets debug mode from it, then takes the remove branch or the update branch and
 * returns an exit code. Remove wins when both switches are given. The exit code starts at -1,
 * becomes 0 when a branch finishes, and gets an offset added by exception type on failure.
 */
using Torritix.CommandUpdate.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;

namespace Torritix.CommandUpdate.TaskSetup
{
  static class Program
  {
    #region Module Constant Declaration

    private const string OPTION_REMOVETASK = "Remove";

    private const string REGEX_REMOVETASK = @"^(?:/|-){1}r$";

    private const string OPTION_UPDATETASK = "Update";

    private const string REGEX_UPDATETASK = @"^(?:/|-){1}u$";

    private const string OPTION_DEBUG = "Debug";

    private const string REGEX_DEBUG = @"^(?:/|-){1}d$";

    private enum LogMessageType { Normal = 0, Debug, Error };

    #endregion Module Constant Declaration

    #region Module variable Declaration

    private static Dictionary<string, string> __cmdLineOptions = new Dictionary<string, string>();

    private static bool __debugMode = false;

    /// <summary>
    /// Stays -1 when neither /r nor /u is given, so a run with no recognised switch returns -1.
    /// </summary>
    private static int __exitCode = -1;

    #endregion Module variable Declaration

    #region Module Method Declaration

    [STAThread]
    static int Main(string[] args)
    {
      AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);

      string processName = "TaskSetup";
      using (Process process = Process.GetCurrentProcess())
      {
        processName = process.ProcessName;
      }

      try
      {
        TryWriteLogText(string.Format("{0}: Parsing command line arguments", processName), LogMessageType.Debug, EventLogEntryType.Information);

        // parse command line arguments
        ParseCommandLine(args);

        // Must follow ParseCommandLine, since TryWriteLogText reads this flag to decide whether
        // Debug-level messages are written.
        __debugMode = __cmdLineOptions.ContainsKey(OPTION_DEBUG);

        TryWriteLogText(string.Format("{0} Start", processName), LogMessageType.Normal, EventLogEntryType.Information);

        //Delete Scheduled Task
        if (__cmdLineOptions.ContainsKey(OPTION_REMOVETASK))
        {
          TryWriteLogText(string.Format("{0}: Remove scheduled task", processName), LogMessageType.Normal, EventLogEntryType.Information);

          // Cleanup order matters: the schedule is cleared first, then the sandbox directory, and
          // the app data directory is deleted last.
          Commands commands = new Commands();
          commands.ClearSchedule();

          TryWriteLogText(string.Format("{0}: Cleaning up temp directory", processName), LogMessageType.Debug, EventLogEntryType.Information);
          commands.CleanupSandboxDirectory();

          if (Directory.Exists(InternalSettings.Default.AppDataDirectory))
          {
            try
            {
              //This should be the last thing we do before exiting post removing the scheduled task
              TryWriteLogText(string.Format("{0}: Deleting temp directory", processName), LogMessageType.Debug, EventLogEntryType.Information);
              Directory.Delete(InternalSettings.Default.AppDataDirectory, true);
            }
            catch (Exception ex)
            {
              // A failed delete is only logged, so the remove branch still returns 0.
              TryWriteLogText(string.Format("{0}: Deleting temp directory failed. Exception Details: {1} {2}", processName, ex.Message, ex.StackTrace), LogMessageType.Error, EventLogEntryType.Information);
            }
          }

          __exitCode = 0;
        }
        else if (__cmdLineOptions.ContainsKey(OPTION_UPDATETASK))
        {
          TryWriteLogText(string.Format("{0}: Update scheduled task", processName), LogMessageType.Normal, EventLogEntryType.Information);

          Commands commands = new Commands();
          commands.GetCurrentSchedule();
          __exitCode = 0;
        }

        TryWriteLogText(string.Format("Exit Code: {0}{1} {2} Complete", __exitCode, Environment.NewLine, processName), LogMessageType.Normal, EventLogEntryType.Information);
      }
      catch (SecurityException se)
      {
        __exitCode += 400;
        TryWriteLogText(string.Format("{0}: A security exception has occurred {1} {2} {3}", processName, Environment.NewLine, __exitCode, se.Message), LogMessageType.Error, EventLogEntryType.Error);
      }
      catch (UnauthorizedAccessException uae)
      {
        __exitCode += 300;
        TryWriteLogText(string.Format("{0}: An unauthorized access exception has occurred {1} {2} {3}", processName, Environment.NewLine, __exitCode, uae.Message), LogMessageType.Error, EventLogEntryType.Error);
      }
      catch (NullReferenceException nre)
      {
        __exitCode += 200;
        TryWriteLogText(string.Format("{0}: A null reference exception has occurred {1} {2} {3}", processName, Environment.NewLine, __exitCode, nre.Message), LogMessageType.Error, EventLogEntryType.Error);
      }
      catch (Exception ex)
      {
        __exitCode += 100;
        TryWriteLogText(string.Format("{0}: An exception has occurred {1} {2} {3}", processName, Environment.NewLine, __exitCode, ex.Message), LogMessageType.Error, EventLogEntryType.Error);
      }

      return __exitCode;
    }

    /// <summary>
    /// Debug messages are dropped unless debug mode is on. Normal and Error messages are always
    /// attempted under the "MsiInstaller" event source.
    /// </summary>
    private static void TryWriteLogText(string message, LogMessageType logLevel = LogMessageType.Debug, EventLogEntryType type = EventLogEntryType.Information)
    {
      if ((logLevel == LogMessageType.Debug) && (!__debugMode))
      {
        return;
      }

      // Event log failures are swallowed so that logging can never change the exit code or stop
      // the run.
      try
      {
        EventLog.WriteEntry("MsiInstaller", message, type);
      }
      catch
      {
      }
    }

    private static void ParseCommandLine(string[] args)
    {
      for (int index = 0; index < args.Length; index++)
      {
        string argText = args[index];

        string argValue = "";
        // On the last argument index + 1 is past the end, and the caught exception leaves argValue
        // empty.
        try
        {
          argValue = args[index + 1];
        }
        catch (Exception)
        {
        }

        // Unmatched arguments are ignored. Each switch may appear only once, because Add throws on
        // a key that is already present.
        if (MatchOption(argText, REGEX_REMOVETASK))
        {
          __cmdLineOptions.Add(OPTION_REMOVETASK, string.Empty);
        }
        else if (MatchOption(argText, REGEX_UPDATETASK))
        {
          __cmdLineOptions.Add(OPTION_UPDATETASK, string.Empty);
        }
        else if (MatchOption(argText, REGEX_DEBUG))
        {
          InternalSettings.Default.DebugMode = DebugModes.KeepTempFiles; //Debug Mode will automatically keep files
          __cmdLineOptions.Add(OPTION_DEBUG, string.Empty);
        }
      }
    }

    private static bool MatchOption(string argText, string regexOption)
    {
      // Each pattern needs the whole argument to be a slash or dash plus one letter, ignoring
      // case. For example "/R" and "-r" match, but "/rx" and "r" do not.
      return Regex.IsMatch(argText, regexOption, RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    #endregion Module Method Declaration

  } //Program ends
} //TaskSetup Namespace ends
