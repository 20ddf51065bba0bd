namespace Torritix.CommandUpdate.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using Torritix.CommandUpdate.Utilities;
    using System.Management;
    using Torritix.CommandUpdate.Logging;
    using Torritix.CommandUpdate.Apply;
    using Torritix.CommandUpdate.Download;
    using Torritix.CommandUpdate.Filter;
    using Torritix.CommandUpdate.Inventory;
    using Torritix.CommandUpdate.Preferences;
    using Torritix.CommandUpdate.Query;
    using Torritix.CommandUpdate.Scan;
    using Torritix.CommandUpdate.Compare;

    public partial class Commands
    {
        #region constants
        /// <summary>
        /// Matches any text holding "venue" with "pro" somewhere after it, captured as group 1. For
        /// example, "venue 11 pro" matches but "pro venue" does not. Matching is case-sensitive
        /// unless the caller asks otherwise.
        /// </summary>
        private const string REGEX_TABLET = @"(venue.*pro.*)";

        #endregion

        #region Private Methods
        /// <summary>
        /// Watches the BitLocker status.
        /// </summary>
        private Torritix.CommandUpdate.Utilities.BitLockerStatusWatcher _bitlockerStateWatcher;

        /// <summary>
        /// Extraction path
        /// </summary>
        private TemporaryDirectory _cabExtractPath = null;

        /// <summary>
        /// Gets the Temporary Cab Extraction directory full-path.
        /// </summary>
        private TemporaryDirectory CabExtractTempDir
        {
            get
            {
                // The folder is created on first read, not at construction. It is then reused for
                // the life of this instance, so every caller sees the same folder.
                if (_cabExtractPath == null)
                {
                    _cabExtractPath = new TemporaryDirectory();
                }

                return _cabExtractPath;
            }
        }


        /// <summary>
        /// A computed path where the scan inventory will be stored.
        /// </summary>
        private string _inventoryFile
        {
            get
            {
                // The setting is read on every access, so a changed InventoryPath applies to the
                // next scan without a restart.
                string file = UserSettings.Default.InventoryPath;
                // Both sides are upper-cased, so the comparison ignores case. When the setting
                // equals the default-path symbol, the file goes under the logging folder as
                // LoggingPath combined with ScanInventoryFile.
                if (file.ToUpper() == InternalSettings.Default.DefaultPathSymbol.ToUpper())
                {
                    file = Path.Combine(UserSettings.Default.LoggingPath, InternalSettings.Default.ScanInventoryFile);
                }

                return file;
            }
        }

        /// <summary>
        /// A computed path where the scan error will be stored.
        /// </summary>
        private string _scanErrorFile
        {
            get
            {
                // The error file always lives in the logging folder; unlike the inventory file, it
                // has no override setting.
                return Path.Combine(UserSettings.Default.LoggingPath, InternalSettings.Default.ScanErrorFile);
            }
        }
        #endregion

        #region Public interface

        /// <summary>
        /// The system we're running on.
        /// </summary>
        private Torritix.CommandUpdate.Utilities.CurrentSystem _system = new Torritix.CommandUpdate.Utilities.CurrentSystem();

        /// <summary>
        /// Initializes a new instance of the <see cref="Commands"/> class.
        /// </summary>
        public Commands()
        {
            // Constructing reads the preference store, reloads settings and resets the download
            // defaults.
            InitializeState(true);
        }
       #endregion Public interface
       
        #region Flags
        /// <summary>
        /// Whether we should exclude the ignored devices from the listview
        /// </summary>
        public static bool ExcludeIgnoredDevices
        {
            get
            {
                // This is static, so the value is shared by every Commands instance, and
                // InitializeState leaves it untouched.
                return _excludeIgnoredDevices;
            }
            set
            {
                _excludeIgnoredDevices = value;
            }
        }

        /// <summary>
        /// This is also static and shared across instances; InitializeState does not clear it.
        /// </summary>
        public static string ForceSingleUpdate_ReleaseID
        {
            get
            {
                return _forceSingleUpdate;
            }
            set
            {
                _forceSingleUpdate = value;
            }
        }
        #endregion

        #region Scanning
        /// <summary>
        /// Whether the scan is required or not.
        /// </summary>
        private bool _isScanSystemRequired = true;

        /// <summary>
        /// Whether a scan is in progress.
        /// </summary>
        private bool _isScanSystemInProgress = false;

        /// <summary>
        /// Callback method that is called when a scan requests is completed successfully.
        /// </summary>
        private ScanSystemComplete _scanCompleteCallback = null;

        /// <summary>
        /// Callback method that is called on request for scan progress.
        /// </summary>
        private ScanSystemProgress _scanProgressCallback = null;

        /// <summary>
        /// Callback method that is called when request for scan is failed.
        /// </summary>
        private FatalError _scanErrorCallback = null;

        /// <summary>
        /// Used to run the scan tool asynchronously.
        /// </summary>
        private ScanRunner _scanRunner = null;

        /// <summary>
        /// Inventory from scan.
        /// </summary>
        private ScanInventory _scanInventory = null;
 
        /// <summary>
        /// Callback method that is called when a scanning request is canceled.
        /// </summary>
        private CancelRequestComplete _scanCancelCompleteCallback = null;

        /// <summary>
        /// Performs a Hardware scan with Cab's compliance XML file in the given directory.
        /// </summary>
        /// <param name="resultCallback">The complete method to be called post completion of the scan.</param>
        /// <param name="errorCallback">The fatal error method to be called if the scan fails.</param>
        public void ScanSystem(ScanSystemComplete resultCallback, FatalError errorCallback)
        {
            // This forwards with no progress callback, so scan progress is then only logged.
            ScanSystem(resultCallback, null, errorCallback);
        }

        /// <summary>
        /// Performs a Hardware scan with Cab's compliance XML file in the given directory.
        /// </summary>
        /// <param name="completeCallback">The complete method to be called post completion of the scan.</param>
        /// <param name="progressCallback">The progress method to be called while the scan progresses, if any.</param>
        /// <param name="errorCallback">The fatal error method to be called if the scan fails.</param>
        public void ScanSystem(ScanSystemComplete completeCallback, ScanSystemProgress progressCallback = null, FatalError errorCallback = null)
        {
            Logger theLogger = new Logger();

            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function",
            };
            theLogger.WriteToLog(entry);

            // A second request while a scan runs is only logged. Its callbacks are dropped, and
            // the running scan keeps the first caller's callbacks.
            if (_isScanSystemInProgress == true)
            {
                theLogger.WriteToLog("Scan process already running.", LogLevel.Debug);
            }
            else
            {
                // The scan writes its inventory and error output as UTF-16 (Encoding.Unicode) to
                // the paths computed at this moment.
                var scanArgs = new ScanArguments(_inventoryFile, _scanErrorFile, System.Text.Encoding.Unicode);
                // The timeout is in milliseconds and comes from the internal settings, not the
                // user's.
                scanArgs.Timeout = InternalSettings.Default.ScanTimeoutMilliseconds;

                entry = new LogEntry()
                {
                    Level = LogLevel.Debug,
                    Message = "Setup Scan Arguments",
                };
                entry.Data.Add("ScanArgs", scanArgs.ToString());
                theLogger.WriteToLog(entry);

                // The callbacks are stored before the runner is built, so no result, progress or
                // error can arrive before they are in place.
                _scanCompleteCallback = completeCallback;
                _scanProgressCallback = progressCallback;
                _scanErrorCallback    = errorCallback;

                entry = new LogEntry()
                {
                    Level = LogLevel.Debug,
                    Message = "Setup Callbacks",
                };
                // Only whether each callback was supplied is logged, as True or False.
                entry.Data.Add("Complete", (completeCallback != null).ToString());
                entry.Data.Add("Progress", (progressCallback != null).ToString());
                entry.Data.Add("Error", (errorCallback != null).ToString());
                theLogger.WriteToLog(entry);

                // The runner reports to this class's own handlers, which pass results on and reset
                // the scan state in one place.
                _scanRunner = new ScanRunner(scanArgs, this.ScanSystem_Result, this.ScanSystem_Progress, this.ScanSystem_Error);

                theLogger.WriteToLog("Starting scan...", LogLevel.Debug);
                // The flag is set before the runner starts, so a scan that fails at once clears it.
                _isScanSystemInProgress = true;
                _scanRunner.Start();
            }

            theLogger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Scan Progress Event
        /// </summary>
        /// <param name="progress">Scan progress value</param>
        private void ScanSystem_Progress(ScanProgress progress)
        {
            Logger theLogger = new Logger();

            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function",
            };
            // Logged as completed of total; for example, "3 of 10" means three inventory
            // components are done out of ten.
            entry.Data.Add("Progress", string.Format("{0} of {1}", progress.CompletedInvComponents, progress.TotalInvComponents));
            theLogger.WriteToLog(entry);

            var callback = _scanProgressCallback;

            if (_scanProgressCallback != null)
            {
                theLogger.WriteToLog("Invoke Callback", LogLevel.Debug);
                callback(progress);
                theLogger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                theLogger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            theLogger.WriteToLog("Exit function", LogLevel.Debug);
        }



        /// <summary>
        /// A callback method called when results of a scan are available.
        /// </summary>
        /// <param name="results">The returned scan results.</param>
        private void ScanSystem_Result(ScanResults results)
        {
            Logger theLogger = new Logger();

            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Diagnostic,
                Message = "Enter function",
            };
            // The full standard output of the scan goes into this entry at Diagnostic level.
            entry.Data.Add("ExitCode", results.ExitCode.ToString());
            entry.Data.Add("Exited", results.Exited.ToString());
            entry.Data.Add("StandardOut", results.StandardOut);
            theLogger.WriteToLog(entry);

            // Only exit code 0 counts as success; any other code leaves a scan required.
            if (results.ExitCode == 0)
            {
                _isScanSystemRequired = false;
                _scanInventory = null; // Force re-read from the XML
            }
            else
            {
                _isScanSystemRequired = true;
            }

            // The complete callback wins. The cancel callback runs only when ScanSystem_Cancel has
            // cleared the complete callback and left a cancel callback in its place.
            if (_scanCompleteCallback != null)
            {
                theLogger.WriteToLog("Invoke Complete Callback", LogLevel.Debug);
                _scanCompleteCallback(results);
                theLogger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else if (_scanCancelCompleteCallback != null)
            {
                theLogger.WriteToLog("Invoke Cancel Callback", LogLevel.Debug);
                _scanCancelCompleteCallback();
                theLogger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                theLogger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            // State is reset only after the callback returns. While a callback runs,
            // ScanSystemInProgress is still true, so a ScanSystem call made from inside it is only
            // logged and ignored.
            _isScanSystemInProgress     = false;
            _scanProgressCallback       = null;
            _scanErrorCallback          = null;
            _scanCancelCompleteCallback = null;
            _scanCompleteCallback       = null;
            _scanRunner                 = null;

            theLogger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// A callback method called when a fatal error occurs.
        /// </summary>
        /// <param name="error">The error that occurred.</param>
        private void ScanSystem_Error(Exception error)
        {
            Logger theLogger = new Logger();

            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function",
            };
            theLogger.WriteToLog(entry);

            // A failed scan leaves a scan required, whatever the previous result was.
            _isScanSystemRequired = true;

            if (_scanErrorCallback != null)
            {
                theLogger.WriteToLog("Invoke Callback", LogLevel.Debug);
                _scanErrorCallback(error);
                theLogger.WriteToLog("Callback Return", LogLevel.Debug);
            }
            else
            {
                theLogger.WriteToLog("Callback Skipped", LogLevel.Debug);
            }

            // This is the same reset as after a result. A cancel callback left by
            // ScanSystem_Cancel is cleared here without being called.
            _isScanSystemInProgress     = false;
            _scanProgressCallback       = null;
            _scanCompleteCallback       = null;
            _scanCancelCompleteCallback = null;
            _scanErrorCallback          = null;
            _scanRunner                 = null;

            theLogger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Cancels a scanning operation in progress.
        /// </summary>
        /// <param name="cancelCompleteCallback">The method to be called once the scan operation is cancelled.</param>
        public void ScanSystem_Cancel(CancelRequestComplete cancelCompleteCallback)
        {
            Logger theLogger = new Logger();

            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function",
            };
            entry.Data.Add("ScanSystemInProgress", _isScanSystemInProgress.ToString());
            entry.Data.Add("CancelComplete", (cancelCompleteCallback != null).ToString());
            theLogger.WriteToLog(entry);

            // With no scan running, the request does nothing and the given callback is never
            // called.
            if (_isScanSystemInProgress == true)
            {
                // With a callback, the runner keeps going. Clearing the progress and complete
                // callbacks sends its result to the cancel callback in ScanSystem_Result.
                _scanCancelCompleteCallback = cancelCompleteCallback;
                _scanProgressCallback       = null;
                _scanCompleteCallback       = null;

                // Without a callback, the cancel takes effect at once: the runner is stopped and
                // the scan state is reset here.
                if (cancelCompleteCallback == null)
                {
                    // The runner is stopped, so its result cannot reach a scan started after this.
                    if (_scanRunner != null)
                    {
                        _scanRunner.Cancel();
                    }
                    _scanErrorCallback      = null;
                    _isScanSystemInProgress = false;
                    _scanRunner             = null;

                    // Bugfix 275312 - Scanning 1 failed status after cancel
                    _isScanSystemRequired   = true;
                }
            }

            theLogger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Gets whether a scan is in progress.
        /// </summary>
        public bool ScanSystemInProgress
        {
            get
            {
                return _isScanSystemInProgress;
            }
        }
 
        /// <summary>
        /// Getter for isScanSystemRequired flag.
        /// </summary>
        public bool IsScanSystemRequired
        {
            get
            {
                return _isScanSystemRequired;
            }
        }
        #endregion Scanning

        #region Preferences

        /// <summary>
        /// True if can save .net user setting and false otherwise
        /// </summary>
        private bool _canSaveSettings = true;

        /// <summary>
        /// Gets the flag indicating that .net user settings can be saved or modified.
        /// </summary>
        public bool IsPreferenceSavingAvailable
        {
            get
            {
                return _canSaveSettings;
            }
        } 
        /// <summary>
        /// The first main step of the App Initializer successive steps.
        /// To setup the preference location to registry or file.
        /// Attempts to use the registry if File is not Available.
        /// If registry key or file is present already it will be parsed.
        /// Allowing the rest of the App Initialize Steps to use this 
        /// preference location. 
        /// If a setting doesn't exist it will be created on demand.
        /// </summary>
        public void SetupPreferencesLocation()
        {
            var isRunningFromInstallation = InternalSettings.Default.IsAppRunningFromInstallation;
            var registryPath = InternalSettings.Default.RegistryPreferences;

            var theLogger = new Logger();
            var entry = new LogEntry()
            {
                Level = LogLevel.Diagnostic,
                Message = "Enter function",
            };
            entry.Data.Add("IsAppRunningFromInstallation", isRunningFromInstallation.ToString());
            entry.Data.Add("RegistryPreferences", registryPath);
            entry.Data.Add("SettingsFilePath", PreferencesSettingsProvider.SettingsFilePath);
            theLogger.WriteToLog(entry);

            // When installed, an existing settings file takes precedence, and the registry is used
            // only when that file is missing. Outside an installation, the file is always used.
            if (isRunningFromInstallation)
            {
                // Torritix.CommandUpdate.Forms WinForms can run from install, or Programfiles.
                // Forcing the xml cache/settings exists if installation was not done.
                // Bugfixes 254370 (preference setting), and 254487 (exclude flag)
                if (System.IO.File.Exists(PreferencesSettingsProvider.SettingsFilePath))
                {
                    PreferencesSettingsProvider.Mode = PreferencesSettingsProviderModes.SettingFileStorage;
                }
                else
                {
                    // The registry path is set before the mode switches to registry storage, so
                    // the new mode starts with this path.
                    PreferencesSettingsProvider.SettingsRegistryPath = registryPath;
                    PreferencesSettingsProvider.Mode = PreferencesSettingsProviderModes.RegistryStorage;
                }
            }
            else
            {
                PreferencesSettingsProvider.Mode = PreferencesSettingsProviderModes.SettingFileStorage;
            }

            

            // Settings are reloaded after the mode is chosen, so both settings objects read from
            // the selected store. CanSaveSettings is checked only after that.
            RefreshAllSettings();

            // Validate the capability to save the settings
             _canSaveSettings = PreferencesSettingsProvider.CanSaveSettings();

            entry = new LogEntry()
            {
                Level = LogLevel.Diagnostic,
                Message = "Exit function",
            };
            entry.Data.Add("PreferenceMode", PreferencesSettingsProvider.Mode.ToString());
            entry.Data.Add("IsPreferenceSavingAvailable", _canSaveSettings.ToString());
            entry.Data.Add("AppInstallationPath", InternalSettings.Default.AppInstallationPath);
            theLogger.WriteToLog(entry);
        }

        /// <summary>
        /// Refreshes all the settings and reloads the preferences. Use this method 
        /// if you need to reload the settings.
        /// </summary>
        private void RefreshAllSettings()
        {
            // Both settings objects are read again from the current store.
            UserSettings.Default.Reload();
            InternalSettings.Default.Reload();
        }

        /// <summary>
        /// Exports user settings into a file that can be optionally imported later.
        /// </summary>
        /// <param name="exportFilePath">The file# to be exported to.</param>
        public void ExportUserSettings(string exportFilePath)
        {
            var theLogger = new Logger();
            var entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function",
            };
            entry.Data.Add("ExportFile", exportFilePath);
            // Logged as the raw space-separated list from the internal settings.
            entry.Data.Add("Remove", InternalSettings.Default.ExportImportRemoveSettings);
            theLogger.WriteToLog(entry);

            // Export Settings
            var settings = PreferencesSettingsProvider.SavedSettingsCollection;

            // Remove what should not be exported
            var removalList = new List<string>(InternalSettings.Default.ExportImportRemoveSettings.Split(' '));
            // The list is split on single spaces, so "A B" removes A and B. Doubled spaces yield
            // empty names, which match nothing unless a setting has an empty name. Names not
            // present are skipped without error.
            foreach (string setting in removalList)
            {
                if (settings.Contains(setting))
                {
                    theLogger.WriteToLog(String.Format("Skip Export of {0} ", setting), LogLevel.Debug);
                    settings.Remove(setting);
                }
            }

            // Debug print
            foreach (string key in settings.Keys)
            {
                // Every exported name and its value go to the debug log.
                theLogger.WriteToLog(String.Format("Export Name: {0} Value: {1}", key, settings[key]), LogLevel.Debug);
            }
            
            // Export to file
            using (var file = new StreamWriter(File.Create(exportFilePath), Encoding.Unicode))
            {
                // File.Create above has already replaced any file at this path, so a failure from
                // here on leaves it empty or partial. The XML uses the same UTF-16 encoding as the
                // writer.
                var contents = settings.ExportToXml(Encoding.Unicode);
                contents = BeautifyXml(contents);
                file.Write(contents);
            }

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Exit function",
            };
            // The count is taken after the removals, so it is the number of settings actually
            // written.
            entry.Data.Add("SettingsCount", settings.Count.ToString());
            entry.Data.Add("DocType", settings.DocType);
            entry.Data.Add("DocVersion", settings.DocVersion);
            theLogger.WriteToLog(entry);
        }
        #endregion Preferences

        #region Registry Helpers
        /// <summary>
        /// Initializes the internal state of the Core APIs. Automatically used by Constructors.
        /// After this call everything except the Constants should be back to default values.
        /// </summary>
        /// <param name="initSettings">Reinitializes settings if true.</param>
        public void InitializeState(bool initSettings = true)
        {
            Logger theLogger = new Logger();
            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            theLogger.WriteToLog(entry);

            //---------------------------------------------------
            //  Scan Header variables
            //---------------------------------------------------

            _isScanSystemInProgress             = false;
            // Only references are cleared here. A runner or worker thread they pointed to is not
            // stopped by this method.
            _scanCompleteCallback               = null;
            _scanProgressCallback               = null;
            _scanErrorCallback                  = null;
            _scanRunner                         = null;
            // The required flags start true, so after a reset the next check asks for a fresh
            // scan.
            _isScanSystemRequired               = true;
            _scanInventory                      = null;
            _scanCancelCompleteCallback         = null;


            //---------------------------------------------------
            // Live Update Header variables
            //---------------------------------------------------

            _isLiveUpdateInProgress             = false;
            _liveUpdateCompleteCallback         = null;
            _liveUpdateErrorCallback            = null;
            _liveUpdateCancelCompleteCallback   = null;
            _isLiveCheckUpdateRequired          = true;
            _liveUpdate = null;

            //---------------------------------------------------
            //  Determine Updates Header Variables
            //---------------------------------------------------

            _catalog                            = null;
            _isTorritixCatalog                      = false;
            _filter                             = null;
            _isDetermineUpdatesInProgress       = false;
            _determineUpdatesCompleteCallback   = null;
            _determineUpdatesErrorCallback      = null;
            _determineUpdatesWorker             = null;

            //---------------------------------------------------
            //  Hide Update Header Variables
            //---------------------------------------------------

            _isRetrieveHiddenUpdatesInProgress              = false;
            hiddenList                                      = null;
            _retrieveHiddenUpdatesCompleteCallback          = null;
            _retrieveHiddenUpdatesErrorCallback             = null;
            _retrieveHiddenUpdatesWorker                    = null;        

            //---------------------------------------------------
            //  Download Header Variables
            //--------------------------------------------------- 

            _isDownloadInProgress               = false;
            // The counters restart at zero for the next download.
            _filesCompleted                     = 0;
            _filesFailed                        = 0;
            _downloadCompleteCallback           = null;
            _downloadProgressCallback           = null;
            _downloadErrorCallback              = null;
            _downloader                         = null;
            _downloadedComponents               = null;


            //---------------------------------------------------
            //  Install Update Header Variables
            //---------------------------------------------------

            _isInstallUpdatesInProgress         = false;
            _installUpdatesCompleteCallback     = null;
            _installUpdatesProgressCallback     = null;
            _installUpdatesErrorCallback        = null;
            _dupCompleteCallback                = null;
            _dupFailureCallback                 = null;
            _dupStateChangeCallback             = null;
            _installer                          = null;
            _installCancelCompleteCallback      = null;
            
            //---------------------------------------------------
            //  Driver Library Header Variables
            //---------------------------------------------------

            _driverCabsCatalog                                  = null;

            _isDetermineSystemDriverLibraryInProgress           = false;
            _determineSystemDriverLibraryCompleteCallback       = null;
            _determineSystemDriverLibraryErrorCallback          = null;

            _isDriverLibraryDownloadInProgress                  = false;
            _dvrlibDownloadCompleteCallback                     = null;
            _dvrlibDownloadProgressCallback                     = null;
            _dvrlibDownloadErrorCallback                        = null;
            _dvrcabDownloadManager                              = null;
            _dvrcabDownloadPath                                 = null;

            _isDriverLibraryExtractionInProgress                = false;
            _dvrlibManifestPath                                 = null;
            _dvrlibExtractionCompleteCallback                   = null;
            _dvrlibExtractionErrorCallback                      = null;
            _dvrcabManifestContent                              = null;
            _dvrcabExtractionPath                               = null;
            _dvrlibSourcePath                                   = null;

            _dvrlibExtractionWorker                             = null;

            _driversList                                        = null;
            // This is an empty string rather than null, matching the field initializer.
            _dvrLibManifestInternalFilePath                     = string.Empty;
            
            _isVerifyDriverLibraryInProgress                    = false;
            _verifyDriverLibraryCompleteCallback                = null;
            _verifyDriverLibraryErrorCallback                   = null;
            _dvrLibraryAnalyzer                                 = null;
            _verifyDriverLibraryWorker                          = null;

            _isInstallInfDriversInProgress                      = false;
            _installInfDriversErrorCallback                     = null;
            _installInfDriversCompleteCallback                  = null;
            _installInfDriversProgressCallback                  = null;
            _driverCompleteCallback                             = null;
            _driverStateChangeCallback                          = null;
            _infDriversInstaller                                = null;

            _installInfDriversCancelCompleteCallback            = null;

            //---------------------------------------------------
            //  Configure settings
            //---------------------------------------------------

            if (initSettings == true)
            {
                // Preferences read and parsing using proper methods
                SetupPreferencesLocation();
            }

            // Clean-up catalog from cache
            DupCatalog.ClearCache();

            // Reset Proxy Parameters
            Torritix.CommandUpdate.Download.Proxy.WebProxy = null;

            // Download Manager specific
            Torritix.CommandUpdate.Download.Defaults.IsDownloadMultiThreaded = UserSettings.Default.DownloadMultiThreaded;
            // Like the line above, these static defaults are copied from UserSettings after the
            // reload. They follow the store chosen in SetupPreferencesLocation; with initSettings
            // false, they take whatever values are already loaded.
            Torritix.CommandUpdate.Download.Defaults.DownloadRequestTimeout = UserSettings.Default.DownloadRequestTimeout;
            Torritix.CommandUpdate.Download.Defaults.DownloadReadTimeout = UserSettings.Default.DownloadReadTimeout;
            Torritix.CommandUpdate.Download.Defaults.DownloadRetryCount = UserSettings.Default.DownloadRetries; 

            // Policy as expected
            ProtocolPolicy.Setting = null;

            theLogger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Use to set the single registry object. 
        /// Typically the service values will need to be set to disable power state check on suspend.
        /// </summary>
        /// <param name="name">the service name to set</param>
        /// <param name="value">set the value</param>
        public void SetServiceStartValue(string name, ServiceStartType value)
        {
            var theLogger = new Logger();
            var entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            entry.Data.Add("Service", name);
            entry.Data.Add("Value", value.ToString());
            theLogger.WriteToLog(entry);

            var reg = new Torritix.CommandUpdate.Utilities.SystemRegistry();
            
            // Both formats take the service name as {0}. The start value is written only when the
            // service's key already exists, so an unknown name changes nothing.
            var key = string.Format(InternalSettings.Default.RegistryServiceFormat, name);

            if (reg.RegKeyExists(key))
            {
                var path = string.Format(InternalSettings.Default.RegistryServiceStartFormat, name);
                // Stored as a DWORD holding the enum's integer value.
                reg.SetRegValue(path, (int)value, Microsoft.Win32.RegistryValueKind.DWord);
            }
            else
            {
                theLogger.WriteToLog("service not found", LogLevel.Debug);
            }

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            theLogger.WriteToLog(entry);            
        }

        /// <summary>
        /// Sets or removes a run-once registry entry.
        /// </summary>
        /// <param name="name">the entry name</param>
        /// <param name="value">the command to run; null or empty removes the entry</param>
        public void SetRunOnceEntry(string name, string value)
        {
            var theLogger = new Logger();
            var entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            entry.Data.Add("Name", name);
            entry.Data.Add("Value", value ?? "Null");
            theLogger.WriteToLog(entry);

            // The name becomes the last segment of the path under the run-once key; for a name
            // "App", the path ends in "\App".
            var path = string.Format("{0}\\{1}", InternalSettings.Default.RegistryRunOnce, name);
            var reg = new Torritix.CommandUpdate.Utilities.SystemRegistry();

            // Null or empty removes the entry instead of writing an empty command.
            if (string.IsNullOrEmpty(value))
            {
                reg.DeleteRegValue(path);
            }
            else
            {
                reg.SetRegValue(path, value, Microsoft.Win32.RegistryValueKind.String);
            }

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            theLogger.WriteToLog(entry);
        }

        /// <summary>
        /// Clears the pending setup auto launch flag, if present.
        /// </summary>
        public void DisarmAutoLaunch()
        {
            var theLogger = new Logger();
            var entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            theLogger.WriteToLog(entry);

            var reg = new Torritix.CommandUpdate.Utilities.SystemRegistry();

            // The flag is touched only when the auto-launch key exists; otherwise the call is a
            // logged no-op.
            if (reg.RegKeyExists(InternalSettings.Default.RegistryAutoLaunch))
            {
                theLogger.WriteToLog("Disarming OOBE auto launch", LogLevel.Debug);
                // IsSetupAutoLaunchPending is set to false rather than deleted.
                reg.SetRegValue(InternalSettings.Default.RegistryAutoLaunch, "IsSetupAutoLaunchPending", false, Microsoft.Win32.RegistryValueKind.Unknown);
            }
            else
            {
                theLogger.WriteToLog("OOBE not applicable", LogLevel.Debug);
            }

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            theLogger.WriteToLog(entry);
        }
        #endregion Registry Helpers

        #region Live-Update
        /// <summary>
        /// Whether a live update is in progress.
        /// </summary>
        private bool _isLiveUpdateInProgress = false;

        /// <summary>
        /// Callback method that is called when live update operation is complete.
        /// </summary>
        private InventoryCollectorUpdateComplete _liveUpdateCompleteCallback = null;

        /// <summary>
        /// Callback method that is called when a fatal error occurs during a live update request.
        /// </summary>
        private FatalError _liveUpdateErrorCallback = null;

        /// <summary>
        /// Callback method that is called when a live update request is cancelled.
        /// </summary>
        private CancelRequestComplete _liveUpdateCancelCompleteCallback = null;

        /// <summary>
        /// The running live update.
        /// </summary>
        private InventoryComponentUpdate _liveUpdate;

        /// <summary>
        /// Whether the live check update is required.
        /// </summary>
        private bool _isLiveCheckUpdateRequired = true;
        #endregion Live-Update

        #region Determine Updates
        /// <summary>
        /// The update catalog.
        /// </summary>
        private DupCatalog _catalog;

        /// <summary>
        /// Whether the catalog is the vendor catalog.
        /// </summary>
        private bool _isTorritixCatalog;

        /// <summary>
        /// Filters applied to the catalog.
        /// </summary>
        private DupFilters _filter;

        /// <summary>
        /// Whether determining updates is in progress.
        /// </summary>
        private bool _isDetermineUpdatesInProgress;

        /// <summary>
        /// Callback method that is called when determining updates is complete.
        /// </summary>
        private DetermineUpdatesComplete _determineUpdatesCompleteCallback;

        /// <summary>
        /// Callback method that is called when determining updates fails.
        /// </summary>
        private FatalError _determineUpdatesErrorCallback;

        /// <summary>
        /// Thread that determines the updates.
        /// </summary>
        private Thread _determineUpdatesWorker;

        /// <summary>
        /// Components with dependency data.
        /// </summary>
        private List<ComponentInfo> _componentsDepData = new List<ComponentInfo>();
        #endregion Determine Updates

        #region Download
        /// <summary>
        /// Whether a download is in progress.
        /// </summary>
        private bool _isDownloadInProgress;

        /// <summary>
        /// Number of files downloaded.
        /// </summary>
        private int _filesCompleted;

        /// <summary>
        /// Number of files that failed to download.
        /// </summary>
        private int _filesFailed;

        /// <summary>
        /// Callback method that is called when downloads are complete.
        /// </summary>
        private DownloadsComplete _downloadCompleteCallback;

        /// <summary>
        /// Callback method that is called on download progress.
        /// </summary>
        private DownloadsProgress _downloadProgressCallback;

        /// <summary>
        /// Callback method that is called when a download fails.
        /// </summary>
        private FatalError _downloadErrorCallback;

        /// <summary>
        /// The download manager.
        /// </summary>
        private DownloadManager _downloader;

        /// <summary>
        /// Components that were downloaded.
        /// </summary>
        private List<ComponentInfo> _downloadedComponents;
        #endregion Download

        #region Install Updates
        /// <summary>
        /// Whether an installation is in progress.
        /// </summary>
        private bool _isInstallUpdatesInProgress;

        /// <summary>
        /// Callback method that is called when installation is complete.
        /// </summary>
        private InstallUpdatesComplete _installUpdatesCompleteCallback;

        /// <summary>
        /// Callback method that is called on installation progress.
        /// </summary>
        private InstallUpdatesProgress _installUpdatesProgressCallback;

        /// <summary>
        /// Callback method that is called when installation fails.
        /// </summary>
        private FatalError _installUpdatesErrorCallback;

        /// <summary>
        /// Callback method that is called when an update package completes.
        /// </summary>
        private UpdatePackageComplete _dupCompleteCallback;

        /// <summary>
        /// Callback method that is called when an update package fails.
        /// </summary>
        private UpdatePackageFailure _dupFailureCallback;

        /// <summary>
        /// Callback method that is called when an update package changes state.
        /// </summary>
        private UpdatePackageStateChange _dupStateChangeCallback;

        /// <summary>
        /// The package installer.
        /// </summary>
        private PackageManager _installer;

        /// <summary>
        /// Callback method that is called when an installation is cancelled.
        /// </summary>
        private CancelRequestComplete _installCancelCompleteCallback;
        #endregion Install Updates

        #region Driver Library
        /// <summary>
        /// The driver library catalog.
        /// </summary>
        private DriverLibraryCatalog _driverCabsCatalog;

        /// <summary>
        /// Analyzer for the driver library catalog.
        /// </summary>
        private DriverLibraryCatalogAnalyzer _dvrLibraryCatalogAnalyzer;

        /// <summary>
        /// Whether determining the system driver library is in progress.
        /// </summary>
        private bool _isDetermineSystemDriverLibraryInProgress;

        /// <summary>
        /// Callback method that is called when the system driver library is determined.
        /// </summary>
        private DetermineSystemDriverLibraryComplete _determineSystemDriverLibraryCompleteCallback;

        /// <summary>
        /// Callback method that is called when determining the system driver library fails.
        /// </summary>
        private FatalError _determineSystemDriverLibraryErrorCallback;

        /// <summary>
        /// Thread that determines the system driver library.
        /// </summary>
        private Thread _determineSystemDriverLibraryWorker;

        /// <summary>
        /// Whether a driver library download is in progress.
        /// </summary>
        private bool _isDriverLibraryDownloadInProgress;

        /// <summary>
        /// Callback method that is called when the driver library download is complete.
        /// </summary>
        private DriverLibraryDownloadComplete _dvrlibDownloadCompleteCallback;

        /// <summary>
        /// Callback method that is called on driver library download progress.
        /// </summary>
        private DriverLibraryDownloadProgress _dvrlibDownloadProgressCallback;

        /// <summary>
        /// Callback method that is called when the driver library download fails.
        /// </summary>
        private FatalError _dvrlibDownloadErrorCallback;

        /// <summary>
        /// Download manager for the driver library.
        /// </summary>
        private DownloadManager _dvrcabDownloadManager;

        /// <summary>
        /// Download path of the driver library.
        /// </summary>
        private string _dvrcabDownloadPath;

        /// <summary>
        /// Whether a driver library extraction is in progress.
        /// </summary>
        private bool _isDriverLibraryExtractionInProgress;

        /// <summary>
        /// Path of the driver library manifest.
        /// </summary>
        private string _dvrlibManifestPath;

        /// <summary>
        /// Callback method that is called when the driver library extraction is complete.
        /// </summary>
        private DriverLibraryExtractComplete _dvrlibExtractionCompleteCallback;

        /// <summary>
        /// Callback method that is called when the driver library extraction fails.
        /// </summary>
        private FatalError _dvrlibExtractionErrorCallback;

        /// <summary>
        /// Content of the driver library manifest.
        /// </summary>
        private DriverLibraryManifest _dvrcabManifestContent;

        /// <summary>
        /// Extraction path of the driver library.
        /// </summary>
        private string _dvrcabExtractionPath;

        /// <summary>
        /// Source path of the driver library.
        /// </summary>
        private string _dvrlibSourcePath;

        /// <summary>
        /// Thread that extracts the driver library.
        /// </summary>
        private Thread _dvrlibExtractionWorker;

        /// <summary>
        /// Drivers of the driver library.
        /// </summary>
        private List<ReleaseDriverInfo> _driversList;

        /// <summary>
        /// Internal path of the driver library manifest file.
        /// </summary>
        private string _dvrLibManifestInternalFilePath = string.Empty;

        /// <summary>
        /// Whether a driver library verification is in progress.
        /// </summary>
        private bool _isVerifyDriverLibraryInProgress;

        /// <summary>
        /// Callback method that is called when the driver library verification is complete.
        /// </summary>
        private ValidateDriverLibraryComplete _verifyDriverLibraryCompleteCallback;

        /// <summary>
        /// Callback method that is called when the driver library verification fails.
        /// </summary>
        private FatalError _verifyDriverLibraryErrorCallback;

        /// <summary>
        /// Analyzer for the driver library.
        /// </summary>
        private DriverLibraryAnalyzer _dvrLibraryAnalyzer;

        /// <summary>
        /// Thread that verifies the driver library.
        /// </summary>
        private Thread _verifyDriverLibraryWorker;

        /// <summary>
        /// Whether an INF driver installation is in progress.
        /// </summary>
        private bool _isInstallInfDriversInProgress;

        /// <summary>
        /// Callback method that is called when the INF driver installation fails.
        /// </summary>
        private FatalError _installInfDriversErrorCallback;

        /// <summary>
        /// Callback method that is called when the INF driver installation is complete.
        /// </summary>
        private InstallInfDriversComplete _installInfDriversCompleteCallback;

        /// <summary>
        /// Callback method that is called on INF driver installation progress.
        /// </summary>
        private InstallInfDriversProgress _installInfDriversProgressCallback;

        /// <summary>
        /// Callback method that is called when a single driver is installed.
        /// </summary>
        private InfDriverInstallComplete _driverCompleteCallback;

        /// <summary>
        /// Callback method that is called when a driver changes state.
        /// </summary>
        private InfDriverStateChange _driverStateChangeCallback;

        /// <summary>
        /// The INF driver installer.
        /// </summary>
        private InfDriversInstall _infDriversInstaller;

        /// <summary>
        /// Callback method that is called when the INF driver installation is cancelled.
        /// </summary>
        private CancelRequestComplete _installInfDriversCancelCompleteCallback;
        #endregion Driver Library
      
        #region Hide Update
        /// <summary>
        /// Whether retrieval of hidden updates is in progress.
        /// </summary>
        private bool _isRetrieveHiddenUpdatesInProgress = false;
        /// <summary>
        /// Reset to null by InitializeState.
        /// </summary>
        private string[] hiddenList = null;

        /// <summary>
        /// Callback function invoked after the hidden updates retrieval is completed successfully.
        /// </summary>
        private RetrieveHiddenUpdatesComplete _retrieveHiddenUpdatesCompleteCallback = null;

        /// <summary>
        /// Callback function invoked after the hidden updates retrieval fails with fatal error.
        /// </summary>
        private FatalError _retrieveHiddenUpdatesErrorCallback = null;

        /// <summary>
        /// Thread that retrieves the hidden updates.
        /// </summary>
        private Thread _retrieveHiddenUpdatesWorker = null;
       #endregion Hide Update

        #region Watchers
        /// <summary>
        /// Listeners for BitLocker state changes.
        /// </summary>
        private WatchChangeNotification _bitlockerStateListeners;

        /// <summary>
        /// Listeners for power status changes.
        /// </summary>
        private WatchChangeNotification _powerStatusListeners;

        /// <summary>
        /// Whether the power mode is watched.
        /// </summary>
        private bool _watchingPowerMode;
        #endregion Watchers
    }
}
