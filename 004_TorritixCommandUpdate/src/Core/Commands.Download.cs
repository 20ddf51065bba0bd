/*
 * Finishes the download phase, prepares and runs the install phase, and starts the driver library
 * lookup for a partial Commands class. When the downloader reports its end,
 * DownloadUpdates_DownloadDone turns successful software component tokens into ComponentInfo
 * entries and merges in dependency data from _componentsDepData. It then hands them, with the
 * failed components, to the caller's completion callback. GetUpdatesToInstall can prune that list
 * before InstallUpdates builds a PackageManager whose events go to private handlers, which forward
 * them to callbacks stored in fields. In-progress flags block a second run of each operation, and
 * the cancel methods and end handlers clear the stored callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Apply;
using Torritix.CommandUpdate.Download;
using System.IO;
using Torritix.CommandUpdate.Logging;
using System.Xml.Linq;

namespace Torritix.CommandUpdate.Core
{
    public partial class Commands
    {
        #region Event Delegates
        /// <summary>
        /// Event when all the downloads have completed
        /// </summary>
        /// <param name="status">overall status of the downloads</param>
        private void DownloadUpdates_DownloadDone(DownloadStatus status)
        {
            // Runs as the downloader's end handler. It first collects the errors into one debug
            // log entry and a failed map, then rebuilds the successful list, then notifies the
            // caller.
            Logger logger = new Logger();
            LogEntry log = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            log.Data.Add("Total", _downloader.TotalDownloads.ToString());
            log.Data.Add("Completed", _filesCompleted.ToString());
            log.Data.Add("Failed", _filesFailed.ToString());

            // Keyed by ComponentInfo, but duplicates are kept out by the ReleaseID check below,
            // whatever equality ComponentInfo uses.
            Dictionary<ComponentInfo, DownloadStatus> failedComponents = new Dictionary<ComponentInfo, DownloadStatus>();
            if (_downloader.Errors.Count > 0)
            {
                int errorIndex = 1;
                foreach (KeyValuePair<Token, DownloadStatus> error in _downloader.Errors)
                {
                    // Only errors whose token is a Token<Component> holding a SoftwareComponent
                    // are logged and reported as failed; any other error token is passed over
                    // without a log line.
                    Token<Component> componentToken = error.Key as Token<Component>;
                    if (componentToken != null)
                    {
                        if (componentToken.Object is SoftwareComponent)
                        {
                            SoftwareComponent component = (SoftwareComponent)componentToken.Object;
                            // errorIndex only advances for reported errors, so the log keys run
                            // Error1, Error2 and so on without gaps.
                            log.Data.Add(String.Format("Error{0}", errorIndex++), String.Format("Release {0}: Code {1}, {2}", component.ReleaseID, error.Value.Code, error.Value.Message));

                            // The entry from _componentsDepData is preferred because it carries
                            // dependency information; a bare ComponentInfo built from the
                            // component is the fallback when no ReleaseID matches.
                            ComponentInfo failedComponent = _componentsDepData.Where(x => x.ReleaseID == component.ReleaseID).FirstOrDefault();
                            if (failedComponent == null)
                            {
                                failedComponent = new ComponentInfo(component);
                            }
                            // Only the first error per ReleaseID is kept. For example, two errors
                            // for the same release add one map entry with the first error's
                            // status, while both still appear in the log.
                            if (failedComponents.Where(x => x.Key.ReleaseID == failedComponent.ReleaseID).ToList().Count == 0)
                            {
                                failedComponents.Add(failedComponent, error.Value);
                            }

                            continue;
                        }
                    }
                } // foreach (KeyValuePair<Token, DownloadStatus> error in _downloader.Errors)
            } // if (_downloader.Errors.Count > 0)
            // Written after the loop so the counts and every error line land in a single entry.
            logger.WriteToLog(log);

            // The list is replaced rather than appended to, so it holds only this download run's
            // successes.
            _downloadedComponents = new List<ComponentInfo>();
            List<SoftwareComponent> components = new List<SoftwareComponent>();
            foreach (Token<Component> downloadToken in _downloader.GetDownloads())
            {
                // Only tokens whose Result is Success and whose object is a SoftwareComponent
                // count as downloaded.
                if (downloadToken.Result == Result.Success)
                {
                    if (downloadToken.Object is SoftwareComponent)
                    {
                        SoftwareComponent component = (SoftwareComponent)downloadToken.Object;
                        // FilePath is set only when the file is actually present at the
                        // destination; otherwise the component keeps whatever FilePath it already
                        // had.
                        if (File.Exists(downloadToken.DestinationPath))
                        {
                            component.FilePath = downloadToken.DestinationPath;
                        }
                        _downloadedComponents.Add(new ComponentInfo(component));
                    }
                }
            } // foreach (Token downloadToken in _downloader.GetDownloads())
            //lets make sure all the components have their dependencies
            if(0 < _downloadedComponents.Count)
            {
                // The guard skips the merge for an empty list. UpdateDependencyData throws when
                // _componentsDepData is null or empty, and it drops null entries.
                _downloadedComponents = UpdateDependencyData(_downloadedComponents, _componentsDepData);
            }
            
            // The flag is cleared before the callback runs, so code inside the callback sees the
            // download as finished.
            _isDownloadInProgress = false;
            if (_downloadCompleteCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                // failedComponents may be empty; it is still passed, never null.
                _downloadCompleteCallback(status, _downloadedComponents, failedComponents);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            } // if (callback != null)
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            // All three download callbacks are cleared after the completion callback returns, so
            // any callback set during that call is wiped as well, and a later download must supply
            // its own.
            _downloadErrorCallback = null;
            _downloadProgressCallback = null;
            _downloadCompleteCallback = null;

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Remove downloaded components that had a failed dependency from the list of components
        /// to install
        /// </summary>
        /// <param name="downloadedComponents">List of successful component downloads</param>
        /// <returns>list without packages with a failed dependency</returns>
        public List<ComponentInfo> GetUpdatesToInstall(List<ComponentInfo> downloadedComponents)
        {
            // Performs only a one-level check. A component is dropped when any direct child's
            // ReleaseID is missing from the input list. If A depends on B and B depends on the
            // failed C, B is removed but A stays, because B is still in the input list.
            Logger logger = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(entry);

            // Works on a copy so removals do not disturb the loop over downloadedComponents.
            List<ComponentInfo> downloadSuccess = new List<ComponentInfo>(downloadedComponents);
            
            try
            {
                foreach (ComponentInfo downloadedComp in downloadedComponents)
                {
                    if (downloadedComp.HasDependency)
                    {
                        List<DependencyTreeNode> childComponents = downloadedComp.Dependency.ChildDependencyComponents;
                        foreach (DependencyTreeNode childComponent in childComponents)
                        {
                            // The Contains test stops a component from being removed and logged
                            // again when several of its children are missing.
                            if (!downloadedComponents.Any(x => x.ReleaseID == childComponent.Component.ReleaseID)
                                && downloadSuccess.Contains(downloadedComp))
                            {
                                downloadSuccess.Remove(downloadedComp);
                                entry = new LogEntry() { Level = LogLevel.Normal, Message = String.Format("Removed {0} from successful downloaded updates, as a dependency update {1} failed to download", downloadedComp.ReleaseID, childComponent.Component.ReleaseID) };
                                logger.WriteToLog(entry);
                            }
                        }
                    }
                }
                // Besides returning the pruned list, this replaces _downloadedComponents, which is
                // the list InstallUpdates later applies.
                _downloadedComponents = downloadSuccess;
            }
            catch (Exception exception)
            {
                // On an exception the field keeps its previous value, but the copy is still
                // returned, possibly partly pruned.
                logger.WriteToLog(exception);
            }

            entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
            logger.WriteToLog(entry);
            return downloadSuccess;
        }

        /// <summary>
        /// Assign the dependency object from one to the other
        /// </summary>
        /// <param name="downloadedComponents"></param>
        /// <param name="componentsDepData"></param>
        internal List<ComponentInfo> UpdateDependencyData(List<ComponentInfo> downloadedComponents, List<ComponentInfo> componentsDepData)
        {
            // Callers must pass a non-null, non-empty dependency list; both cases throw before any
            // merge.
            if (componentsDepData == null)
            {
                throw new ArgumentNullException("componentsWithDepData", "Invalid components with dependency data list");
            }
            if (componentsDepData.Count == 0)
            {
                throw new ArgumentException("No components found to process", "componentsWithDepData");
            }

            List<ComponentInfo> returnList = new List<ComponentInfo>();

            ComponentInfo pkgToMerge;

            // Null entries are dropped from the result. Entries without a matching ReleaseID are
            // kept unchanged. The matched ComponentInfo objects are changed in place and returned,
            // not copied.
            foreach (ComponentInfo downloadedComp in downloadedComponents)
            {
                if (downloadedComp != null)
                {
                    // If several dependency entries share a ReleaseID, the first one in list order
                    // is used.
                    pkgToMerge = componentsDepData.Where(pkg => pkg.ReleaseID == downloadedComp.ReleaseID).FirstOrDefault();

                    if (pkgToMerge != null)
                    {
                        // These five fields are copied; all other fields of the downloaded entry,
                        // such as FilePath, are left as the download set them.
                        downloadedComp.Dependency = pkgToMerge.Dependency;
                        downloadedComp.HasDependency = pkgToMerge.HasDependency;
                        downloadedComp.IsDependency = pkgToMerge.IsDependency;
                        downloadedComp.IsDockUpdate = pkgToMerge.IsDockUpdate;
                        downloadedComp.RequiresRebootToContinue = pkgToMerge.RequiresRebootToContinue;
                    }
                    returnList.Add(downloadedComp);
                }
            }


            return returnList;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Acts only while a download is in progress; otherwise it just logs and returns.
        /// </summary>
        public void DownloadUpdates_Cancel()
        {
            Logger logger = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("DownloadInProgress", _isDownloadInProgress.ToString());
            logger.WriteToLog(entry);

            if (_isDownloadInProgress)
            {
                if (_downloader != null)
                {
                    _downloader.CancelDownload();
                }

                // Clearing the callbacks and then detaching the three handlers means events the
                // downloader raises after CancelDownload returns no longer reach this class. The
                // caller's completion callback is therefore not invoked for a cancelled download.
                _downloadProgressCallback = null;
                _downloadCompleteCallback = null;
                _downloadErrorCallback = null;

                _downloader.DownloadProgress -= DownloadUpdates_DownloadProgress;
                _downloader.DownloadTaskComplete -= DownloadUpdates_FileDone;
                _downloader.DownloadEnded -= DownloadUpdates_DownloadDone;

                // Cleared last, after the handlers are detached, so a new download can start
                // afterwards.
                _isDownloadInProgress = false;
            } // if (_isDownloadInProgress)

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }
        #endregion

        #region Properties
        /// <summary>
        /// If a installation operation is in progress
        /// </summary>
        public bool InstallUpdatesInProgress
        {
            get { return _isInstallUpdatesInProgress; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Install components downloaded to the system
        /// </summary>
        /// <param name="completeCallback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="packageCompleteCallback"></param>
        /// <param name="packageStateChangeCallback"></param>
        /// <param name="supressAttendedModeInstalls"></param>
        public void InstallUpdates(InstallUpdatesComplete completeCallback, FatalError errorCallback, UpdatePackageComplete packageCompleteCallback, UpdatePackageStateChange packageStateChangeCallback, bool supressAttendedModeInstalls)
        {
            // Passes null for both the progress and the package failure callbacks.
            InstallUpdates(completeCallback, errorCallback, null, packageCompleteCallback, null, packageStateChangeCallback, supressAttendedModeInstalls);
        }

        /// <summary>
        /// Install components downloaded to the system
        /// </summary>
        /// <param name="completeCallback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="updatesProgressCallback"></param>
        /// <param name="packageCompleteCallback"></param>
        /// <param name="packageStateChangeCallback"></param>
        /// <param name="supressAttendedModeInstalls"></param>
        public void InstallUpdates(InstallUpdatesComplete completeCallback, FatalError errorCallback, InstallUpdatesProgress updatesProgressCallback, UpdatePackageComplete packageCompleteCallback, UpdatePackageStateChange packageStateChangeCallback, bool supressAttendedModeInstalls)
        {
            // Passes null for the package failure callback only.
            InstallUpdates(completeCallback, errorCallback, updatesProgressCallback, packageCompleteCallback, null, packageStateChangeCallback, supressAttendedModeInstalls);
        }

        /// <summary>
        /// Install components downloaded to the system
        /// </summary>
        /// <param name="completeCallback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="progressCallback"></param>
        /// <param name="dupCompleteCallback"></param>
        /// <param name="dupFailureCallback"></param>
        /// <param name="dupStateChangeCallback"></param>
        /// <param name="supressAttendedModeInstalls"></param>
        public void InstallUpdates(InstallUpdatesComplete completeCallback, FatalError errorCallback, InstallUpdatesProgress progressCallback, UpdatePackageComplete dupCompleteCallback, UpdatePackageFailure dupFailureCallback, UpdatePackageStateChange dupStateChangeCallback, bool supressAttendedModeInstalls)
        {
            // Main overload, and the one the other two forward to. It stores the callbacks,
            // creates a fresh installer, clears stale download errors, records the reboot setting
            // and starts applying _downloadedComponents.
            Logger logger = new Logger();
            LogEntry log = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(log);

            // A second call while an install runs returns without replacing the stored callbacks,
            // so the first caller's callbacks stay in effect.
            if (_isInstallUpdatesInProgress)
            {
                logger.WriteToLog("Install updates already running.", LogLevel.Debug);
                logger.WriteToLog("Exit function", LogLevel.Debug);
                return;
            } // if (_isInstallUpdatesInProgress)

            // The private InstallUpdates_ handlers read these fields when the installer reports
            // back, and the end handlers set them back to null.
            _installUpdatesCompleteCallback = completeCallback;
            _installUpdatesErrorCallback = errorCallback;
            _installUpdatesProgressCallback = progressCallback;
            _dupCompleteCallback = dupCompleteCallback;
            _dupFailureCallback = dupFailureCallback;
            _dupStateChangeCallback = dupStateChangeCallback;
            
            log = new LogEntry() { Level = LogLevel.Debug, Message = "Setup Callbacks" };
            log.Data.Add("Complete", (completeCallback != null).ToString());
            log.Data.Add("Error", (errorCallback != null).ToString());
            log.Data.Add("Progress", (progressCallback != null).ToString());
            log.Data.Add("PackageComplete", (dupCompleteCallback != null).ToString());
            log.Data.Add("PackageFailure", (dupFailureCallback != null).ToString());
            log.Data.Add("PackageStateChange", (dupStateChangeCallback != null).ToString());
            log.Data.Add("SupressAttendedModeInstalls", supressAttendedModeInstalls.ToString());
            logger.WriteToLog(log);

            logger.WriteToLog("Initialize apply component", LogLevel.Debug);
            // A new PackageManager is created on each run. Its complete, fatal error, progress,
            // package completed and package state callbacks are routed to the private handlers
            // below.
            _installer = new PackageManager(new UpdatesCompleteCallback(InstallUpdates_Complete),
                                        new UpdatesFatalErrorCallback(InstallUpdates_Error),
                                        new UpdatesProgressChangedCallback(InstallUpdates_Progress),
                                        new PackageCompletedCallback(InstallUpdates_PackageCompleted),
                                        new PackageStateChangedCallback(InstallUpdates_PackageStateChanged), supressAttendedModeInstalls);


            // Any recorded download errors are told to be ignored before installing, so stale
            // failures from the download phase are not carried into this run.
            if (_downloader != null && _downloader.DownloadHasErrors)
            {
                logger.WriteToLog("Clearing failed downloads", LogLevel.Debug);
                _downloader.IgnoreAllErrors();
            }

            logger.WriteToLog("Starting install...", LogLevel.Debug);

            // The setting is reset on every run and set to true only when at least one component
            // to install has RequiresRebootToContinue. Because it lives in
            // InternalSettings.Default, it outlives this call.
            InternalSettings.Default.ChainedUpdateAndRebootRequired = false;
            if (_downloadedComponents.Any(component => component.RequiresRebootToContinue))
            {
                InternalSettings.Default.ChainedUpdateAndRebootRequired = true;
            }

            // Applies whichever list was last stored by DownloadUpdates_DownloadDone or
            // GetUpdatesToInstall.
            _installer.ApplyUpdates(_downloadedComponents);
            // The in-progress flag is set only after ApplyUpdates returns.
            _isInstallUpdatesInProgress = true;
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Logs each package's state under keys Package1State, Package2State and so on, numbered
        /// from one.
        /// </summary>
        private void InstallUpdates_Complete(List<TorritixUpdatePackage> packages)
        {
            Logger logger = new Logger();
            LogEntry log = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            if (packages == null)
            {
                log.Data.Add("PackageCount", "Null");
            }
            else
            {
                log.Data.Add("PackageCount", packages.Count.ToString());
                for (int i = 0; i < packages.Count; i++)
                {
                    log.Data.Add(String.Format("Package{0}State", i + 1), packages[i].State.ToString());
                }
            }
            logger.WriteToLog(log);

            // The complete callback takes precedence. The cancel callback runs only when the
            // complete callback is null, which InstallUpdates_Cancel arranges by clearing it.
            if (_installUpdatesCompleteCallback != null)
            {
                logger.WriteToLog("Invoke Complete Callback", LogLevel.Debug);
                _installUpdatesCompleteCallback(packages);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else if (_installCancelCompleteCallback != null)
            {
                logger.WriteToLog("Invoke Cancel Callback", LogLevel.Debug);
                _installCancelCompleteCallback();
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            // Every install callback and the installer are released, so the next InstallUpdates
            // starts from clean fields.
            _installUpdatesCompleteCallback = null;
            _installUpdatesErrorCallback = null;
            _installCancelCompleteCallback = null;
            _installUpdatesProgressCallback = null;
            _dupCompleteCallback = null;
            _dupFailureCallback = null;
            _dupStateChangeCallback = null;

            _isInstallUpdatesInProgress = false;
            _installer = null;
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Ends an install on a fatal error. The flag is cleared before the error callback runs, so
        /// that callback may start a new install.
        /// </summary>
        private void InstallUpdates_Error(Exception error)
        {
            Logger logger = new Logger();
            LogEntry log = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(log);

            _isInstallUpdatesInProgress = false;

            if (_installUpdatesErrorCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _installUpdatesErrorCallback(error);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            // A pending cancel callback is dropped here without being invoked.
            _installUpdatesCompleteCallback = null;
            _installUpdatesErrorCallback = null;
            _installCancelCompleteCallback = null;
            _installUpdatesProgressCallback = null;
            _dupCompleteCallback = null;
            _dupFailureCallback = null;
            _dupStateChangeCallback = null;

            _isInstallUpdatesInProgress = false;
            _installer = null;
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Only forwards progress; nothing is cleared, since more events can follow.
        /// </summary>
        private void InstallUpdates_Progress(UpdatesProgress state)
        {
            Logger logger = new Logger();
            LogEntry log = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            log.Data.Add("UpdateState", state.ToString());
            logger.WriteToLog(log);

            if (_installUpdatesProgressCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _installUpdatesProgressCallback(state);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        private void InstallUpdates_PackageCompleted(TorritixUpdatePackage package)
        {
            Logger logger = new Logger();
            LogEntry log = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            if (package == null)
            {
                log.Data.Add("Package", "Null");
            }
            else
            {
                log.Data.Add("Package", String.Format("{0}: {1}", package.ReleaseID, package.Name));
                log.Data.Add("Type", String.Format("{0} - {1}", package.UpdateType, package.Type));
                log.Data.Add("Location", package.FilePath);
                log.Data.Add("State", package.State.ToString());
                if (package.Results != null)
                {
                    log.Data.Add("Result", String.Format("Return Code: {0}, Message: {1}", package.Results.ExitCode, package.Results.ConsoleOutput));
                }
            }
            logger.WriteToLog(log);

            // Every completed package marks a system scan as required, whatever its final State.
            _isScanSystemRequired = true;

            if (_dupCompleteCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _dupCompleteCallback(package);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Logs the same package details as the completed handler but does not mark a scan as
        /// required.
        /// </summary>
        private void InstallUpdates_PackageStateChanged(TorritixUpdatePackage package)
        {
            Logger logger = new Logger();
            LogEntry log = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            if (package == null)
            {
                log.Data.Add("Package", "Null");
            }
            else
            {
                log.Data.Add("Package", String.Format("{0}: {1}", package.ReleaseID, package.Name));
                log.Data.Add("Type", String.Format("{0} - {1}", package.UpdateType, package.Type));
                log.Data.Add("Location", package.FilePath);
                log.Data.Add("State", package.State.ToString());
                if (package.Results != null)
                {
                    log.Data.Add("Result", String.Format("Return Code: {0}, Message: {1}", package.Results.ExitCode, package.Results.ConsoleOutput));
                }
            }
            logger.WriteToLog(log);

            if (_dupStateChangeCallback != null)
            {
                logger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _dupStateChangeCallback(package);
                logger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                logger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Cancel the update installation process
        /// </summary>
        /// <param name="cancelCompleteCallback">Wait complete callback</param>
        public void InstallUpdates_Cancel(CancelRequestComplete cancelCompleteCallback)
        {
            Logger logger = new Logger();
            LogEntry log = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            log.Data.Add("InstallUpdatesInProgress", _isInstallUpdatesInProgress.ToString());
            log.Data.Add("Installer", _installer == null ? "Null" : "Instance");
            log.Data.Add("CancelComplete", (cancelCompleteCallback != null).ToString());
            logger.WriteToLog(log);

            // Does nothing unless an install is in progress.
            if (_isInstallUpdatesInProgress)
            {
                // The cancel callback is stored before CancelUpdates so that
                // InstallUpdates_Complete can invoke it if the installer reports completion.
                _installCancelCompleteCallback = cancelCompleteCallback;
                _installer.CancelUpdates();

                // With the complete callback gone, InstallUpdates_Complete takes its cancel branch
                // instead.
                _installUpdatesCompleteCallback = null;
                // Without a cancel callback, all state is torn down at once. With one, the flag,
                // installer, error and per-package callbacks stay until the installer reports
                // completion or an error.
                if (cancelCompleteCallback == null)
                {
                    _dupCompleteCallback = null;
                    _installUpdatesProgressCallback = null;
                    _dupFailureCallback = null;
                    _dupStateChangeCallback = null;

                    _isInstallUpdatesInProgress = false;
                    _installUpdatesErrorCallback = null;
                    _installer = null;
                }
            } // if (_isInstallUpdatesInProgress)

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }
        #endregion

        #region Properties
        /// <summary>
        /// If a determine system driver library operation is in progress
        /// </summary>
        public bool IsDetermineSystemDriverLibraryInProgress
        {
            get { return _isDetermineSystemDriverLibraryInProgress; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determine System Driver Library
        /// </summary>
        /// <param name="completeCallback">Complete callback</param>
        /// <param name="errorCallback">Error callback</param>
        public void DetermineSystemDriverLibrary(DetermineSystemDriverLibraryComplete completeCallback, FatalError errorCallback)
        {
            Logger logger = new Logger();
            LogEntry log = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            logger.WriteToLog(log);

            // A second call while the lookup runs returns without replacing the stored callbacks.
            if (_isDetermineSystemDriverLibraryInProgress)
            {
                logger.WriteToLog("Determine driver library already running.", LogLevel.Debug);
                logger.WriteToLog("Exit function", LogLevel.Debug);
                return;
            } // if (_isDetermineSystemDriverLibraryInProgress)

            // Stored in fields so the worker thread can report back through them.
            _determineSystemDriverLibraryCompleteCallback = completeCallback;
            _determineSystemDriverLibraryErrorCallback = errorCallback;
            log = new LogEntry() { Level = LogLevel.Debug, Message = "Setup Callback" };
            log.Data.Add("Complete", (completeCallback != null).ToString());
            log.Data.Add("Error", (errorCallback != null).ToString());            
            logger.WriteToLog(log);

            logger.WriteToLog("Starting determine system driver library process...", LogLevel.Debug);
            // The flag is set before Start, so a very fast worker that clears the flag when it
            // finishes leaves it cleared.
            _isDetermineSystemDriverLibraryInProgress = true;
            // A dedicated named thread runs the worker, and Start returns at once, so this method
            // returns before the lookup ends. A new Thread is a foreground thread by default, so
            // the process stays alive until the worker finishes.
            _determineSystemDriverLibraryWorker = new Thread(new ThreadStart(DetermineSystemDriverLibraryWorker));
            _determineSystemDriverLibraryWorker.Name = "DetermineSystemDriverLibraryWorker";
            _determineSystemDriverLibraryWorker.Start();

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }
        #endregion
    }
}
