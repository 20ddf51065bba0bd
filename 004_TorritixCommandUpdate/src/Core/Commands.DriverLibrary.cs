/*
 * Runs the driver-library workflow of Commands in three stages that share instance fields. First,
 * a worker works out which driver library package fits the scanned system and why none may fit.
 * Second, the chosen CAB is downloaded into the temp directory through a DownloadManager. Third, a
 * worker thread checks, expands and reads that CAB into a driver list. Each stage guards itself
 * with an in-progress flag, keeps the caller's callbacks in fields, and clears both when it
 * completes, fails or is cancelled, so the next run can start. The download's complete callback
 * receives a local file path, which is the kind of path DriverLibraryExtract takes.
 */
#region

using System;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Inventory;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Utilities;
using System.IO;
using System.Threading;

#endregion

namespace Torritix.CommandUpdate.Core
{
    public partial class Commands
    {
        #region Determine System Driver Library

        /// <summary>
        /// Runs on its own thread, with the callbacks already in the fields. It loads the driver
        /// library catalog and inventory if needed, picks a package for the system ID, OS version,
        /// architecture and vendor, and reports a DetermineSystemDriverLibraryResult with that
        /// package through the complete callback. Any failure along the way is thrown, so it ends
        /// in the catch and goes to the error callback instead.
        /// </summary>
        private void DetermineSystemDriverLibraryWorker()
        {
            var log = new Logger();
            var logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(logEntry);
            // Stays null unless the catalog analyzer returns a package. The result is passed to
            // the complete callback alongside the verdict, even when the verdict is not Success.
            DriverPackage selDriverLibPkg = null;
            // Stays Success unless one of the support checks below finds a gap.
            var result = DetermineSystemDriverLibraryResult.Success;
            try
            {
                // The catalog is loaded only on the first use. The flag is read again after the
                // load because a load that fails does not throw here, and the run must not go on
                // without catalog data.
                if (!IsDriverLibraryCatalogLoaded)
                {
                    DriverLibraryCatalogLoad();
                    if (!IsDriverLibraryCatalogLoaded)
                    {
                        throw new ApplicationException("Load of driver library catalog data failed");
                    }
                }
                // Stored in the shared _scanInventory field rather than a local, so the catch
                // below can log whether it was loaded. GetDriverInfo later overwrites the same
                // field.
                _scanInventory = GetInventoryData();
                if (_scanInventory == null)
                {
                    // Records that the system must be scanned before a lookup can succeed, before
                    // the failure is reported.
                    _isScanSystemRequired = true;
                    throw new ApplicationException("Load of system inventory data failed");
                }
                
                var systemId = _scanInventory.GetSystemID();
                var osInfo = _scanInventory.GetOperatingSystemInfo();
                var vendor = _scanInventory.GetOperatingSystemInfo().Vendor.ToLower();
                // An empty package list is treated as a failure and thrown, so the analyzer used
                // by the checks below is always the one built in this run.
                var driverLibs = _driverCabsCatalog.GetDriverPackages();
                if (driverLibs.Count > 0)
                {
                    // The analyzer is kept in a field because both support checks below query it
                    // after the package is chosen.
                    _dvrLibraryCatalogAnalyzer = new DriverLibraryCatalogAnalyzer(driverLibs, systemId, osInfo.Version, osInfo.Arch, vendor);
                    selDriverLibPkg =
                        _dvrLibraryCatalogAnalyzer.
                            GetDriverPackageForCurrentSystem();
                }
                else
                {
                    throw new ApplicationException("Failed to determine systems driver library");
                }
                // When the analyzer says the system is not supported, the update catalog decides
                // how to report it. If that catalog knows the model, the result is ModelNotFound,
                // meaning the driver library simply lacks the model. Otherwise the result is
                // ModelNotSupported.
                if (!_dvrLibraryCatalogAnalyzer.IsSuspportedSys())
                {
                    // The update catalog is loaded only on this branch, and is re-checked after
                    // loading for the same reason as the driver library catalog.
                    if (!IsCatalogLoaded)
                    {
                        CatalogLoad();
                        if (!IsCatalogLoaded)
                        {
                            throw new ApplicationException(
                                "Load of update catalog data failed");
                        }
                    }
                    // Judges support from the scanned inventory against the update catalog,
                    // independently of the driver library catalog.
                    var analyzer = new DupCatalogAnalyzer(_scanInventory,
                                                          _catalog);
                    if (analyzer.IsSystemSupported())
                    {
                        result = DetermineSystemDriverLibraryResult.ModelNotFound;
                    }
                    else
                    {
                        result = DetermineSystemDriverLibraryResult.ModelNotSupported;
                    }
                }
                else if (!_dvrLibraryCatalogAnalyzer.IsSuspportedOs())
                {
                    // This is reached only for a supported system whose OS the driver library
                    // catalog does not cover. Success therefore means both system and OS are
                    // covered.
                    result = DetermineSystemDriverLibraryResult.OsNotFound;
                }
                // The callback is read once into a local, so a cancel that nulls the field between
                // the check and the call cannot make the call fail.
                var callback = _determineSystemDriverLibraryCompleteCallback;
                if (callback != null)
                {
                    log.WriteToLog("Invoke Callback", LogLevel.Debug);
                    callback(result, selDriverLibPkg);
                    log.WriteToLog("Callback Return", LogLevel.Debug);
                }
                else
                {
                    log.WriteToLog("Callback Skipped", LogLevel.Debug);
                }
            }
            catch (Exception e)
            {
                // The extra data records the exception type, whether the catalog loaded, the
                // inventory file path and whether inventory was loaded. Together these show how
                // far the run got before it failed.
                logEntry = new LogEntry {Level = LogLevel.Debug, Message = e.Message};
                logEntry.Data.Add("Error", e.GetType().ToString());
                logEntry.Data.Add("CatalogLoaded", IsDriverLibraryCatalogLoaded.ToString());
                logEntry.Data.Add("InventoryPath", _inventoryFile);
                logEntry.Data.Add("Inventory", _scanInventory == null ? "Null" : "Instance");
                log.WriteToLog(logEntry);
                // A worker that a cancel let go reports nothing; the callbacks may be a newer run's.
                var callback = _determineSystemDriverLibraryWorker == Thread.CurrentThread ? _determineSystemDriverLibraryErrorCallback : null;
                if (callback != null)
                {
                    log.WriteToLog("Invoke Callback", LogLevel.Debug);
                    callback(e);
                    log.WriteToLog("Callback Return", LogLevel.Debug);
                }
                else
                {
                    log.WriteToLog("Callback Skipped", LogLevel.Debug);
                }
            }
            finally
            {
                // This reset runs on success, on error and when the thread is aborted, so
                // IsDetermineSystemDriverLibraryInProgress never stays set. A worker that a cancel
                // let go leaves the flag and callbacks to the run started after it.
                if (_determineSystemDriverLibraryWorker == Thread.CurrentThread)
                {
                    _isDetermineSystemDriverLibraryInProgress = false;
                    _determineSystemDriverLibraryCompleteCallback = null;
                    _determineSystemDriverLibraryErrorCallback = null;
                }
                log.WriteToLog("Exit function", LogLevel.Debug);
            }
        }
        // Callback for determine system driver library error
        void DetermineSystemDriverLibrary_Error(Exception error)
        {

            Logger log = new Logger();
            LogEntry entry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(entry);

            // Clears the flag before the callback runs, so a caller that starts a new lookup from
            // inside its error callback is not refused.
            _isDetermineSystemDriverLibraryInProgress = false;

            // The field is read directly here. Only a callback still registered at this moment is
            // told of the error.
            if (_determineSystemDriverLibraryErrorCallback != null)
            {
                log.WriteToLog("Invoke Callback", LogLevel.Debug);
                _determineSystemDriverLibraryErrorCallback(error);
                log.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                log.WriteToLog("Callback Skipped", LogLevel.Debug);
            }
            // Both callbacks are dropped after the report, so a later event cannot reach this
            // caller again.
            _determineSystemDriverLibraryCompleteCallback = null;
            _determineSystemDriverLibraryErrorCallback = null;
            _isDetermineSystemDriverLibraryInProgress = false;
            log.WriteToLog("Exit function", LogLevel.Debug);
        }
        // Stop Determine System Driver Library Process
        public void DetermineSystemDriverLibrary_Cancel()
        {
            // The log entry records the in-progress flag as it was when the cancel was asked for.
            Logger log = new Logger();
            LogEntry entry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("RetrieveCabInProgress", _isDetermineSystemDriverLibraryInProgress.ToString());
            log.WriteToLog(entry);

            // Nothing is done unless a lookup is marked running and a worker thread is recorded.
            // In that case the call only logs and returns.
            if (_isDetermineSystemDriverLibraryInProgress == true && _determineSystemDriverLibraryWorker != null)
            {

                // Callbacks are cleared before Abort. The aborted worker still matches the worker
                // field while it unwinds, so its catch finds no error callback to call.
                _determineSystemDriverLibraryCompleteCallback = null;
                _determineSystemDriverLibraryErrorCallback = null;
                try
                {
                    try
                    {
                        // An exception from Abort is logged and not rethrown, so cancel itself
                        // does not fail for the caller.
                        _determineSystemDriverLibraryWorker.Abort();
                    }
                    catch (Exception error)
                    {
                        entry = new LogEntry { Level = LogLevel.Debug, Message = error.Message };
                        entry.Data.Add("Error", error.GetType().ToString());
                        entry.Data.Add("CabCatalogLoaded", IsDriverLibraryCatalogLoaded.ToString());
                        log.WriteToLog(entry);
                    }
                }
                finally
                {
                    // The flag is cleared even if Abort throws, so a new lookup can be started;
                    // the worker is let go, so while it unwinds it leaves that new lookup alone.
                    _isDetermineSystemDriverLibraryInProgress = false;
                    _determineSystemDriverLibraryWorker = null;
                }
             }
            log.WriteToLog("Exit function", LogLevel.Debug);
        }        
        #endregion

