using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Apply;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Query;

namespace Torritix.CommandUpdate.CLI
{
    /// <summary>
    /// Encapsulates the processes associated with the advanced driver installation.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    internal class DriverInstallationConsole : IConsoleProcess
    {
        #region Constancts
        private const string MSG_APP_ERROR = "Error: Advance driver restore aborted. ";
        #endregion

        #region Global variables

        /// <summary>
        /// Captured once when the instance is created, not at reboot time; this is the value later
        /// written to RequiredRebootPending when any driver reports NeedReboot.
        /// </summary>
        private DateTime _lastSystemReboot = DateTime.Now.ToUniversalTime();

        private int _numProgress = 0;
        private int _numSuccessful = 0;
        private int _numFailed = 0;
        /// <summary>
        /// Set only by ExtractCab_Complete to a non-empty list; the install progress message reads
        /// its Count, so state-change callbacks must not arrive before extraction succeeds.
        /// </summary>
        private List<ReleaseDriverInfo> _driversToInstall = null;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverInstallationConsole" /> class.
        /// </summary>
        public DriverInstallationConsole()
        {
            IsRunning = false;
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
        public bool IsRunning { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Runs this instance.
        /// </summary>
        public void Run()
        {
            // Must be set before LiveUpdate starts, because a synchronous failure inside the chain
            // can clear it, and setting it afterwards would leave the wait loop spinning forever.
            IsRunning = true;

            try
            {
                // Starts a chain of callbacks: component update, scan, locate library, download,
                // verify, extract, install. Each failure or terminal handler clears IsRunning,
                // which is the only way out of the loop below.
                LiveUpdate();

                // wait for driver installation to complete
                while (IsRunning)
                {
                    // Polls because the API reports through callbacks; every terminal path in the
                    // chain must set IsRunning to false or Run never returns.
                    System.Threading.Thread.Sleep(1280);
                }
            }
            catch (Exception exc)
            {
                // Exception.Data.Add throws if the key already exists, so an exception already
                // tagged by a handler would escape this catch.
                exc.Data.Add("Error", "CLI-DIC1");
                Program.Log.WriteToLog(exc);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }
        #endregion

        #region Local Methods
        /// <summary>
        /// Live updates application and the installed system update (BIOS) modules.
        /// It is similar to the client behavior that is performed during startup to checks for available BIOS client updates.
        /// </summary>
        private void LiveUpdate()
        {
            Program.DisplayMessage("Checking for component updates...");

            try
            {
                // Both callbacks end in a state that either continues the chain (Scan) or stops
                // it; the catch covers a synchronous throw from the call itself.
                Program.ApiCommand.UpdateInventoryCollector(LiveUpdate_Complete, LiveUpdate_Failed);
            }
            catch (Exception exc)
            {
                LiveUpdate_Failed(exc);
            }
        }
        /// <summary>
        /// Handles the Failed event of the LiveUpdate step.
        /// </summary>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        private void LiveUpdate_Failed(Exception ex)
        {
            // Each stage tags its exceptions with a distinct code so the log shows which step
            // aborted.
            ex.Data.Add("Error", "CLI-DIC2");
            Program.Log.WriteToLog(ex);
            Program.DisplayMessage(MSG_APP_ERROR);
            Program.ReturnCode = ReturnCodes.FatalError;
            IsRunning = false;
        }
        /// <summary>
        /// Event handler for LiveUpdate complete.
        /// </summary>
        /// <param name="result">The result.</param>
        private void LiveUpdate_Complete(InternalUpdateResults result)
        {
            Dictionary<string, string> logData = new Dictionary<string, string>();
            logData.Add("Name", result.InternalUpdateType.ToString());

            // Three outcomes: an update was applied, an update was found but not applied, or none
            // was found. Only the first and last log a version.
            if (result.IsUpdateAvailable && result.IsUpdateCompleted)
            {
                logData.Add("Version", result.UpdateVersion);
                Program.DisplayMessage(string.Format("{0} application component(s) updated. ", 1), logData);
            }
            else if (result.IsUpdateAvailable && result.IsUpdateCompleted == false)
            {
                // An update that is available but not completed is still reported as zero and does
                // not stop the run; the scan continues.
                Program.DisplayMessage(string.Format("{0} application component(s) updated. ", 0));
            }
            else
            {
                logData.Add("Version", result.LocalVersion);
                Program.DisplayMessage("No application component updates found. ", logData);
            }

            //start driver installation
            Scan();
        }
        /// <summary>
        /// Scans the system.
        /// </summary>
        private void Scan()
        {
            Program.DisplayMessage("Scanning system devices...");

            try
            {
                Program.ApiCommand.ScanSystem(Scan_Complete, Scan_Failed);
            }
            catch (Exception exc)
            {
                Scan_Failed(exc);
            }
        }
        /// <summary>
        /// Handles the Failed event of the Scan control.
        /// </summary>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        /// <remarks>Logging is done internal to this routein and is not returned to the caller.</remarks>
        private void Scan_Failed(Exception ex)
        {
            ex.Data.Add("Error", "CLI-DIC3");
            Program.Log.WriteToLog(ex);
            Program.DisplayMessage(MSG_APP_ERROR);
            Program.ReturnCode = ReturnCodes.FatalError;
            IsRunning = false;
        }
        /// <summary>
        /// Handles the Complete event of the Scan control.
        /// </summary>
        /// <param name="result">The <see cref="Torritix.CommandUpdate.Scan.ScanResults"/> instance containing the event data.</param>
        /// <remarks>Logging is done internal to this routein and is not returned to the caller.</remarks>
        private void Scan_Complete(Scan.ScanResults result)
        {
            Scan.ScanExitStates state = result.ExitState;

            // check for successful scan
            if (result.Exited && state == Torritix.CommandUpdate.Scan.ScanExitStates.ScanComplete)
            {
                Program.Log.WriteToLog("System scan complete");

                //if no location setting is found in settings file or the advance settings is set to $DEFAULT$
                //then retrieve the driver cab name from master cab file and download from public site
                if (string.IsNullOrEmpty(UserSettings.Default.DriverCabPath) || UserSettings.Default.DriverCabPath.ToUpper() == InternalSettings.Default.TorritixSymbol)
                {
                    RetrieveSystemDriverCab();
                }
                else
                {
                    // A configured path bypasses model detection, so the library is not checked
                    // against the system model before download; only VerifyDriverLibrary checks it
                    // afterwards.
                    DownloadCab(UserSettings.Default.DriverCabPath);
                }
            }
            // scan result was unexpected
            else
            {
                Program.Log.WriteToLog("Unable to get system information");
                Program.DisplayMessage("Error: Advance driver restore aborted. Unable to get system information. ");
                Program.ReturnCode = ReturnCodes.FatalError;
                IsRunning = false;
            }
        }

        /// <summary>
        /// Retrieves the system driver cab.
        /// </summary>
        private void RetrieveSystemDriverCab()
        {
            try
            {
                Program.ApiCommand.DetermineSystemDriverLibrary(RetrieveSystemDriverCab_Complete, RetrieveSystemDriverCab_Failed);
            }
            catch (Exception exc)
            {
                RetrieveSystemDriverCab_Failed(exc);
            }
        }
        /// <summary>
        /// Handles the Failed event of the RetrieveSystemDriverCab control.
        /// </summary>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        /// <remarks>Logging is done internal to this routein and is not returned to the caller.</remarks>
        private void RetrieveSystemDriverCab_Failed(Exception ex)
        {
            ex.Data.Add("Error", "CLI-DIC4");
            Program.Log.WriteToLog(ex);
            Program.DisplayMessage("Error: Advance driver restore aborted.  (Retrieve system driver library failed)");
            Program.ReturnCode = ReturnCodes.FatalError;
            IsRunning = false;
        }

        /// <summary>
        /// Event handler for RetrieveSystemDriverLibrary complete.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="systemCab">The system driver cab.</param>
        private void RetrieveSystemDriverCab_Complete(DetermineSystemDriverLibraryResult result, DriverPackage systemCab)
        {
            switch (result)
            {
                case DetermineSystemDriverLibraryResult.Success:
                    DownloadCab(systemCab);
                    break;

                // Unknown and unsupported operating systems share a message; none of these
                // terminal cases change ReturnCode.
                case DetermineSystemDriverLibraryResult.OsNotFound:
                    Program.DisplayMessage("This feature is not currently available for your system model and/or operating system version. ");
                    IsRunning = false;
                    break;

                case DetermineSystemDriverLibraryResult.ModelNotSupported:
                    Program.DisplayMessage("This application does not currently support your system model. ");
                    IsRunning = false;
                    break;

                default:
                    //shows error message if unable to find the driver cab from the master catalog
                    Program.DisplayMessage("Error: Advance driver restore aborted. Unable to locate a driver library for the system. ");
                    IsRunning = false;
                    break;
            }
        }
        /// <summary>
        /// Downloads the cab.
        /// </summary>
        /// <param name="driverCab">The driver cab.</param>
        private void DownloadCab(DriverPackage driverCab)
        {
            try
            {
                // The download request is issued before the display and log lines. If those lines
                // throw, the catch reports a failure while the download may still be running, and
                // IsRunning clears early.
                Program.ApiCommand.DownloadDriverLibrary(driverCab, DownloadCab_Complete, DownloadCab_Progress, DownloadCab_Failed, false);

                // Assumes at least one brand, each with at least one model; an empty list throws
                // into DownloadCab_Failed.
                Program.DisplayMessage(string.Format("Downloading driver library for {0}-{1} ({2}) ...",
                driverCab.SupportedSystems.Brands[0].BrandDisplayName, 
                driverCab.SupportedSystems.Brands[0].Models[0].ModelDisplayName, 
                driverCab.DriverCabFileName));

                Program.Log.WriteToLog(new LogEntry()
                {
                    Level = LogLevel.Information,
                    Message = string.Format("CLI: Downloading driver library for {0} {1} ({2}) ...",
                    driverCab.SupportedSystems.Brands[0].BrandDisplayName, 
                    driverCab.SupportedSystems.Brands[0].Models[0].ModelDisplayName, 
                    driverCab.DriverCabFileName)
                });
            }
            catch (Exception exc)
            {
                DownloadCab_Failed(exc);
            }
        }
        /// <summary>
        /// Downloads the cab.
        /// </summary>
        /// <param name="path">The source.</param>
        private void DownloadCab(string path)
        {
            try
            {
                // Stays empty when the path is not a local file, for example a network location
                // that does not resolve here, so the message then shows no name.
                string cabName = string.Empty;
                if (File.Exists(path))
                {
                    FileInfo fi = new FileInfo(path);
                    cabName = fi.Name;
                }

                Program.ApiCommand.DownloadDriverLibrary(path, DownloadCab_Complete, DownloadCab_Progress, DownloadCab_Failed);
                Program.DisplayMessage(string.Format("Downloading driver library {0} ...", cabName));

                Program.Log.WriteToLog(new LogEntry()
                {
                    Level = LogLevel.Information,
                    Message = string.Format("CLI: Downloading driver library for {0} ...", cabName)
                });
            }
            catch (Exception exc)
            {
                DownloadCab_Failed(exc);
            }
        }
        /// <summary>
        /// Handles the Failed event of the DownloadCab control.
        /// </summary>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        private void DownloadCab_Failed(Exception ex)
        {
            ex.Data.Add("Error", "CLI-DIC5");
            Program.Log.WriteToLog(ex);
            Program.DisplayMessage("Error: Advance driver restore aborted.  (Driver library download failed)");
            Program.ReturnCode = ReturnCodes.FatalError;
            IsRunning = false;
        }
        /// <summary>
        /// Handles the Progress event of the DownloadCab control.
        /// </summary>
        /// <param name="progress">The progress.</param>
        private void DownloadCab_Progress(DownloadProgress progress)
        {
            // The display flags are chosen so this line can be redrawn in place;
            // DownloadCab_Complete clears it before printing.
            Program.DisplayMessage(string.Format("Download Status: {0} of {1} transferred...  ",
                Program.FormatBytes(progress.DownloadedBytes), Program.FormatBytes(progress.TotalBytes)), true, false);
        }
        /// <summary>
        /// Handles the Completed event of the DownloadCab control.
        /// </summary>
        /// <param name="status">The <see cref="DownloadStatus"/> instance containing the event data.</param>
        /// <param name="path">The path of the downloaded driver library.</param>
        private void DownloadCab_Complete(DownloadStatus status, string path)
        {
            // Any status other than Completed, including partial or cancelled downloads, is
            // treated as a failure.
            if (status.Status != DownloadStatusValue.SUCCESS)
            {
                DownloadCab_Failed(new ApplicationException("Driver library download failed"));
                return;
            }

            Program.ClearConsoleLine();
            Program.DisplayMessage(string.Format("Download driver library complete..."), true, true);

            // The path comes from the download callback, not from the request, so later steps use
            // the downloaded copy.
            VerifyDriverLibrary(path);
        }

        /// <summary>
        /// Verifies the driver library.
        /// </summary>
        private void VerifyDriverLibrary(string path)
        {
            try
            {
                Program.DisplayMessage("Verifying driver library...");

                Program.ApiCommand.VerifyDriverLibrary(path, VerifyDriverLibrary_Complete, VerifyDriverLibrary_Failed);

            }
            catch (Exception exc)
            {
                VerifyDriverLibrary_Failed(exc);
            }
        }

        /// <summary>
        /// Handles the Failed event of the VerifyDriverLibrary control.
        /// </summary>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        private void VerifyDriverLibrary_Failed(Exception ex)
        {
            ex.Data.Add("Error", "CLI-DIC6");
            Program.Log.WriteToLog(ex);
            // ex.Message is appended here because this handler also receives the synthetic
            // exception from the default case below.
            Program.DisplayMessage(MSG_APP_ERROR + ex.Message);
            Program.ReturnCode = ReturnCodes.FatalError;
            IsRunning = false;
        }

        /// <summary>
        /// Handles the result of the driver library verification.
        /// </summary>
        /// <param name="result">The verification result.</param>
        /// <param name="path">The path of the driver library.</param>
        private void VerifyDriverLibrary_Complete(VerifyDriverLibraryResult result, string path)
        {
            Program.ClearConsoleLine();

            switch (result)
            {
                case VerifyDriverLibraryResult.ValidForSystem:

                    Program.DisplayMessage(string.Format("Driver library validation completed..."), true, true);

                    ExtractCab(path);
                    break;

                case VerifyDriverLibraryResult.ModelMismatch:
                    Program.DisplayMessage("Verification of the driver library for this particular system model failed. For resolution, please contact your system administrator. ");
                    IsRunning = false;
                    break;
                case VerifyDriverLibraryResult.OsMismatch:
                    Program.DisplayMessage("Verification of the driver library for this particular operating system failed. For resolution, please contact your system administrator. ");
                    IsRunning = false;
                    break;
                case VerifyDriverLibraryResult.NoDriverDataFound:
                    Program.DisplayMessage("The contents of the drivers in the driver library cannot be located. For resolution, please contact your system administrator. ");
                    IsRunning = false;
                    break;

                default:
                    // Verification results not listed above count as fatal. The other verification
                    // failures stop the run without setting ReturnCode.
                    VerifyDriverLibrary_Failed(new ArgumentException("Unable to verify driver library. "));
                    break;
            }
        }

        /// <summary>
        /// Extracts the cab.
        /// </summary>
        private void ExtractCab(string cabFilePath)
        {
            try
            {
                Program.DisplayMessage("Extracting driver library...");
                Program.ApiCommand.DriverLibraryExtract(cabFilePath, ExtractCab_Complete, ExtractCab_Failed);

                Program.Log.WriteToLog(new LogEntry()
                {
                    Level = LogLevel.Information,
                    Message = "CLI: Extracting driver library ..."
                });
            }
            catch (Exception exc)
            {
                ExtractCab_Failed(exc);
            }
        }
        /// <summary>
        /// Handles the Completed event of the ExtractCab control.
        /// </summary>
        /// <param name="drivers">The extracted drivers.</param>
        /// <param name="libCreateDate">The creation date of the driver library.</param>
        /// <remarks>Logging is done internal to this routein and is not returned to the caller.</remarks>
        private void ExtractCab_Complete(List<ReleaseDriverInfo> drivers, DateTime libCreateDate)
        {
            // A null or empty driver list is routed to the failure path, so _driversToInstall is
            // never set to an empty list.
            if (drivers != null && drivers.Count > 0)
            {
                _driversToInstall = drivers;

                Program.ClearConsoleLine();
                Program.DisplayMessage("Driver library extraction completed...");

                InfDriversInstall();
            }
            else
            {
                ExtractCab_Failed(new Exception("No drivers found in the driver library"));
            }
        }
        /// <summary>
        /// Handles the Failed event of the ExtractCab control.
        /// </summary>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        /// <remarks>Logging is done internal to this routein and is not returned to the caller.</remarks>
        private void ExtractCab_Failed(Exception ex)
        {
            ex.Data.Add("Error", "CLI-DIC7");
            Program.Log.WriteToLog(ex);
            Program.DisplayMessage("Error: Advance driver restore aborted.  (Driver library extraction failed)");
            Program.ReturnCode = ReturnCodes.FatalError;
            IsRunning = false;
        }
        /// <summary>
        /// Installs the cab drivers.
        /// </summary>
        private void InfDriversInstall()
        {
            // "$DEFAULT$" is a marker meaning no name was chosen. It is replaced in memory only,
            // since this change is not saved.
            if (UserSettings.Default.SystemRestorePointName.ToUpper() == "$DEFAULT$")
            {
                UserSettings.Default.SystemRestorePointName = "Client Command Updates";
            }

            try
            {
                Program.DisplayMessage("Preparing for installation...");

                // The counters are reset after the call. If the API raises state changes
                // synchronously before returning, those counts are lost. _numProgress starts at 1
                // so the first driver shows as "1 of N".
                Program.ApiCommand.InstallInfDrivers(InfDriversInstall_Completed, InfDriversInstall_Failed, InfDriversInstall_Progress, InfDriversInstall_DriverCompleted, InfDriversInstall_DriverStateChange);
                _numProgress = 1;
                _numSuccessful = 0;
                _numFailed = 0;
            }
            catch (Exception exc)
            {
                InfDriversInstall_Failed(exc);
            }
        }
        /// <summary>
        /// Handles the Progress event of the InfDriversInstall control.
        /// </summary>
        /// <param name="progress">The <see cref="InfDriversInstallProgress"/> instance containing the event data.</param>
        private void InfDriversInstall_Progress(InfDriversInstallProgress progress)
        {
            switch (progress)
            {
                case InfDriversInstallProgress.RestorePoint:
                    Program.DisplayMessage("Creating system restore point...");
                    break;
                case InfDriversInstallProgress.Installation:
                    Program.DisplayMessage("Installing drivers...");
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Handles the Failed event of the InfDriversInstall control.
        /// </summary>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        private void InfDriversInstall_Failed(Exception ex)
        {
            ex.Data.Add("Error", "CLI-DIC9");
            Program.Log.WriteToLog(ex);
            Program.DisplayMessage("Error: Advance driver restore aborted.  (Driver installation failed)");
            Program.ReturnCode = ReturnCodes.FatalError;
            IsRunning = false;
        }
        /// <summary>
        /// Handles the DriverCompleted event of the InfDriversInstall control.
        /// </summary>
        /// <param name="drv">Instance containing the event data.</param>
        private void InfDriversInstall_DriverCompleted(InfDriver drv)
        {
            // Advances the "x of N" position for the next Installing message, independent of
            // success or failure.
            _numProgress++;
        }
        /// <summary>
        /// Handles the DriverStateChange event of the InfDriversInstall control.
        /// </summary>
        /// <param name="driver">Instance containing the event data.</param>
        private void InfDriversInstall_DriverStateChange(InfDriver driver)
        {
            // A separate Logger is used here rather than Program.Log.
            Logger logger = new Logger();
            logger.WriteToLog(new LogEntry { Level = LogLevel.Information, Message = string.Format("Install Driver: {0} ({1})", driver.ReleaseID, driver.ReleaseType) });

            // display current install information
            if (driver.State == DriverUpdateState.Installing)
            {
                string curStatus = string.Format("Installing driver {0}: {1} ({2} of {3}...) ", driver.Name, driver.ReleaseID, _numProgress, _driversToInstall.Count);
                Program.DisplayMessage(curStatus, true, true);
            }
                // driver installation successfully completed
            else if (driver.State == DriverUpdateState.Success || driver.State == DriverUpdateState.NeedReboot)
            {
                string status = "No";
                if (driver.State == DriverUpdateState.NeedReboot)
                {
                    Program.ReturnCode = ReturnCodes.RebootRequired;
                    UserSettings.Default.RequiredRebootPending = _lastSystemReboot.ToString();
                    status = "Yes";
                }

                Dictionary<string, string> logData = Program.ApiCommand.GetLogDataForDpinstInstall(driver);

                string message = string.Format("Install Driver: {0} ({1})", driver.ReleaseID, driver.ReleaseType);
                logger.WriteToLog(new LogEntry() { Level = LogLevel.Information, Message = message, Data = logData });

                // write success message
                Program.DisplayMessage(string.Format("Install Success - Requires Reboot? {0}   ", status));
                _numSuccessful++;

            }
                // write failure result for this driver installed
            else if (driver.State == DriverUpdateState.Failed || driver.State == DriverUpdateState.PreCheck)
            {
                Program.DisplayMessage(string.Format("Install Failed - Return Code {0}   ", driver.Results.ExitCode));

                Dictionary<string, string> logData = Program.ApiCommand.GetLogDataForDpinstInstall(driver);
                string message = string.Format("Install Update: {0} ({1})", driver.ReleaseID, driver.ReleaseType);
                logger.WriteToLog(new LogEntry() { Level = LogLevel.Information, Message = message, Data = logData });
                _numFailed++;
            }

            Dictionary<string, string> installLogData = Program.ApiCommand.GetLogDataForInstallerLog(driver);
            if (installLogData != null)
            {
                string message = string.Format("Install Log Information: {0} ({1})", driver.ReleaseID, driver.ReleaseType);
                logger.WriteToLog(new LogEntry() { Level = LogLevel.Information, Message = message, Data = installLogData });
            }

        }
        /// <summary>
        /// Handles the Completed event of the InfDriversInstall control.
        /// </summary>
        /// <param name="drivers">The <see cref="List&lt;InfDriver&gt;"/> instance containing the event data.</param>
        private void InfDriversInstall_Completed(List<InfDriver> drivers)
        {
            // append total values to message
            string exitMessage = string.Format("Drivers: {0} of {1} successful", _numSuccessful, drivers.Count);
            // RebootRequired holds only if no later error overwrote ReturnCode.
            if (Program.ReturnCode == ReturnCodes.RebootRequired)
            {
                exitMessage += " (Reboot Required)";
            }

            Program.DisplayMessage(exitMessage, null, "Installation Complete");

            // Advanced restore is switched off after one success, even if some drivers failed, so
            // it does not rerun automatically.
            if (_numSuccessful > 0)
            {
                UserSettings.Default.IsAdvancedDriverRestoreEnabled = false;
                UserSettings.Default.Save("IsAdvancedDriverRestoreEnabled");
            }

            IsRunning = false;
        }


        #endregion
    }
}
