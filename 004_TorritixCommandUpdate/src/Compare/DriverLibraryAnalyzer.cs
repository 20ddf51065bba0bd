/*
 * Decides whether a driver library manifest covers the current system and OS, and collects the
 * manifest drivers whose content folders exist under a given root. The constructor stores the
 * inventory system ID, OS version and architecture next to the manifest. Every public check walks
 * the manifest systems through IsModelMatch, which compares system IDs first and otherwise
 * compares model names read once through WMI and cached in a field. The OS checks and GetDrivers
 * then keep only OS entries whose version and architecture equal the inventory values exactly.
 * GetDrivers resolves folders in parallel and writes DriverFilePath onto the manifest's own driver
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;
using System.IO;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Compare
{
    /// <summary>
    /// Analyzers Driver library manifest file for current system properties and suggests list of 
    /// drivers those can be installed on the system
    /// </summary>
    public class DriverLibraryAnalyzer
    {
        /// <summary>
        /// Supplies the systems walked by every public check; the constructor guarantees that it
        /// and its SystemComponent list are non-null.
        /// </summary>
        private DriverLibraryManifest _manifest;
        private Logger _logger = new Logger();
        /// <summary>
        /// Model names of this machine from WMI, filled on the first IsModelMatch call that gets
        /// past the system ID test and reused by later systems and calls; it is queried again only
        /// while it is empty.
        /// </summary>
        private List<string> _systemModelNameList = new List<string>();
        /// <summary>
        /// Inventory system ID; IsModelMatch compares it to each manifest SystemID with exact,
        /// case-sensitive equality.
        /// </summary>
        private string _icSystemID = string.Empty;
        /// <summary>
        /// Inventory OS values; every OS comparison in this class uses exact, case-sensitive
        /// equality against the manifest Version and OsArchitechture, so "X64" does not match
        /// "x64".
        /// </summary>
        private string _osArch = string.Empty;
        private string _osVersion = string.Empty;

        /// <summary>
        /// Parameterized Contructor of DriverLibraryAnalyzer
        /// </summary>
        /// <param name="systemID"></param>
        /// <param name="osVersion"></param>
        /// <param name="osArch"></param>
        /// <param name="cabManifest"></param>
        public DriverLibraryAnalyzer(string systemID, string osVersion, string osArch, DriverLibraryManifest cabManifest)
        {
            // Empty strings are rejected like null. The manifest's SystemComponent list must also
            // exist, because every public method iterates it without a null check.
            if (string.IsNullOrEmpty(systemID))
            {
                throw new ArgumentNullException("System ID not available in inventory data");
            }

            if (string.IsNullOrEmpty(osVersion))
            {
                throw new ArgumentNullException("OS version not available in inventory data");
            }

            if (string.IsNullOrEmpty(osArch))
            {
                throw new ArgumentNullException("OS architecture not available in inventory data");
            }

            if (cabManifest == null)
            {
                throw new ArgumentNullException("CAB manifest data cannot be null");
            }

            if (cabManifest.SystemComponent == null)
            {
                throw new ArgumentNullException("CAB manifest system data cannot be null");
            }

            this._manifest = cabManifest;
            this._icSystemID = systemID;
            this._osArch = osArch;
            this._osVersion = osVersion;

            // Logs the inventory values at Diagnostic level; OS is written as version, a space,
            // then architecture.
            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Diagnostic,
                Message = "System Inventory Information"
            };

            entry.Data.Add("SystemID", this._icSystemID);
            entry.Data.Add("OS", string.Format("{0} {1}", this._osVersion, this._osArch));

            this._logger.WriteToLog(entry);
        }

        /// <summary>
        /// Match current system model information to driver library supported systems
        /// </summary>
        /// <returns></returns>
        public bool IsSystemModelSupported()
        {
            // One entry is created here and reused for every manifest system logged in the loop
            // below.
            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Diagnostic,
                Message = "Manifest System Information"
            };
            bool isSystemSupported = false;

            // Stops at the first system that matches by ID or by model name. Each system's fields
            // are logged before its match test, so the matching system is logged too.
            foreach (SystemComponent system in this._manifest.SystemComponent)
            {
                entry.Data.Add("SystemID", system.SystemID);
                entry.Data.Add("Model", system.Model);
                entry.Data.Add("LOB", system.LOB);

                this._logger.WriteToLog(entry);

                isSystemSupported = IsModelMatch(system);
                if (isSystemSupported)
                {
                    break;
                }
            }

            // Any non-empty DemoMode setting forces a true result even when no manifest system
            // matched. The exit entry then carries a DemoMode flag, so a forced result can be told
            // apart from a real match.
            if (InternalSettings.Default.DemoMode.Length > 0)
            {
                if (!isSystemSupported)
                {
                    isSystemSupported = true;
                }
            }

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Exit Function"
            };

            entry.Data.Add("Result", isSystemSupported.ToString());
            if (InternalSettings.Default.DemoMode.Length > 0)
            {
                entry.Data.Add("DemoMode", "True");
            }

            this._logger.WriteToLog(entry);

            return isSystemSupported;
        }

        /// <summary>
        /// Match system properties with system found in the driver library
        /// </summary>
        /// <param name="system"></param>
        /// <returns></returns>
        private bool IsModelMatch(SystemComponent system)
        {
            // IDs are compared first. Model names are compared only when the IDs differ, and the
            // first such comparison costs a WMI query.
            bool modelFound = false;

            if (system.SystemID == this._icSystemID)
            {
                modelFound = true;
            }
            else
            {
                // The WMI list is kept in the field, so later manifest systems and later calls
                // reuse it.
                if (this._systemModelNameList == null ||
                    this._systemModelNameList.Count == 0)
                {
                    WMI wmiHandle = new WMI();
                    this._systemModelNameList = wmiHandle.GetComputerSystemModel();
                }
                string sysModelName = system.Model;
                string sysLob = system.LOB;

                // All whitespace is stripped from both sides, and the manifest LOB and Model are
                // joined in both orders, then compared ignoring case. For example, LOB "Alpha" and
                // Model "55 10" give "Alpha5510" and "5510Alpha", so a WMI model "alpha 5510"
                // matches.
                string modelNoSpace = Regex.Replace(sysModelName, @"\s", string.Empty);
                string lobNoSpace = Regex.Replace(sysLob, @"\s", string.Empty);
                foreach (string systemModelName in this._systemModelNameList)
                {
                    string systemModelNoSpace = Regex.Replace(systemModelName, @"\s", string.Empty);
                    if ((string.Compare(systemModelNoSpace, string.Join(string.Empty, lobNoSpace, modelNoSpace), StringComparison.OrdinalIgnoreCase) == 0) ||
                        (string.Compare(systemModelNoSpace, string.Join(string.Empty, modelNoSpace, lobNoSpace), StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        modelFound = true;
                        break;
                    }
                }
            }

            return modelFound;
        }

        /// <summary>
        /// Match Operating System information
        /// </summary>
        /// <returns></returns>
        public bool IsOperatingSystemSupported()
        {
            bool osFound = false;

            LogEntry entry = null;
            // Every matching system is visited. The break below leaves only the OS loop of the
            // current system, and osFound never returns to false once set.
            foreach (SystemComponent system in this._manifest.SystemComponent)
            {
                if (IsModelMatch(system))
                {
                    foreach (SystemOS osComponent in system.OperatingSystems)
                    {
                        // Each OS entry is logged before it is compared, so entries after a match
                        // within the same system are not logged.
                        entry = new LogEntry()
                        {
                            Level = LogLevel.Diagnostic,
                            Message = "Manifest OS Information"
                        };

                        entry.Data.Add("Version", osComponent.Version);
                        entry.Data.Add("CPU", osComponent.OsArchitechture);

                        this._logger.WriteToLog(entry);

                        // Version and architecture must both equal the inventory values; a match
                        // on only one of them does not count.
                        if (this._osVersion == osComponent.Version &&
                            this._osArch == osComponent.OsArchitechture)
                        {
                            osFound = true;
                            break;
                        }
                    }
                }
            }

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Exit Function"
            };

            entry.Data.Add("Result", osFound.ToString());
            this._logger.WriteToLog(entry);

            return osFound;
        }

        /// <summary>
        /// Does the CAB has driver set and model match entries for current system
        /// </summary>
        /// <returns></returns>
        public bool IsSystemMatchingDriverDataFound()
        {
            bool dataFound = false;

            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter Function"
            };

            this._logger.WriteToLog(entry);

            // The OS version and architecture must both match, as in IsOperatingSystemSupported,
            // so only an OS entry of this system with at least one driver counts.
            foreach (SystemComponent system in this._manifest.SystemComponent)
            {
                if (IsModelMatch(system))
                {
                    foreach (SystemOS osComponent in system.OperatingSystems)
                    {
                        if (osComponent.Version == this._osVersion && osComponent.OsArchitechture == this._osArch)
                        {
                            // An OS entry that matches but lists no drivers does not count, and
                            // the search moves on to the next OS entry and system.
                            if (osComponent.ReleaseDrivers.Count > 0)
                            {
                                dataFound = true;
                                break;
                            }
                        }
                    }
                }
            }

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Exit Function"
            };

            entry.Data.Add("Result", dataFound.ToString());
            this._logger.WriteToLog(entry);

            return dataFound;
        }

        /// <summary>
        /// Find drivers supporting the current system properties
        /// </summary>
        /// <returns></returns>
        public List<ReleaseDriverInfo> GetDrivers(string rootContentDirectory)
        {
            // Shared by the parallel workers below and guarded by a lock on itself, because
            // List<T> does not support concurrent adds. Its order follows completion order, not
            // manifest order.
            List<ReleaseDriverInfo> supportedDrivers = new List<ReleaseDriverInfo>();

            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter Function"
            };

            this._logger.WriteToLog(entry);

            // Drivers from every matching system and its OS entries with the current OS version
            // and architecture are added.
            foreach (SystemComponent system in this._manifest.SystemComponent)
            {
                if (IsModelMatch(system))
                {
                    foreach (SystemOS osComponent in system.OperatingSystems)
                    {
                        if (osComponent.Version == this._osVersion && osComponent.OsArchitechture == this._osArch)
                        {
                            // Drivers of one OS entry are resolved concurrently. Each worker
                            // writes DriverFilePath only on its own driver object and only reads
                            // the root, the settings and the loop variables.
                            Parallel.ForEach<ReleaseDriverInfo>(
                                osComponent.ReleaseDrivers,
                                (driverInfo) =>
                                {
                                    try
                                    {
                                        // A driver without packages skips every lookup and is
                                        // logged as missing. Otherwise up to four locations are
                                        // tried in order, each one only if the previous one was
                                        // not found on disk.
                                        bool pathFound = false;
                                        if (driverInfo.Packages != null &&
                                            driverInfo.Packages.Count > 0)
                                        {
                                            // Only the first package's SourcePath is used to
                                            // derive the folder.
                                            PackageInfo packageInfo = driverInfo.Packages[0];

                                            // The path is cut just after the first
                                            // case-insensitive occurrence of ReleaseID. For
                                            // example, "Win10\x64\Audio\ABC12\file.exe" with
                                            // ReleaseID "ABC12" gives "Win10\x64\Audio\ABC12". If
                                            // ReleaseID is absent, IndexOf returns -1; that path
                                            // is not taken and the fallbacks below are tried.
                                            int releaseIndex = packageInfo.SourcePath.IndexOf(
                                                    driverInfo.ReleaseID,
                                                    StringComparison.InvariantCultureIgnoreCase);
                                            string path = packageInfo.SourcePath.Substring(
                                                0,
                                                releaseIndex < 0 ? 0 : releaseIndex + driverInfo.ReleaseID.Length);
                                            driverInfo.DriverFilePath = Path.Combine(
                                                rootContentDirectory,
                                                path);
                                            pathFound = releaseIndex >= 0 && Directory.Exists(driverInfo.DriverFilePath);

                                            if (!pathFound)
                                            {
                                                // Second try: the OS type, inventory architecture,
                                                // category and release ID below the root. For
                                                // example, type "W10", "x64", "Audio" and "ABC12"
                                                // give root\W10\x64\Audio\ABC12.
                                                path = string.Format(
                                                        @"{0}\{1}\{2}\{3}",
                                                        osComponent.Type,   //assuming all packages in this manifest is of same OS
                                                        this._osArch,       //assuming all packages in this manifest is of same OS
                                                        driverInfo.Category,
                                                        driverInfo.ReleaseID);

                                                driverInfo.DriverFilePath = Path.Combine(
                                                    rootContentDirectory,
                                                    path);
                                                pathFound = Directory.Exists(driverInfo.DriverFilePath);
                                            }

                                            if (!pathFound) 
                                            {
                                                // Third try: the same layout with the manifest
                                                // system's Model as an extra first folder, for
                                                // example root\ModelA\W10\x64\Audio\ABC12.
                                                path = string.Format(
                                                    @"{0}\{1}\{2}\{3}\{4}",
                                                     system.Model,        //assuming all packages in this manifest are applicable for same system model
                                                     osComponent.Type,   //assuming all packages in this manifest is of same OS
                                                        this._osArch,       //assuming all packages in this manifest is of same OS
                                                        driverInfo.Category,
                                                        driverInfo.ReleaseID);

                                                driverInfo.DriverFilePath = Path.Combine(
                                                    rootContentDirectory,
                                                    path);
                                                pathFound = Directory.Exists(driverInfo.DriverFilePath);
                                            }

                                            if (!pathFound)
                                            {
                                                // Last try: a recursive search of the whole root for
                                                // folders whose name matches the release ID used as
                                                // a search pattern. The first folder whose full path
                                                // contains the inventory architecture text, compared
                                                // case-sensitively, is taken. If none qualifies,
                                                // DriverFilePath keeps the third try's path, so the
                                                // existence check below fails again.
                                                var directories = Directory.GetDirectories(
                                                                    rootContentDirectory,
                                                                    driverInfo.ReleaseID,
                                                                    SearchOption.AllDirectories);

                                                foreach (var dirInfo in directories)
                                                {
                                                    if (dirInfo.Contains(this._osArch))
                                                    {
                                                        driverInfo.DriverFilePath = dirInfo;
                                                        break;
                                                    }
                                                }
                                                pathFound = Directory.Exists(driverInfo.DriverFilePath);
                                            }
                                        }

                                        // Only drivers whose folder exists are returned. On
                                        // failure, DriverFilePath on the shared driver object is
                                        // still left set to the last path tried.
                                        if (pathFound)
                                        {
                                            lock (supportedDrivers)
                                            {
                                                supportedDrivers.Add(driverInfo);
                                            }
                                        }
                                        else
                                        {
                                            // The missing-content entry records the driver's
                                            // identifiers and, when packages exist, their count,
                                            // so a missing folder can be traced to the manifest
                                            // entry.
                                            LogEntry missingEntry = new LogEntry()
                                            {
                                                Level = LogLevel.Diagnostic,
                                                Message = "Unable to locate driver content"
                                            };

                                            missingEntry.Data.Add("ReleaseID", driverInfo.ReleaseID);
                                            missingEntry.Data.Add("DriverCategory", driverInfo.Category);
                                            missingEntry.Data.Add("VendorVersion", driverInfo.VendorVersion);

                                            if (driverInfo.Packages != null)
                                            {
                                                missingEntry.Data.Add("Count", driverInfo.Packages.Count.ToString());
                                            }

                                            this._logger.WriteToLog(missingEntry);
                                        }
                                    }
                                    catch (Exception driverEx)
                                    {
                                        // An exception in one driver, for example an I/O error
                                        // during the directory search, is logged with that
                                        // driver's identifiers. It does not stop the other workers
                                        // or the method.
                                        driverEx.Data.Add("ReleaseID", driverInfo.ReleaseID);
                                        driverEx.Data.Add("DriverCategory", driverInfo.Category);
                                        driverEx.Data.Add("VendorVersion", driverInfo.VendorVersion);

                                        if (driverInfo.Packages != null)
                                        {
                                            driverEx.Data.Add("Count", driverInfo.Packages.Count.ToString());
                                        }

                                        this._logger.WriteToLog(driverEx);
                                    }
                                });
                        }
                    }
                }

                // This exit entry sits inside the system loop, so it is written once per manifest
                // system, each time with the count gathered so far.
                entry = new LogEntry()
                {
                    Level = LogLevel.Debug,
                    Message = "Exit Function"
                };

                entry.Data.Add("Count", supportedDrivers.Count.ToString());
                this._logger.WriteToLog(entry);
            }

            // An empty list means that no system or OS entry matched, or that no driver folder
            // could be found.
            return supportedDrivers;
        }
    }
}
