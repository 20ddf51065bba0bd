using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Filter;
using Torritix.CommandUpdate.Inventory;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Torritix.CommandUpdate.Core
{
    public partial class Commands
    {
        // *** PUBLIC METHODS - DEVICE MONITOR ***

        /// <summary>
        /// Exports the inventory file to the given path.
        /// </summary>
        /// <param name="exportFilePath">Path to export the file to.</param>
        public void ExportInventory(string exportFilePath)
        {
            // Setup Log Entry with base info
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("ExportFile", exportFilePath);
            logger.WriteToLog(entry);

            var result = string.Empty;

            // Check if the inventory file exists
            if (File.Exists(_inventoryFile))
            {
                // Copy the existing inventory file to the new path
                File.Copy(_inventoryFile, exportFilePath, true);
                result = "Export Successful";
            }
            else
            {
                result = "No Inventory Available";
                // A missing inventory throws after only the entry log, so the exit log is written
                // only after a successful copy.
                throw new FileNotFoundException(result, _inventoryFile);
            }

            entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
            entry.Data.Add("Result", result);
            logger.WriteToLog(entry);
        }


        // *** PUBLIC METHODS - SCAN INVENTORY ***

        private ScanInventory GetInventoryData()
        {
            ScanInventory inventory = null;

            try
            {
                var logger = new Torritix.CommandUpdate.Logging.Logger();
                var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
                logger.WriteToLog(entry);

                // Retrieve the XML data
                string xml = null;

                // An empty DemoMode setting means normal mode; any other value is either a file
                // path or the name part of an embedded resource.
                if (InternalSettings.Default.DemoMode.Length == 0)
                {
                    entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Reading inventory.xml file" };
                    entry.Data.Add("InventoryPath", _inventoryFile);
                    logger.WriteToLog(entry);

                    logger.WriteToLog("Reading system inventory.xml file", LogLevel.Debug);
                    if (File.Exists(_inventoryFile))
                    {
                        xml = File.ReadAllText(_inventoryFile);
                    }
                    else
                    {
                        _isScanSystemRequired = true;
                        throw new FileNotFoundException("Inventory file not found", _inventoryFile);
                    }
                }
                else
                {
                    // Demo mode reads the inventory from the given file or from an embedded "Inventory.{DemoMode}.xml" resource
                    entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Using \"Demo\" Inventory" };
                    entry.Data.Add("DemoMode", InternalSettings.Default.DemoMode);
                    logger.WriteToLog(entry);

                    // A DemoMode value naming an existing file wins over an embedded resource of
                    // the same name.
                    if (File.Exists(InternalSettings.Default.DemoMode))
                    {
                        xml = File.ReadAllText(InternalSettings.Default.DemoMode);
                    }
                    else
                    {
                        // Check for embedded resource file
                        var assembly = Assembly.GetExecutingAssembly();
                        List<string> resources = new List<string>(assembly.GetManifestResourceNames());
                        string resourceName = String.Format("Torritix.CommandUpdate.Core.Resource.Inventory.{0}.xml", InternalSettings.Default.DemoMode);
                        if (resources.Contains(resourceName))
                        {
                            using (StreamReader stream = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
                            {
                                xml = stream.ReadToEnd();
                            }

                            // The demo resource is written over the real inventory path, so later
                            // reads and ExportInventory see the demo data.
                            File.WriteAllText(_inventoryFile, xml);
                        }
                        else
                        {
                            // An unknown demo name does not throw; xml stays null and the method
                            // returns null with the scan-required flag set.
                            _isScanSystemRequired = true;
                            entry = new LogEntry() { Level = LogLevel.Debug, Message = "Requested demo inventory not valid" };
                            entry.Data.Add("ResourceName", resourceName);
                            logger.WriteToLog(entry);
                        }
                    }
                }

                // An empty file also counts as no inventory and requests a new system scan, the
                // same as a missing one.
                if (!string.IsNullOrEmpty(xml))
                {
                    inventory = new ScanInventory(xml);
                }
                else
                {
                    _isScanSystemRequired = true;
                }

                logger.WriteToLog("Exit function", LogLevel.Debug);
            }
            catch (Exception ex)
            {
                var logger = new Logger();
                logger.WriteToLog(ex);
                // The exception is logged here and rethrown, so the public wrappers log it a
                // second time before they swallow it.
                throw;
            }

            return inventory;
        }

        public List<InvColDevice> GetSystemDevicesFromInventory()
        {
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(entry);

            List<InvColDevice> devices = null;

            // Retrieve device list from file
            try
            {
                var inventory = GetInventoryData();
                if (inventory != null)
                {
                    devices = inventory.GetSystemDevices();
                }
            }
            catch (Exception ex)
            {
                // Every read failure is turned into a null result plus the scan-required flag, so
                // callers test for null instead of catching exceptions.
                logger.WriteToLog(ex);
                _isScanSystemRequired = true;
                devices = null;
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
            return devices;
        }

        public InvColOperatingSystem GetOperatingSystemFromInventory()
        {
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(entry);

            InvColOperatingSystem os = null;

            // Retrieve OS from file
            try
            {
                var inventory = GetInventoryData();
                if (inventory != null)
                {
                    os = inventory.GetOperatingSystemInfo();
                }
            }
            catch (Exception ex)
            {
                logger.WriteToLog(ex);
                _isScanSystemRequired = true;
                os = null;
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
            return os;
        }

        public string GetSystemIdFromInventory()
        {
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(entry);

            string systemId = string.Empty;

            // Retrieve system ID from file
            try
            {
                var inventory = GetInventoryData();
                if (inventory != null)
                {
                    systemId = inventory.GetSystemID();
                }
            }
            catch (Exception ex)
            {
                logger.WriteToLog(ex);
                _isScanSystemRequired = true;
                // Failure returns null, while a missing inventory returns an empty string, so
                // callers can tell the two cases apart.
                systemId = null;
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
            return systemId;
        }


        // *** PUBLIC METHODS - DETERMINE UPDATES ***

        /// <summary>
        /// Gets flag indicating if a check for updates is in progress
        /// </summary>
        public bool DetermineUpdatesInProgress { get { return _isDetermineUpdatesInProgress; } }

        /// <summary>
        /// Gets flag indicating if updates can be re-filtered without repeating the update check
        /// </summary>
        public bool CanReFilterUpdates { get { return _scanInventory != null && IsCatalogLoaded; } }

        /// <summary>
        /// Check for updates
        /// </summary>
        /// <param name="completeCallback">Required callback to receive update results</param>
        /// <param name="errorCallback">Additional optional callback triggered when a fatal error occurs</param>
        public void DetermineUpdates(DetermineUpdatesComplete completeCallback, FatalError errorCallback)
        {
            // Setup Log Entry with base info
            var logger = new Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(entry);

            // A second request while a worker is running is only logged; the new callbacks are not
            // stored and will never fire for this call.
            if (_isDetermineUpdatesInProgress)
            {
                logger.WriteToLog("Determine updates already running.", LogLevel.Debug);
            }
            else
            {
                // Store completeCallback to be fired when the thread-process ends
                _determineUpdatesCompleteCallback = completeCallback;
                _determineUpdatesErrorCallback = errorCallback;
                entry = new LogEntry() { Level = LogLevel.Debug, Message = "Setup Callbacks" };
                entry.Data.Add("Complete", (completeCallback != null).ToString());
                entry.Data.Add("Error", (errorCallback != null).ToString());
                logger.WriteToLog(entry);

                logger.WriteToLog("Starting determine updates thread worker...", LogLevel.Debug);
                // The flag is set before the thread starts, so a second call made at once sees the
                // run as already in progress.
                _isDetermineUpdatesInProgress = true;

                _determineUpdatesWorker = new Thread(DetermineUpdatesWorker);
                _determineUpdatesWorker.Name = "DetermineUpdatesWorker";
                _determineUpdatesWorker.Start();
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Determine Updates worker function - invoked as a new thread
        /// </summary>
        private void DetermineUpdatesWorker()
        {
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(entry);

            List<ComponentInfo> applicableUpdates = null;

            try
            {
                // if the catalog is not loaded, we need to download/load it first
                if (!IsCatalogLoaded)
                {
                    // The catalog is loaded once and reused; after a load attempt the flag is
                    // checked again so a failed load stops the run instead of analysing with no
                    // catalog.
                    this.CatalogLoad();
                    if (!IsCatalogLoaded)
                    {
                        throw new ApplicationException("Load of update catalog data failed");
                    }
                }

                _scanInventory = this.GetInventoryData();

                // A missing inventory file already throws inside GetInventoryData; a null here
                // means the data came back empty, and both paths set the scan-required flag.
                if (_scanInventory == null)
                {
                    _isScanSystemRequired = true;
                    throw new ApplicationException("Load of system inventory data failed");
                }

                var analyzer = new DupCatalogAnalyzer(_scanInventory, _catalog);
                var isSystemSupported = analyzer.IsSystemSupported();

                // A release ID made only of whitespace counts as unset and falls back to the full
                // update list.
                if (!string.IsNullOrWhiteSpace(ForceSingleUpdate_ReleaseID))
                {
                    applicableUpdates = analyzer.GetSystemUpdates(ForceSingleUpdate_ReleaseID);
                }
                else
                {
                    applicableUpdates = analyzer.GetSystemUpdates(null);
                }

                if (ExcludeIgnoredDevices)
                {
                    // Get ignored device IDs from the Registry
                    var sysReg = new SystemRegistry();
                    var ignoreList = sysReg.GetAllValueNamesAndAllValueDataFromAKey(InternalSettings.RegistryIgnoreListPath);

                    var ignoreDevices = new List<string>(ignoreList.Keys);

                    // Filter out all applicable updates with a matching ignored device ID
                    foreach (var componentID in ignoreDevices)
                    {
                        // Each ignored ID narrows the list again, so an update is dropped if it
                        // matches any name in the ignore key; the value data read with the names
                        // is not used.
                        applicableUpdates = applicableUpdates.Where(component => !component.SoftwareComponentHasComponentID(componentID)).ToList();
                    }
                }

                // ISV catalog logic to remove updates without ISVCertification data
                if (InternalSettings.Default.CatalogType == ClientCatalogType.ISV)
                {
                    // For ISV catalog log updates without certification data
                    var updatesWithoutCertification = applicableUpdates.Where(component => component.ISVCertifications == null ||
                        component.ISVCertifications.ISVCertificationList == null || !component.ISVCertifications.ISVCertificationList.Any());
                    if (updatesWithoutCertification.Any())
                    {
                        var releaseIDs = string.Join(", ", updatesWithoutCertification.Select(x => x.ReleaseID).ToArray());
                        logger.WriteToLog(string.Format("{0} ISV updates found in ISV catalog with no certification data. ReleaseIDs: {1}", updatesWithoutCertification.Count().ToString(), releaseIDs), LogLevel.Normal);
                    }

                    // Remove any updates with no certifications
                    applicableUpdates = applicableUpdates.Where(component => component.ISVCertifications != null &&
                        component.ISVCertifications.ISVCertificationList != null && component.ISVCertifications.ISVCertificationList.Any()).ToList();
                }


                string report = string.Empty;
                // Dependency, filter, prerequisite and size steps run only when there is at least
                // one update; with none, the callback still fires with the empty or null list and
                // the analyzer report.
                if (applicableUpdates != null && applicableUpdates.Count > 0)
                {
                    // Load out all the dependency info from the dependency table
                    applicableUpdates = analyzer.GetDependencyInformation(applicableUpdates);
                    _componentsDepData = applicableUpdates;

                    // Updates that have a dependency, are a dependency, or are dock updates skip
                    // DupFilters and are added back unchanged, so the filter can never drop one
                    // half of a dependency pair.
                    var unfilteredUpdates = applicableUpdates.Where(component => !component.HasDependency).Where(component => !component.IsDependency).Where(component=>!component.IsDockUpdate).ToList();
                    // This predicate is the exact negation of the one above, so every applicable
                    // update lands in exactly one of the two lists.
                    var filterBlockedUpdates = applicableUpdates.Where(component => component.HasDependency || component.IsDependency || component.IsDockUpdate).ToList();

                    // Filter out updates depending on setup config and location in the directory tree
                    _filter = new DupFilters(unfilteredUpdates);
                    var filteredUpdates = _filter.GetFilteredComponents();

                    // Add the results to list of filtered updates
                    filterBlockedUpdates.AddRange(filteredUpdates);
                    // The bypassed updates come first in the merged list, followed by the filtered
                    // ones.
                    applicableUpdates = filterBlockedUpdates;

                    // Load out all the prerequisite info from the prerequisite table
                    applicableUpdates = analyzer.GetPrerequisiteComponents(applicableUpdates);
                    
                    // Load HTTPS file sizes from catalog data
                    _catalog.LoadFileSizes(applicableUpdates);
                }

                report = analyzer.Report;

                // Report back determine updates results
                var completeCallback = _determineUpdatesCompleteCallback;
                if (completeCallback != null)
                {
                    logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                    completeCallback(applicableUpdates, isSystemSupported, report);
                    logger.WriteToLog("Callback Return", LogLevel.Debug);
                }
                else
                {
                    logger.WriteToLog("Callback Skipped", LogLevel.Debug);
                }
            }
            catch (Exception ex)
            {
                entry = new LogEntry() { Level = LogLevel.Debug, Message = ex.Message };
                entry.Data.Add("Error", ex.GetType().ToString());
                entry.Data.Add("CatalogLoaded", IsCatalogLoaded.ToString());
                entry.Data.Add("InventoryPath", _inventoryFile);
                entry.Data.Add("Inventory", (_scanInventory == null) ? "Null" : "Instance");
                entry.Data.Add("Filter", (_filter == null) ? "Null" : "Instance");
                logger.WriteToLog(entry);

                // Report back error results; a worker that a cancel let go reports nothing, since
                // the callbacks may be those of the run started after it.
                var errorCallback = _determineUpdatesWorker == Thread.CurrentThread ? _determineUpdatesErrorCallback : null;
                if (errorCallback != null)
                {
                    logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                    errorCallback(ex);
                    logger.WriteToLog("Callback Return", LogLevel.Debug);
                }
                else
                {
                    logger.WriteToLog("Callback Skipped", LogLevel.Debug);
                }
            }
            finally
            {
                // Runs on success, on failure and on abort, so the in-progress flag and the stored
                // callbacks never outlive one worker run. A worker that a cancel let go leaves them
                // to the run started after it.
                if (_determineUpdatesWorker == Thread.CurrentThread)
                {
                    _isDetermineUpdatesInProgress = false;
                    _determineUpdatesCompleteCallback = null;
                    _determineUpdatesErrorCallback = null;
                }
                logger.WriteToLog("Exit function", LogLevel.Debug);
            }
        }

        /// <summary>
        /// Method used to cancel Determine Updates
        /// </summary>
        public void DetermineUpdates_Cancel()
        {
            // Setup Log Entry with base info
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("DetermineUpdatesInProgress", _isDetermineUpdatesInProgress.ToString());
            logger.WriteToLog(entry);

            if (_isDetermineUpdatesInProgress && _determineUpdatesWorker != null)
            {
                _determineUpdatesCompleteCallback = null;
                _determineUpdatesErrorCallback = null;

                try
                {
                    // Abort only stops the worker thread; the callbacks are cleared first so a
                    // worker still running its catch or finally block finds them null and reports
                    // nothing to the caller.
                    _determineUpdatesWorker.Abort();
                }
                catch (Exception ex)
                {
                    entry = new LogEntry() { Level = LogLevel.Debug, Message = ex.Message };
                    entry.Data.Add("Error", ex.GetType().ToString());
                    entry.Data.Add("CatalogLoaded", IsCatalogLoaded.ToString());
                    entry.Data.Add("Filter", (_filter == null) ? "Null" : "Instance");
                    logger.WriteToLog(entry);
                }
                finally
                {
                    // The flag is reset even when Abort throws, so a later DetermineUpdates call
                    // can start a new worker instead of logging that one is already running. The
                    // worker is let go, so while it unwinds it leaves that new run alone.
                    _isDetermineUpdatesInProgress = false;
                    _determineUpdatesWorker = null;
                }
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Method to re-filter determined updates to identify updates that can be installed
        /// </summary>
        /// <returns>List of ComponentInfo that can be installed after download</returns>
        public List<ComponentInfo> ReFilterUpdates()
        {
            if (this.CanReFilterUpdates)
            {
                // Reuses the inventory and catalog already held from the last update check, so no
                // file or network load happens here; the ignore-list and ISV certification filters
                // are not applied in this path.
                var analyzer = new DupCatalogAnalyzer(_scanInventory, _catalog);
                var isSystemSupported = analyzer.IsSystemSupported();
                var applicableUpdates = analyzer.GetSystemUpdates(null);

                // Load out all the dependency info from the dependency table
                applicableUpdates = analyzer.GetDependencyInformation(applicableUpdates);
                _componentsDepData = applicableUpdates;

                var unfilteredUpdates = applicableUpdates.Where(component => !component.HasDependency).Where(component => !component.IsDependency).Where(component => !component.IsDockUpdate).ToList();
                var filterBlockedUpdates = applicableUpdates.Where(component => component.HasDependency || component.IsDependency || component.IsDockUpdate).ToList();

                // Filter out updates depending on setup config and location in the directory tree
                _filter = new DupFilters(unfilteredUpdates);
                var filteredUpdates = _filter.GetFilteredComponents();

                // Add the results to list of filtered updates
                filterBlockedUpdates.AddRange(filteredUpdates);
                applicableUpdates = filterBlockedUpdates;

                // Load out all the prerequisite info from the prerequisite table
                applicableUpdates = analyzer.GetPrerequisiteComponents(applicableUpdates);
                
                // Load HTTPS file sizes from catalog data
                _catalog.LoadFileSizes(applicableUpdates);

                return applicableUpdates;
            }

            // Null means there is no earlier inventory or no loaded catalog to re-filter from, not
            // that no updates apply.
            return null;
        }

        public List<ComponentInfo> DetermineUpdatesToInstall(List<ComponentInfo> components)
        {
            Torritix.CommandUpdate.Logging.Logger logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(entry);

            List<ComponentInfo> filteredComponents = null;

            // Determine which of the given updates can be installed
            try
            {
                // Depends on the inventory kept by an earlier update check; any exception is
                // logged and null is returned.
                DupCatalogAnalyzer analyzer = new DupCatalogAnalyzer(_scanInventory, _catalog);
                filteredComponents = analyzer.DetermineUpdatesToInstall(components);
            }
            catch (Exception ex)
            {
                logger.WriteToLog(ex);
            }

            entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
            logger.WriteToLog(entry);
            return filteredComponents;
        }


        // *** PUBLIC METHODS - DOWNLOADS ***

        /// <summary>
        /// Gets flag indicating if download is in progress
        /// </summary>
        public bool DownloadInProgress { get { return _isDownloadInProgress; } }

        /// <summary>
        /// Initiates update file download process
        /// </summary>
        /// <param name="updates">List of updates to download</param>
        /// <param name="completeCallback">Required callback function to monitor download completion</param>
        /// <param name="progressCallback">Required callback function to monitor download progress</param>
        /// <param name="errorCallback">Optional callback function to monitor download errors</param>
        public void DownloadUpdates(List<ComponentInfo> updates, DownloadsComplete completeCallback, DownloadsProgress progressCallback, FatalError errorCallback)
        {
            // Setup Log Entry with base info
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(entry);

            if (_isDownloadInProgress)
            {
                logger.WriteToLog("Download already running.", LogLevel.Debug);
            }
            else
            {
                // Prepare a list to be used to pull the filenames after the download is complete
                _downloadedComponents = null;
                // Counters start at zero because the file-done handler only increments them.
                _filesCompleted = 0;
                _filesFailed = 0;

                _downloadCompleteCallback = completeCallback;
                _downloadProgressCallback = progressCallback;
                _downloadErrorCallback = errorCallback;
                entry = new LogEntry() { Level = LogLevel.Debug, Message = "Setup Callbacks" };
                entry.Data.Add("Complete", (completeCallback != null).ToString());
                entry.Data.Add("Progress", (progressCallback != null).ToString());
                entry.Data.Add("Error", (errorCallback != null).ToString());
                logger.WriteToLog(entry);

                var catalog = DupCatalog.CreateCustomCatalog(updates);
                var path = Path.Combine(UserSettings.Default.TempDownloadDirectory, InternalSettings.Default.DownloadsCatalogFile);

                entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Starting download..." };
                var count = 1;
                // Items are numbered from 1 in the log, for example three updates give keys
                // "Download Item 1" to "Download Item 3".
                updates.ForEach(item => { entry.Data.Add("Download Item " + count++, "(" + item.ReleaseID + ") " + item.Name); });
                logger.WriteToLog(entry);

                _downloader = catalog.Save(path);

                // The in-progress flag is set once Save has started the download, so a setup that
                // throws leaves no download marked as running; it is not reset in this method, and
                // stays true until the download handlers attached below clear it.
                _isDownloadInProgress = true;

                // Handlers are attached after Save returns the downloader, so any event the
                // downloader raises before this point is not received.
                _downloader.DownloadEnded += new DownloadEndedDelegate(this.DownloadUpdates_DownloadDone);
                _downloader.DownloadTaskComplete += new DownloadTaskCompleteDelegate(this.DownloadUpdates_FileDone);
                _downloader.DownloadProgress += new DownloadProgressDelegate(this.DownloadUpdates_DownloadProgress);
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Retry the failed downloads from a previous call to DownloadUpdates
        /// </summary>
        /// <param name="completeCallback">Required callback function to monitor download completion</param>
        /// <param name="progressCallback">Required callback function to monitor download progress</param>
        /// <param name="errorCallback">Optional callback function to monitor download errors</param>
        public void DownloadRetry(DownloadsComplete completeCallback, DownloadsProgress progressCallback, FatalError errorCallback)
        {
            // Setup Log Entry with base info
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(entry);

            if (_isDownloadInProgress)
            {
                logger.WriteToLog("Download already running.", LogLevel.Debug);
            }
            else
            {
                _downloadCompleteCallback = completeCallback;
                _downloadProgressCallback = progressCallback;
                _downloadErrorCallback = errorCallback;
                entry = new LogEntry() { Level = LogLevel.Debug, Message = "Setup Callbacks" };
                entry.Data.Add("Complete", (completeCallback != null).ToString());
                entry.Data.Add("Progress", (progressCallback != null).ToString());
                entry.Data.Add("Error", (errorCallback != null).ToString());
                logger.WriteToLog(entry);

                logger.WriteToLog("Starting download retry...", LogLevel.Debug);

                // Force the download count to be recalculated
                _filesFailed = 0;
                // Files that already succeeded count as completed, so after a retry the completed
                // total covers both runs; the failed count starts again from zero.
                _filesCompleted = _downloader.GetDownloads().Count(token => token.Result == Result.Success);

                // Setup event handlers so the calling program can track the download progress
                _downloader.DownloadEnded += new DownloadEndedDelegate(this.DownloadUpdates_DownloadDone);
                _downloader.DownloadTaskComplete += new DownloadTaskCompleteDelegate(this.DownloadUpdates_FileDone);
                _downloader.DownloadProgress += new DownloadProgressDelegate(this.DownloadUpdates_DownloadProgress);

                // Retry the failed downloads; the flag is set before the retry starts, so a retry
                // that ends at once clears it.
                _isDownloadInProgress = true;
                _downloader.RetryErroredDownloads();
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        private void DownloadUpdates_DownloadProgress(DownloadProgress results)
        {
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("CurrentDownloads", results.CurrentDownloads.ToString());
            entry.Data.Add("TotalDownloads", results.TotalDownloads.ToString());
            entry.Data.Add("DownloadedBytes", results.DownloadedBytes.ToString());
            entry.Data.Add("TotalBytes", results.TotalBytes.ToString());
            // TotalBytes of zero gives a float division by zero, which yields NaN or infinity
            // instead of throwing; for example 512 of 2048 bytes logs 25.
            entry.Data.Add("Percent", ((int)(((float)results.DownloadedBytes / (float)results.TotalBytes) * 100)).ToString());
            logger.WriteToLog(entry);

            // The callback is copied into a local so a field change on another thread cannot null
            // it between check and call.
            var callback = _downloadProgressCallback;
            if (callback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                callback(results);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        private void DownloadUpdates_FileDone(Token token, DownloadStatus result)
        {
            var logger = new Torritix.CommandUpdate.Logging.Logger();
            var entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };

            // Any result other than Success counts as failed, so the two counters together equal
            // the number of finished files.
            if (token.Result == Result.Success)
            {
                _filesCompleted++;
            }
            else
            {
                _filesFailed++;
            }

            entry.Data.Add("Type", "Completion");
            entry.Data.Add("CurrentDownloads", _downloader.CurrentDownloads.ToString());
            entry.Data.Add("TotalDownloads", _downloader.TotalDownloads.ToString());
            entry.Data.Add("Completed", _filesCompleted.ToString());
            entry.Data.Add("Failed", _filesFailed.ToString());
            logger.WriteToLog(entry);

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }
    }
}