        #region Driver Library CAB Download

        /// <summary>
        /// A read-only view of the download flag. The flag is set just before a download or retry
        /// starts, and cleared by the complete, error and cancel paths.
        /// </summary>
        public bool IsDriverLibraryDownloadInProgress
        {
            get { return _isDriverLibraryDownloadInProgress; }
        }

      /// <summary>
      /// Method allows for a driver library to be downloaded from a local or share path
      /// </summary>
      /// <param name="path">Path to the driver library file to download</param>
      /// <param name="completeCallback">Callback to UI for download completed</param>
      /// <param name="progressCallback">Driver library download progress</param>
      /// <param name="errorCallback">Fatal error in the download</param>
        public void DownloadDriverLibrary(string path,
            DriverLibraryDownloadComplete completeCallback,
            DriverLibraryDownloadProgress progressCallback,
            FatalError errorCallback)
        {
            // Wraps the bare path in a package that has only FilePath set, so its size and hash
            // are left unset. It then passes isLocalOrSharePath as true so the SMB protocol policy
            // is applied.
            var driverLibPkg = new DriverPackage() {FilePath = path};
            DownloadDriverLibrary(driverLibPkg, completeCallback, progressCallback, errorCallback, true);
        }

      
        /// <summary>
        /// New method allows for a driverlibrary download specifying all the File properties
        /// </summary>
        /// <param name="driverLibPkg">An object containing the driver library properties</param>
        /// <param name="completeCallback">Callback to UI for download completed</param>
        /// <param name="progressCallback">Driver library download progress</param>
        /// <param name="errorCallback">Fatal error in the download</param>
        /// <param name="isLocalOrSharePath">True when the file is on a local or share path</param>
        public void DownloadDriverLibrary(DriverPackage driverLibPkg,
            DriverLibraryDownloadComplete completeCallback,
            DriverLibraryDownloadProgress progressCallback,
            FatalError errorCallback, bool isLocalOrSharePath = false)
        {
            var log = new Logger();
            var logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(logEntry);

            // A second call while a download runs is ignored. The running download keeps its
            // callbacks, and the new caller is never called back.
            if (_isDriverLibraryDownloadInProgress)
            {
                log.WriteToLog("Download already running.", LogLevel.Debug);
                log.WriteToLog("Exit function", LogLevel.Debug);
                return;
            }

            // These fields are what the manager's DownloadEnded and DownloadProgress handlers
            // below read. They must be set before the download starts.
            _dvrlibDownloadCompleteCallback = completeCallback;
            _dvrlibDownloadProgressCallback = progressCallback;
            _dvrlibDownloadErrorCallback = errorCallback;
            logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Setup Callbacks" };
            logEntry.Data.Add("Complete", (completeCallback != null).ToString());
            logEntry.Data.Add("Progress", (progressCallback != null).ToString());
            logEntry.Data.Add("Error", (errorCallback != null).ToString());
            log.WriteToLog(logEntry);

            // Setup Proxy to use the current user context     
            Proxy.Setup();

            // Apply User Settings to Download Engine
            Defaults.IsDownloadMultiThreaded = UserSettings.Default.DownloadMultiThreaded;
            // The settings are read on every call, so a changed user setting takes effect with the
            // next download.
            Defaults.DownloadRequestTimeout = UserSettings.Default.DownloadRequestTimeout;
            Defaults.DownloadReadTimeout = UserSettings.Default.DownloadReadTimeout;
            Defaults.DownloadRetryCount = UserSettings.Default.DownloadRetries;

            // Always download it to our local temp file.
            var fileName = Path.GetFileName(driverLibPkg.FilePath);
            // The destination keeps only the source file name. For example, a source of
            // C:\libs\lib.cab is saved as lib.cab in TempDownloadDirectory. This is also the path
            // that the complete callback receives.
            _dvrcabDownloadPath = Path.Combine(UserSettings.Default.TempDownloadDirectory, fileName);

            // Setup a Token
            var executableToken = new Token<DriverPackage>(driverLibPkg, driverLibPkg.FilePath,
                _dvrcabDownloadPath, driverLibPkg.Size, driverLibPkg.Md5HashValue);

           
            // By default the token verifies the downloaded file's signature. The setting check
            // that follows can replace this with UnSecure.
            executableToken.Security = new Secure(true);

            // For debug purposes - disable CAB signature check.
            if (InternalSettings.Default.EnableCabSignatureCheck == false)
            {
                executableToken.Security = new UnSecure();
            }
            // Only local or share sources get an explicit SMB policy with the user's retry count.
            // Other downloads keep whatever policy the token has by default.
            if (isLocalOrSharePath)
            {
                executableToken.ProtocolPolicy = new ProtocolPolicy(Protocol.SMB, Defaults.DownloadRetryCount);
            }

            // Initialize the "Download component"
            log.WriteToLog("Initialize download component", LogLevel.Debug);
            // A new manager is built for every download, and the handlers are attached to it.
            // DownloadDriverLibraryRetry later works on the manager kept in this field.
            _dvrcabDownloadManager = new DownloadManager();
            _dvrcabDownloadManager.DownloadEnded += DownloadDriverLibrary_Complete;
            _dvrcabDownloadManager.DownloadProgress += DownloadDriverLibrary_Progress;

            // Start the download
            log.WriteToLog("Starting download...", LogLevel.Debug);
            // The token carries the package along with its source, destination, expected size and
            // MD5 value. This lets the completion handler map results back to packages.
            _dvrcabDownloadManager.SetupDownload(executableToken);
            // The flag is set once the setup is done and before the download starts, so a setup
            // that throws leaves no download marked as running, and one that ends at once clears it.
            _isDriverLibraryDownloadInProgress = true;
            // The download proceeds asynchronously from here. Its outcome arrives through
            // DownloadDriverLibrary_Complete, not through this method's return.
            _dvrcabDownloadManager.StartDownload();

            log.WriteToLog("Exit function", LogLevel.Debug);
        }
        // Retry of erroneous driver library downloads
        public void DownloadDriverLibraryRetry(DriverLibraryDownloadComplete completeCallback,
            DriverLibraryDownloadProgress progressCallback,
            FatalError errorCallback)
        {
            var log = new Logger();
            var logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(logEntry);

            // As in DownloadDriverLibrary, a retry asked for during a running download is ignored,
            // and its callbacks are never stored.
            if (_isDriverLibraryDownloadInProgress)
            {
                log.WriteToLog("Download already running.", LogLevel.Debug);
                log.WriteToLog("Exit function", LogLevel.Debug);
                return;
            }

            // A retry can register different callbacks from the first attempt. These replace
            // whatever the fields held.
            _dvrlibDownloadCompleteCallback = completeCallback;
            _dvrlibDownloadProgressCallback = progressCallback;
            _dvrlibDownloadErrorCallback = errorCallback;
            logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Setup Callbacks" };
            logEntry.Data.Add("Complete", (completeCallback != null).ToString());
            logEntry.Data.Add("Progress", (progressCallback != null).ToString());
            logEntry.Data.Add("Error", (errorCallback != null).ToString());
            log.WriteToLog(logEntry);

            // Start the download retry; as for a first download, the flag is set before the
            // retry starts, so a retry that ends at once clears it.
            log.WriteToLog("Starting download retry...", LogLevel.Debug);
            _isDriverLibraryDownloadInProgress = true;
            // Reuses the manager from the last DownloadDriverLibrary call, with its handlers
            // already attached. DownloadDriverLibrary_Error and DownloadDriverLibrary_Cancel set
            // that field to null, so a retry needs a download that ended through
            // DownloadDriverLibrary_Complete.
            _dvrcabDownloadManager.RetryErroredDownloads();

            log.WriteToLog("Exit function", LogLevel.Debug);
        }
        // Update the status of the driver CAB download
        private void DownloadDriverLibrary_Progress(DownloadProgress progress)
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("Type", "Progress");
            entry.Data.Add("DownloadedBytes", progress.DownloadedBytes.ToString());
            entry.Data.Add("TotalBytes", progress.TotalBytes.ToString());
            // The percentage is computed only for the log and truncated to an int. For example,
            // 512 of 2048 bytes logs 25. The progress object is passed to the caller unchanged.
            entry.Data.Add("Percent", ((int)((float)progress.DownloadedBytes / (float)progress.TotalBytes * 100)).ToString());
            log.WriteToLog(entry);

