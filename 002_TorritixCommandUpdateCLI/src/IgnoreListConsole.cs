/*
 * Keeps a list of component IDs as value names under the registry key at
 * InternalSettings.RegistryIgnoreListPath, each holding the component's catalog description as its
 * data. Run adds the ID given to the constructor by calling AddToIgnoreList synchronously, and the
 * static methods add one entry, delete the whole key, export the list to a file, or remove one
 * entry. Each method sets Program.ReturnCode to Normal only when it reaches its end. Exceptions
 * set FatalError, while the early validation returns leave the return code as it was.
 */
using System;
using System.IO;
using System.Linq;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.CLI
{
    /// <summary>
    /// This class handles the ignore list processing.
    /// </summary>
    public class IgnoreListConsole : IConsoleProcess
    {
        /// <summary>
        /// Run sets this to true and then to false around a synchronous call, so it is already
        /// false again once Run returns.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Stored as given and not checked here; AddToIgnoreList rejects a null or blank value when
        /// Run passes it on.
        /// </summary>
        private string _componentID = string.Empty;



        public IgnoreListConsole(string componentID)
        {
            IsRunning = false;

            _componentID = componentID;

        }

        #region IConsoleProcess Members

        public void Run()
        {
            IsRunning = true;

            AddToIgnoreList(_componentID);

            IsRunning = false;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// The steps run in a fixed order: validate the ID, reject a duplicate, load the catalog if
        /// needed, look up the description, then write the registry value. The write happens only
        /// when the catalog gives a non-blank description.
        /// </summary>
        internal static void AddToIgnoreList(string componentID)
        {
            try
            {
                // A null, empty or whitespace ID returns at once without touching the registry,
                // and the return code is left unchanged.
                if (string.IsNullOrWhiteSpace(componentID))
                {
                    Program.DisplayMessage(string.Format("Invalid componentID: {0}", componentID), false, true);
                    return;
                }

                //  check if the componentID already exists in the ignore list
                SystemRegistry reg = new SystemRegistry();
                // The null default stands for a missing value, so any non-null result means the ID
                // is already listed and the existing entry is kept.
                Object valueData = reg.GetRegValue(InternalSettings.RegistryIgnoreListPath, componentID, null);
                if (valueData != null)
                {
                    Program.DisplayMessage(string.Format("Component {0} is already in the ignore list.", componentID, valueData.ToString()));
                    return;
                }

                //  Load catalog to allow us to query the description of the componentID
                if (!Program.ApiCommand.IsCatalogLoaded)
                {
                    Program.ApiCommand.CatalogLoad();
                    // IsCatalogLoaded is read again after CatalogLoad because this is how a failed
                    // load is detected here; that failure is the only early return that sets
                    // FatalError.
                    if (!Program.ApiCommand.IsCatalogLoaded)
                    {
                        Program.DisplayMessage("Catalog load failed", false, true);
                        Program.ReturnCode = ReturnCodes.FatalError;
                        return;
                    }
                }
                                               
                //  Lookup the update with corresponding ComponentID
                string rowDesc = Program.ApiCommand.GetDescriptionFromComponentID(componentID);

                //  Check the row data returned for the description name and update the ignore list
                if (!string.IsNullOrWhiteSpace(rowDesc))
                {
                    //  add a new entry to the ignore list
                    reg.AddValueNames_ValueData(InternalSettings.RegistryIgnoreListPath, componentID, rowDesc);
                    Program.DisplayMessage(string.Format("The component with component {0} was added to the ignore list.", componentID), false, true);
                }
                else
                {
                    // A blank description is treated as the ID not being in the catalog, so
                    // nothing is written and the return code is left unchanged.
                    Program.DisplayMessage(string.Format("Unable to find component {0} in the catalog.  The component was not added to the ignore list.", componentID), false, true);
                    return;

                }
            }
            catch (Exception exc)
            {
                // The error code is added to the exception's Data before logging so the log entry
                // can be traced back to this method.
                exc.Data.Add("Error", "CLI-ILCATIL-01");
                Program.Log.WriteToLog(exc);
                Program.ReturnCode = ReturnCodes.FatalError;
                return;
            }

            Program.ReturnCode = ReturnCodes.Normal;
        }

        /// <summary>
        /// Deletes the whole registry key, which removes every entry in one call. On failure it
        /// calls Program.Exit with FatalError instead of only setting the return code.
        /// </summary>
        internal static void DeleteIgnoreList()
        {
            try
            {
                SystemRegistry reg = new SystemRegistry();
                reg.DeleteRegKey(InternalSettings.RegistryIgnoreListPath);

                Program.DisplayMessage("The ignore list was successfully deleted.", true, true);
            }
            catch(Exception exc)
            {
                exc.Data.Add("Error", "CLI-ILCDIL-01");
                Program.Log.WriteToLog(exc);
                Program.DisplayMessage(string.Format("A error occurred when attempting to delete the ignore list", exc.Message), true, true);
                Program.Exit(ReturnCodes.FatalError);
                return;
            }

            Program.ReturnCode = ReturnCodes.Normal;
        }

        /// <summary>
        /// Report on what user has in ignore file. list ID: name
        /// </summary>
        /// <param name="filename"></param>
        internal static void ReportIgnoreList(string filename)
        {
            // For example, "reports\ignore.xml" creates "reports" if it is missing, while a bare
            // "ignore.xml" has an empty directory part, so no directory is created and the path is
            // resolved relative to the current directory.
            if (string.IsNullOrWhiteSpace(filename))
            {
                Program.DisplayMessage("Invalid filename was given", false, true);
                return;
            }

            try
            {
                // Get the current ignore list
                IgnoreList reportList = Program.ApiCommand.GetIgnoredDevices();
                // A null or empty list writes no file and leaves the return code unchanged.
                if(reportList.IgnoreItemList == null || !reportList.IgnoreItemList.Any())
                {
                    Program.DisplayMessage("There were no components in the ignore list.", false, true);
                    return;
                }

                // Create the directory if it doesn't exist
                string directory = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Serialize the object to XML
                reportList.SaveToFile(filename);

                Program.DisplayMessage(string.Format("The ignore list was successfully saved to {0}.", filename), true, true);

            }
            catch (Exception exc)
            {
                exc.Data.Add("Error", "CLI-ILCRIL-01");
                Program.Log.WriteToLog(exc);
                Program.DisplayMessage(string.Format("An error occurred when trying to create the ignore list file.  {0}", exc.Message), true, true);
                Program.ReturnCode = ReturnCodes.FatalError;
                return;
            }

            Program.ReturnCode = ReturnCodes.Normal;
        }

        /// <summary>
        /// Deletes the registry value named by componentID, using a path built with Path.Combine
        /// from the ignore-list key and the ID.
        /// </summary>
        internal static void RemoveFromIgnoreList(string componentID)
        {
            if (string.IsNullOrWhiteSpace(componentID))
            {
                Program.DisplayMessage("The componentID is invalid.  No entries have been removed from the ignore list.", false, true);
                return;
            }

            try
            {

                SystemRegistry regClient = new SystemRegistry();

                //  Check registry first.  If it's there, delete it.
                regClient.DeleteRegValue(System.IO.Path.Combine(InternalSettings.RegistryIgnoreListPath, componentID));

                // This message is shown whenever DeleteRegValue returns without throwing; the
                // method does not check beforehand whether the entry existed.
                Program.DisplayMessage(string.Format("Successfully removed the componentID {0} from the ignore list.", componentID));

            }
            catch(Exception exc)
            {
                exc.Data.Add("Error", "CLI-ILCRFIL-01");
                Program.Log.WriteToLog(exc);
                Program.DisplayMessage(string.Format("An error occurred removing componentID {0} the ignore list. {1}", componentID, exc.Message), true, true);
                Program.ReturnCode = ReturnCodes.FatalError;
                return;
            }

            Program.ReturnCode = ReturnCodes.Normal;
        }
        #endregion
    }
}
