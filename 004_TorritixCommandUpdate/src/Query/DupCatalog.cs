/*
 * Loads, caches, merges and saves update catalogs. A catalog is an XML manifest, possibly packed
 * in a CAB file, read from a local path, a network share, a remote repository or the configured
 * Torritix repositories. Each static factory creates an instance, sets its catalog kind and runs
 * one loader. The loader stores its result in a slot: two slots are static and shared by every
 * instance, and Manifest reads back whichever slot the instance's kind selects. After loading,
 * PopulateComponentFilePaths joins each component's ManifestPath to the catalog location, so size
 * probes, lookups and Save have full source paths; Save then copies the catalog to a new folder
 * and queues its files for download.
 */
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Torritix.CommandUpdate.Query
{
    /// <summary>
    /// The constructor is private, so instances come only from the static Load and Create methods;
    /// the loaded data lives in the slots below and is reached through Manifest rather than through
    /// a loader's return value.
    /// </summary>
    public class DupCatalog
    {
        /// <summary>
        /// Selects which slot Manifest reads and SetNewCatalogRepository writes.
        /// </summary>
        private enum CatalogType { TorritixCatalog, AvailableUpdatesCatalog, CustomCatalog };
        /// <summary>
        /// Process-wide cache for catalogs from the Torritix repositories. LoadTorritix writes it
        /// after every uncached load, even with null. LoadFirstAvailableUpdateSource also writes it
        /// when the merged result has a Torritix base location.
        /// </summary>
        private static DupCatalogManifest __torritixCatalog;
        /// <summary>
        /// Process-wide cache for the available-updates result, shared by all instances of that
        /// kind. It is reused only when the catalog type setting is exactly PDK or exactly ISV, and
        /// ClearCache empties it.
        /// </summary>
        private static DupCatalogManifest __availableUpdatesCatalog;
        /// <summary>
        /// Per-instance slot for catalogs loaded from a given path, built from component lists, or
        /// produced by Save.
        /// </summary>
        private DupCatalogManifest _customCatalog;
        /// <summary>
        /// Key for the cache check in LoadCustom: the loaded path after a successful load, or a
        /// fresh GUID string for catalogs built from lists.
        /// </summary>
        private string _customCatalogPath = string.Empty;
        /// <summary>
        /// Defaults to the available-updates kind, so an instance whose kind is never changed reads
        /// the shared available-updates slot.
        /// </summary>
        private CatalogType _catalogType = CatalogType.AvailableUpdatesCatalog;

        /// <summary>
        /// Kept private so that each factory sets the kind before any loader runs; the loaders and
        /// Manifest depend on that kind.
        /// </summary>
        private DupCatalog() { }

        /// <summary>
        /// True only when a manifest is present, its BaseLocation is non-empty, and that location
        /// matches the configured Torritix regex ignoring case. It reads whatever slot Manifest
        /// selects at the moment of the call, so its answer changes as the loaders fill slots.
        /// </summary>
        public bool IsLocationTorritix
        {
            get
            {
                if (this.Manifest == null) { return false; }
                if (string.IsNullOrEmpty(this.Manifest.BaseLocation)) { return false; }
                return Regex.IsMatch(this.Manifest.BaseLocation, Core.InternalSettings.Default.RegexTorritixCatalogBaseLocation, RegexOptions.IgnoreCase);
            }
        }

        public DupCatalogManifest Manifest
        {
            get
            {
                DupCatalogManifest catalog = null;
                // Each kind maps to one slot; an unexpected kind value falls back to the shared
                // available-updates slot.
                switch (this._catalogType)
                {
                    case CatalogType.AvailableUpdatesCatalog:
                        catalog = __availableUpdatesCatalog;
                        break;

                    case CatalogType.TorritixCatalog:
                        catalog = __torritixCatalog;
                        break;

                    case CatalogType.CustomCatalog:
                        catalog = this._customCatalog;
                        break;

                    default:
                        catalog = __availableUpdatesCatalog;
                        break;
                }
                return catalog;
            }
        }

        /// <summary>
        /// Writes into the slot chosen by the kind. An unexpected kind writes to the per-instance
        /// custom slot, while Manifest would read the available-updates slot for the same value.
        /// </summary>
        private void SetNewCatalogRepository(DupCatalogManifest value)
        {
            switch (this._catalogType)
            {
                case CatalogType.AvailableUpdatesCatalog:
                    __availableUpdatesCatalog = value;
                    break;

                case CatalogType.TorritixCatalog:
                    __torritixCatalog = value;
                    break;

                case CatalogType.CustomCatalog:
                    this._customCatalog = value;
                    break;

                default:
                    this._customCatalog = value;
                    break;
            }
        }

        /// <summary>
        /// Clears the Torritix Catalog Cache
        /// </summary>
        public static void ClearCache()
        {
            // Only the two shared slots are emptied; every instance's custom slot keeps its data,
            // so catalogs built from lists or loaded from a path survive this call.
            __torritixCatalog = null;
            __availableUpdatesCatalog = null;
        }

        /// <summary>
        /// Loads the configured catalogs and sets the download protocol policy: off when both PDK
        /// and ISV are enabled, on when the location is a Torritix one.
        /// </summary>
        public static DupCatalog LoadFirstAvailableUpdateCatalog()
        {
            var catalog = new DupCatalog();
            catalog._catalogType = CatalogType.AvailableUpdatesCatalog;
            // The loader's return value is not kept. It has already stored the result in the
            // shared available-updates slot, which this instance reads through Manifest and
            // IsLocationTorritix.
            catalog.LoadFirstAvailableUpdateSource();
            if (catalog != null)
            {
                //(Issue-532374) To block downloading from torritix.com if  both PDK and ISV Catalogs are set
                if (Core.InternalSettings.Default.CatalogType.HasFlag(Core.ClientCatalogType.PDK) && Core.InternalSettings.Default.CatalogType.HasFlag(Core.ClientCatalogType.ISV))
                {
                    // With both catalog kinds configured, the policy is switched off even if the
                    // merged base location is a Torritix one. Otherwise it is switched on only for
                    // a Torritix location; if not, it stays as the loaders last set it, since
                    // LoadCatalog turns it off for each plain location and LoadTorritix turns it
                    // on.
                    Download.ProtocolPolicy.Setup(false);
                }
                else if (catalog.IsLocationTorritix)
                {
                    Download.ProtocolPolicy.Setup(true);
                }
            }
            return catalog;
        }

        public static DupCatalog LoadTorritixCatalog()
        {
            var catalog = new DupCatalog();
            catalog._catalogType = CatalogType.TorritixCatalog;
            // Only an exact ISV setting picks the ISV repositories; a combined PDK and ISV
            // setting, or any other value, loads the PDK repositories.
            if (Core.InternalSettings.Default.CatalogType == Core.ClientCatalogType.ISV)
            {
                // The result lands in the shared Torritix slot, which Manifest reads for this
                // kind, so the return value is not needed here.
                catalog.LoadTorritix(Core.ClientCatalogType.ISV);
            }
            else
            {
                catalog.LoadTorritix(Core.ClientCatalogType.PDK); //default - PDK as CatalogType
            }
            return catalog;
        }

        public static DupCatalog LoadCustomCatalog(string path)
        {
            DupCatalog catalog = new DupCatalog();
            catalog._catalogType = CatalogType.CustomCatalog;
            // LoadCustom throws if the file cannot be extracted or parsed, and leaves the slot
            // null when the path needs a network that is offline.
            catalog.LoadCustom(path);
            // LoadCustom has already turned the policy off, so only a Torritix base location
            // switches it back on here.
            if (catalog != null && catalog.IsLocationTorritix)
            {
                Download.ProtocolPolicy.Setup(true);
            }
            return catalog;
        }
        public static DupCatalog CreateCustomCatalog(List<SoftwareComponent> components)
        {
            // No file is read. The list becomes the manifest's components, and the path key is a
            // new GUID string, which will not equal an ordinary file path in LoadCustom's cache
            // check.
            return new DupCatalog() { _catalogType = CatalogType.CustomCatalog, _customCatalogPath = Guid.NewGuid().ToString(), _customCatalog = new DupCatalogManifest() { SoftwareComponents = components } };
        }

        public static DupCatalog CreateCustomCatalog(List<ComponentInfo> componentInfos)
        {
            DupCatalog catalog = new DupCatalog();
            catalog._catalogType = CatalogType.CustomCatalog;
            catalog._customCatalogPath = Guid.NewGuid().ToString();
            // Converted through the ToSoftwareComponent extension, then stored the same way as in
            // the other overload.
            List<SoftwareComponent> components = componentInfos.ToSoftwareComponent();
            catalog._customCatalog = new DupCatalogManifest() { SoftwareComponents = components };
            return catalog;
        }

        private bool UseTorritixServerCatalog()
        {
            // A server OS makes LoadTorritix use the server repository list, whatever catalog kind
            // was requested.
            var currentSystem = new Utilities.CurrentSystem();
            var isServer = currentSystem.IsServer();
            return isServer;
        }

        private bool IsCatalogRemote(string location)
        {
            // A location counts as remote whenever it does not match the configured local-path
            // regex, so any form that regex does not recognise goes through the download path.
            return !Regex.IsMatch(location, Core.InternalSettings.Default.RegexLocalCatalogPath);
        }

        /// <summary>
        /// UNC, ftp, http and Torritix addresses need a network; otherwise the path root is matched
        /// against mapped drives and a network drive also counts. An unknown root returns false.
        /// </summary>
        private bool IsNetworkConnectionRequired(string location)
        {
            // Lower-casing makes the scheme and host checks case-insensitive; the drive comparison
            // below uses the original string, upper-cased.
            var path = location.ToLower();
            if (path.StartsWith("\\\\") || path.StartsWith("ftp://") || path.StartsWith("http://") || path.Contains("torritix.com"))
            {
                return true;
            }
            // For a relative path the root is empty, matches no drive, and the method returns
            // false. For C:\Cat\a.xml, the root C:\ is compared with each drive's root name.
            string locationRoot = System.IO.Path.GetPathRoot(location);
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (locationRoot.ToUpper() == drive.RootDirectory.Name.ToUpper())
                {
                    // The first drive with the same root decides, and only a network drive
                    // requires a connection.
                    return drive.DriveType == DriveType.Network;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Try to Load first Avaliable Update Catalog Source
        /// </summary>
        /// <returns>
        /// returns DupCatalogManifest if it is successfully load the catalog otherwise
        /// return null.
        /// </returns>
        private DupCatalogManifest LoadFirstAvailableUpdateSource()
        {
            var ApplicationLogger = new Logger();
            var LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            ApplicationLogger.WriteToLog(LogMessage);
            // When LoadFromCommandLine() and LoadFromSettingsFile() call DupSetting.LoadDefaultCatalog() more than one time, 
            // do not allow to load catalog multiple times it takes more time 
            // in low bandwidth and when catalog is huge(Network Loc or Cloud catalog).
            if (__availableUpdatesCatalog != null)
            {
                // The cache is reused only when a single catalog kind is configured; with both
                // flags set, both catalogs are reloaded and merged again on every call.
                if (Core.InternalSettings.Default.CatalogType == Core.ClientCatalogType.PDK || Core.InternalSettings.Default.CatalogType == Core.ClientCatalogType.ISV)
                {
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
                    LogMessage.Data.Add("Result", "Using Cached Catalog ");
                    ApplicationLogger.WriteToLog(LogMessage);
                    return __availableUpdatesCatalog;
                }
            }

            DupCatalogManifest returnval = null;
            DupCatalogManifest pdkCatalog = null;
            DupCatalogManifest isvCatalog = null;
            string[] locationArray;
            bool hasPdkComponents = false;
            bool hasIsvComponents = false;

            // Each configured kind is loaded on its own; with both flags set, both location lists
            // are fetched before the merge decision below.
            if(Core.InternalSettings.Default.CatalogType.HasFlag(Core.ClientCatalogType.PDK))
            {
                LogMessage = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Current CatalogPaths Setting" };
                LogMessage.Data.Add("Value", Core.UserSettings.Default.Catalog);
                ApplicationLogger.WriteToLog(LogMessage);

                // The list may hold plain locations and the Torritix symbol. LoadCatalog tries
                // them in order and returns the first that loads.
                locationArray = Core.UserSettings.Default.CatalogsPaths;
                pdkCatalog = this.LoadCatalog(locationArray,Core.ClientCatalogType.PDK);
                // A catalog that loads but has no software components counts the same as one that
                // failed to load.
                hasPdkComponents = (pdkCatalog != null && pdkCatalog.SoftwareComponents != null && pdkCatalog.SoftwareComponents.Count > 0);
                if (!hasPdkComponents)
                {
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Software components not found in client catalog" };
                    ApplicationLogger.WriteToLog(LogMessage);
                }
            }

            if (Core.InternalSettings.Default.CatalogType.HasFlag(Core.ClientCatalogType.ISV))
            {
                LogMessage = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Current ISVCatalogPaths Setting" };
                LogMessage.Data.Add("Value", Core.InternalSettings.Default.IsvCatalog);
                ApplicationLogger.WriteToLog(LogMessage);

                locationArray = Core.InternalSettings.Default.ISVCatalogsPaths;
                // ISV locations come from internal settings rather than user settings. For a
                // symbol entry, LoadCatalog loads from the ISV Torritix repositories.
                isvCatalog = this.LoadCatalog(locationArray,Core.ClientCatalogType.ISV);
                hasIsvComponents = (isvCatalog != null && isvCatalog.SoftwareComponents != null && isvCatalog.SoftwareComponents.Count > 0);
                if (!hasIsvComponents)
                {
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Software components not found in ISV catalog" };
                    ApplicationLogger.WriteToLog(LogMessage);
                }
            }

            // With both kinds set, a result exists only when both catalogs have components; if
            // either side is empty or missing, returnval stays null.
            if (Core.InternalSettings.Default.CatalogType.HasFlag(Core.ClientCatalogType.PDK) && Core.InternalSettings.Default.CatalogType.HasFlag(Core.ClientCatalogType.ISV))
            {
                if (hasPdkComponents)
                {
                    if (hasIsvComponents)
                    {
                        // The ISV base location is kept separately and each ISV component is
                        // flagged, so PopulateComponentFilePaths can build its path from the ISV
                        // base instead of the PDK one. The ISV components are then appended, so
                        // the PDK catalog object becomes the merged result.
                        pdkCatalog.ISVBaselocation = isvCatalog.BaseLocation;
                        isvCatalog.SoftwareComponents.ForEach(component => component.IsvUpdate = true);
                        pdkCatalog.SoftwareComponents.AddRange(isvCatalog.SoftwareComponents);
                        returnval = pdkCatalog;
                    }
                }
            }
            else if (Core.InternalSettings.Default.CatalogType == Core.ClientCatalogType.PDK)
            {
                if (hasPdkComponents)
                {
                    returnval = pdkCatalog;
                }
            }
            else
            {
                // Reached for an ISV-only setting, or for any value that is neither PDK alone nor
                // both kinds.
                if (hasIsvComponents)
                {
                    returnval = isvCatalog;
                }
            }
            // Stored before the logging below because IsLocationTorritix and
            // PopulateComponentFilePaths read Manifest, which for this kind is this shared slot. A
            // null result also replaces any earlier cached catalog.
            __availableUpdatesCatalog = returnval;
            LogMessage = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Exit function" };
            LogMessage.Data.Add("Result", returnval == null ? "Catalog Load Failed" : "Catalog Load Successful");
            LogMessage.Data.Add("Torritix", this.IsLocationTorritix.ToString());
            if (this.IsLocationTorritix && returnval != null)
            {
                LogMessage.Data.Add("ReleaseID", returnval.ReleaseID);
                LogMessage.Data.Add("DateTime", returnval.Timestamp.ToString());
            }
            ApplicationLogger.WriteToLog(LogMessage);

            // The merged result also fills the Torritix slot when its base location matches the
            // Torritix pattern, so LoadTorritix can reuse it.
            if (this.IsLocationTorritix)
            {
                __torritixCatalog = returnval;
            }
            // Fills component file paths on the result now held in the shared slot, using its
            // BaseLocation or the catalog file's folder.
            PopulateComponentFilePaths();
            return returnval;

        }
        /// <summary>
        /// Tries each location in order and returns the first catalog that loads, or null if none
        /// does. Exceptions from LoadCatalogFile or from CAB extraction are not caught here, so
        /// they end the loop and reach the caller.
        /// </summary>
        private DupCatalogManifest LoadCatalog(string[] catalogLocations,Core.ClientCatalogType catalogType=Core.ClientCatalogType.PDK)
        {
            var ApplicationLogger = new Logger();
            var LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            ApplicationLogger.WriteToLog(LogMessage);

            var Catalog = default(DupCatalogManifest);

            foreach (var catalogLocation in catalogLocations)
            {
                string location = catalogLocation;
                // The Torritix symbol entry loads from the built-in repositories; if that fails
                // the next entry is tried.
                if (location.ToUpper() == Core.InternalSettings.Default.TorritixSymbol)
                {
                    // The entry is upper-cased before the comparison, so a symbol setting that
                    // contains lower-case letters never matches and the entry is treated as a
                    // plain location.
                    Catalog = LoadTorritix(catalogType);
                    if (Catalog != null)
                    {
                        break;
                    }
                }
                else

                {
                    // Each plain location turns the protocol policy off before downloading; a
                    // later symbol entry turns it back on through LoadTorritix.
                    ProtocolPolicy.Setup(false);
                    LogMessage = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Load catalog..." };
                    LogMessage.Data.Add("Location", location);
                    ApplicationLogger.WriteToLog(LogMessage);
                    // When offline, a network location skips only this entry; local entries later
                    // in the list are still tried.
                    if (IsNetworkConnectionRequired(location))
                    {
                        ApplicationLogger.WriteToLog("Catalog requires network", LogLevel.Debug);
                        if (!new Utilities.CurrentSystem().IsNetworkConnectionOnline())
                        {
                            ApplicationLogger.WriteToLog("Skipping catalog", LogLevel.Debug);
                            continue;
                        }
                    }

                    // Proxy and download defaults are reapplied from user settings before every
                    // plain location, as LoadTorritix and Save also do.
                    Proxy.Setup();
                    Download.Defaults.IsDownloadMultiThreaded = Core.UserSettings.Default.DownloadMultiThreaded;
                    Download.Defaults.DownloadRequestTimeout = Core.UserSettings.Default.DownloadRequestTimeout;
                    Download.Defaults.DownloadReadTimeout = Core.UserSettings.Default.DownloadReadTimeout;
                    Download.Defaults.DownloadRetryCount = Core.UserSettings.Default.DownloadRetries;

                    // Separate temporary folders keep the downloaded file apart from the CAB
                    // extraction, whose first top-level XML file is taken as the catalog.
                    var tempDirectoryRepository = new Utilities.TemporaryDirectory();
                    var tempDirectoryCatalog = new Utilities.TemporaryDirectory();
                    string method;
                    if (IsCatalogRemote(location))
                    {
                        method = "remote";
                        // A failed download returns an empty string, so the File.Exists check
                        // below skips loading and Catalog keeps its previous value.
                        location = this.FetchRemoteRepository(location, tempDirectoryRepository.Path);
                    }
                    else
                    {
                        method = "local";
                    }

                    // A local path that does not exist is skipped the same way, without raising an
                    // error.
                    if (!string.IsNullOrEmpty(location) && System.IO.File.Exists(location))
                    {
                        var fileInfo = new FileInfo(location);
                        // Only a .CAB extension, in any case, is extracted; any other file is
                        // parsed directly as XML.
                        if (fileInfo.Extension.ToUpper() == ".CAB")
                        {
                            location = this.ExtractCatalogCAB(location, tempDirectoryCatalog.Path);
                        }
                        Catalog = this.LoadCatalogFile(location);
                        Catalog.FilePath = location;
                    }

                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Load catalog result" };
                    LogMessage.Data.Add("Method", method);
                    ApplicationLogger.WriteToLog(LogMessage);

                    if (Catalog != null)
                    {
                        // A local catalog with no BaseLocation gets the folder of its XML, so
                        // component paths resolve next to it; for a local CAB that folder is the
                        // temporary extraction folder. Remote catalogs are left as loaded.
                        if (method == "local" && string.IsNullOrEmpty(Catalog.BaseLocation))
                        {
                            Catalog.BaseLocation = System.IO.Path.GetDirectoryName(Catalog.FilePath);
                        }

                        if (Catalog != null)
                        {
                            break;
                        }
                    }

                }
            }
            return Catalog;

        }

        /// <summary>
        /// Load the Torritix Catalog
        /// </summary>
        private DupCatalogManifest LoadTorritix(Core.ClientCatalogType catalogType=Core.ClientCatalogType.PDK)
        {
            // Downloads a CAB from the first reachable repository in the configured list, then
            // extracts and parses it. The result is stored in the shared Torritix slot and
            // returned; null means no location produced a catalog.
            var ApplicationLogger = new Logger();
            var LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            ApplicationLogger.WriteToLog(LogMessage);

            // When LoadFromCommandLine() and LoadFromSettingsFile() call DupSetting.LoadDefaultCatalog() more than one time, 
            // do not allow to load catalog multiple times it takes more time 
            // in low bandwidth and when catalog is huge(Network Loc or Cloud catalog).
            if (__torritixCatalog != null)
            {
                // The shared Torritix cache is only read when exactly one catalog kind is
                // configured; every load writes it, since Manifest reads the catalog from there.
                if (Core.InternalSettings.Default.CatalogType == Core.ClientCatalogType.PDK || Core.InternalSettings.Default.CatalogType == Core.ClientCatalogType.ISV)
                {
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
                    LogMessage.Data.Add("Result", "Using Cached Catalog ");
                    ApplicationLogger.WriteToLog(LogMessage);
                    return __torritixCatalog;
                }
            }

            DupCatalogManifest Catalog = null;

            // Torritix downloads run with the policy switched on, and it stays on for later
            // downloads until another loader changes it.
            Download.ProtocolPolicy.Setup(true);
            Download.Proxy.Setup();
            Download.Defaults.IsDownloadMultiThreaded = Core.UserSettings.Default.DownloadMultiThreaded;
            Download.Defaults.DownloadRequestTimeout = Core.UserSettings.Default.DownloadRequestTimeout;
            Download.Defaults.DownloadReadTimeout = Core.UserSettings.Default.DownloadReadTimeout;
            Download.Defaults.DownloadRetryCount = Core.UserSettings.Default.DownloadRetries;

            var tempDirectoryRepository = new Utilities.TemporaryDirectory();
            var tempDirectoryCatalog = new Utilities.TemporaryDirectory();

            // Repository settings may separate entries with commas or semicolons, and empty
            // entries are dropped, so 'a;b,,c' yields a, b and c.
            var delimiters = new string[] { ",", ";" };
            var locations = new string[] { };
            // A server OS always takes the server list, so catalogType matters only on clients.
            if (this.UseTorritixServerCatalog())
            {
                locations = Core.InternalSettings.Default.TorritixServerRepository.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            }
            else if(catalogType == Core.ClientCatalogType.ISV)
            {
                locations = Core.InternalSettings.Default.TorritixClientIsvRepository.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                locations = Core.InternalSettings.Default.TorritixClientRepository.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            }
            foreach (var location in locations)
            {
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Load catalog..." };
                LogMessage.Data.Add("Location", location);
                ApplicationLogger.WriteToLog(LogMessage);
                var currentSystem = new Utilities.CurrentSystem();
                // Connectivity is checked for each location; when offline, every entry is logged
                // and skipped and the method ends with null.
                if (!currentSystem.IsNetworkConnectionOnline())
                {
                    ApplicationLogger.WriteToLog("Cannot load catalog", LogLevel.Debug);
                    continue;
                }
                var method = "remote";
                // Download the catalog from the remote repository.
                var sourcePath = this.FetchRemoteRepository(location, tempDirectoryRepository.Path);
                if (!string.IsNullOrEmpty(sourcePath))
                {
                    var fileInfo = new FileInfo(sourcePath);
                    // These repositories must deliver a CAB. Any other downloaded file is reported
                    // as a failure, and the next location is tried.
                    if (fileInfo.Extension.ToUpper() == ".CAB")
                    {
                        sourcePath = this.ExtractCatalogCAB(sourcePath, tempDirectoryCatalog.Path);
                        // A parse or extraction error throws out of this method, so later
                        // locations are not tried and the shared slot is not written.
                        Catalog = this.LoadCatalogFile(sourcePath);
                        LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Load catalog succeeded" };
                        LogMessage.Data.Add("Method", method);
                        ApplicationLogger.WriteToLog(LogMessage);
                    }
                    else
                    {
                        LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Load catalog failed" };
                        LogMessage.Data.Add("Method", method);
                        ApplicationLogger.WriteToLog(LogMessage);
                    }
                }
                else
                {
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Load catalog failed" };
                    LogMessage.Data.Add("Method", method);
                    ApplicationLogger.WriteToLog(LogMessage);
                }
                if (Catalog != null)
                {
                    break;
                }
            }

            // Written even when null, so a failed reload clears a previously cached Torritix
            // catalog.
            __torritixCatalog = Catalog;

            LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
            LogMessage.Data.Add("Result", Catalog == null ? "Catalog Load Failed" : "Catalog Load Successful");
            if (Catalog != null)
            {
                LogMessage.Data.Add("ReleaseID", Catalog.ReleaseID);
                LogMessage.Data.Add("DateTime", Catalog.Timestamp.ToString());
            }
            ApplicationLogger.WriteToLog(LogMessage);
            // Fills paths on whatever slot Manifest selects for this instance; for a
            // TorritixCatalog instance, that is the catalog just stored.
            PopulateComponentFilePaths();
            return Catalog;
        }

        /// <summary>
        /// Load a custom catalog
        /// </summary>
        private DupCatalogManifest LoadCustom(string path)
        {
            // Loads one catalog file or CAB from the given path into this instance's custom slot.
            // A network path while offline gives null rather than an exception, while extraction
            // and parse errors are thrown.
            var ApplicationLogger = new Logger();
            var LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            ApplicationLogger.WriteToLog(LogMessage);

            // When LoadFromCommandLine() and LoadFromSettingsFile() call DupSetting.LoadDefaultCatalog() more than one time, 
            // do not allow to load catalog multiple times it takes more time 
            // in low bandwidth and when catalog is huge(Network Loc or Cloud catalog).
            if (_customCatalog != null && _customCatalogPath == path)
            {
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
                LogMessage.Data.Add("Result", "Using Cached Catalog ");
                ApplicationLogger.WriteToLog(LogMessage);
                return _customCatalog;
            }
            DupCatalogManifest returnval = null;

            // A custom catalog starts with the policy off; LoadCustomCatalog switches it on
            // afterwards only for a Torritix base location.
            Download.ProtocolPolicy.Setup(false);
            LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Load catalog..." };
            LogMessage.Data.Add("Location", path);
            // IsLocationTorritix reads the custom slot as it was before this load, which is still
            // empty on a new instance.
            LogMessage.Data.Add("Torritix", this.IsLocationTorritix.ToString());
            ApplicationLogger.WriteToLog(LogMessage);
            {
                bool proceedWithLoad = true;
                // The network test looks only at the form of the path and the type of its drive,
                // so a local path never blocks the load.
                if (IsNetworkConnectionRequired(path))
                {
                    ApplicationLogger.WriteToLog("Catalog requires network", LogLevel.Debug);
                    if (!new Utilities.CurrentSystem().IsNetworkConnectionOnline())
                    {
                        ApplicationLogger.WriteToLog("Cannot load catalog", LogLevel.Debug);
                        proceedWithLoad = false;
                    }
                }
                {
                    if (proceedWithLoad)
                    {
                        string method = "local";
                        var folderInfo = new FileInfo(path);
                        // The decision uses only the extension. Extraction goes into a new
                        // temporary folder, and FilePath then points at the extracted XML, not at
                        // the CAB.
                        if (folderInfo.Extension.ToUpper() == ".CAB")
                        {
                            // Appended the temporary folder path the customer catalog and extracted the cab file into path.
                            var tempDirectoryPath = new Utilities.TemporaryDirectory();
                            string catalogPath = this.ExtractCatalogCAB(path, tempDirectoryPath.Path);
                            returnval = this.LoadCatalogFile(catalogPath);
                            returnval.FilePath = catalogPath;
                            LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Load catalog succeeded" };
                            LogMessage.Data.Add("Method", method);
                            ApplicationLogger.WriteToLog(LogMessage);

                        }
                        else
                        {
                            // LoadCatalogFile throws on a bad file, so returnval is set whenever
                            // FilePath is assigned.
                            returnval = this.LoadCatalogFile(path);
                            returnval.FilePath = path;
                            // Updated the catalog's file name with customized catalogeue path.
                            LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Load catalog succeeded" };
                            LogMessage.Data.Add("Method", method);
                            ApplicationLogger.WriteToLog(LogMessage);
                        }
                        // With no BaseLocation in the file, the catalog's folder is used; for a
                        // CAB, that is the temporary extraction folder.
                        if (string.IsNullOrEmpty(returnval.BaseLocation))
                        {
                            returnval.BaseLocation = System.IO.Path.GetDirectoryName(returnval.FilePath);
                        }
                        // The cache key changes only after a successful load, so an offline
                        // attempt leaves the previous key in place while the slot below is set to
                        // null.
                        _customCatalogPath = path;
                    }

                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
                    LogMessage.Data.Add("Result", returnval == null ? "Catalog Load Failed" : "Catalog Load Successful");
                    if (this.IsLocationTorritix && returnval != null)
                    {
                        LogMessage.Data.Add("ReleaseID", returnval.ReleaseID);
                        LogMessage.Data.Add("DateTime", returnval.Timestamp.ToString());
                    }
                    ApplicationLogger.WriteToLog(LogMessage);
                    // Stored before PopulateComponentFilePaths runs, because it reads this slot
                    // through Manifest.
                    _customCatalog = returnval;
                    PopulateComponentFilePaths();
                    return returnval;
                }
            }
        }

        /// <summary>
        /// Deserialises the XML into a manifest and records its path. Any failure, including a
        /// missing file, is rethrown as a plain Exception whose message names the path, with the
        /// original exception as the inner one.
        /// </summary>
        private DupCatalogManifest LoadCatalogFile(string path)
        {
            DupCatalogManifest returnVal = null;
            try
            {
                returnVal = Utilities.XmlSerialized.LoadFromFile<DupCatalogManifest>(path);
                returnVal.FilePath = path;
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format("Load of catalog file {0} failed.", path);
                var extension = System.IO.Path.GetExtension(path);
                // The hint is added only for a non-empty extension other than .XML: 'catalog.txt'
                // gets it, but 'catalog' and 'catalog.xml' do not.
                if (!string.IsNullOrEmpty(extension) && extension.ToUpper() != ".XML")
                {
                    errorMessage += " (File does not appear to be an XML document)";
                }
                throw new Exception(errorMessage, ex);
            }

            return returnVal;
        }

        /// <summary>
        /// If any components do not already in the catalog will ADD that
        /// </summary>
        public void AddComponents(List<SoftwareComponent> components)
        {
            // Does nothing when no manifest is loaded. Matching is by ReleaseID only, and the
            // incoming list is not checked against itself, so two new entries with the same
            // ReleaseID are both added.
            var catalog = this.Manifest;
            if (catalog != null)
            {
                // Each candidate scans the whole existing list, so the work grows with the product
                // of the two list sizes.
                var newComponents = components.FindAll(delegate(SoftwareComponent newComponent)
                {
                    return !catalog.SoftwareComponents.Exists(delegate(SoftwareComponent component)
                    {
                        return (component.ReleaseID == newComponent.ReleaseID);
                    });
                });
                if (newComponents.Count > 0)
                {
                    // Added components keep whatever FilePath they carry, because
                    // PopulateComponentFilePaths is not run here.
                    catalog.SoftwareComponents.AddRange(newComponents);
                }
            }
        }

        public List<SoftwareComponent> GetComponents()
        {
            // A missing manifest yields an empty list, never null.
            var result = new List<SoftwareComponent>();
            if (Manifest == null)
            {
                return result;
            }
            // Components whose ManifestPath contains '..' anywhere, such as 'X/../a.exe', are left
            // out of the result.
            Manifest.SoftwareComponents.ForEach(component =>
            {
                if (!component.ManifestPath.Contains("..")) //Validating here as these components are installed in Packages folder .
                {
                    result.Add(component);
                }  
            });
            return result;
        }

        /// <summary>
        /// Expects a loaded manifest with a Prerequisites section, as neither is checked for null.
        /// Software components are searched before prerequisites; the first exact, case-sensitive
        /// Identifier match wins, and null means none matched.
        /// </summary>
        public SoftwareComponent GetComponentByIdentifier(string id)
        {
            var componentbag = new List<SoftwareComponent>();

            componentbag.AddRange(Manifest.SoftwareComponents);
            componentbag.AddRange(Manifest.Prerequisites.SoftwareComponents);

            var component = componentbag.FirstOrDefault(x => x.Identifier == id);
            return component;
        }

        /// <summary>
        /// Inventory components are listed first, then software components, then prerequisites.
        /// When ReleaseIDs collide, the inventory component is returned.
        /// </summary>
        public Component GetComponentByReleaseId(string id)
        {
            var componentbag = new List<Component>();

            componentbag.AddRange(Manifest.InventoryComponents);
            componentbag.AddRange(Manifest.SoftwareComponents);
            componentbag.AddRange(Manifest.Prerequisites.SoftwareComponents);

            var component = componentbag.FirstOrDefault(x => x.ReleaseID == id);
            return component;
        }

        public void LoadFileSizes(List<ComponentInfo> components)
        {
            // Sizes are written to the SoftwareComponent objects that the conversion returns.
            LoadFileSizes(components.ToSoftwareComponent());
        }

        public void LoadFileSizes(List<SoftwareComponent> components)
        {
            // An empty list returns at once. Otherwise only components whose Size is zero or
            // negative are probed, so sizes already known are not fetched again.
            if (components.Count <= 0) { return; }

            var validComponents = components.FindAll(component => component.Size <= 0L);
            if (validComponents.Count == 0) { return; }

            var logger = new Logger();
            LogEntry logMessage = null;
            try
            {
                // Size probes run in parallel, at most one per processor.
                var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
                logMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Start Execution" };
                logMessage.Data.Add("MaxThreads", parallelOptions.MaxDegreeOfParallelism.ToString());
                logger.WriteToLog(logMessage);

                int count = 0;
                Parallel.ForEach(validComponents, parallelOptions, component =>
                {
                    var downloadTask = new DownloadTask();
                    // The probe uses the current protocol policy, which was left by the last
                    // catalog load.
                    long exactsize = downloadTask.TryGetSize(component.FilePath, ProtocolPolicy.Setting);
                    // The probed value is stored even when it is zero or negative, so a failed
                    // probe leaves the component eligible to be probed again on the next call.
                    component.Size = exactsize;

                    if (exactsize > 0L)
                    {
                        System.Threading.Interlocked.Increment(ref count);
                    }
                });

            }
            catch (Exception ex)
            {
                // Exceptions from the loop arrive here as one AggregateException and are logged,
                // not rethrown; sizes set by iterations that already finished are kept.
                logger.WriteToLog(ex);
            }
        }

        /// <summary>
        /// Copies the active manifest into this instance's custom slot and switches the instance to
        /// it. It then writes the XML to path and starts downloading every component file whose
        /// destination falls inside that file's folder. The returned manager lets the caller follow
        /// the downloads.
        /// </summary>
        public Download.DownloadManager Save(string path)
        {
            var ApplicationLogger = new Logger();
            ApplicationLogger.WriteToLog("Enter function", LogLevel.Debug);

            Download.Proxy.Setup();
            Download.Defaults.IsDownloadMultiThreaded = Core.UserSettings.Default.DownloadMultiThreaded;
            Download.Defaults.DownloadRequestTimeout = Core.UserSettings.Default.DownloadRequestTimeout;
            Download.Defaults.DownloadReadTimeout = Core.UserSettings.Default.DownloadReadTimeout;
            Download.Defaults.DownloadRetryCount = Core.UserSettings.Default.DownloadRetries;

            var active = Manifest;
            // The copy takes the active manifest's release, time, component lists, prerequisites
            // and ISV base, but not its BaseLocation or FilePath; those are set below for the new
            // location.
            this._customCatalog = new DupCatalogManifest() { ReleaseID = active.ReleaseID, Timestamp = active.Timestamp, InventoryComponents = active.InventoryComponents, SoftwareComponents = active.SoftwareComponents, Prerequisites = active.Prerequisites, ISVBaselocation = active.ISVBaselocation };
            // From here on, Manifest returns this copy, so the loops below iterate the copied
            // manifest's lists.
            this._catalogType = CatalogType.CustomCatalog;

            this._customCatalog.BaseLocation = System.IO.Path.GetDirectoryName(path);
            this._customCatalog.SaveToFile(path);

            var LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Create catalog xml file" };
            LogMessage.Data.Add("Path", path);
            LogMessage.Data.Add("BaseLocation", this._customCatalog.BaseLocation);
            ApplicationLogger.WriteToLog(LogMessage);

            this._customCatalog.FilePath = path;

            var baseLocation = this._customCatalog.BaseLocation;
            var downloads = new List<Token>();
            ApplicationLogger.WriteToLog("Generating downloads list...", LogLevel.Debug);

            // Sources are each component's existing FilePath, still pointing at the catalog it was
            // loaded from, because file paths are not recomputed after the base location changes;
            // only destinations use the new base.
            foreach (var component in this.Manifest.SoftwareComponents)
            {
                var fileName = System.IO.Path.GetFileName(component.FilePath);
                // The manifest path is appended to the base with the directory separator, so
                // "FOLDER/a.exe" under base C:\Repo becomes C:\Repo\FOLDER\a.exe before the containment check.
                var destination = System.IO.Path.Combine(new string[] { baseLocation + System.IO.Path.DirectorySeparatorChar + component.ManifestPath.Replace('/', System.IO.Path.DirectorySeparatorChar) });
                if (!IsWithinBaseLocation(baseLocation, destination))
                {
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Skip file outside catalog location" };
                    LogMessage.Data.Add("ID", component.ReleaseID);
                    LogMessage.Data.Add("Target", destination);
                    ApplicationLogger.WriteToLog(LogMessage);
                    continue;
                }
                // The token carries the component, its source and target, its Size and its
                // Md5HashValue to the download manager.
                downloads.Add(new Token<Component>(component, component.FilePath, destination, component.Size, component.Md5HashValue));
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Add file" };
                LogMessage.Data.Add("Type", "SoftwareComponent");
                LogMessage.Data.Add("ID", component.ReleaseID);
                LogMessage.Data.Add("Source", component.FilePath);
                LogMessage.Data.Add("Target", destination);
                ApplicationLogger.WriteToLog(LogMessage);
            }

            // Inventory components are queued with the same destination rule and containment check
            // as software components.
            foreach (var inventoryComponent in this.Manifest.InventoryComponents)
            {
                var fileName = System.IO.Path.GetFileName(inventoryComponent.FilePath);
                var destination = System.IO.Path.Combine(new string[] { baseLocation + System.IO.Path.DirectorySeparatorChar + inventoryComponent.ManifestPath.Replace('/', System.IO.Path.DirectorySeparatorChar) });
                if (!IsWithinBaseLocation(baseLocation, destination))
                {
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Skip file outside catalog location" };
                    LogMessage.Data.Add("ID", inventoryComponent.ReleaseID);
                    LogMessage.Data.Add("Target", destination);
                    ApplicationLogger.WriteToLog(LogMessage);
                    continue;
                }
                downloads.Add(new Token<Component>(inventoryComponent, inventoryComponent.FilePath, destination, inventoryComponent.Size, inventoryComponent.Md5HashValue));
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Add file" };
                LogMessage.Data.Add("Type", "InventoryComponent");
                LogMessage.Data.Add("ID", inventoryComponent.ReleaseID);
                LogMessage.Data.Add("Source", inventoryComponent.FilePath);
                LogMessage.Data.Add("Target", destination);
                ApplicationLogger.WriteToLog(LogMessage);
            }

            // Prerequisites are queued the same way; the section itself is read without a null
            // check, so the manifest must have one.
            foreach (var prerequisite in this.Manifest.Prerequisites.SoftwareComponents)
            {
                var fileName = System.IO.Path.GetFileName(prerequisite.FilePath);
                var destination = System.IO.Path.Combine(new string[] { baseLocation + System.IO.Path.DirectorySeparatorChar + prerequisite.ManifestPath.Replace('/', System.IO.Path.DirectorySeparatorChar) });
                if (!IsWithinBaseLocation(baseLocation, destination))
                {
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Skip file outside catalog location" };
                    LogMessage.Data.Add("ID", prerequisite.ReleaseID);
                    LogMessage.Data.Add("Target", destination);
                    ApplicationLogger.WriteToLog(LogMessage);
                    continue;
                }
                downloads.Add(new Token<Component>(prerequisite, prerequisite.FilePath, destination, prerequisite.Size, prerequisite.Md5HashValue));
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Add file" };
                LogMessage.Data.Add("Type", "Prerequisite");
                LogMessage.Data.Add("ID", prerequisite.ReleaseID);
                LogMessage.Data.Add("Source", prerequisite.FilePath);
                LogMessage.Data.Add("Target", destination);
                ApplicationLogger.WriteToLog(LogMessage);
            }

            var downloadManager = new Download.DownloadManager();
            downloadManager.SetupDownloads(downloads);
            // Downloads start before the method returns; the caller gets the same manager to track
            // them.
            downloadManager.StartDownload();
            ApplicationLogger.WriteToLog("Exit function", LogLevel.Debug);
            return downloadManager;
        }

        /// <summary>
        /// Appending the separator before resolving stops a sibling such as C:\Repo2 from passing
        /// as inside C:\Repo. GetFullPath resolves '..', so base C:\Repo with ManifestPath
        /// '../x.exe' becomes C:\x.exe and fails the prefix test. Case is ignored.
        /// </summary>
        private static bool IsWithinBaseLocation(string baseLocation, string destination)
        {
            var baseFullPath = System.IO.Path.GetFullPath(baseLocation + System.IO.Path.DirectorySeparatorChar);
            var destinationFullPath = System.IO.Path.GetFullPath(destination);
            return destinationFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Downloads one file into destinationPath through DownloadTask with a Secure(true) token.
        /// On success it returns the token's DestinationPath, which callers then open as a file. On
        /// failure it logs the message and returns an empty string instead of throwing.
        /// </summary>
        private string FetchRemoteRepository(string sourcePath, string destinationPath)
        {
            var ApplicationLogger = new Logger();
            var downloadTask = new DownloadTask();
            string returnpath = string.Empty;

            Token token = new Token()
            {
                SourcePath = sourcePath
                ,
                DestinationPath = destinationPath
                ,
                Security = new Secure(true)
            };
            var LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Download Started" };
            LogMessage.Data.Add("Source",   token.SourcePath);
            LogMessage.Data.Add("Destination", token.DestinationPath);
            ApplicationLogger.WriteToLog(LogMessage);
            token = downloadTask.Download(token);

            if (token.Result == Result.Success)
            {
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Download Successfull" };
                ApplicationLogger.WriteToLog(LogMessage);
                returnpath = token.DestinationPath;
            }
            else
            {
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Download of repository failed" };
                LogMessage.Data.Add("FileInfo", sourcePath);
                LogMessage.Data.Add("ErrorMessage", token.Message);
                ApplicationLogger.WriteToLog(LogMessage);
            }

            return returnpath;

        }

        /// <summary>
        /// Expands a CAB into destinationPath and returns the first top-level XML file found there.
        /// A non-CAB path, or a CAB without an XML file at the top level, throws
        /// FileNotFoundException.
        /// </summary>
        private string ExtractCatalogCAB(string sourcePath, string destinationPath)
        {
            var ApplicationLogger = new Logger();
            LogEntry LogMessage = null;
            string catalogpath = string.Empty;

            if (System.IO.Path.GetExtension(sourcePath).ToUpper() == ".CAB")
            {
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Extracting file" };
                LogMessage.Data.Add("SourcePath", sourcePath);
                LogMessage.Data.Add("DestinationPath", destinationPath);
                ApplicationLogger.WriteToLog(LogMessage);

                var result = Utilities.CabExtract.ExpandFile(sourcePath, destinationPath);
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Sucessfully extracted file" };
                // The extraction result is only logged; success is judged by whether an XML file
                // appears in the folder.
                LogMessage.Data.Add("ExtractionResult", !result.HasValue ? string.Empty : result.ToString());
                ApplicationLogger.WriteToLog(LogMessage);

                string[] files = Directory.GetFiles(destinationPath, @"*.xml", SearchOption.TopDirectoryOnly);
                if (files.Length > 0)
                {
                    // With several XML files at the top level, the first one returned by
                    // Directory.GetFiles is used.
                    catalogpath = files[0];
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Catalog file identified" };
                    LogMessage.Data.Add("Path", catalogpath);
                    ApplicationLogger.WriteToLog(LogMessage);
                }
                else
                {
                    LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "Catalog file not found in cab file" };
                    LogMessage.Data.Add("Path", sourcePath);
                    ApplicationLogger.WriteToLog(LogMessage);
                    throw new FileNotFoundException("File not found", sourcePath);
                }
            }
            else
            {
                LogMessage = new LogEntry() { Level = LogLevel.Debug, Message = "File not found" };
                LogMessage.Data.Add("Path", sourcePath);
                ApplicationLogger.WriteToLog(LogMessage);
                throw new FileNotFoundException("File not found", sourcePath);
            }
            return catalogpath;
        }

        /// <summary>
        /// Gives every component an absolute FilePath by joining the catalog location, a separator
        /// and its ManifestPath as is. It returns without changes when there is no manifest or no
        /// location can be found.
        /// </summary>
        public void PopulateComponentFilePaths()
        {
            if (this.Manifest != null)
            {
                var catalogLocation = string.Empty;
                // BaseLocation takes priority; the catalog file's folder is used, and stored back,
                // only when BaseLocation is empty.
                if (!string.IsNullOrEmpty(Manifest.BaseLocation))
                {
                    catalogLocation = this.Manifest.BaseLocation;
                }
                else if (!string.IsNullOrEmpty(Manifest.FilePath))
                {
                    // BaseLocation is filled from the catalog file's folder so later calls and
                    // IsLocationTorritix see a location.
                    catalogLocation = System.IO.Path.GetDirectoryName(Manifest.FilePath);
                    Manifest.BaseLocation = catalogLocation;
                }
                else
                {
                    return;
                }

                // Remote locations are joined with a slash and local ones with a backslash.
                // ManifestPath is not converted, so local base C:\Repo with 'FOLDER/a.exe' gives
                // C:\Repo\FOLDER/a.exe.
                var pathSeperator = IsCatalogRemote(catalogLocation) ? "/" : "\\";

                // In combined mode, components flagged as ISV during the merge use the ISV base.
                // If neither ISVBaselocation nor FilePath is set, the method returns before any
                // path is written, including inventory and prerequisite paths.
                if (Core.InternalSettings.Default.CatalogType.HasFlag(Core.ClientCatalogType.ISV) && Core.InternalSettings.Default.CatalogType.HasFlag(Core.ClientCatalogType.PDK))
                {
                    var isvCatalogLocation = string.Empty;
                    if (!string.IsNullOrEmpty(Manifest.ISVBaselocation))
                    {
                        isvCatalogLocation = this.Manifest.ISVBaselocation;
                    }
                    else if (!string.IsNullOrEmpty(Manifest.FilePath))
                    {
                        // Without an ISV base, the catalog file's folder is used for ISV
                        // components too and stored back as ISVBaselocation.
                        isvCatalogLocation = System.IO.Path.GetDirectoryName(Manifest.FilePath);
                        Manifest.ISVBaselocation = isvCatalogLocation;
                    }
                    else
                    {
                        return;
                    }
                    var pathSeperatorISV = IsCatalogRemote(isvCatalogLocation) ? "/" : "\\";

                    if (this.Manifest.SoftwareComponents != null)
                    {
                        this.Manifest.SoftwareComponents.ForEach(component =>
                        {
                            if (!component.IsvUpdate)
                            {
                                component.FilePath = catalogLocation + pathSeperator + component.ManifestPath;
                            }
                            else
                            {
                                component.FilePath = isvCatalogLocation + pathSeperatorISV + component.ManifestPath;
                            }
                        });
                    }

                }
                else
                {
                    if (this.Manifest.SoftwareComponents != null)
                    {
                        this.Manifest.SoftwareComponents.ForEach(component =>
                        {
                            component.FilePath = catalogLocation + pathSeperator + component.ManifestPath;
                        });
                    }
                }

                // Inventory components and prerequisites always use the main catalog location,
                // even in combined mode.
                if (this.Manifest.InventoryComponents != null)
                {
                    this.Manifest.InventoryComponents.ForEach(ic =>
                       ic.FilePath = catalogLocation + pathSeperator + ic.ManifestPath);
                }

                // Only the prerequisite component list is checked for null; the Prerequisites
                // section itself must exist.
                if (this.Manifest.Prerequisites.SoftwareComponents != null)
                {
                    this.Manifest.Prerequisites.SoftwareComponents.ForEach(prereq =>
                        prereq.FilePath = catalogLocation + pathSeperator + prereq.ManifestPath);
                }
            }
        }

        /// <summary>
        /// Unlike PopulateComponentFilePaths, this repoints a component only when a file already
        /// exists at the new path, so components still missing keep their old FilePath. ISV
        /// components get no separate base here.
        /// </summary>
        public void UpdateComponentFilePaths()
        {
            if (this.Manifest != null)
            {
                var catalogLocation = string.Empty;
                if (!string.IsNullOrEmpty(Manifest.BaseLocation))
                {
                    catalogLocation = this.Manifest.BaseLocation;
                }
                else if (!string.IsNullOrEmpty(Manifest.FilePath))
                {
                    catalogLocation = System.IO.Path.GetDirectoryName(Manifest.FilePath);
                    Manifest.BaseLocation = catalogLocation;
                }
                else
                {
                    return;
                }
                var pathSeperator = IsCatalogRemote(catalogLocation) ? "/" : "\\";

                if (this.Manifest.InventoryComponents != null)
                {
                    this.Manifest.InventoryComponents.ForEach(delegate(InventoryComponent ic)
                    {
                        var newFilePath = catalogLocation + pathSeperator + ic.ManifestPath;
                        // File.Exists returns false for a URL, so for a remote location no path is
                        // changed.
                        if (System.IO.File.Exists(newFilePath))
                        {
                            ic.FilePath = newFilePath;
                        }
                    });
                }

                if (this.Manifest.SoftwareComponents != null)
                {
                    this.Manifest.SoftwareComponents.ForEach(delegate(SoftwareComponent component)
                    {
                        var newFilePath = catalogLocation + pathSeperator + component.ManifestPath;
                        if (System.IO.File.Exists(newFilePath))
                        {
                            component.FilePath = newFilePath;
                        }
                    });
                }

                if (this.Manifest.Prerequisites.SoftwareComponents != null)
                {
                    this.Manifest.Prerequisites.SoftwareComponents.ForEach(delegate(SoftwareComponent prereq)
                    {
                        var newFilePath = catalogLocation + pathSeperator + prereq.ManifestPath;
                        if (System.IO.File.Exists(newFilePath))
                        {
                            prereq.FilePath = newFilePath;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Picks the newest inventory component whose OsCode matches a preferred collector code,
        /// trying the x64 code first on a 64-bit OS and then the x86 code. It returns null when the
        /// manifest, the list or a match is missing.
        /// </summary>
        public InventoryComponent LatestInventoryComponent()
        {
            Logger logger = new Logger();
            InventoryComponent inventoryComponent = null;
            if (this.Manifest != null)
            {
                var invComponents = this.Manifest.InventoryComponents;
                if (invComponents != null && invComponents.Count > 0)
                {
                    #region Gets InventoryComponent belonging to OSCODE
                    List<string> inventoryCollectors = null;
                    // When both codes are equal, the x86 branch is taken, so the same code is not
                    // searched twice.
                    if (new Utilities.CurrentSystem().IsX64OS() && Core.InternalSettings.Default.InvColOSCodeX64 != Core.InternalSettings.Default.InvColOSCodeX86)
                    {
                        //x64 OS - See X64 components first and then return x86
                        inventoryCollectors = new List<string>() { Core.InternalSettings.Default.InvColOSCodeX64, Core.InternalSettings.Default.InvColOSCodeX86 };
                    }
                    else
                    {
                        //x86 OS - See only X86 components
                        inventoryCollectors = new List<string>() { Core.InternalSettings.Default.InvColOSCodeX86 };
                    }

                    // Components are sorted by VendorVersion as a string, which is not version
                    // order ("9.0" before "10.0"); a later match replaces the kept one when
                    // VersionCompare returns VersionLesser, so the newest version wins.
                    invComponents = invComponents.OrderByDescending(ic => ic.VendorVersion).ToList();
                    // latestVersion is not reset between collector codes; this only matters after
                    // a code with no match, when it is still empty anyway.
                    var latestVersion = string.Empty;
                    foreach (var invCollector in inventoryCollectors)
                    {
                        foreach (var component in invComponents)
                        {
                            // OsCode is compared without regard to case.
                            if (invCollector.ToUpper() == component.OsCode.ToUpper())
                            {
                                if (string.IsNullOrEmpty(latestVersion))
                                {
                                    latestVersion = component.VendorVersion;
                                    inventoryComponent = component;
                                }
                                else if (Utilities.Versioning.VersionCompare(latestVersion, component.VendorVersion) == Utilities.VersionCompareResult.VersionLesser)
                                {
                                    latestVersion = component.VendorVersion;
                                    inventoryComponent = component;
                                }
                            }
                        }
                        // The first collector code with any match ends the search, so on a 64-bit
                        // OS an x64 component is returned even when a newer x86 one exists.
                        if (inventoryComponent != null)
                        {
                            break;
                        }
                    }

                    #endregion
                }
                else
                {
                    // A null or empty inventory list is logged at diagnostic level, and null is
                    // returned.
                    logger.WriteToLog("No inventory collector components found in the catalog.", LogLevel.Diagnostic);
                }
            }
            else
            {

                // A missing manifest is logged at debug level, and null is returned.
                var LogMessage = new LogEntry() { Message = "An error ocurred trying retrieve inventory collector data.", Level = LogLevel.Debug };
                  logger.WriteToLog(LogMessage);

            }


            return inventoryComponent;
        }
    }
}