            // Copied into a local so that a cancel nulling the field during the check cannot break
            // the call.
            var callback = _dvrlibDownloadProgressCallback;
            if (callback != null)
            {
                log.WriteToLog("Invoke Callback", LogLevel.Debug);
                callback(progress);
                log.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                log.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            log.WriteToLog("Exit function", LogLevel.Debug);
        }
        // Download of CAB completed
        private void DownloadDriverLibrary_Complete(DownloadStatus result)
        {
            var log = new Logger();
            var logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            logEntry.Data.Add("Result", result.Status.ToString());
            // On overall success, each token whose own result is Success and whose destination
            // file exists has its package's FilePath pointed at the downloaded copy. A token that
            // fails either test keeps its source path.
            if (result.Status == DownloadStatusValue.SUCCESS)
            {
                // Upon successful download, need to change local file path to be new location
                foreach (Token<DriverPackage> resultObj in _dvrcabDownloadManager.GetDownloads())
                {
                    if (resultObj.Result == Result.Success && File.Exists(resultObj.DestinationPath))
                    {
                        resultObj.Object.FilePath = resultObj.DestinationPath;
                    }                     
                }
            }
            // If there were any errors - use the header line for the error code and message
            else
            {
                // Numbering starts at 1 and advances only when an error's key is a
                // Token<DriverPackage>. For example, with three errors where only the first and
                // third are such tokens, the log holds Error1 and Error2.
                var errorNumber = 1;
                foreach (var error in _dvrcabDownloadManager.Errors)
                {
                    var errorToken = error.Key as Token<DriverPackage>;
                    // Each entry names the package's ReleaseID and the download error's code and
                    // message. The log entry is written once, after all errors are added.
                    if (errorToken != null) logEntry.Data.Add("Error" + errorNumber++, string.Format("Release {0}: Code {1}, {2}", errorToken.Object.ReleaseID, error.Value.Code, error.Value.Message)); 
                }
            }
            log.WriteToLog(logEntry);

            // The flag is cleared before the callback runs. Otherwise a callback that starts
            // another download would be refused by the in-progress guard.
            _isDriverLibraryDownloadInProgress = false;

            // All callbacks are cleared before the callback runs, so a later event from this
            // manager cannot reach this caller again, and the callbacks of a download that the
            // callback starts are kept.
            var callback = _dvrlibDownloadCompleteCallback;
            _dvrlibDownloadErrorCallback = null;
            _dvrlibDownloadProgressCallback = null;
            _dvrlibDownloadCompleteCallback = null;

            if (callback != null)
            {
                log.WriteToLog("Invoke Callback", LogLevel.Debug);
                // The caller receives the result status and the local temp destination. The path
                // is passed whatever the status is, so a caller should check the status before
                // using the file.
                callback(result, _dvrcabDownloadPath);
                log.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                log.WriteToLog("Callback Skipped", LogLevel.Debug);
            }
            log.WriteToLog("Exit function", LogLevel.Debug);
        }

