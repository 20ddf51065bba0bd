using System;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.IO;


using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Utilities;


namespace Torritix.CommandUpdate.Download
{
    /// <summary>
    /// Checks the catalog for an inventory collector version that differs from the local one,
    /// downloads it, verifies its signature and swaps it in with a backup. Work runs on a worker
    /// thread, and the result goes back through the completed callback, or the fatal error callback
    /// on an unexpected exception.
    /// </summary>
    public class InventoryComponentUpdate
    {
        private Logger _logger = new Logger();
        private InternalUpdateCompletedCallback _completedCallback;
        private InternalUpdateFatalErrorCallback _fatalErrorCallback;

        private DupCatalogManifest _repository = null;
        private InventoryComponent _cachedLatestComponent = null;

        private Thread _worker = null;
        /// <summary>
        /// Set once the local file system has been changed; after that TryCancel refuses to abort
        /// so a half-finished swap is not left behind.
        /// </summary>
        private bool _dontAbort = false;

        private bool _isLocationTorritix = true;
        private string _icDestinationPath = string.Empty;

        private InventoryCollector _invCol = new InventoryCollector();

        /// <summary>
        /// One time object with the purpose of initialzing an object with the InventoryCollectorUpdateCompletedCallback
        /// </summary>
        public InventoryComponentUpdate(InternalUpdateCompletedCallback completedCallback, InternalUpdateFatalErrorCallback errorCallback)
        {
            _completedCallback = completedCallback;
            _fatalErrorCallback = errorCallback;
        }

        /// <summary>
        /// Asynchronous method which downloads and replaces the InventoryCollector if a newer one exists.  
        /// On completion TryInstallLatestVerison calls back to the caller to notify that the install process has ended.
        /// This method is only called if the caller knows there is an update available. 
        /// </summary>
        public void TryInstallLatestVersion()
        {
            try
            {
                // Only the thread start is guarded here; exceptions inside InstallAsync are
                // handled on the worker thread itself.
                ThreadStart workerDelegate = new ThreadStart(InstallAsync);
                _worker = new Thread(workerDelegate);
                _worker.Name = "InternalUpdateInventoryCollector";
                _worker.Start();
            }
            catch (Exception ee)
            {
                LogEntry entry = new LogEntry();
                entry.Message = "An Exception occurred while executing InstallLatestVersion";
                entry.Data.Add("Exception", ee.ToString());
                entry.Level = LogLevel.Debug;
                _logger.WriteToLog(entry);
            }
        }

        /// <summary>
        /// If not yet in the middle of replacing the local inventory collector we can abort the install, otherwise don't.
        /// </summary>
        /// <returns>true if it's safe to abort and the thread is aborted, false if no.</returns>
        public bool TryCancel()
        {
            bool isCanceled = false;
            // _dontAbort is written by the worker thread and read here without locking, so a
            // cancel can still race with the start of the file swap.
            if (_dontAbort == false)
            {
                if (_worker != null)
                {
                    try
                    {
                        _worker.Abort();
                    }
                    catch (Exception ie)
                    {
                        LogEntry entry = new LogEntry();
                        entry.Level = LogLevel.Debug;
                        entry.Message = ie.Message;
                        entry.Data.Add("Error", ie.GetType().ToString());
                        _logger.WriteToLog(entry);
                    }
                    finally
                    {
                        // Reported as cancelled even if Abort threw, because the exception is only
                        // logged.
                        isCanceled = true;
                    }
                }
            }

            return isCanceled;
        }

