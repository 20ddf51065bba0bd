/*
 * Registers and removes one Windows scheduled task by running schtasks.exe from the system folder.
 * To create it, the code fills placeholders in a task XML template from settings and the current
 * user, writes the XML to a temporary file as UTF-16, and runs schtasks /create. To delete it, the
 * code runs schtasks /delete. Neither step checks an exit code: the run counts as failed when the
 * combined standard output and error text contains "ERROR:". Both commands use the same quoted
 * task name.
 */
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Scheduling;
using System;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// A class to help handle scheduled tasks for Chained updates optimization.
    /// </summary>
    public class ChainedUpdateTaskScheduler
    {
        private const string TASK_CMD_ELEMENT = "$TASK_CMD$";
        private const string TASK_ARG_ELEMENT = "$TASK_ARGS$";
        private const string TASK_USERID_ELEMENT = "$USER_ID$";
        private const string TASK_CREATE_COMMAND = "/create /tn {0} /xml \"{1}\"";
        private const string TASK_DELETE_COMMAND = "/delete /tn {0} /f";
        private const string TASK_TEMP_FOLDER_PREFIX = "TaskConfig";
        private const string TASK_FILE_EXTENSION = ".xml";
        private const string TASK_EXE = "schtasks.exe";
        private const string TASK_ERROR_LOOKUP = "ERROR:";
        private const string QUOTE = "\"";
        private const string DOMAIN_USER_SEPARATOR = "\\";
        /// <summary>
        /// The name is wrapped in quotes so that a name containing spaces stays one argument, for
        /// example "My Task" in /tn "My Task".
        /// </summary>
        private string _taskName = string.Format(QUOTE+"{0}"+QUOTE,InternalSettings.Default.ChainedUpdateTaskName);
        private Logger _logger = new Logger();

        /// <summary>
        /// Constructor
        /// </summary>
        public ChainedUpdateTaskScheduler()
        {

        }


        /// <summary>
        /// Creates a scheduled task for AutoApply.
        /// </summary>
        /// <returns>Console output if the task could not be created; otherwise the task XML.</returns>
        public string CreateAutoApplyTask()
        {
            string output = string.Empty;
            try
            {
                string xml = InternalSettings.Default.ChainedUpdateTaskXml;
                // The executable path is quoted so a space in the install folder does not split
                // the command inside the task.
                string cmd = QUOTE + Path.Combine(InternalSettings.Default.AppInstallationPath, InternalSettings.Default.AppExeFile) + QUOTE;

                //Replace the command and arg elements in XML
                xml = xml.Replace(TASK_CMD_ELEMENT, cmd);
                xml = xml.Replace(TASK_ARG_ELEMENT, InternalSettings.Default.ChainedUpdateTaskCmdArg);
                xml = xml.Replace(TASK_USERID_ELEMENT, Environment.UserDomainName + DOMAIN_USER_SEPARATOR + Environment.UserName);

                // Returns the filled XML on success or the schtasks output on failure. Both are
                // strings, so a caller can tell them apart only by their content.
                output = CreateWindowsScheduledTask(xml);
            }
            catch (Exception e)
            {
                _logger.WriteToLog(e);
                // The exception is rethrown with a bare throw after logging, which keeps its
                // original stack trace.
                throw;
            }
            return output;
        }

        private string CreateWindowsScheduledTask(string xml)
        {
            string output = string.Empty;
            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentNullException("xml", @"Cannot be null or empty");
            }
            TemporaryDirectory tempFolder = new TemporaryDirectory();
            // A random file name avoids collisions. The result looks like
            // TaskConfigab12cd34.x1y.xml, since GetRandomFileName already includes a dot.
            string filePath = Path.Combine(tempFolder.Path, TASK_TEMP_FOLDER_PREFIX + Path.GetRandomFileName() + TASK_FILE_EXTENSION);
            File.WriteAllText(filePath, xml, Encoding.Unicode); //Unicode for UTF-16 encoding

            CmdRunner runner = new CmdRunner();
            string args = string.Format(TASK_CREATE_COMMAND, _taskName, filePath);
            // A full System folder path is used, so the run does not depend on which schtasks.exe
            // the PATH would find.
            string exeFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), TASK_EXE);
            runner.Run(exeFullPath, args);
            // Standard output and standard error are joined with a space, so an "ERROR:" marker in
            // either stream is detected.
            output = string.Format("{0} {1}",runner.StandardOut, runner.StandardError);

            //If output has error, the task wasn't created.
            if (output.Contains(TASK_ERROR_LOOKUP)) { return output; }
            
            return xml;
        }

        /// <summary>
        /// Deletes an existing AutoApply scheduled task. Also suppresses any exceptions if called from Uninstaller.
        /// </summary>
        public bool DeleteAutoApplyTask(bool suppressExceptions = false)
        {
            bool exceptionDetected = false;
            try
            {
                // /f deletes without asking for confirmation, so the call never waits for input.
                string args = string.Format(TASK_DELETE_COMMAND, _taskName);
                CmdRunner runner = new CmdRunner();
                string exeFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), TASK_EXE);
                runner.Run(exeFullPath, args);
                string output = string.Format("{0} {1}", runner.StandardOut, runner.StandardError);

                //If output has error, the task wasn't deleted.
                if (output.Contains(TASK_ERROR_LOOKUP)) { exceptionDetected = true; }
            }
            catch (Exception e)
            {
                // With suppressExceptions the failure is only logged at Debug level and reported
                // through a false return value, so an uninstall can continue.
                if (suppressExceptions)
                {
                    _logger.WriteToLog(e.Message, LogLevel.Debug);
                    exceptionDetected = true;
                }
                else
                {
                    _logger.WriteToLog(e);
                    throw;
                }

            }
            // Returns true only when there was no "ERROR:" output and no suppressed exception. An
            // "ERROR:" result returns false even when exceptions are not suppressed.
            return !exceptionDetected;
        }
    }
}