        // Callback for driver library download error
        public void DownloadDriverLibrary_Error(Exception error)
        {
            // Public, so an error raised outside the download manager's events can end the
            // download and reach the caller's error callback.
            Logger log = new Logger();
            LogEntry entry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(entry);

            // Cleared before the callback, so the caller can start a new download from inside its
            // error callback.
            _isDriverLibraryDownloadInProgress = false;

            // The field is read directly. A callback cleared by a cancel in the meantime is simply
            // skipped.
            if (_dvrlibDownloadErrorCallback != null)
            {
                log.WriteToLog("Invoke Callback", LogLevel.Debug);
                _dvrlibDownloadErrorCallback(error);
                log.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                log.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            _dvrlibDownloadProgressCallback = null;
            _dvrlibDownloadCompleteCallback = null;
            _dvrlibDownloadErrorCallback = null;
            // Dropping the manager ends the link to this download's events. It also means
            // DownloadDriverLibraryRetry has no manager to work with until a new download is set
            // up.
            _dvrcabDownloadManager = null;
            log.WriteToLog("Exit function", LogLevel.Debug);
        }

        // Stop the download of the driver CAB
        public void DownloadDriverLibrary_Cancel()
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("DownloadInProgress", _isDriverLibraryDownloadInProgress.ToString());
            log.WriteToLog(entry);

            // Only a running download is cancelled. Otherwise the call just logs and returns.
            if (_isDriverLibraryDownloadInProgress == true)
            {
                // The manager is told to stop before the callbacks and manager are dropped and the
                // flag is cleared. After this call returns, a new download can be started.
                _dvrcabDownloadManager.CancelDownload();
                _dvrlibDownloadProgressCallback = null;
                _dvrlibDownloadCompleteCallback = null;
                _dvrlibDownloadErrorCallback = null;
                _dvrcabDownloadManager = null;
                _isDriverLibraryDownloadInProgress = false;
            }

            log.WriteToLog("Exit function", LogLevel.Debug);
        }