        /// <summary>
        /// Main access method for the class.  Each call to this method results in the following:
        /// 1.) Checks for an update.
        /// 2.) If update available, backs up old Inventory Collector, and starts install.
        /// 3.) Notifies caller when finished update. 
        /// </summary>
        private void InstallAsync()
        {
            int timeOut = UserSettings.Default.ComponentTimeout;
            InternalUpdateResults updateResults = new InternalUpdateResults();
            updateResults.InternalUpdateType = InternalUpdateTypes.InventoryCollector;
            // Reset on every run so a cancel is allowed again until InstallNewVersion starts
            // touching files.
            _dontAbort = false;

            try
            {
                // Replaces the result created above; if this call is aborted, the abort handler
                // reports the earlier result, which has only the update type set.
                updateResults = IsICUpdateAvailable();

                if (updateResults.IsUpdateAvailable == true)
                {
                    // Runs only when the check asked for an install. Both the equal-version case
                    // and a missing local file count as available.
                    updateResults.IsUpdateCompleted = InstallNewVersion(timeOut);
                }

                if (_completedCallback != null)
                {
                    try
                    {
                        // A throwing callback is only logged, so the worker thread still ends
                        // normally.
                        _completedCallback(updateResults);
                    }
                    catch (Exception ece)
                    {
                        LogEntry entry = new LogEntry();
                        entry.Message = "An Exception occurred while executing InternalUpdateCompletedCallback";
                        entry.Data.Add("Exception", ece.ToString());
                        entry.Level = LogLevel.Debug;
                        _logger.WriteToLog(entry);
                    }
                }

            }
            catch (ThreadAbortException)
            {
                if (_completedCallback != null)
                {
                    try
                    {
                        _completedCallback(updateResults);
                    }
                    catch (Exception ece)
                    {
                        LogEntry entry = new LogEntry();
                        entry.Message = "An Exception occurred while executing InternalUpdateCompletedCallback after cancel";
                        entry.Data.Add("Exception", ece.ToString());
                        entry.Level = LogLevel.Debug;
                        _logger.WriteToLog(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                if (_fatalErrorCallback != null)
                {
                    // The fatal error callback is not wrapped in its own try, unlike the completed
                    // callback.
                    _fatalErrorCallback(ex);
                }

                _logger.WriteToLog(String.Format("Inventory Component Update Fatal Error: {0}, Process Aborted", ex.GetType()), LogLevel.Debug);
            }
        }  

        /// <summary>
        /// Determines if the catalog holds an Inventory Collector version that should replace the one on the local host. 
        /// </summary>
        /// <returns></returns>
        public InternalUpdateResults IsICUpdateAvailable()
        {
            InternalUpdateResults results = new InternalUpdateResults();
            results.InternalUpdateType = InternalUpdateTypes.InventoryCollector;
            
            string localInventoryCollectorVersion = string.Empty;
            InventoryComponent latestComponent = null;

            try
            {
                // A missing local collector throws FileNotFoundException; the version then stays
                // empty and is still compared with the catalog version below.
                localInventoryCollectorVersion = _invCol.GetCurrentInstalledVersion();
                results.LocalVersion = localInventoryCollectorVersion;
            }
            catch (FileNotFoundException)
            {
                _logger.WriteToLog("Local Inventory Collector Not Found!", LogLevel.Diagnostic);    // If we're running an update there must be one locally.  If for some reason not we fall through.
                // This can be overridden below: no catalog component, or an exception during the
                // catalog lookup, sets it back to false.
                results.IsUpdateAvailable = true;                                                   // We should update the local one.
            }

            try
            {
                latestComponent = GetLatestCatalogInventoryComponent();
                if (latestComponent == null)
                {
                    _logger.WriteToLog("Not able to obtain Inventory Collector version information in catalog(s), skip IC update.", LogLevel.Debug);
                    // No catalog component means no update, even when the local collector is
                    // missing.
                    results.IsUpdateAvailable = false;          // If we cannot get the latest catalog then we will not update and log the event.  
                    return results;
                }

                results.UpdateVersion = latestComponent.VendorVersion;
                VersionCompareResult compareResult = Versioning.VersionCompare(localInventoryCollectorVersion, latestComponent.VendorVersion);

                LogEntry entry = new LogEntry();
                entry.Message = "Inventory Collector Versions";
                entry.Data.Add("LocalVersion", localInventoryCollectorVersion);
                entry.Data.Add("CatalogVersion", latestComponent.VendorVersion);

                if (!string.IsNullOrEmpty(latestComponent.ReleaseID))
                {
                    entry.Data.Add("CatalogReleaseID", latestComponent.ReleaseID);
                }

                if (!string.IsNullOrEmpty(latestComponent.ReleaseDate))
                {
                    entry.Data.Add("CatalogReleaseDate", latestComponent.ReleaseDate);
                }

                entry.Data.Add("Compare", compareResult.ToString());

                entry.Level = LogLevel.Diagnostic;
                _logger.WriteToLog(entry);

                if (compareResult == VersionCompareResult.VersionEqual || compareResult == VersionCompareResult.VersionLesser)
                {
                    // A newer catalog version is installed; an equal version is still reinstalled,
                    // so a local copy with the same version is replaced by the catalog file.
                    results.IsUpdateAvailable = true;                   // We want to replace the file in this case.
                }
                else if (compareResult == VersionCompareResult.VersionGreater)          // Downgrade possible only with internal settings override
                {
                    if (InternalSettings.Default.AllowInvColDowngrade == true)
                    {
                        _logger.WriteToLog("Inventory collector component downgrades are currently enabled.", LogLevel.Debug);
                    }
                    else
                    {
                        _logger.WriteToLog("Inventory collector component downgrades are disabled.", LogLevel.Debug);
                    }

                    // VersionGreater is the downgrade case; it installs only when the internal
                    // setting allows it.
                    results.IsUpdateAvailable = InternalSettings.Default.AllowInvColDowngrade;
                }
            }
            catch (Exception ece)
            {
                // Any failure in the catalog lookup or comparison disables the update for this
                // run.
                _logger.WriteToLog(ece.ToString(), LogLevel.Debug);
                results.IsUpdateAvailable = false;
            }

            return results;
        }

        /// <summary>
        /// Downloads the new InventoryCollector and puts it in the temp directory.
        /// If the downloaded InventoryCollector has a valid signature and the local one does not, the downloaded one is moved in place.
        /// If both are valid we back up the current InventoryCollector, install the new one, and restore the backup if the new one does not verify.
        /// </summary>
        public bool InstallNewVersion(int timeout)
        {
            // Returns true only when the new file is in place and, on the backup path, verifies
            // after the move.
            bool isInstalled = false;

            // On failure this leaves _icDestinationPath empty, which is the only failure signal
            // checked next.
            DownloadLatestCollector();
            if (string.IsNullOrEmpty(_icDestinationPath))
            {
                _logger.WriteToLog("Unable to download new Inventory Component version.", LogLevel.Debug);
                return isInstalled;
            }

            // From here on TryCancel will not abort the thread.
            _dontAbort = true;      // We've changed the file system of the local machine now. 

            FileInfo fileInfo = new FileInfo(_icDestinationPath);

            Secure verifyUtility = new Secure(true);
            //already checked once in download task, but ensuring this is the valid one
            if (fileInfo.Exists && verifyUtility.Verify(_icDestinationPath))
            {
                

                // An empty local path ends the method early, without the success or failure log
                // entry below.
                string icLocalPath = _invCol.GetUnverifiedLocation();
                if (string.IsNullOrEmpty(icLocalPath))
                {
                    return isInstalled;
                }
                
                // If the local collector does not verify, it is overwritten without a backup.
                // BackupLocalFile and RestoreLocalFile both accept only signed files, so there
                // would be nothing to restore.
                if (!verifyUtility.Verify(icLocalPath))
                {
                    if (fileInfo.Exists)
                    {
                        try
                        {
                            // FileInfo.MoveTo fails with IOException if the target exists, so the
                            // local file is deleted first. Only IOException is caught here, so
                            // other exceptions reach InstallAsync and the fatal error callback.
                            File.Delete(icLocalPath);
                            fileInfo.MoveTo(icLocalPath);
                            isInstalled = true;
                        }
                        catch (IOException ioe)
                        {
                            _logger.WriteToLog(ioe.ToString(), LogLevel.Debug);
                        }
                    }
                    else
                    {
                        string msg = "Cannot updated local inventory component. The downloaded inventory component was deleted or moved.";
                        _logger.WriteToLog(msg, LogLevel.Debug);
                    }
                }
                else if (BackupLocalFile(icLocalPath))
                {
                    if (fileInfo.Exists)
                    {
                        try
                        {
                            fileInfo.MoveTo(icLocalPath);
                        }
                        catch (IOException ioe)
                        {
                            _logger.WriteToLog(ioe.ToString(), LogLevel.Debug);
                        }

                        // Also covers a failed move: the local name is then empty, so verification
                        // fails and the backup is restored.
                        if (!verifyUtility.Verify(icLocalPath))
                        {
                            if (RestoreLocalFile(icLocalPath + InternalSettings.Default.FileBackupExtension))
                            {
                                // The restore worked, but the update still counts as failed.
                                isInstalled = false;
                            }
                            else
                            {
                                string msg = "The downloaded iventory collector did not validate and we could not restore the previous executable";
                                _logger.WriteToLog(msg, LogLevel.Debug);
                            }
                        }
                        else
                        {
                            isInstalled = true;
                        }
                    }
                    else
                    {
                        string msg = "Cannot updated local inventory component. The downloaded inventory component was deleted or moved.";
                        _logger.WriteToLog(msg, LogLevel.Debug);
                    }

                    //we want to clean up now, once the files are restored --- we do not want to abort the upgrade from this point forwards.
                    string icbin = new FileInfo(icLocalPath).DirectoryName;
                    // Deletes every file with the backup extension in that folder, including the
                    // one just used for a restore.
                    CleanUpBackupFiles(icbin);
                }
            }

            LogEntry toLog = new LogEntry();

            if (isInstalled == true)
            {
                toLog.Message = "An attempt to update inventory collector succeeded.";
            }
            else
            {
                toLog.Message = "An attempt to update inventory collector failed.";
            }

            toLog.Level = LogLevel.Debug;
            _logger.WriteToLog(toLog);

            return isInstalled;
        }

        /// <summary>
        /// From the current repository downloads the latest inventory component.
        /// Populates the _icDestinationPath with the local download location on success.
        /// Pre: Repository has been filled with the latest repository to use for UpdatePeek
        /// Post: Inventory Collector downloaded from repository.
        /// </summary>
        private void DownloadLatestCollector()
        {
            // Relies on the cached catalog lookup. A null component throws NullReferenceException
            // here, which InstallAsync reports as a fatal error.
            InventoryComponent newInvComp = GetLatestCatalogInventoryComponent();

            string downloadFile = newInvComp.FilePath;
            string fileName = Path.GetFileName(downloadFile);

            if (string.IsNullOrEmpty(fileName))
            {
                // Used when the catalog path ends without a file name, so the temp path still
                // names a file.
                fileName = InternalSettings.Default.InvColTempName;
            }

            _icDestinationPath = Path.Combine(UserSettings.Default.TempDownloadDirectory, fileName);
            
            // Setup Proxy
            Proxy.Setup();

            // Setup Timeouts
            Defaults.IsDownloadMultiThreaded = UserSettings.Default.DownloadMultiThreaded;
            // These set process-wide download defaults from user settings before every download.
            Defaults.DownloadRequestTimeout = UserSettings.Default.DownloadRequestTimeout;
            Defaults.DownloadReadTimeout = UserSettings.Default.DownloadReadTimeout;
            Defaults.DownloadRetryCount = UserSettings.Default.DownloadRetries;

            Token token = new Token();
            token.SourcePath = downloadFile;
            token.DestinationPath = _icDestinationPath;
            // The download task checks the signature as well; InstallNewVersion checks it again
            // before using the file.
            token.Security = new Secure(true);
            
            token.ProtocolPolicy = ProtocolPolicy.Setting;

            LogEntry entry = new LogEntry();
            entry.Level = LogLevel.Debug;
            entry.Message = "Download Started";
            entry.Data.Add("Source", token.SourcePath);
            entry.Data.Add("Destination", token.DestinationPath);
            _logger.WriteToLog(entry);

            DownloadTask downloader = new DownloadTask();
            token = downloader.Download(token);

            if (token.Result == Result.Success)
            {
                entry = new LogEntry();
                entry.Level = LogLevel.Debug;
                entry.Message = "Inventory Collector Download Successful";
                _logger.WriteToLog(entry);
            }
            else
            {
                entry = new LogEntry();
                entry.Level = LogLevel.Debug;
                entry.Message = "Download of repository failed";
                entry.Data.Add("ErrorMessage", token.Message);
                _logger.WriteToLog(entry);
                // An empty path tells InstallNewVersion that the download failed.
                _icDestinationPath = string.Empty;
            }
        }

        /// <summary>
        /// Looks for our file backup extension and deletes it, making sure to remove read only flag.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns>false on failure to clean up, true if no failures</returns>
        private bool CleanUpBackupFiles(string dir)
        {
            // Returns false when the directory is missing, and also when any single delete fails;
            // the remaining files are still tried.
            bool isGood = false;
            if (Directory.Exists(dir))
            {
                DirectoryInfo directory = new DirectoryInfo(dir);
                FileInfo[] backupFiles = directory.GetFiles("*" + InternalSettings.Default.FileBackupExtension);
                isGood = true;
                foreach (FileInfo file in backupFiles)
                {
                    try
                    {
                        // Clears read-only and other attributes; otherwise Delete fails on a
                        // read-only file.
                        file.Attributes = FileAttributes.Normal;
                        file.Delete();
                    }
                    catch (Exception ee)
                    {
                        _logger.WriteToLog(ee.ToString(), LogLevel.Debug);
                        isGood = false;
                    }
                }
            }

            return isGood;
        }
        /// <summary>
        /// Parse out the file name from a path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>just file name</returns>
        private string GetFileName(string path)
        {
            // Splits only on forward slashes, as in URLs. A path with none gives an empty string,
            // not the whole input.
            string returnVal = string.Empty;

            int pos = path.LastIndexOf("/");
            if (pos > -1)
            {
                returnVal = path.Substring(pos + 1);
            }

            return returnVal;
        }

        /// <summary>
        /// Checks a local path to see if is verfied, if so restores to original name
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool RestoreLocalFile(string path)
        {
            bool isRestored = false;
            Secure verify = new Secure(true);

            // Only a backup that passes signature verification is moved back; otherwise this
            // returns false and the file stays as it is.
            if (verify.Verify(path))
            {
                try
                {
                    FileInfo backupFileInfo = new FileInfo(path);
                    // Replace removes every occurrence of the backup extension in the full path,
                    // including directory names, not only the trailing one.
                    FileInfo restoredFileInfo = new FileInfo(backupFileInfo.FullName.Replace(InternalSettings.Default.FileBackupExtension, string.Empty));
                    // MoveTo fails if the target exists, so the file that did not verify is
                    // deleted first.
                    File.Delete(restoredFileInfo.FullName);
                    backupFileInfo.MoveTo(restoredFileInfo.FullName);
                    isRestored = true;
                }
                catch (Exception ee)
                {
                    // push exception data to log
                    _logger.WriteToLog(ee.ToString(), LogLevel.Debug);
                    isRestored = false;
                }
            }

            return isRestored;
        }

        /// <summary>
        /// Backs up a local file to be put back in the event the download fails
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool BackupLocalFile(string path)
        {
            bool isBackedUp = false;
            Secure verify = new Secure(true);
            // An unsigned or invalid local file is not backed up, and this returns false.
            if (verify.Verify(path))
            {
                try
                {
                    FileInfo localFileInfo = new FileInfo(path);
                    FileInfo backupFileInfo = new FileInfo(localFileInfo.FullName + InternalSettings.Default.FileBackupExtension);
                    localFileInfo.MoveTo(backupFileInfo.FullName);
                    isBackedUp = true;
                }
                catch (Exception ee)
                {
                    _logger.WriteToLog(ee.ToString(), LogLevel.Debug);
                    isBackedUp = false;
                }
            }

            return isBackedUp;
        }

        /// <summary>
        /// Gets the latest catalog inv comp and returns it.
        /// </summary>
        /// <returns>top most and latest inv comp in all catalogs</returns>
        private InventoryComponent GetLatestCatalogInventoryComponent()
        {
            // The first result, including null, is cached. A later call returns it without
            // reloading, so a null result stays fixed for this object.
            if (_cachedLatestComponent != null)
            {
                return _cachedLatestComponent;
            }

            InventoryComponent invComp = null;
            DupCatalog catalog = null;

            if(_repository == null)
            {
                catalog = DupCatalog.LoadFirstAvailableUpdateCatalog();
                if (catalog != null)
                {
                    _repository = catalog.Manifest;
                    _isLocationTorritix = catalog.IsLocationTorritix;
                }
            }

            // Requires both a repository and a catalog loaded in this call. If _repository was set
            // earlier, catalog stays null and the fallback below is used.
            if (_repository != null && catalog != null)
            {
                invComp = catalog.LatestInventoryComponent();
            }


            if (invComp == null)
            {
                //if we don't have a repository, or the repository is not the vendor's own location and the network is online,
                //then we fall back to the vendor catalog for the inventory collector update.
                if (InternalSettings.Default.CatalogType == ClientCatalogType.PDK
                    || InternalSettings.Default.CatalogType == ClientCatalogType.ISV)
                {
                    bool hasConnection = false;
                    if (catalog == null)
                    {
                        // With no catalog at all, the network check is skipped and the vendor
                        // catalog is tried anyway.
                        hasConnection = true;
                    }
                    else if (!catalog.IsLocationTorritix)
                    {
                        CurrentSystem currentSystem = new CurrentSystem();
                        if (currentSystem.IsNetworkConnectionOnline())
                        {
                            hasConnection = true;
                        }
                    }

                    if (hasConnection == true)
                    {
                        // Loading the vendor catalog may change the global protocol policy, so it
                        // is saved here and put back afterwards.
                        ProtocolPolicy originalPolicy = ProtocolPolicy.Setting.Clone();
                        catalog = DupCatalog.LoadTorritixCatalog();
                        // A null return from LoadTorritixCatalog throws here before the policy is
                        // restored.
                        _repository = catalog.Manifest;
                        _isLocationTorritix = catalog.IsLocationTorritix;

                        if (_repository != null)
                        {
                            invComp = catalog.LatestInventoryComponent();
                        }
                        ProtocolPolicy.Setting = originalPolicy;
                    }
                }
            }

            _cachedLatestComponent = invComp;
            return invComp;
        }
   }
}
