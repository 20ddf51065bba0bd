using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Torritix.CommandUpdate.Core;
using System.Collections.Generic;
using Torritix.CommandUpdate.Logging;


namespace Torritix.CommandUpdate.CLI
{
  
    /// <summary>
    /// Encapsulates the logic for retrieving hidden updates information and displaying results in a matrix table.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class HiddenReportConsole : IConsoleProcess
    {
        #region Constants
        private const string MSG_APP_ERROR = "Error: Check for hidden updates ended. ";
        #endregion

        #region Inherited interface methods
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Parsed once at construction; entries are separated by commas or spaces, and empty
        /// entries are dropped.
        /// </summary>
        private string[] hiddenList;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HiddenReportConsole" /> class.
        /// </summary>
        public HiddenReportConsole()
        {
            hiddenList = UserSettings.Default.HiddenUpdatesList.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Runs this instance.
        /// </summary>
        public void Run()
        {
            IsRunning = true;

            try
            {
                CheckHiddenUpdates();

                // wait for hidden update installation to complete
                while (IsRunning)
                {
                    System.Threading.Thread.Sleep(1280);
                }
            }
            catch (Exception exc)
            {
                exc.Data.Add("Error", "CLI-HRC1");
                Program.Log.WriteToLog(exc);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }
        #endregion

        #region Local Methods

        /// <summary>
        /// Checks whether any updates are hidden and, if so, retrieves the hidden updates information.
        /// </summary>
        private void CheckHiddenUpdates()
        {
            Program.DisplayMessage("Processing hidden updates information...", true, true);

            try
            {
                // With no hidden IDs, the API call is skipped and the wait loop exits at once.
                if (hiddenList.Count() <= 0)
                {
                    Program.DisplayMessage("No hidden updates were found.", true, true);
                    IsRunning = false;
                    return;
                }

                // get hidden updates result and fall into the hidden update event
                Program.ApiCommand.RetrieveHiddenUpdatesData(HiddenReportRetrieve_Complete, HiddenReportRetrieve_Failed);
            }
            catch (Exception exc)
            {
                HiddenReportRetrieve_Failed(exc);
            }
        }

        /// <summary>
        /// Handles the Failed event of the HiddenReport control.
        /// </summary>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        /// <remarks>Logging is done internal to this routein and is not returned to the caller.</remarks>
        private void HiddenReportRetrieve_Failed(Exception ex)
        {
            ex.Data.Add("Error", "CLI-HRC2");
            Program.Log.WriteToLog(ex);
            Program.DisplayMessage("Error: Check for hidden updates ended.  (Retrieving hidden updates failed)", true, true);
            Program.ReturnCode = ReturnCodes.FatalError;
            IsRunning = false;
        }

        /// <summary>
        /// Event handler for HiddenReport complete.
        /// Prints the name, criticality and date of each hidden update.
        /// </summary>
        /// <param name="results">The result.</param>
        private void HiddenReportRetrieve_Complete(List<LogEntry> results)
        {
            if (results.Count > 0)
            {
                Program.DisplayMessage(string.Format("{0} hidden update(s) were found.", results.Count), true, true);
                int count = 0;
                results.ForEach(logObject =>
                {
                    count++;
                    // Each entry must contain Name, Criticality and Date keys in Data, or the
                    // indexer throws inside the callback and IsRunning is never cleared.
                    Program.DisplayMessage(string.Format(count + ")  Name: {0}", logObject.Data["Name"]), true, true);
                    Program.DisplayMessage(string.Format("    Criticality: {0}", logObject.Data["Criticality"]), true, true);
                    Program.DisplayMessage(string.Format("    Date: {0}", logObject.Data["Date"]), true, true);

                });

                //  Check if updates are still available in the cached catalog.  If not let the user know.
                if (hiddenList.Count() > count)
                {
                    Program.DisplayMessage("Note: One or more updates have been removed because they are no longer available", true, true);
                }
                
            }
            else
            {
                // Reaching here means hidden IDs exist but none matched, so all of them are
                // reported as removed.
                Program.DisplayMessage("One or more updates have been removed because they are no longer available", true, true);
            }

            IsRunning = false;

        }
        #endregion
    }
}