        #endregion

        #region Driver Library CAB Extraction

        /// <summary>
        /// A read-only view of the extraction flag. The flag is set before the worker starts, and
        /// cleared by the worker or by CabExtraction_Cancel.
        /// </summary>
        public bool DriverLibraryExtractInProgress
        {
            get { return _isDriverLibraryExtractionInProgress; }
        }


        // Populate Driver List
        public void DriverLibraryExtract(string path, DriverLibraryExtractComplete completeCallback, FatalError errorCallback)
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(entry);

            // A second request during extraction is ignored. Its path and callbacks are not
            // stored, so the running extraction's state is untouched.
            if (_isDriverLibraryExtractionInProgress)
            {
                log.WriteToLog("CAB extraction already running.", LogLevel.Debug);
                log.WriteToLog("Exit function", LogLevel.Debug);
                return;
            }

            // The worker takes no arguments, so the source path reaches it through this field. It
            // is read once, when the worker starts.
            _dvrlibSourcePath = path;
            _dvrlibExtractionCompleteCallback = completeCallback;
            _dvrlibExtractionErrorCallback = errorCallback;
            entry = new LogEntry { Level = LogLevel.Debug, Message = "Setup Callbacks" };
            entry.Data.Add("Complete", (completeCallback != null).ToString());
            entry.Data.Add("Error", (errorCallback != null).ToString());
            log.WriteToLog(entry);

