/*
 * Picks, from a catalog's list of driver packages, the package for the current system and OS. The
 * constructor stores the inventory system ID, OS version, architecture and vendor.
 * GetDriverPackageForCurrentSystem first keeps only WIN packages listing a model whose system ID
 * matches with leading zeros ignored, then picks one of those whose OS list matches the inventory
 * OS. Each step records its outcome in a flag that gates the result. IsSuspportedSys and
 * IsSuspportedOs run the same tests as standalone checks. Every matching loop runs in parallel,
 * with locks around the shared results.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;

namespace Torritix.CommandUpdate.Compare
{
    /// <summary>
    /// Driver Library Analyzer against Driver Library 2.0 model
    /// </summary>
    public class DriverLibraryCatalogAnalyzer
    {
        private Logger _logger = new Logger();
        /// <summary>
        /// Replaced by the model-filtered list on each GetDriverPackageForCurrentSystem call, so
        /// later calls and the standalone checks see only packages that matched the model.
        /// </summary>
        private List<DriverPackage> _driverPackages = new List<DriverPackage>();
        private string _icSystemID = string.Empty;
        private string _icOSArch = string.Empty;
        private string _icOSVersion = string.Empty;
        private string _icOsVendor = string.Empty;
        /// <summary>
        /// Set true by GetDriverLibraryForCurrentOS and GetListOfDriverPackagesForCurrentModel when
        /// they find a match; nothing sets them back to false.
        /// </summary>
        private bool _supportedOS;
        private bool _supportedSys;

        /// <summary>
        /// Constructor to instantiate the DriverLibraryCatalogAnalyzer
        /// </summary>
        /// <param name="driverPackages"></param>
        /// <param name="systemID"></param>
        /// <param name="osVersion"></param>
        /// <param name="osArch"></param>
        public DriverLibraryCatalogAnalyzer(List<DriverPackage> driverPackages, string systemID, string osVersion, string osArch, string osVendor)
        {
            // Empty strings are rejected like null. The package list may be empty, which
            // GetDriverPackageForCurrentSystem logs as no packages.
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

            if (string.IsNullOrEmpty(osVendor))
            {
                throw new ArgumentNullException("OS vendor not available in inventory data");
            }

            if (driverPackages == null)
            {
                throw new ArgumentNullException("Driver packages list cannot be null");
            }

            this._driverPackages = driverPackages;
            this._icSystemID = systemID;
            this._icOSArch = osArch;
            this._icOSVersion = osVersion;
            this._icOsVendor = osVendor;

            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Diagnostic,
                Message = "System Inventory Information"
            };

            entry.Data.Add("SystemID", this._icSystemID);
            entry.Data.Add("OS", string.Format("{0} {1} {2}", this._icOSArch, this._icOSVersion, this._icOsVendor));

            this._logger.WriteToLog(entry);
        }
        /// <summary>
        /// Runs the same system ID test as GetListOfDriverPackagesForCurrentModel over the stored
        /// list, but only reports whether any WIN package matches; it changes neither _supportedSys
        /// nor the list.
        /// </summary>
        public Boolean IsSuspportedSys()
        {
            Logger logger = new Logger();
            LogEntry entry = null;
            bool result = false;
            object sync = new object();
            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Package match model criteria"
            };

            entry.Data.Add("SystemID", this._icSystemID);

            logger.WriteToLog(entry);
            Parallel.ForEach<DriverPackage>(this._driverPackages, driverPkg =>
            {
                // Only packages whose type is WIN, in any letter case, are examined.
                // DriverPackageType must not be null, since ToUpper is called on it.
                if (driverPkg.DriverPackageType.ToUpper() == "WIN")
                {
                     if (driverPkg.SupportedSystems != null){
                        foreach (Brand brand in driverPkg.SupportedSystems.Brands)
                        {
                            foreach (Model model in brand.Models)
                            {
                                if (SystemIDsAreSame(model.SystemID, this._icSystemID))
                                {
                                    // The break leaves only the model loop, so other brands and
                                    // packages are still scanned. Because result can only go from
                                    // false to true, the outcome does not depend on the order of
                                    // the workers.
                                    lock (sync)
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                     }
                }
            });
            return result;
        }
        /// <summary>
        /// Applies the same OS test as GetDriverLibraryForCurrentOS to every stored package,
        /// whether or not it matched the system, and does not set _supportedOS.
        /// </summary>
        public Boolean IsSuspportedOs()
        {
            Logger logger = new Logger();
            LogEntry entry = null;
            Boolean result = false;
            object sync = new object();
            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Package match OS criteria"
            };
            entry.Data.Add("Vender", this._icOsVendor);
            entry.Data.Add("Version", this._icOSVersion);
            entry.Data.Add("CPU", this._icOSArch);
            logger.WriteToLog(entry);
            Parallel.ForEach<DriverPackage>(this._driverPackages,
                   (package) =>
                   {
                       if (package.SupportedOperatingSystems != null &&
                           package.SupportedOperatingSystems.OSs.Count > 0)
                       {
                           foreach (PackageOS packageOS in package.SupportedOperatingSystems.OSs)
                           {
                               string arch = packageOS.OsArchitecture;
                               // Check PackageOs architecture attribute exist for some drivers in the manifest.
                               if (string.IsNullOrEmpty(arch))
                               {
                                   arch = "x86";
                               }
                               // A missing architecture counts as x86, and "any" matches every
                               // architecture. The package values are lowercased, but the
                               // inventory architecture and vendor are compared as given, so they
                               // must already be lower case to match. The version must match
                               // exactly.
                               if (arch.ToLower() == this._icOSArch ||
                                     arch.ToLower() == "any")
                               {
                                   if (packageOS.Version == this._icOSVersion &&
                                       packageOS.Vendor.ToLower() == this._icOsVendor)
                                   {
                                       lock (sync)
                                       {
                                           result = true;
                                           break;
                                       }
                                   }
                               }
                           }
                       }
                   });
            return result;
        }
        /// <summary>
        /// returns driver package for current system
        /// returns null if no library options is found, or the system Id is not in the library supported system list, or OS s not supported
        /// </summary>
        /// <returns></returns>
        public DriverPackage GetDriverPackageForCurrentSystem()
        {
            DriverPackage returnDriverPkg = null;
            Logger logger = new Logger();
            LogEntry logEntry = null;
            if (this._driverPackages != null && this._driverPackages.Count > 0)
            {

                logEntry = new LogEntry()
                {
                    Level = LogLevel.Debug,
                    Message = "List of Driver Packages"
                };

                logEntry.Data.Add("Count", this._driverPackages.Count.ToString());

                logger.WriteToLog(logEntry);

                // The model filter must run first: it sets _supportedSys, and the OS search below
                // then sees only the packages for this model.
                this._driverPackages = this.GetListOfDriverPackagesForCurrentModel(this._driverPackages);

                
                if (this._supportedSys)
                {
                    // This count check matters when _supportedSys is still true from an earlier
                    // call but this filter found nothing.
                    if (this._driverPackages != null && this._driverPackages.Count > 0)
                    {
                        DriverPackage supportedDriverPkg = this.GetDriverLibraryForCurrentOS(this._driverPackages);
                        // When packages matched the model but none matched the OS, null is
                        // returned without a log entry.
                        if (_supportedOS)
                        {
                            if (supportedDriverPkg != null)
                            {
                                returnDriverPkg = supportedDriverPkg;
                            }
                            else
                            {
                                logEntry = new LogEntry()
                                {
                                    Level = LogLevel.Debug,
                                    Message = "Driver library not found for current operating system"
                                };
                                logger.WriteToLog(logEntry);
                            }
                        }
                    }
                }

                else
                {
                    logEntry = new LogEntry()
                    {
                        Level = LogLevel.Debug,
                        Message = "Driver library not found for current system"
                    };

                    logger.WriteToLog(logEntry);
                }
            }
            else
            {
                logEntry = new LogEntry()
                {
                    Level = LogLevel.Debug,
                    Message = "No Driver packages found in the CAB catalog"
                };

                logger.WriteToLog(logEntry);
            }
            return returnDriverPkg;
        }

        /// <summary>
        /// Traverse through Supported Systems List and Matching SystemID
        /// </summary>
        /// <param name="driverPackages"></param>
        /// <returns></returns>
        private List<DriverPackage> GetListOfDriverPackagesForCurrentModel(List<DriverPackage> driverPackages)
        {
            Logger logger = new Logger();
            LogEntry entry = null;
            List<DriverPackage> matchingPackages = new List<DriverPackage>();
            object sync = new object();
            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Package match model criteria"
            };

            entry.Data.Add("SystemID", this._icSystemID);

            logger.WriteToLog(entry);

            // Results are added in completion order, so the order of the returned list is not
            // fixed.
            Parallel.ForEach<DriverPackage>(driverPackages, driverPkg =>
            {
                // Support only Win packages for checking supported systems
                if (driverPkg.DriverPackageType.ToUpper() == "WIN")
                {
                     if (driverPkg.SupportedSystems != null){
                        foreach (Brand brand in driverPkg.SupportedSystems.Brands)
                        {
                            foreach (Model model in brand.Models)
                            {
                                if (SystemIDsAreSame(model.SystemID, this._icSystemID))
                                {
                                    // The break leaves only the model loop, so the brand loop
                                    // continues; a package is added once for each brand that holds
                                    // a matching model.
                                    lock (sync)
                                    {
                                        matchingPackages.Add(driverPkg);
                                        break;
                                    }
                                }
                            }
                        }
                     }
                }
            });

            // The flag is only raised here, never cleared.
            if (matchingPackages.Count > 0)
            {
                _supportedSys = true;
            }
            return matchingPackages;
        }

        /// <summary>
        /// Get the Driver library for the Operating System
        /// </summary>
        /// <param name="driverPackages"></param>
        /// <returns></returns>
        private DriverPackage GetDriverLibraryForCurrentOS(List<DriverPackage> driverPackages)
        {
            Logger logger = new Logger();
            LogEntry entry = null;
            DriverPackage supportedDriverPackage = null;
            object sync = new object();
            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Package match OS criteria"
            };
            entry.Data.Add("Vender", this._icOsVendor);
            entry.Data.Add("Version", this._icOSVersion);
            entry.Data.Add("CPU", this._icOSArch);
            logger.WriteToLog(entry);
            // When several packages match the OS, each match overwrites supportedDriverPackage
            // under the lock, so which one is returned depends on thread timing. The break stops
            // only that package's OS loop.
            Parallel.ForEach<DriverPackage>(driverPackages,
                   (package) =>
                   {
                       if (package.SupportedOperatingSystems != null &&
                           package.SupportedOperatingSystems.OSs.Count > 0)
                       {
                           foreach (PackageOS packageOS in package.SupportedOperatingSystems.OSs)
                           {
                               string arch = packageOS.OsArchitecture;
                               // Check PackageOs architecture attribute exist for some drivers in the manifest.
                               if (string.IsNullOrEmpty(arch))
                               {
                                   arch = "x86";
                               }
                               if (arch.ToLower() == this._icOSArch ||
                                     arch.ToLower() == "any")
                               {
                                   if (packageOS.Version == this._icOSVersion &&
                                       packageOS.Vendor.ToLower() == this._icOsVendor)
                                   {
                                       lock (sync)
                                       {
                                           supportedDriverPackage = package;
                                           break;
                                       }
                                   }
                               }
                           }
                       }
                   });
            if (supportedDriverPackage != null)
            {
                _supportedOS = true;
            }
            return supportedDriverPackage;
        }
        /// <summary>
        /// matches platform bios id and system id according to the impact tool requirements
        /// </summary>
        /// <param name="platformBiosID"></param>
        /// <param name="systemID"></param>
        /// <returns></returns>
        private bool SystemIDsAreSame(string platformBiosID, string systemID)
        {
            // The catalog ID is tested against a pattern built from the inventory ID. Leading
            // zeros are ignored on both sides; otherwise the match is exact and case-sensitive.
            bool isSame = false;

            Regex systemIdRegex = new Regex(this.GetSystemIDRegEx(systemID), RegexOptions.CultureInvariant);

            if (systemIdRegex.IsMatch(platformBiosID))
            {
                isSame = true;
            }

            systemIdRegex = null;

            return isSame;
        }

        /// <summary>
        /// Returns system ID regx
        /// </summary>
        /// <param name="id">System ID</param>
        /// <returns>Regex</returns>
        private string GetSystemIDRegEx(string id)
        {
            // Strips leading zeros from the ID and then allows any number of them back. For
            // example, "0A1B" gives "^0*A1B$", which matches "A1B" and "000A1B" but not "A1BC" or
            // "0a1b". An ID made only of zeros gives "^0*$", which matches any run of zeros.
            return string.Format("^0*{0}$", id.TrimStart(new char[] { '0' }));
        }
    }
}
