/*
 * Runs four long operations of the command layer: it checks a driver library cab against the
 * system inventory on a worker thread, installs the cab's INF drivers through an installer object,
 * updates the inventory collector, and starts a thread that reads hidden updates. Each operation
 * has an in-progress flag that makes a second start a logged no-op. Each stores the caller's
 * callbacks in fields that its private handlers read, forward to and then clear. Each cancel
 * clears the complete callback. It then either drops all state at once or keeps it until the
 * completion handler invokes the stored cancel callback. Finished driver installs and collector
 * updates set _isScanSystemRequired.
 */
using Torritix.CommandUpdate.Apply;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Inventory;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Security;
using System.Diagnostics;
using System.Windows.Threading;

namespace Torritix.CommandUpdate.Core
{
    public partial class Commands
    {
        /// <summary>
        /// Gets whether or not to check for updated updated version Inventory Collector.
        /// </summary>
        public bool IsInventoryCollectorUpdateCheckRequired { get { return _isLiveCheckUpdateRequired; } }

        #region Verify Driver Library Package

        /// <summary>
        /// Verifying driver library by cross-checking the driver library cab with the system.
        /// </summary>
        /// <param name="path">Driver library cab file path</param>
        /// <param name="completeCallback">Validation complete callback function</param>
        /// <param name="errorCallback">Validation error callback function</param>
        public void VerifyDriverLibrary(string path, ValidateDriverLibraryComplete completeCallback, FatalError errorCallback)
        {
            // Each method makes its own Logger and writes Enter and Exit debug entries. The path
            // is logged here so a later failure in the log can be tied to the cab it came from.
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logEnt.Data.Add("Path", path);
            logger.WriteToLog(logEnt);

            // A call made while a verification runs is only logged. Its path and callbacks are
            // dropped, and the running worker keeps reporting to the first caller's callbacks.
            if (_isVerifyDriverLibraryInProgress == true)
            {
                logger.WriteToLog("Validate Driver Cab already running.", LogLevel.Debug);
            }
            else
            {
                // The worker thread takes no arguments, so it gets the path and callbacks from
                // these fields. They must be set before Start.
                _dvrcabDownloadPath = path;
                _verifyDriverLibraryCompleteCallback = completeCallback;
                _verifyDriverLibraryErrorCallback = errorCallback;

                logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Setup Callback" };
                logEnt.Data.Add("Complete", (completeCallback != null).ToString());
                logEnt.Data.Add("Error", (errorCallback != null).ToString());
                logger.WriteToLog(logEnt);

                logger.WriteToLog("Starting determine updates thread worker...", LogLevel.Debug);
                // The flag is set before the thread starts. The worker clears it in its finally
                // block, and a second call is ignored while the flag is set.
                _isVerifyDriverLibraryInProgress = true;

                // The thread is kept in a field for two reasons: the worker compares it with
                // Thread.CurrentThread to know whether it still owns the flag and callbacks, and
                // the cancel aborts it.
                _verifyDriverLibraryWorker = new Thread(new ThreadStart(VerifyDriverLibraryWorker));
                _verifyDriverLibraryWorker.Name = "VerifyDriverCabWorker";
                _verifyDriverLibraryWorker.Start();
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Verify the driver library cab against the system inventory.
        /// </summary>
        private void VerifyDriverLibraryWorker()
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(logEnt);

            try
            {
                // The result starts as ValidForSystem and only the analyzer checks below lower it.
                // The first failing check wins, so a cab that fails both the model and OS checks
                // reports ModelMismatch.
                VerifyDriverLibraryResult verifyResult = VerifyDriverLibraryResult.ValidForSystem;

                // Check driver library file path..
                if (String.IsNullOrEmpty(_dvrcabDownloadPath))
                {
                    // Every exception thrown in this try reaches the outer catch. That catch
                    // reports it through the error callback, never through the complete callback.
                    throw new Exception("Driver library file not found");
                }

                // Scan system inventory..
                _scanInventory = GetInventoryData();
                // When the inventory fails to load, the class is marked as needing a fresh system
                // scan before the error is raised, so later operations know the inventory must be
                // rebuilt.
                if (_scanInventory == null)
                {
                    _isScanSystemRequired = true;
                    throw new ApplicationException("Load of system inventory data failed");
                }

                // The system ID, OS version and architecture are read once and passed to the
                // analyzer for each manifest that is tried.
                string systemId = _scanInventory.GetSystemID();
                InvColOperatingSystem osInfo = _scanInventory.GetOperatingSystemInfo();

                //Read the files from cab
                string manifestFilePath = string.Empty;
                string cabTempLocation = string.Empty;

                try
                {
                    // Only the file with the manifest name from settings is expanded from the cab
                    // into a temporary folder. The folder is then searched with AllDirectories, so
                    // a manifest stored in a subfolder of the cab is still found.
                    TemporaryDirectory tmpDir = new TemporaryDirectory();
                    cabTempLocation = tmpDir.Path;
                    CabExtract.ExpandCompressedFile(_dvrcabDownloadPath, InternalSettings.Default.DriverLibraryManifestFileName, cabTempLocation);
                    string[] manifestFiles = Directory.GetFiles(cabTempLocation, InternalSettings.Default.DriverLibraryManifestFileName, SearchOption.AllDirectories);

                    #region Validate the driver library cab for available manifest file..

                    // The catch at the end of this block logs this exception and passes it on to
                    // the error callback.
                    if (manifestFiles != null && manifestFiles.Count() <= 0)
                    {
                        throw new FileNotFoundException("No manifest files were found in the system cab");
                    }

                    // The first manifest that loads and gets through the analyzer ends the loop. A
                    // manifest that fails to exist or to deserialize is logged, and the next one
                    // is tried; when none gets through, the error callback is told.
                    bool manifestLoaded = false;
                    foreach (string filePath in manifestFiles)
                    {
                        try
                        {
                            if (!File.Exists(filePath))
                            {
                                throw new FileNotFoundException(String.Format("The manifest files was not found {0}", filePath));
                            }

                            // Removing the temporary folder prefix leaves the manifest path
                            // relative to the cab root. For example, a temp folder C:\T and a file
                            // C:\T\sub\m.xml give \sub\m.xml.
                            _dvrLibManifestInternalFilePath = filePath.Replace(cabTempLocation, string.Empty);

                            manifestFilePath = filePath;

                            // The XML is deserialized into a DriverLibraryManifest. A parse
                            // failure throws into the inner catch below, and the loop moves on to
                            // the next file.
                            _dvrcabManifestContent = XmlSerialized.LoadFromFile<DriverLibraryManifest>(manifestFilePath);
                            _dvrcabManifestContent.FilePath = manifestFilePath;                                                 // Keep the full file path..

                            logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Driver cab manifest loaded" };
                            logEnt.Data.Add("ReleaseID", _dvrcabManifestContent.ReleaseID);
                            logEnt.Data.Add("CreatedDate", _dvrcabManifestContent.Timestamp.ToString());
                            logEnt.Data.Add("Version", _dvrcabManifestContent.Version);
                            logger.WriteToLog(logEnt);

                            // Load driver from manifest..
                            _dvrLibraryAnalyzer = new DriverLibraryAnalyzer(systemId, osInfo.Version, osInfo.Arch, _dvrcabManifestContent);
                            // The analyzer is kept in a field so later steps can reuse it. The
                            // model, OS and driver-data checks run in that order and stop at the
                            // first failure.
                            if(!_dvrLibraryAnalyzer.IsSystemModelSupported())
                            {
                                verifyResult = VerifyDriverLibraryResult.ModelMismatch;
                            }
                            else if(!_dvrLibraryAnalyzer.IsOperatingSystemSupported())
                            {
                                verifyResult = VerifyDriverLibraryResult.OsMismatch;
                            }
                            else if(!_dvrLibraryAnalyzer.IsSystemMatchingDriverDataFound())
                            {
                                verifyResult = VerifyDriverLibraryResult.NoDriverDataFound;
                            }                                            
                            // A manifest that loads counts as loaded even when a check fails. The
                            // mismatch reaches the caller as verifyResult through the complete
                            // callback, not as an error.
                            manifestLoaded = true;
                            break;
                        }
                        catch (Exception exp)
                        {
                            // This is logged at debug level only, so one bad manifest does not
                            // stop the loop. When File.Exists fails, manifestFilePath still holds
                            // the previous file's path.
                            logEnt = new LogEntry() { Level = LogLevel.Debug, Message = exp.Message };
                            logEnt.Data.Add("Error", exp.GetType().ToString());
                            logEnt.Data.Add("ManifestFile", manifestFilePath);
                            logEnt.Data.Add("Manifest", _dvrcabManifestContent == null ? "Null" : "Instance");
                            logger.WriteToLog(logEnt);
                        }
                    }
                    // This is reached when every found manifest failed to exist, deserialize or
                    // build an analyzer.
                    if (!manifestLoaded)
                    {
                        throw new InvalidDataException("No manifest file in the system cab could be loaded");
                    }

                    #endregion
                }
                catch (Exception exp)
                {
                    // The bare throw keeps the original stack trace and hands the exception to the
                    // outer catch. That catch is what calls the error callback.
                    logEnt = new LogEntry() { Level = LogLevel.Debug, Message = exp.Message };
                    logEnt.Data.Add("Error", exp.GetType().ToString());
                    logEnt.Data.Add("ManifestFile", manifestFilePath);
                    logEnt.Data.Add("Manifest", _dvrcabManifestContent == null ? "Null" : "Instance");
                    logger.WriteToLog(logEnt);
                    throw;
                }

                // An empty, non-null driver list counts as an error and goes to the error
                // callback. A null list passes this check.
                if (_driversList != null && _driversList.Count <= 0)
                {
                    verifyResult = VerifyDriverLibraryResult.NoDriverDataFound;
                    throw new Exception("No data available in the driver library manifest");
                }

                // The delegate is copied into a local, so a cancel that nulls the field between
                // the check and the invoke cannot cause a call on null.
                ValidateDriverLibraryComplete callback = _verifyDriverLibraryCompleteCallback;
                if (callback != null)
                {
                    logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                    // The callback runs on this worker thread, not on the thread that called
                    // VerifyDriverLibrary, so a UI caller must marshal its own work back.
                    callback.Invoke(verifyResult, _dvrcabDownloadPath);
                    logger.WriteToLog("Callback Return", LogLevel.Debug);
                }
                else
                {
                    logger.WriteToLog("Callback Skipped", LogLevel.Debug);
                }
            }
            catch (Exception exp)
            {
                // Records the inventory and manifest state so the log shows how far the
                // verification got before it failed.
                logEnt = new LogEntry() { Level = LogLevel.Debug, Message = exp.Message };
                logEnt.Data.Add("Error", exp.GetType().ToString());
                logEnt.Data.Add("InventoryPath", _inventoryFile);
                logEnt.Data.Add("Inventory", _scanInventory == null ? "Null" : "Instance");
                logEnt.Data.Add("ManifestPath", _dvrlibManifestPath);
                logEnt.Data.Add("Manifest", _dvrcabManifestContent == null ? "Null" : "Instance");
                logger.WriteToLog(logEnt);

                // The callback is copied locally so a concurrent cancel clearing the field cannot
                // break the invoke; a worker that a cancel let go reports nothing, since the
                // callbacks may be those of the verification started after it.
                FatalError errCallback = _verifyDriverLibraryWorker == Thread.CurrentThread ? _verifyDriverLibraryErrorCallback : null;
                if (errCallback != null)
                {
                    logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                    errCallback.Invoke(exp);
                    logger.WriteToLog("Callback Return", LogLevel.Debug);
                }
                else
                {
                    logger.WriteToLog("Callback Skipped", LogLevel.Debug);
                }
            }
            finally
            {
                // Reset commands class modal flag and callback. The callbacks are cleared in every
                // outcome, so a later run never reports to a caller from an earlier run; a worker
                // that a cancel let go leaves them to the run started after it.
                if (_verifyDriverLibraryWorker == Thread.CurrentThread)
                {
                    _isVerifyDriverLibraryInProgress = false;
                    _verifyDriverLibraryCompleteCallback = null;
                    _verifyDriverLibraryErrorCallback = null;
                }
                logger.WriteToLog("Exit function", LogLevel.Debug);
            }
        }

        /// <summary>
        /// Cancel the ongoing process to verify driver library
        /// </summary>
        public void VerifyDriverLibrary_Cancel()
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logEnt.Data.Add("IsVerifyDriverLibraryInProgress", _isVerifyDriverLibraryInProgress.ToString());
            logger.WriteToLog(logEnt);

            // Both the flag and a worker reference are required. After a cancel the reference is
            // null, so a second cancel is a no-op.
            if (_isVerifyDriverLibraryInProgress && _verifyDriverLibraryWorker != null)
            {
                // The callbacks are cleared before the abort, so nothing reaches the caller even
                // if the worker is already in its catch block.
                _verifyDriverLibraryCompleteCallback = null;
                _verifyDriverLibraryErrorCallback = null;

                try
                {
                    // Abort raises ThreadAbortException inside the worker. The worker is let go
                    // below, so its finally block leaves the flag and callbacks alone.
                    _verifyDriverLibraryWorker.Abort();
                }
                catch (Exception exp)
                {
                    // Any exception from Abort is only logged, and the finally below still resets
                    // the state.
                    logger.WriteToLog(exp);
                }
                finally
                {
                    // The flag and reference are cleared even if Abort threw, so a new
                    // VerifyDriverLibrary call can start at once.
                    _isVerifyDriverLibraryInProgress = false;
                    _verifyDriverLibraryWorker = null;
                }
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        #endregion Verify Driver Library Package

        #region Install Driver Library Cab

        /// <summary>
        /// Reads the flag that InstallInfDrivers sets and that the complete handler, the error
        /// handler and a cancel without a callback clear.
        /// </summary>
        public bool InstallCabDriversInProgress { get { return _isInstallInfDriversInProgress; } }

        /// <summary>
        /// Install the drivers in the driver library cab
        /// </summary>
        /// <param name="completeCallback">Install complete callback</param>
        /// <param name="errorCallback">Install error callback</param>
        /// <param name="progressCallback">Install process callback</param>
        /// <param name="driverCompleteCallback">Current driver install complete callback</param>
        /// <param name="driverStateChangeCallback">Current driver state change callback</param>
        public void InstallInfDrivers(InstallInfDriversComplete completeCallback, FatalError errorCallback, InstallInfDriversProgress progressCallback, InfDriverInstallComplete driverCompleteCallback,
                                        InfDriverStateChange driverStateChangeCallback)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(logEnt);

            // A second install request while one runs is only logged, and its callbacks are
            // ignored.
            if (_isInstallInfDriversInProgress == true)
            {
                logger.WriteToLog("Cab driver install already running.", LogLevel.Debug);
            }
            else
            {
                // The handlers below read these fields when the installer reports back.
                _installInfDriversCompleteCallback = completeCallback;
                _installInfDriversErrorCallback = errorCallback;
                _installInfDriversProgressCallback = progressCallback;

                //New CallBacks for Cab Drivers..
                _driverCompleteCallback = driverCompleteCallback;
                _driverStateChangeCallback = driverStateChangeCallback;

                logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Setup Callbacks" };
                logEnt.Data.Add("Complete", (completeCallback != null).ToString());
                logEnt.Data.Add("Error", (errorCallback != null).ToString());
                logEnt.Data.Add("Progress", (progressCallback != null).ToString());
                logEnt.Data.Add("DriverComplete", (driverCompleteCallback != null).ToString());
                logEnt.Data.Add("DriverStateChange", (driverStateChangeCallback != null).ToString());
                logger.WriteToLog(logEnt);

                // The installer gets this class's private handlers, not the caller's callbacks.
                // Each event is therefore logged and routed through the fields set above.
                logger.WriteToLog("Initialize apply component for Base Drivers installation", LogLevel.Debug);
                // Load Driver Library based installation..
                _infDriversInstaller = new InfDriversInstall(InstallCabDrivers_Complete, InstallCabDrivers_Error, InstallCabDrivers_Progress, InstallCabDrivers_DriverCompleted, InstallCabDrivers_DriverStateChanged);

                logger.WriteToLog("Starting install...", LogLevel.Debug);
                // The list installed is the class's _driversList field. This method does not fill
                // it.
                _infDriversInstaller.InstallDrivers(_driversList);
                // InstallCabDrivers_Cancel checks this flag before it calls into the installer.
                _isInstallInfDriversInProgress = true;
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Catch when there's an install error for driver library cab driver installs
        /// </summary>
        /// <param name="error">The install error</param> 
        private void InstallCabDrivers_Error(Exception error)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(logEnt);

            // Reset global install driver install flag..
            _isInstallInfDriversInProgress = false;

            // The caller's error callback runs first, and the stored state is cleared after it
            // returns.
            if (_installInfDriversErrorCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _installInfDriversErrorCallback.Invoke(error);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            // Reset callbacks to null..
            _installInfDriversCompleteCallback = null;
            // After an error, every stored callback and the installer are dropped, so a new
            // InstallInfDrivers call starts with fresh callbacks.
            _installInfDriversErrorCallback = null;
            _installInfDriversCancelCompleteCallback = null;
            _installInfDriversProgressCallback = null;
            _driverCompleteCallback = null;
            _isInstallInfDriversInProgress = false;
            _infDriversInstaller = null;

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Catch when a install of driver library cab driver completes
        /// </summary>
        /// <param name="baseDriversList">The collection of compatible updates</param>
        private void InstallCabDrivers_Complete(List<InfDriver> baseDriversList)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            // A null list is logged as "Null" instead of failing. Each driver's state is logged
            // under a numbered key starting at 1, for example Driver1State and Driver2State for
            // two drivers.
            if (baseDriversList == null)
            {
                logEnt.Data.Add("DriversCount", "Null");
            }
            else
            {
                logEnt.Data.Add("DriversCount", baseDriversList.Count.ToString());
                for (int i = 0; i < baseDriversList.Count; i++)
                {
                    logEnt.Data.Add(string.Format("Driver{0}State", i + 1), baseDriversList[i].State.ToString());
                }
            }
            logger.WriteToLog(logEnt);

            // The complete callback takes precedence. After a cancel that passed a callback, the
            // complete callback is already null, so this same completion event is reported as the
            // cancel finishing.
            if (_installInfDriversCompleteCallback != null)
            {
                logger.WriteToLog("Invoke Complete Callback", LogLevel.Debug);
                _installInfDriversCompleteCallback.Invoke(baseDriversList);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else if (_installInfDriversCancelCompleteCallback != null)
            {
                logger.WriteToLog("Invoke Cancel Callback", LogLevel.Debug);
                _installInfDriversCancelCompleteCallback.Invoke();
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            // Reset callbacks to null..
            _installInfDriversCompleteCallback = null;
            // All callbacks, the flag and the installer are cleared whichever branch ran, so no
            // later event reaches this caller.
            _installInfDriversErrorCallback = null;
            _installInfDriversCancelCompleteCallback = null;
            _installInfDriversProgressCallback = null;
            _driverCompleteCallback = null;
            _isInstallInfDriversInProgress = false;
            _infDriversInstaller = null;
            _driverStateChangeCallback = null;

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Catch when an install of a driver library cab driver has progressed to another state
        /// </summary>
        /// <param name="state">The state that the driver has progressed to</param>
        private void InstallCabDrivers_Progress(InfDriversInstallProgress state)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(logEnt);

            // The progress state is passed on unchanged. Without a progress callback it is only
            // logged.
            if (_installInfDriversProgressCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _installInfDriversProgressCallback.Invoke(state);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Catch when a specific driver completes install
        /// </summary>
        /// <param name="driver">The driver that just completed install</param>
        private void InstallCabDrivers_DriverCompleted(InfDriver driver)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            if (driver == null)
            {
                logEnt.Data.Add("Driver", "Null");
            }
            else
            {
                // Logs the driver's name, file path and state. It also logs the exit code and
                // console output when results exist.
                logEnt.Data.Add("Driver", driver.Name);
                logEnt.Data.Add("Location", driver.FilePath);
                logEnt.Data.Add("State", driver.State.ToString());
                if (driver.Results != null)
                {
                    logEnt.Data.Add("ExitCode", driver.Results.ExitCode.ToString());
                    logEnt.Data.Add("Message", driver.Results.ConsoleOutput);
                }
            }
            logger.WriteToLog(logEnt);

            // Any finished driver, in whatever state, marks the system inventory as stale so the
            // next operation rescans.
            _isScanSystemRequired = true;

            if (_driverCompleteCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _driverCompleteCallback.Invoke(driver);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Catch when a specific driver changes state
        /// </summary>
        /// <param name="driver">The driver that changed state</param>
        private void InstallCabDrivers_DriverStateChanged(InfDriver driver)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            if (driver == null)
            {
                logEnt.Data.Add("Driver", "Null");
            }
            else
            {
                logEnt.Data.Add("Driver", string.Format("{0}", driver.Name));
                logEnt.Data.Add("Location", driver.FilePath);
                logEnt.Data.Add("State", driver.State.ToString());
                if (driver.Results != null)
                {
                    logEnt.Data.Add("ExitCode", driver.Results.ExitCode.ToString());
                    logEnt.Data.Add("Message", driver.Results.ConsoleOutput);
                }
            }
            logger.WriteToLog(logEnt);

            // A state change is forwarded to the caller without touching any flags.
            if (_driverStateChangeCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _driverStateChangeCallback.Invoke(driver);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Cancel the ongoing process to install a driver library cab driver
        /// </summary>
        /// <param name="cancelCompleteCallback">The complete callback function to invoke when cancel is complete.</param>
        public void InstallCabDrivers_Cancel(CancelRequestComplete cancelCompleteCallback)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logEnt.Data.Add("InstallBaseDriversInProgress", _isInstallInfDriversInProgress.ToString());
            logEnt.Data.Add("Installer", _infDriversInstaller == null ? "Null" : "Instance");
            logEnt.Data.Add("CancelComplete", (cancelCompleteCallback != null).ToString());
            logger.WriteToLog(logEnt);

            // Outside an install this does nothing, and the given callback is neither stored nor
            // called.
            if (_isInstallInfDriversInProgress)
            {
                // The cancel callback is stored before the installer is told to cancel, so
                // InstallCabDrivers_Complete can find it when the installer reports back.
                _installInfDriversCancelCompleteCallback = cancelCompleteCallback;

                // Cancel base driver install process..
                _infDriversInstaller.CancelDriversInstall();

                // Reset complete callback..
                _installInfDriversCompleteCallback = null;

                //Only destroy these objects if the cancel does not have a callback..
                if (cancelCompleteCallback == null)
                {
                    // Without a cancel callback, nothing waits for the installer to report, so all
                    // state is dropped here. With a callback, the fields stay until the complete
                    // or error handler runs.
                    _driverCompleteCallback = null;
                    _installInfDriversProgressCallback = null;
                    _isInstallInfDriversInProgress = false;
                    _installInfDriversErrorCallback = null;
                    _infDriversInstaller = null;
                    _driverStateChangeCallback = null;
                }
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        #endregion Install Driver Library Cab

        #region Inventory Collector Update
        
        /// <summary>
        /// Determine if the Inventory Collector update is in progress.
        /// </summary>
        public bool LiveUpdateInProgress
        {
            get { return _isLiveUpdateInProgress; }
        }

        /// <summary>
        /// Update Inventory Collector
        /// </summary>
        /// <param name="completeCallback">Callback invoked on success and other fatal errors</param>
        /// <param name="errorCallback">Callback invoked on fatal errors</param>
        public void UpdateInventoryCollector(InventoryCollectorUpdateComplete completeCallback, FatalError errorCallback = null)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(logEnt);

            // A second update request while one runs is only logged, and its callbacks are not
            // stored.
            if (_isLiveUpdateInProgress == true)
            {
                logger.WriteToLog("Inventory Collector update process already running.", LogLevel.Debug);
            }
            else
            {
                _liveUpdateCompleteCallback = completeCallback;
                _liveUpdateErrorCallback = errorCallback;

                logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Setup Callbacks" };
                logEnt.Data.Add("Complete", (completeCallback != null).ToString());
                logEnt.Data.Add("Error", (errorCallback != null).ToString());
                logger.WriteToLog(logEnt);

                logger.WriteToLog("Starting Inventory Collectory Update...", LogLevel.Debug);
                // The updater reports to this class's handlers. They set the check-required flag
                // and then forward to the caller.
                _liveUpdate = new InventoryComponentUpdate(UpdateInventoryCollector_Complete, UpdateInventoryCollector_Error);
                // The flag is set before the worker starts, so one that ends at once clears it.
                // Repeat calls are ignored until complete, error or cancel clears it.
                _isLiveUpdateInProgress = true;
                _liveUpdate.TryInstallLatestVersion();
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Handles two cases: a real finish from the updater, and the finish that the cancel timer
        /// makes with null results.
        /// </summary>
        private void UpdateInventoryCollector_Complete(InternalUpdateResults results)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(logEnt);

            // This only ever turns the scan flag on. A completed update sets it, while null
            // results or an unfinished update leave it as it was.
            _isScanSystemRequired = _isScanSystemRequired || (results != null && results.IsUpdateCompleted);

            // After a normal completion the check-required flag is false. When the completion
            // answers a cancel it is true, so IsInventoryCollectorUpdateCheckRequired asks for
            // another check only after a cancel or an error.
            if (_liveUpdateCompleteCallback != null)
            {
                _isLiveCheckUpdateRequired = false;
                logger.WriteToLog("Invoke Complete Callback", LogLevel.Debug);
                _liveUpdateCompleteCallback.Invoke(results);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else if (_liveUpdateCancelCompleteCallback != null)
            {
                _isLiveCheckUpdateRequired = true;
                logger.WriteToLog("Invoke Cancel Callback", LogLevel.Debug);
                _liveUpdateCancelCompleteCallback.Invoke();
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            // The flag and all callbacks are cleared in every branch, so a new
            // UpdateInventoryCollector call can start.
            _isLiveUpdateInProgress = false;
            _liveUpdateErrorCallback = null;
            _liveUpdateCancelCompleteCallback = null;
            _liveUpdateCompleteCallback = null;
            _liveUpdate = null;
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        private void UpdateInventoryCollector_Error(Exception error)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(logEnt);

            if (_liveUpdateErrorCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _liveUpdateErrorCallback.Invoke(error);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            _isLiveUpdateInProgress = false;
            // An error leaves the check-required flag set, telling the caller the collector may
            // still be out of date.
            _isLiveCheckUpdateRequired = true;
            _liveUpdateErrorCallback = null;
            _liveUpdateCancelCompleteCallback = null;
            _liveUpdateCompleteCallback = null;
            _liveUpdate = null;
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Cancel the ongoing Inventory Collector update process
        /// </summary>
        /// <param name="cancelCompleteCallback">The complete callback function to invoke when cancel is complete.</param>
        public void UpdateInventoryCollector_Cancel(CancelRequestComplete cancelCompleteCallback)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logEnt.Data.Add("LiveUpdateInProgress", _isLiveUpdateInProgress.ToString());
            logEnt.Data.Add("CancelComplete", (cancelCompleteCallback != null).ToString());
            logger.WriteToLog(logEnt);

            if (_isLiveUpdateInProgress == true)
            {
                // Storing the cancel callback and clearing the complete callback makes the next
                // call to UpdateInventoryCollector_Complete invoke the cancel callback instead.
                _liveUpdateCancelCompleteCallback = cancelCompleteCallback;
                _liveUpdateCompleteCallback = null;
                // What happens next depends on TryCancel's result. Without a callback, the
                // check-required flag simply takes that result.
                bool applyCanceled = _liveUpdate.TryCancel();

                // Without a cancel callback, the update counts as over at once. With a callback
                // and a failed TryCancel, nothing is scheduled here, so finishing depends on the
                // updater calling a handler.
                if (cancelCompleteCallback == null)
                {
                    _liveUpdateErrorCallback = null;
                    _isLiveUpdateInProgress = false;
                    _isLiveCheckUpdateRequired = applyCanceled;
                }
                else if (applyCanceled)
                {
                    // When the cancel succeeded, a DispatcherTimer runs the completion handler
                    // after 555 ms. That handler invokes the cancel callback and clears the update
                    // state. The tick runs on the dispatcher of the thread that created the timer.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(555);
                    timer.Tick += new EventHandler((sender, e) =>
                    {
                        // Disabling the timer inside its own tick makes it fire only once.
                        timer.IsEnabled = false;
                        // Null results leave the scan flag as it was and take the cancel branch of
                        // the completion handler.
                        UpdateInventoryCollector_Complete(null);
                    });
                    timer.Start();
                }
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        #endregion Inventory Collector Update

        #region Hidden Updates Data

        /// <summary>
        /// Hidden updates of system is retrieving data from activity log of the system.
        /// </summary>
        /// <param name="completeCallback">Get update complete function on success.</param>
        /// <param name="errorCallback">Get update complete function on error.</param>
        public void RetrieveHiddenUpdatesData(RetrieveHiddenUpdatesComplete completeCallback, FatalError errorCallback)
        {
            Logger logger = new Logger();
            LogEntry logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(logEnt);

            // A second request while a retrieval runs is only logged, and its callbacks are not
            // stored.
            if (_isRetrieveHiddenUpdatesInProgress == true)
            {
                logger.WriteToLog("Determine Hidden updates already running.", LogLevel.Debug);
            }
            else
            {
                // The HiddenUpdates worker reads these callbacks, since the thread takes no
                // arguments. They must be set before Start.
                _retrieveHiddenUpdatesCompleteCallback = completeCallback;
                _retrieveHiddenUpdatesErrorCallback = errorCallback;

                logEnt = new LogEntry() { Level = LogLevel.Debug, Message = "Setup Callback" };
                logEnt.Data.Add("Complete", (completeCallback != null).ToString());
                logEnt.Data.Add("Error", (errorCallback != null).ToString());
                logger.WriteToLog(logEnt);

                logger.WriteToLog("Starting To retrieve Activity log thread worker...", LogLevel.Debug);
                // The flag is set before the thread starts, so a worker that ends at once clears
                // it. Further requests are ignored while it is true.
                _isRetrieveHiddenUpdatesInProgress = true;

                // The thread is kept in a field, like the verification worker, and is named so it
                // can be told apart in debugging.
                _retrieveHiddenUpdatesWorker = new Thread(new ThreadStart(HiddenUpdates));
                _retrieveHiddenUpdatesWorker.Name = "RetrieveHiddenUpdatesData";
                _retrieveHiddenUpdatesWorker.Start();
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        #endregion Hidden Updates Data

    }
}