            log.WriteToLog("Starting extraction thread worker...", LogLevel.Debug);
            // The flag is set before the worker starts, so a worker that ends at once clears it.
            _isDriverLibraryExtractionInProgress = true;
            // The thread is kept in a field so that CabExtraction_Cancel can abort it, and so the
            // worker can tell whether it is still the current extraction.
            _dvrlibExtractionWorker = new Thread(new ThreadStart(DriverLibraryExtractionWorker));
            _dvrlibExtractionWorker.Name = "CabExtractionWorker";
            _dvrlibExtractionWorker.Start();

            log.WriteToLog("Exit function", LogLevel.Debug);
        }

        // Worker thread for extraction of Driver Library CAB file
        private void DriverLibraryExtractionWorker()
        {
            // Runs on the extraction thread. It accepts only a .CAB file, optionally checks its
            // signature, expands it into the temp extraction directory, builds the driver list,
            // then reports the list and manifest timestamp. Every failure is thrown to the catch,
            // which reports it through the error callback.
            var log = new Logger();
            var logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(logEntry);
            try
            {
                // The path is wrapped in FileInfo to read its extension and full path. This does
                // not require that the file exist.
                var tempFile = new FileInfo(_dvrlibSourcePath);
                // The extension is compared upper-cased, so lib.cab and LIB.Cab both pass, while
                // lib.zip is refused with "File type invalid".
                if (tempFile.Extension.ToUpper() == ".CAB")
                {
                    // Extract CAB file to be available for UI
                    log.WriteToLog("Verifying CAB file integrity...", LogLevel.Debug);
                    // When the setting is off, the && short-circuits and Verify is never called,
                    // so an unsigned CAB is expanded.
                    if (InternalSettings.Default.EnableCabSignatureCheck && 
                        new Secure(true).Verify(tempFile.FullName) == false)
                    {
                        logEntry = new LogEntry { Level = LogLevel.Diagnostic, Message = "Exit function" };
                        logEntry.Data.Add("Result", "The driver CAB has an invalid signature");
                        log.WriteToLog(logEntry);
                        throw new Exception("The driver CAB has an invalid signature");
                    }
                    // The extraction directory comes from CabExtractTempDir and is created if it
                    // is missing. Both GetDriverInfo and the catch's log entry read this field.
                    _dvrcabExtractionPath = CabExtractTempDir.Path;

                    if (!Directory.Exists(_dvrcabExtractionPath))
                    {
                        Directory.CreateDirectory(_dvrcabExtractionPath);
                    }

                    log.WriteToLog("Extracting system CAB...", LogLevel.Normal);
                    // Expands every file of the CAB into the directory. Only a return code that is
                    // present and equal to 0 counts as success. A null or non-zero code takes the
                    // failure branch.
                    int? returnCode = CabExtract.ExpandAllFiles(tempFile.FullName, _dvrcabExtractionPath);
                    if (returnCode.HasValue && returnCode.Value == 0)
                    {
                        log.WriteToLog("System CAB extraction complete...", LogLevel.Normal);
                        log.WriteToLog("Get drivers info from CAB...", LogLevel.Normal);
                        // Fills _driversList and _dvrcabManifestContent, which the callback below
                        // reads. An exception from it skips the callback and goes to the catch.
                        GetDriverInfo(); 
                        log.WriteToLog("Successfully retrieved driver information...", LogLevel.Normal);
                        // Copied into a local so that a cancel clearing the field during the check
                        // cannot break the call.
                        var callback = _dvrlibExtractionCompleteCallback;
                        if (callback != null)
                        {
                            log.WriteToLog("Invoke Callback", LogLevel.Debug);
                            callback(_driversList, _dvrcabManifestContent.Timestamp);
                            log.WriteToLog("Callback Return", LogLevel.Debug);
                        }
                        else
                        {
                            log.WriteToLog("Callback Skipped", LogLevel.Debug);
                        }
                        // State is cleared only after the callback returns. A callback that calls
                        // DriverLibraryExtract is therefore refused by the in-progress guard.
                        _dvrlibExtractionCompleteCallback = null;
                        _dvrlibExtractionErrorCallback = null;
                        _isDriverLibraryExtractionInProgress = false;
                    }
                    else
                    {
                        logEntry = new LogEntry { Level = LogLevel.Diagnostic, Message = "Exit function" };
                        logEntry.Data.Add("Result", "CAB extraction failed");
                        logEntry.Data.Add("File", tempFile.Name);
                        log.WriteToLog(logEntry);
                        throw new Exception("Unable to extract system CAB");
                    }
                }
                else
                {
                    logEntry = new LogEntry { Level = LogLevel.Diagnostic, Message = "Exit function" };
                    logEntry.Data.Add("Result", "File type invalid");
                    logEntry.Data.Add("File", tempFile.Name);
                    log.WriteToLog(logEntry);
                    throw new Exception("File type invalid");
                }
            }
            catch (Exception e)
            {
                // The log entry records the extraction directory, which is still null if the
                // failure came before the directory was chosen.
                logEntry = new LogEntry { Level = LogLevel.Debug, Message = e.Message };
                logEntry.Data.Add("Path", _dvrcabExtractionPath);
                log.WriteToLog(logEntry);
                // A worker that the cancel let go leaves the callbacks and the flag to the
                // extraction started after it.
                if (_dvrlibExtractionWorker == Thread.CurrentThread)
                {
                    // Copied into a local for the same reason as the complete callback. A cancel
                    // clears it before aborting, so an aborted worker finds none.
                    var callback = _dvrlibExtractionErrorCallback;
                    if (callback != null)
                    {
                        log.WriteToLog("Invoke Callback", LogLevel.Debug);
                        callback(e);
                        log.WriteToLog("Callback Return", LogLevel.Debug);
                    }
                    else
                    {
                        log.WriteToLog("Callback Skipped", LogLevel.Debug);
                    }
                    // Callbacks and flag are reset only by the worker that is still current. This
                    // matches the guard above.
                    _dvrlibExtractionCompleteCallback = null;
                    _dvrlibExtractionErrorCallback = null;
                    _isDriverLibraryExtractionInProgress = false;
                }
            }
        }
        //<summary>
        //Load list of updates available in extracted directory
        //</summary>
        private void GetDriverInfo()
        {
            // Reloads the inventory, locates the manifest in the extracted CAB, and has a
            // DriverLibraryAnalyzer list the drivers that match the system ID, OS version and
            // architecture. It sets _dvrcabManifestContent and _driversList, and throws on any
            // failure.
            try
            {
                var log = new Logger();
                var logEntry = new LogEntry();
                log.WriteToLog("Retrieve system inventory data...", LogLevel.Normal);
                // The inventory is read again rather than taken from an earlier lookup. The shared
                // field therefore holds the data this list was built from.
                _scanInventory = GetInventoryData();
                if (_scanInventory == null)
                {
                    _isScanSystemRequired = true;
                    throw new ApplicationException("Load of system inventory data failed");
                }
                var systemId = _scanInventory.GetSystemID();
                var osInfo = _scanInventory.GetOperatingSystemInfo();
                //Identify System Manifest 
                _dvrlibManifestPath = Path.Combine(_dvrcabExtractionPath, _dvrLibManifestInternalFilePath.TrimStart('\\', '/'));
                // Leading slashes were stripped from the internal path so that Path.Combine keeps
                // the extraction directory. A rooted second argument would make Path.Combine
                // return that argument alone.
                if (File.Exists(_dvrlibManifestPath))
                {
                    // The manifest's own path is stored on it, so later users know which file it
                    // came from.
                    _dvrcabManifestContent = XmlSerialized.LoadFromFile<DriverLibraryManifest>(_dvrlibManifestPath);
                    _dvrcabManifestContent.FilePath = _dvrlibManifestPath;
                    logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Driver library manifest loaded" };
                    logEntry.Data.Add("ReleaseID", _dvrcabManifestContent.ReleaseID);
                    logEntry.Data.Add("CreatedDate", _dvrcabManifestContent.Timestamp.ToString());
                    logEntry.Data.Add("Version", _dvrcabManifestContent.Version);
                    log.WriteToLog(logEntry);
                    // The analyzer is built from the manifest and the system facts. GetDrivers
                    // then reads the drivers from the extracted tree.
                    _dvrLibraryAnalyzer = new DriverLibraryAnalyzer(systemId, osInfo.Version,
                                                                    osInfo.Arch, _dvrcabManifestContent);
                    _driversList = _dvrLibraryAnalyzer.GetDrivers(_dvrcabExtractionPath);
                }
                // Manifest not at the expected location - search the extracted directory for it
                else
                {
                    // Fallback search through the whole extraction tree. The first manifest that
                    // yields at least one driver wins. If none yields drivers, the last manifest
                    // that loaded is kept with its empty list. If none loads, the extraction fails,
                    // rather than report the manifest and list of an earlier library.
                    _dvrcabManifestContent = null;
                    _driversList = null;
                    // Searches every subdirectory of the extraction directory with a pattern built
                    // from the manifest file name in the settings. Files are tried in the order
                    // GetFiles returns them.
                    var files = Directory.GetFiles(_dvrcabExtractionPath, "*\\" + InternalSettings.Default.DriverLibraryManifestFileName, SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        try
                        {
                            // Files that no longer exist by the time they are tried are skipped.
                            if (File.Exists(file))
                            {
                                // A file that fails to load or analyse throws into the inner
                                // catch. That file is logged, and the loop moves on to the next
                                // one.
                                _dvrcabManifestContent = XmlSerialized.LoadFromFile<DriverLibraryManifest>(file);
                                _dvrcabManifestContent.FilePath = file;
                                logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Driver library manifest loaded" };
                                logEntry.Data.Add("ReleaseID", _dvrcabManifestContent.ReleaseID);
                                logEntry.Data.Add("CreatedDate", _dvrcabManifestContent.Timestamp.ToString());
                                logEntry.Data.Add("Version", _dvrcabManifestContent.Version);
                                log.WriteToLog(logEntry);
                                _dvrLibraryAnalyzer = new DriverLibraryAnalyzer(systemId, osInfo.Version, osInfo.Arch, _dvrcabManifestContent);
                                _driversList = _dvrLibraryAnalyzer.GetDrivers(_dvrcabExtractionPath);
                                // The search stops at the first manifest that yields any driver.
                                // Otherwise the loop goes on, replacing the manifest and list each
                                // time.
                                if (_driversList.Count > 0)
                                { break; }
                            }
                        }
                        catch (Exception exception)
                        {
                            logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Unable to load Manifest file" };
                            logEntry.Data.Add("ManifestFile", file);
                            logEntry.Data.Add("Exception", exception.Message);
                            log.WriteToLog(logEntry);
                        }
                    }
                    // The list stays null when no GetDrivers call in the loop assigned it one.
                    // That happens when there were no matching files, or when every file failed to
                    // load or analyse.
                    if (_driversList == null)
                    {
                        // Thrown inside the outer try, so it is logged by the catch below and
                        // rethrown to the worker. The worker then reports it.
                        throw new FileNotFoundException("No manifest file in the driver library could be loaded");
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the exception here, then uses a bare throw so the worker's catch gets it
                // with its original stack trace.
                var log = new Logger();
                log.WriteToLog(e);
                throw;
            }
        }
        // Stop extraction of System CAB - cancel
        public void CabExtraction_Cancel()
        {
            // The log entry records whether an extraction was marked running when the cancel was
            // asked for.
            Logger log = new Logger();
            LogEntry entry = new LogEntry { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("CabExtractionInProgress", _isDriverLibraryExtractionInProgress.ToString());
            log.WriteToLog(entry);

            // The callbacks are cleared before Abort, for the same reason as in
            // DetermineSystemDriverLibrary_Cancel. The flag is reset and the worker let go even if
            // Abort throws.
            if (_isDriverLibraryExtractionInProgress == true && _dvrlibExtractionWorker != null)
            {
                _dvrlibExtractionCompleteCallback = null;
                _dvrlibExtractionErrorCallback = null;
                try
                {
                    // Abort makes the worker's catch run. The callbacks have already been cleared,
                    // so that catch reports nothing.
                    _dvrlibExtractionWorker.Abort();
                    
                }
                catch (Exception error)
                {
                    // An exception from Abort is logged and not rethrown, so the caller's cancel
                    // does not fail.
                    log.WriteToLog(error);
                }
                finally
                {
                    _isDriverLibraryExtractionInProgress = false;
                    _dvrlibExtractionWorker = null;
                }
            }
            log.WriteToLog("Exit function", LogLevel.Debug);
        }

        #endregion

        #region Verify Driver Library
        /// <summary>
        /// A read-only view of the verify flag, for callers that poll the state.
        /// </summary>
        public bool VerifyDriverLibraryInProgress
        {
            get { return _isVerifyDriverLibraryInProgress; }
        }

        #endregion
    }
}
