/*
 * Runs an external program with no window and redirected output, waits for it to exit, and keeps
 * its exit code, standard output and standard error for the caller to read afterwards. Each Run
 * rebuilds the output buffers, so the properties describe only the most recent call, and
 * concurrent Run calls on one instance would share and overwrite the same fields. The command line
 * and the captured output go to the debug log, and any failure is logged and rethrown.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;

using Logger = Torritix.CommandUpdate.Logging.Logger;
using LogEntry = Torritix.CommandUpdate.Logging.LogEntry;
using LogLevel = Torritix.CommandUpdate.Logging.LogLevel;

using System.Text;
using System.Threading.Tasks;

namespace Torritix.CommandUpdate.Scheduling
{
    /// <summary>
    /// LinkDemand requires the immediate caller to hold ControlThread permission under code access
    /// security; the check is made when the calling method is JIT-compiled, not on every call.
    /// </summary>
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.ControlThread)]
    public class CmdRunner
    {
        private Logger _logger;
        private StringBuilder _standardOut = new StringBuilder(string.Empty);
        private StringBuilder _standardError = new StringBuilder(string.Empty);

        public CmdRunner()
        {
            _logger = new Logger();
        }

        public void Run(string cmd, string args)
        {
            try
            {
                // New builders on each call keep an earlier run's text out of this one; if Start
                // throws, both output properties read empty, while ExitCode keeps the previous
                // run's value.
                _standardOut = new StringBuilder(string.Empty);
                _standardError = new StringBuilder(string.Empty);

                ProcessStartInfo info;

                using (Process proc = new Process())
                {
                    info = new ProcessStartInfo();
                    info.FileName = cmd;
                    info.Arguments = args;
                    info.CreateNoWindow = true;
                    // Shell execution must be off for stream redirection to be allowed, so the
                    // process is started directly from FileName.
                    info.UseShellExecute = false;
                    info.RedirectStandardOutput = true;
                    info.RedirectStandardError = true;
                    info.Verb = "runas";
                    proc.StartInfo = info;

                    // Logged before Start, so a command that fails to launch still leaves a record
                    // of what was attempted.
                    LogEntry logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Execute Command..." };
                    logEntry.Data.Add("Filename", cmd);
                    logEntry.Data.Add("Args", args);
                    _logger.WriteToLog(logEntry);

                    proc.Start();

                    // Both pipes are read while the process runs, so a full pipe cannot stall it.
                    Task<string> readError = proc.StandardError.ReadToEndAsync();
                    string standardOut = proc.StandardOutput.ReadToEnd();
                    string standardError = readError.Result;

                    // Called after both streams reach end of file; ExitCode may only be read once
                    // the process has exited.
                    proc.WaitForExit();
                    ExitCode = proc.ExitCode;

                    _standardOut.Append(standardOut);
                    _standardError.Append(standardError);

                    logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Command Output" };
                    logEntry.Data.Add("StandardOut", _standardOut.ToString());
                    logEntry.Data.Add("StandardError", _standardError.ToString());

                    _logger.WriteToLog(logEntry);                    
                }
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace for the caller after the failure is
                // logged.
                _logger.WriteToLog(ex);
                throw;
            }
        }

        /// <summary>
        /// The exit code of the last Run.
        /// </summary>
        public int ExitCode { get; private set; }

        /// <summary>
        /// The output of the last Run, where callers look for error text.
        /// </summary>
        public string StandardOut
        {
            get
            {
                return _standardOut.ToString();
            }
        }

        public string StandardError
        {
            get
            {
                return _standardError.ToString();
            }
        }
    }
}
