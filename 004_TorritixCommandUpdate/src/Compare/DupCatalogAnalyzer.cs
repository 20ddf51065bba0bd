/*
 * Narrows a parsed update catalog down to the packages that fit the scanned machine, then arranges
 * them by their prerequisite links. GetSystemUpdates passes the catalog through successive filters
 * (Linux package types, system ID, operating system, installed versions, hardware devices) and
 * appends each step's count to a shared text report. Several filters run in Parallel.ForEach, so
 * report writes and result-list writes are taken under locks. The filtered system list is kept in
 * a static field that GetDependencyInformation reads later, so GetSystemUpdates has to run before
 * it. GetDependencyInformation builds dependency trees among the chosen ComponentInfo items and
 * sets parent, child and dock flags, and DetermineUpdatesToInstall uses those flags to order the
 * updates for the current run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.XPath;

using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Inventory;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Utilities;
using System.Linq;

namespace Torritix.CommandUpdate.Compare
{
    /// <summary>
    /// Holds one inventory and one catalog for its whole lifetime, plus a report buffer and working
    /// lists that its methods share. The two static lists further down are shared by every instance
    /// in the process, not just this one.
    /// </summary>
    public class DupCatalogAnalyzer
    {
        #region Constants

        /// <summary>
        /// Package type codes for 32-bit and 64-bit packages. A forced update picks between them by
        /// OS architecture, and RemovePreviousVersions keeps the LWXP copy when two packages share
        /// a ReleaseID and a version.
        /// </summary>
        private const string PACKAGETYPE_32BIT = "LWXP";
        private const string PACKAGETYPE_64BIT = "LW64";

        /// <summary>
        /// Component type codes. Most applicability tests also accept an installed DRVR application
        /// for a catalog ISVDRVR package, on top of an exact type match, but never the reverse
        /// pairing. The ID branch of GetNotInstalledComponents uses an exact type match only.
        /// </summary>
        private const string COMPONENT_TYPE_DRIVER = "DRVR";
        private const string COMPONENT_TYPE_ISVDRIVER = "ISVDRVR";

        /// <summary>
        /// Lower-case architecture string compared with the inventory's OS architecture. A catalog
        /// OS entry with no CpuArchitecture is treated as this value.
        /// </summary>
        private const string OS_ARCH_32BIT = "x86";

        #endregion

        #region Class members
        private DupCatalog _catalog = null;
        private ScanInventory _inventory = null;

        private Logger _logger = new Logger();
        /// <summary>
        /// Report text for the current run. GetSystemUpdates clears it at its start, and all other
        /// methods only append to it, so calls made after GetSystemUpdates add their lines to the
        /// same report.
        /// </summary>
        private StringBuilder _report = new StringBuilder();
        private List<ComponentInfo> _originalIcComponentsList = new List<ComponentInfo>();
        /// <summary>
        /// Scratch list that GetDependencyUpdatesForCurrentRun fills and DetermineUpdatesToInstall
        /// clears for each leaf. Its contents mean nothing between calls.
        /// </summary>
        private List<ComponentInfo> _updatesForCurrentRun = new List<ComponentInfo>();
        /// <summary>
        /// The ComponentInfo list that GetDependencyInformation is working on. BuildDependencyTree
        /// and BuildChildDependencyTree look prerequisites up in it by
        /// SoftwareComponent.Identifier, so a prerequisite that is not in this list never becomes a
        /// tree node.
        /// </summary>
        private List<ComponentInfo> _componentsToProcess = new List<ComponentInfo>();

        /// <summary>
        /// Builds a new string from the report buffer each time it is read.
        /// </summary>
        public string Report { get { return _report.ToString(); } }
        /// <summary>
        /// Formats the text first and then appends it under a lock on the buffer, because
        /// GetInventoryDeviceComponents and GetNotInstalledComponents call this from
        /// Parallel.ForEach bodies. The message follows string.Format rules, so a literal brace in
        /// it has to be doubled. GetInventoryDeviceComponents passes its prebuilt text as the
        /// argument to "{0}", which keeps braces in that text from being parsed.
        /// </summary>
        private void AddReportMessage(string message, params object[] values)
        {
            string result = string.Format(message, values);
            lock (_report)
            {
                _report.AppendLine(result);
            }
        }

        /// <summary>
        /// Works like AddReportMessage but appends only when InternalSettings.Default.DebugMode is
        /// On. The message is still formatted when debug mode is off, so a malformed format string
        /// throws either way.
        /// </summary>
        private void AddDebugModeReportMessage(string message, params object[] values)
        {
            string result = string.Format(message, values);
            if (InternalSettings.Default.DebugMode == DebugModes.On)
            {
                lock (_report)
                {
                    _report.AppendLine(result);
                }
            }
        }

        /// <summary>
        /// List of all the System components.
        /// </summary>
        private static List<SoftwareComponent> _systemComponents = new List<SoftwareComponent>();

        /// <summary>
        /// List of all the System components and prerequisite components.
        /// </summary>
        private static List<SoftwareComponent> _systemCompsAndPreReqComps = new List<SoftwareComponent>();
        #endregion

        /// <summary>
        /// Stores the references only. No inventory or catalog work happens until a method is
        /// called, and each method asks the inventory again when it needs devices, the system ID or
        /// OS data.
        /// </summary>
        public DupCatalogAnalyzer(ScanInventory inventory, DupCatalog catalog)
        {
            _inventory = inventory;
            _catalog = catalog;
        }

        #region System method

        /// <summary>
        /// Returns true at the first model, of any brand on any catalog component, whose system ID
        /// SystemIDsAreSame accepts against the inventory's system ID. It returns false when none
        /// is accepted, which includes an empty catalog. Exceptions are logged and rethrown.
        /// </summary>
        public bool IsSystemSupported()
        {
            bool isSupported = false;
            List<SoftwareComponent> components = new List<SoftwareComponent>();
            List<ComponentModel> models = new List<ComponentModel>();

            try
            {
                //Get Current System ID
                string thisSystemID = _inventory.GetSystemID();

                components = _catalog.GetComponents();
                foreach (SoftwareComponent component in components)
                {
                    if (component.SupportedSystems != null)
                        foreach (ComponentBrand brand in component.SupportedSystems.Brands)
                        {
                            // models is declared outside the component loop, so it grows with
                            // every component. Each pass therefore re-checks every model gathered
                            // so far, not only the current component's models.
                            models.AddRange(brand.Models);
                        }

                    if (models.Count() > 0)
                    {
                        foreach (ComponentModel model in models)
                        {
                            //If system ids match the match, Catalog is supported
                            if (SystemIDsAreSame(model.SystemID, thisSystemID))
                            {
                                isSupported = true;
                                return isSupported;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
            return isSupported;
        }
        #endregion

        #region Update Retrieval 

        /// <summary>
        /// Builds the update list for this machine. Without releaseID, the whole catalog is
        /// filtered according to CatalogType. With a releaseID, only that package is looked up for
        /// a forced update, and its version is not compared with what is installed. The result
        /// lists config updates (device matches) first and then platform-only updates; it is empty
        /// when either intermediate list stays null.
        /// </summary>
        public List<ComponentInfo> GetSystemUpdates(string releaseID = null)
        {
            bool addIfNotFound = true;
            List<ComponentInfo> applicableUpdates = new List<ComponentInfo>();
            List<ComponentInfo> systemConfigUpdates = null;
            List<ComponentInfo> systemComponentUpdates = null;
            List<SoftwareComponent> allSoftwareComponents = new List<SoftwareComponent>();
            List<SoftwareComponent> softwareComponents = null;
            List<SoftwareComponent> compliantComponents = null;

            // Each run starts a fresh report, so Report afterwards describes only this run and any
            // calls made after it.
            _report.Clear();

            try
            {
                allSoftwareComponents = _catalog.GetComponents();
                if (allSoftwareComponents != null)
                    this.AddReportMessage("Total source packages: {0}", allSoftwareComponents.Count);

                // Each filter returns a new list, so the count logged after it shows how many
                // packages survived that step. For example, 500 source packages might become 480
                // non-Linux packages, 60 for this system ID and 55 for this OS.
                allSoftwareComponents = this.RemoveLinuxComponents(allSoftwareComponents);
                if (allSoftwareComponents != null)
                    this.AddReportMessage("Non-Linux packages: {0}", allSoftwareComponents.Count);

                // addIfNotFound is true, so packages that list no system models at all are kept
                // rather than dropped.
                allSoftwareComponents = this.GetInventorySystemIdComponents(allSoftwareComponents, addIfNotFound);
                if (allSoftwareComponents != null)
                    this.AddReportMessage("Packages for current system/model: {0}", allSoftwareComponents.Count);

                allSoftwareComponents = this.GetInventoryOSComponents(allSoftwareComponents);
                if (allSoftwareComponents != null)
                    this.AddReportMessage("Packages for current OS: {0}", allSoftwareComponents.Count);

                // Static and shared by all instances. GetDependencyInformation copies this list
                // into _systemCompsAndPreReqComps, so dependencies are resolved only against
                // packages that passed the system-ID and OS filters of the latest GetSystemUpdates
                // call.
                _systemComponents = allSoftwareComponents; //Used later when building dependency information

                if (string.IsNullOrWhiteSpace(releaseID))
                {
                    // PDK catalogs: packages with ISV certifications are logged and then dropped,
                    // and already-installed packages are removed. The rest are reduced to the
                    // latest version per device, without writing report lines.
                    if (InternalSettings.Default.CatalogType == ClientCatalogType.PDK)
                    {
                        var compatibleISVUpdates = allSoftwareComponents.Where(component => component.ISVCertifications != null).ToList();
                        if (compatibleISVUpdates.Any())
                        {
                            var releaseIDs = String.Join<string>(", ", compatibleISVUpdates.Select<SoftwareComponent, string>(x => x.ReleaseID).ToArray());
                            _logger.WriteToLog(string.Format("{0} ISV updates found in PDK catalog.\nReleaseIDs: {1}", compatibleISVUpdates.Count().ToString(), releaseIDs), LogLevel.Debug);
                        }

                        allSoftwareComponents = allSoftwareComponents.Where(component => component.ISVCertifications == null).ToList();

                        //Keep only the packages not already installed
                        allSoftwareComponents = this.GetNotInstalledComponents(allSoftwareComponents);
                        if (allSoftwareComponents != null)
                            this.AddReportMessage("Packages not already installed: {0}", allSoftwareComponents.Count);

                        //Remove Irrelavant Components and supply latest one.
                        softwareComponents = this.RemovePreviousVersions(allSoftwareComponents, false);
                    }
                    else if (InternalSettings.Default.CatalogType == ClientCatalogType.ISV)
                    {
                        // ISV catalogs keep every package and attach an ISVDataReport for each
                        // catalog device that the inventory can resolve. Nothing is removed here;
                        // a package with no matching device only gets a line in the report.
                        this._inventory.GetSystemDevices();

                        foreach (var catalogComponent in allSoftwareComponents)
                        {
                            _logger.WriteToLog(string.Format("Determining the devices applicable for the update {0}", catalogComponent.ReleaseID), LogLevel.Debug);
                            foreach (Torritix.CommandUpdate.Query.ComponentDevice componentDevice in catalogComponent.SupportedDevices.Devices)
                            {
                                InvColDevice icDevice = null;

                                // A catalog device with no PCI entries is looked up by ComponentID
                                // alone, with empty strings for the PCI fields. Otherwise each PCI
                                // entry is tried in order, and the first device found ends the
                                // search.
                                if (componentDevice.PCI == null || !Enumerable.Any(componentDevice.PCI))
                                {
                                    icDevice = this._inventory.GetDevice(String.Empty, String.Empty, String.Empty, String.Empty, componentDevice.ComponentID);
                                }
                                else
                                {
                                    foreach (var devicePciInfo in componentDevice.PCI)
                                    {
                                        icDevice = this._inventory.GetDevice(devicePciInfo.DeviceID, devicePciInfo.SubDeviceID, devicePciInfo.SubVendorID, devicePciInfo.VendorID, componentDevice.ComponentID);
                                        if (icDevice != null)
                                        {
                                            break;
                                        }
                                    }
                                }

                                if (icDevice != null)
                                {
                                    // Only the first installed application of the matched device
                                    // feeds the log line and the data report. The device must have
                                    // at least one application, or the indexing throws and the
                                    // outer catch logs and rethrows.
                                    _logger.WriteToLog(string.Format("Applicable device found; Device componentID: {0}; Driver application name: {1}; Driver application version: {2}", componentDevice.ComponentID, icDevice.DeviceApplications[0].Display, icDevice.DeviceApplications[0].Version), LogLevel.Debug);
                                    ISVDataReport dataReport = new ISVDataReport(componentDevice.ComponentID,
                                                                                icDevice.DeviceApplications[0].Version,
                                                                                icDevice.DeviceApplications[0].Display,
                                                                                icDevice.DeviceApplications[0].PackageVersion);
                                    catalogComponent.ISVDataReports.Add(dataReport);
                                }
                            }

                            if (catalogComponent.ISVDataReports == null || !Enumerable.Any(catalogComponent.ISVDataReports))
                            {
                                this.AddReportMessage("Compatible device not found for the update: {0}", catalogComponent.ReleaseID);
                            }
                        }
                        softwareComponents = allSoftwareComponents;
                    }

                    // softwareComponents is set only in the PDK and ISV branches; for any other
                    // CatalogType it is still null here.
                    if (softwareComponents != null)
                        this.AddDebugModeReportMessage("Packages for system/model: {0} (latest only)", softwareComponents.Count);

                    // Current Software List Based on System
                    systemComponentUpdates = softwareComponents.ToComponentInfo();

                    //Get components based on device and change SystemApplicability
                    compliantComponents = this.GetInventoryDeviceComponents(allSoftwareComponents);
                    // The device match runs on allSoftwareComponents, not on the version-reduced
                    // softwareComponents. In a PDK run the device-matched list can therefore hold
                    // several versions per device, and the second RemovePreviousVersions below
                    // trims them.
                    if (compliantComponents != null)
                        this.AddReportMessage("Packages for current system configuration: {0}", compliantComponents.Count);

                    // This second reduction writes report lines, unlike the first reduction in the
                    // PDK branch above.
                    if (InternalSettings.Default.CatalogType == ClientCatalogType.PDK)
                    {
                        //Remove Irrelavant Components again (after Platform and Device match)
                        compliantComponents = this.RemovePreviousVersions(compliantComponents);
                        if (compliantComponents != null)
                            this.AddReportMessage("Packages for current system configuration: {0} (latest only)", compliantComponents.Count);
                    }
                }
                else
                {
                    //Get all catalog packages for the release id specified
                    //Remove Irrelevant Components and get the latest compliant updates.
                    this.AddReportMessage("Determining if update {0} applies to the current system to perform a force update.", releaseID);

                    // Only logged here: the filter below still runs on the empty list and yields
                    // nothing, which is reported further down.
                    if (!Enumerable.Any(allSoftwareComponents))
                    {
                        this.AddReportMessage("No packages found that applies to the current system or OS");
                    }

                    // The ReleaseID comparison ignores case, so "abc12" and "ABC12" select the
                    // same package. Several catalog entries may share a ReleaseID, and that case
                    // is handled next.
                    allSoftwareComponents = allSoftwareComponents.Where(component => component.ReleaseID.ToUpperInvariant() == releaseID.ToUpperInvariant()).ToList();
                    if (allSoftwareComponents != null && allSoftwareComponents.Count > 1)
                    {
                        this.AddReportMessage("Multiple packages found for the specified release ID {0}", releaseID);

                        // When both LWXP and LW64 copies are present, the OS architecture chooses
                        // one: "x86" keeps the first LWXP entry, any other non-blank value keeps
                        // the first LW64 entry, and a blank value empties the list. Without that
                        // pair, the first match is kept. Either way at most one package remains.
                        List<SoftwareComponent> preferredComponents = new List<SoftwareComponent>();
                        //x86 and 64bit packages found, check OS architecture
                        if (allSoftwareComponents.Any(item => item.PackageType == PACKAGETYPE_32BIT) &&
                            allSoftwareComponents.Any(c => c.PackageType == PACKAGETYPE_64BIT))
                        {
                            string sysOsCpu = this._inventory.GetOperatingSystemInfo().Arch.ToLower();
                            if (!string.IsNullOrWhiteSpace(sysOsCpu))
                            {
                                if (sysOsCpu == OS_ARCH_32BIT)
                                {
                                    //get x86 package
                                    preferredComponents.Add(allSoftwareComponents.Where(item => item.PackageType == PACKAGETYPE_32BIT).First());
                                    allSoftwareComponents = preferredComponents;
                                }
                                else
                                {
                                    //get 64bit package
                                    preferredComponents.Add(allSoftwareComponents.Where(item => item.PackageType == PACKAGETYPE_64BIT).First());
                                    allSoftwareComponents = preferredComponents;
                                }
                            }
                            else
                            {
                                //invalid architecture reported, probably won't find applicable packages anyways
                                this.AddDebugModeReportMessage("Invalid architecture reported, cannot determine applicable package");
                                this.AddReportMessage("No packages found that applies to the current OS architecture");
                                allSoftwareComponents = new List<SoftwareComponent>();
                            }
                        }
                        else
                        {
                            preferredComponents.Add(allSoftwareComponents.First());
                            allSoftwareComponents = preferredComponents;
                        }
                    }

                    // On this path the list is never null, because Where().ToList() and the
                    // replacement lists are all real lists. A count of zero means that nothing
                    // matched or the architecture was blank.
                    if (allSoftwareComponents != null && allSoftwareComponents.Count == 0)
                    {
                        this.AddReportMessage("No packages found that matches the release ID specified");
                    }
                    else
                    {
                        this.AddReportMessage("{0} package(s) found for the specified release ID", allSoftwareComponents.Count.ToString());

                        // Current Software List Based on System
                        softwareComponents = allSoftwareComponents;
                        // systemComponentUpdates receives the selected package even if the device
                        // check below rejects it. In that case compliantComponents is null, so the
                        // final block adds nothing.
                        systemComponentUpdates = softwareComponents.ToComponentInfo();

                        //Check update against device inventory
                        bool updateApplicable = this.CheckComponentCompliesToICDevices(allSoftwareComponents[0]);
                        // Forced updates skip the version check. CheckComponentCompliesToICDevices
                        // calls IsComponentADeviceUpdate with compareVersion false, so the package
                        // applies whenever a matching device has an application of a compatible
                        // type, even if the installed version is the same or newer. Only element 0
                        // is tested, which is the single package left after the selection above.
                        if (updateApplicable)
                        {
                            //Update applies to the current system devices
                            compliantComponents = allSoftwareComponents;

                            if (compliantComponents != null)
                                this.AddReportMessage("Package for current system configuration: {0}", compliantComponents.Count);
                        }
                        else
                        {
                            this.AddReportMessage("Update {0} does not apply to current system ", allSoftwareComponents[0].ReleaseID);
                            // A null compliantComponents makes the final block skip, so a forced
                            // update that fits no device returns an empty list.
                            compliantComponents = null;
                        }
                    }
                }

                // Update Software Components System Applicability for matched based on both Software Components and Hardware Devices
                if ((systemComponentUpdates != null) && (compliantComponents != null))
                {
                    // Marks every platform update as Platform, then upgrades the device-matched
                    // ones to Config. Where ReleaseIDs match, the same ComponentInfo instance is
                    // reused.
                    systemConfigUpdates = this.UpdateSystemApplicability(systemComponentUpdates, compliantComponents);
                    if (systemConfigUpdates == null)
                        systemConfigUpdates = new List<ComponentInfo>();

                    // Union keeps the config updates first and then adds platform updates not
                    // already present. Entries that UpdateSystemApplicability reused are the very
                    // same objects, so they are not repeated.
                    applicableUpdates = systemConfigUpdates.Union(systemComponentUpdates).ToList();
                }
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
            return applicableUpdates;
        }

        /// <summary>
        /// Mutates the ComponentInfo objects in systemComponents. All of them get Platform first;
        /// any whose ReleaseID equals a config package then gets Config, plus that package's ISV
        /// certifications and data reports. Returns only the Config entries.
        /// </summary>
        private List<ComponentInfo> UpdateSystemApplicability(List<ComponentInfo> systemComponents, List<SoftwareComponent> systemConfigComponents)
        {
            List<ComponentInfo> result = new List<ComponentInfo>();
            systemComponents.ForEach(component => component.SystemApplicability = SystemApplicabilityType.Platform);

            systemConfigComponents.ForEach(component =>
            {
                // FirstOrDefault by ReleaseID: if two platform entries share a ReleaseID, only the
                // first is upgraded to Config, and the other keeps Platform.
                ComponentInfo comp = systemComponents.FirstOrDefault(update => update.ReleaseID == component.ReleaseID);
                if (comp != null)
                {
                    comp.ISVCertifications = component.ISVCertifications;
                    comp.ISVDataReports = component.ISVDataReports;
                    comp.SystemApplicability = SystemApplicabilityType.Config;
                    this.AddDebugModeReportMessage("Change {0} to system configuration update", comp.ReleaseID);
                    result.Add(comp);
                }
                else
                {
                    // A device-matched package with no platform entry gets a new ComponentInfo.
                    // This can happen in a PDK run, where the two lists come from different
                    // version reductions.
                    ComponentInfo componentInfo = new ComponentInfo(component);
                    componentInfo.SystemApplicability = SystemApplicabilityType.Config;
                    result.Add(componentInfo);
                    this.AddDebugModeReportMessage("Add {0} as system configuration update", component.ReleaseID);
                }

            }
            );

            return result;
        }

        /// <summary>
        /// Returns each package that is a version upgrade for at least one inventory device, listed
        /// once. IsComponentADeviceUpdate with compareVersion true requires a compatible type and
        /// an older installed version. The output order follows thread scheduling, not input order.
        /// </summary>
        public List<SoftwareComponent> GetInventoryDeviceComponents(List<SoftwareComponent> listComponents)
        {
            this.AddReportMessage("Determining software component updates based on current system configuration ...");
            List<SoftwareComponent> listUpdates = new List<SoftwareComponent>();
            object sync = new object();
            try
            {
                // The device loop is sequential and only the package loop inside it runs in
                // parallel, so each device waits until all packages have been checked against it.
                foreach (InvColDevice icDevice in _inventory.GetSystemDevices())
                {
                    // Check For Update Parallel
                    Parallel.ForEach(listComponents, catalogComponent =>
                        {
                            ComponentDeviceUpdateResult componentDeviceUpdateResult = IsComponentADeviceUpdate(icDevice, catalogComponent);
                            if (componentDeviceUpdateResult.IsUpdate)
                            {
                                // A matched package is flagged as a staged dock component when its
                                // installed version string is exactly "0" and its Category is DK
                                // in any case. For example, ICVersion "0" with Category "dk" sets
                                // the flag, but ICVersion "0.0" does not. RemovePreviousVersions
                                // and UpdateDockInfo read this flag later.
                                catalogComponent.StagedDockComponent = (componentDeviceUpdateResult.ICVersion == "0" && catalogComponent.Category.Value.ToUpperInvariant() == "DK");
                                lock (sync)
                                {
                                    // Contains runs under the same lock as Add, so a package
                                    // matching several devices is listed once, while the report
                                    // still gets one line per device match.
                                    if (!listUpdates.Contains(catalogComponent))
                                        listUpdates.Add(catalogComponent);
                                }
                                // IsComponentIdMatch stays true once any catalog device matched by
                                // ComponentID, even if the update itself was then found through a
                                // later PCI match. So "ID" is printed whenever both kinds of match
                                // happened.
                                var matchMsg = componentDeviceUpdateResult.IsComponentIdMatch ? "ID" : "PCI";
                                string report = string.Format("Package {0} ({1} version {2}) {3} match for {4} ({5} version {6})", catalogComponent.ReleaseID,
                                                           componentDeviceUpdateResult.CatalogName, componentDeviceUpdateResult.CatalogVersion, matchMsg,
                                                           componentDeviceUpdateResult.CatalogComponentDeviceId, componentDeviceUpdateResult.ICDevName, componentDeviceUpdateResult.ICVersion);
                                this.AddReportMessage("{0}", report);

                            }
                        });
                }

                return listUpdates;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        /// <summary>
        /// The same device walk as GetInventoryDeviceComponents, but for one package, run
        /// sequentially and with the version check off. It stops at the first device whose match
        /// reports IsUpdate.
        /// </summary>
        private bool CheckComponentCompliesToICDevices(SoftwareComponent component)
        {
            this.AddReportMessage("Validating update against current system devices ...");

            bool result = false;
            try
            {
                foreach (InvColDevice icDevice in _inventory.GetSystemDevices())
                {

                    ComponentDeviceUpdateResult componentDeviceUpdateResult = IsComponentADeviceUpdate(icDevice, component, false);
                    if (componentDeviceUpdateResult.IsUpdate)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Pass-through to the inventory lookup. The argument order (DeviceID, SubDeviceID,
        /// SubVendorID, VendorID, componentID) is the same as in the ISV lookup in
        /// GetSystemUpdates.
        /// </summary>
        public InvColDevice GetDevice(ComponentDevicePciInfo pciInfo, string componentID)
        {
            return this._inventory.GetDevice(pciInfo.DeviceID, pciInfo.SubDeviceID, pciInfo.SubVendorID, pciInfo.VendorID, componentID);
        }

        /// <summary>
        /// Checks a Software Component against a System device to find whether it is an update for it
        /// Returns the match result
        /// </summary>
        /// <param name="icDevice"></param>
        /// <param name="component"></param>
        /// <param name="compareVersion"></param>
        /// <returns></returns>
        internal ComponentDeviceUpdateResult IsComponentADeviceUpdate(InvColDevice icDevice,
                                                                      SoftwareComponent component,
                                                                      bool compareVersion = true)
        {
            // Walks the package's catalog devices in order and returns at the first installed
            // application that IsComponentApplicable accepts. A catalog device whose ComponentID
            // equals the inventory device's (ignoring case) is checked only by ID; any other
            // catalog device is checked by PCI IDs. When nothing applies, IsUpdate is false,
            // although IsComponentIdMatch or IsPciInfoMatch may already be true.
            ComponentDeviceUpdateResult updateResult = new ComponentDeviceUpdateResult();

            try
            {
                foreach (var compDevice in component.SupportedDevices.Devices)
                {
                    // ID path: every application of the device is considered, including ones with
                    // an empty ComponentType, which IsComponentApplicable then compares as an
                    // ordinary string.
                    if (icDevice.ComponentID.ToLower() == compDevice.ComponentID.ToLower())
                    {
                        updateResult.IsComponentIdMatch = true;
                        updateResult.ComponentID = icDevice.ComponentID;
                        foreach (Torritix.CommandUpdate.Inventory.InvColApplication icApplication in icDevice.DeviceApplications)
                        {
                            if (IsComponentApplicable(compareVersion, icApplication, component))
                            {
                                string icVersion = GetICAppVersion(icApplication);

                                updateResult.IsUpdate = true;
                                updateResult.CatalogComponentDeviceId = compDevice.ComponentID;
                                updateResult.ICDevName = icApplication.Display;
                                updateResult.ICVersion = icVersion;
                                updateResult.CatalogName = (string)component.Name.Display;
                                updateResult.CatalogVersion = component.VendorVersion;
                                return updateResult;
                            }
                        }
                    }
                    else
                    {
                        foreach (ComponentDevicePciInfo pciInfo in compDevice.PCI)
                        {
                            // PCI path: DeviceID and VendorID must be non-empty on the inventory
                            // side and equal ignoring case. SubDeviceID and SubVendorID on the
                            // catalog side act as wildcards when empty or "*". For example,
                            // catalog ABCD/1234 with SubDeviceID "*" matches inventory abcd/1234
                            // whatever its subdevice.
                            if (!string.IsNullOrEmpty(icDevice.DeviceID) && icDevice.DeviceID.ToLower() == pciInfo.DeviceID.ToLower() &&
                                !string.IsNullOrEmpty(icDevice.VendorID) && icDevice.VendorID.ToLower() == pciInfo.VendorID.ToLower())
                            {
                                if (string.IsNullOrEmpty(pciInfo.SubDeviceID) || pciInfo.SubDeviceID == "*" || icDevice.SubDeviceID.ToLower() == pciInfo.SubDeviceID.ToLower())
                                {
                                    if (string.IsNullOrEmpty(pciInfo.SubVendorID) || pciInfo.SubVendorID == "*" || icDevice.SubVendorID.ToLower() == pciInfo.SubVendorID.ToLower())
                                    {
                                        updateResult.IsPciInfoMatch = true;
                                        foreach (Torritix.CommandUpdate.Inventory.InvColApplication icApplication in icDevice.DeviceApplications)
                                        {
                                            // Unlike the ID path, applications with no
                                            // ComponentType are skipped here.
                                            if (!string.IsNullOrEmpty(icApplication.ComponentType))
                                            {
                                                if (IsComponentApplicable(compareVersion, icApplication, component))
                                                {
                                                    string icVersion = GetICAppVersion(icApplication);

                                                    updateResult.IsUpdate = true;
                                                    updateResult.CatalogComponentDeviceId = compDevice.ComponentID;
                                                    updateResult.ICDevName = icApplication.Display;
                                                    updateResult.ICVersion = icVersion;
                                                    updateResult.CatalogName = (string)component.Name.Display;
                                                    updateResult.CatalogVersion = component.VendorVersion;
                                                    // On the PCI path, ComponentID is set only when an
                                                    // update is found, and it takes the catalog's ID.
                                                    // The ID path stores the inventory device's spelling
                                                    // instead.
                                                    updateResult.ComponentID = compDevice.ComponentID;
                                                    return updateResult;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return updateResult;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        /// <summary>
        /// The type test passes when the upper-cased application type equals the package's
        /// ComponentType, or when the application is DRVR and the package is ISVDRVR. With
        /// compareVersion, the installed version (chosen by GetICAppVersion) must also compare as
        /// VersionLesser against VendorVersion, so an equal or newer installed version rejects the
        /// package. Without compareVersion, the type alone decides.
        /// </summary>
        private bool IsComponentApplicable(bool compareVersion, InvColApplication icApplication, SoftwareComponent component)
        {

            bool isComponentApplicable = false;
            string icAppVersion = GetICAppVersion(icApplication);

            if (compareVersion == true)
            {
                isComponentApplicable = ((icApplication.ComponentType.ToUpperInvariant() == component.ComponentType.Value.ToUpperInvariant()) ||
                                        (icApplication.ComponentType.ToUpperInvariant() == COMPONENT_TYPE_DRIVER
                                        && component.ComponentType.Value.ToUpperInvariant() == COMPONENT_TYPE_ISVDRIVER))
                                        && Versioning.VersionCompare(icAppVersion, component.VendorVersion) == VersionCompareResult.VersionLesser;
            }
            else
            {
                isComponentApplicable = (icApplication.ComponentType.ToUpperInvariant() == component.ComponentType.Value.ToUpperInvariant() ||
                                        (icApplication.ComponentType.ToUpperInvariant() == COMPONENT_TYPE_DRIVER
                                        && component.ComponentType.Value.ToUpperInvariant() == COMPONENT_TYPE_ISVDRIVER));
            }

            return isComponentApplicable;
        }

        /// <summary>
        /// Keeps a package unless some device shows it as installed at the same or a newer version.
        /// Each package is checked in parallel against every catalog device and every inventory
        /// device. One found flag carries across all of them, so the last match that sets or clears
        /// it decides. Packages judged installed produce a report line instead. The output order
        /// follows thread scheduling.
        /// </summary>
        public List<SoftwareComponent> GetNotInstalledComponents(List<SoftwareComponent> listComponents)
        {
            List<SoftwareComponent> listNotInstalled = new List<SoftwareComponent>();
            object sync = new object();
            try
            {
                // Fetched once and only read by all the parallel bodies.
                List<InvColDevice> icDevices = _inventory.GetSystemDevices();


                Parallel.ForEach(listComponents,
                    (catalogComponent) =>
                    {
                        bool found = false;

                        // Check For Component Deviecs
                        foreach (Torritix.CommandUpdate.Query.ComponentDevice compDevice in catalogComponent.SupportedDevices.Devices)
                        {
                            foreach (InvColDevice icDevice in icDevices)
                            {
                                if (icDevice.ComponentID.ToLower() == compDevice.ComponentID.ToLower())
                                {
                                    // ID path: the device counts only when one of its applications
                                    // has exactly the package's type, ignoring case and without
                                    // the DRVR/ISVDRVR pairing. Then found is set, and any
                                    // application of that device, whatever its type, with an older
                                    // version clears it again. Example: package 3.1 and device
                                    // applications at 3.1 and 2.0 leave found false, so the
                                    // package stays in the list.
                                    if (icDevice.DeviceApplications.Any(x => x.ComponentType.ToUpperInvariant() == catalogComponent.ComponentType.Value.ToUpperInvariant()))
                                    {
                                        found = true;
                                        foreach (Torritix.CommandUpdate.Inventory.InvColApplication icApplication in icDevice.DeviceApplications)
                                        {
                                            var icAppVersion = GetICAppVersion(icApplication);

                                            if (Versioning.VersionCompare(icAppVersion, catalogComponent.VendorVersion)
                                                        == VersionCompareResult.VersionLesser)
                                                found = false;
                                        }
                                        // continue skips the PCI checks for this inventory device
                                        // and moves to the next one. When the ID matched but no
                                        // application had the package type, execution falls
                                        // through to the PCI checks.
                                        continue;
                                    }
                                }
                                foreach (ComponentDevicePciInfo pciInfo in compDevice.PCI)
                                {
                                    if (!string.IsNullOrEmpty(icDevice.DeviceID) && icDevice.DeviceID.ToLower() == pciInfo.DeviceID.ToLower() &&
                                        !string.IsNullOrEmpty(icDevice.VendorID) && icDevice.VendorID.ToLower() == pciInfo.VendorID.ToLower())
                                    {
                                        if (string.IsNullOrEmpty(pciInfo.SubDeviceID) || pciInfo.SubDeviceID == "*" || icDevice.SubDeviceID.ToLower() == pciInfo.SubDeviceID.ToLower())
                                        {
                                            if (string.IsNullOrEmpty(pciInfo.SubVendorID) || pciInfo.SubVendorID == "*" || icDevice.SubVendorID.ToLower() == pciInfo.SubVendorID.ToLower())
                                            {
                                                // A PCI match sets found even when no application of
                                                // the device has a compatible type, and only a
                                                // compatible application with an older version
                                                // clears it. So a PCI-matched device with no
                                                // compatible application marks the package as
                                                // installed.
                                                found = true;
                                                foreach (Torritix.CommandUpdate.Inventory.InvColApplication icApplication in icDevice.DeviceApplications)
                                                {
                                                    if (!string.IsNullOrEmpty(icApplication.ComponentType))
                                                    {
                                                        if (icApplication.ComponentType.ToLower() == catalogComponent.ComponentType.Value.ToLower()
                                                            || (icApplication.ComponentType.ToUpperInvariant() == COMPONENT_TYPE_DRIVER
                                                            && catalogComponent.ComponentType.Value.ToUpperInvariant() == COMPONENT_TYPE_ISVDRIVER))
                                                        {
                                                            var icAppVersion = GetICAppVersion(icApplication);
                                                            if (Versioning.VersionCompare(icAppVersion, catalogComponent.VendorVersion) == VersionCompareResult.VersionLesser)
                                                            {
                                                                found = false;
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Not Found Add To List
                        lock (sync)
                        {
                            // List<T> does not support concurrent writers, so the add and the
                            // report line both run under the lock.
                            if (found == false)
                            {
                                listNotInstalled.Add(catalogComponent);
                            }
                            else
                            {
                                string message = "Package {0} ({1} version {2}) or better already installed";
                                this.AddReportMessage(message, catalogComponent.ReleaseID,
                                                        catalogComponent.Name.Display.Value, catalogComponent.VendorVersion);
                            }
                        }
                    }
                    );


                return listNotInstalled;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Get the InvColDevice component version/packageversion based on below rule:
        /// If package version is greater than 0 then return packageversion otherwise return normal version
        /// </summary>
        /// <param name="icDeviceApplication">InvCol device application</param>
        /// <returns>Normal version or packageversion of InvCol device application</returns>
        private static string GetICAppVersion(InvColApplication icDeviceApplication)
        {
            // Example: PackageVersion "5.0" with Version "4.2" gives "5.0"; a PackageVersion that
            // is "0", empty or whitespace gives "4.2". Every comparison in this class between an
            // installed version and a catalog version goes through this choice.
            string appVersion = (!string.IsNullOrWhiteSpace(icDeviceApplication.PackageVersion) &&
                                 icDeviceApplication.PackageVersion != "0") ? icDeviceApplication.PackageVersion :
                                                                                icDeviceApplication.Version;
            return appVersion;
        }
        #endregion

        #region System Info Comparison


        /// <summary>
        /// Removes Linux packages from the component list
        /// </summary>
        /// <param name="listComponents"></param>
        /// <returns></returns>
        public List<SoftwareComponent> RemoveLinuxComponents(List<SoftwareComponent> listComponents)
        {
            // Works on a copy, so the caller's list is left unchanged.
            List<SoftwareComponent> filtered = new List<SoftwareComponent>(listComponents);
            // The codes come from a space-separated setting, and repeated spaces are ignored. The
            // package type is upper-cased before the test but the code is not, so only codes
            // written in upper case in the setting can ever match. Example: the setting "AA  BB"
            // removes packages whose type upper-cases to AA or BB.
            string[] packageTypeCodes = InternalSettings.Default.LinuxPackageTypeCodes.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string packageTypeCode in packageTypeCodes)
            {
                filtered = filtered.FindAll(component => component.PackageType.ToUpper() != packageTypeCode);
            }

            return filtered;
        }


        /// <summary>
        /// Return List of SoftwareComponents with Removed SoftwareComponents which
        /// are redundant or Obsolete Type.
        /// </summary>
        /// <param name="listComponents"></param>
        /// <returns></returns>
        public List<SoftwareComponent> RemovePreviousVersions(List<SoftwareComponent> listComponents, bool report = true)
        {
            // The result starts as a copy, and losing packages are removed from it at the end.
            // Survivors therefore keep their input order, while the decisions follow the sorted
            // order.
            List<SoftwareComponent> listResult = new List<SoftwareComponent>(listComponents);

            Dictionary<string, List<SoftwareComponent>> mapDevComponents = new Dictionary<string, List<SoftwareComponent>>();
            List<SoftwareComponent> listRemove = new List<SoftwareComponent>();

            try
            {
                if (report)
                    this.AddReportMessage("Eliminating redundant/obsolete package versions ...");

                // Sorts the caller's list in place, so the caller sees the new order afterwards.
                // The order in which packages meet decides which one is recorded first for a
                // device.
                listComponents.Sort(); // Depends On SoftwareComponent's IComparable Implementation.
                // For Each Software Component
                foreach (SoftwareComponent component in listComponents)
                {
                    // mapDevComponents maps each catalog device ComponentID to the packages
                    // currently kept for it. A package is compared with every kept package of the
                    // same ComponentType on each of its devices.
                    foreach (ComponentDevice device in component.SupportedDevices.Devices)
                    {
                        // Record Component To mapDevComponents As Per Device Id
                        if (mapDevComponents.ContainsKey(device.ComponentID))
                        {
                            List<SoftwareComponent> listComponentsForDev = mapDevComponents[device.ComponentID];

                                // Outcomes for each kept package of the same type: kept one older,
                                // it is replaced by the new one; equal version and only the new
                                // one a staged dock, replaced; equal version, same ReleaseID, new
                                // one LWXP and kept one not, replaced; any other equal or newer
                                // kept version, the new package is dropped. Example: DRVR 1.0 and
                                // 2.0 on device "123" end with 1.0 in listRemove, whichever comes
                                // first.
                                foreach (SoftwareComponent item in listComponentsForDev)
                                {
                                    // Skip The Same Component.
                                    if (item != component)
                                        if (item.ComponentType.Value == component.ComponentType.Value)
                                        {
                                            // If Recorded Version Is Older
                                            // Then Replace
                                            if (Versioning.VersionCompare(item.VendorVersion, component.VendorVersion) == VersionCompareResult.VersionLesser)
                                            {
                                                if (report)
                                                    this.AddReportMessage("Replace {0} (version {1}) with {2} (version {3})",
                                                                            item.ReleaseID, item.VendorVersion,
                                                                            component.ReleaseID, component.VendorVersion);

                                                // Replacements build a fresh list from
                                                // listComponentsForDev and swap it into the map, so
                                                // the list being iterated is never modified during
                                                // the loop.
                                                List<SoftwareComponent> newList = new List<SoftwareComponent>(listComponentsForDev);
                                                newList.Remove(item);

                                                newList.Add(component);
                                                mapDevComponents.Remove(device.ComponentID);
                                                mapDevComponents.Add(device.ComponentID, newList);

                                                listRemove.Add(item);
                                            }
                                            // If Version Match and Component Is Dock.
                                            else if (Versioning.VersionCompare(item.VendorVersion,
                                                 component.VendorVersion) == VersionCompareResult.VersionEqual &&
                                                 component.StagedDockComponent == true &&
                                                 item.StagedDockComponent == false)
                                            {
                                                if (report)
                                                    this.AddReportMessage("Replace {0} of category type {1} with {2} of category type {3})",
                                                                            item.ReleaseID, item.Category.Value,
                                                                            component.ReleaseID, component.Category.Value);

                                                List<SoftwareComponent> newList = new List<SoftwareComponent>(listComponentsForDev);
                                                newList.Remove(item);

                                                newList.Add(component);
                                                mapDevComponents.Remove(device.ComponentID);
                                                mapDevComponents.Add(device.ComponentID, newList);

                                                listRemove.Add(item);
                                            }
                                            // Prefer 32 over 64
                                            else if (Versioning.VersionCompare(item.VendorVersion, component.VendorVersion) == VersionCompareResult.VersionEqual)
                                            {

                                                if (component.ReleaseID == item.ReleaseID && component.PackageType == PACKAGETYPE_32BIT && item.PackageType != PACKAGETYPE_32BIT)
                                                {
                                                    if (report)
                                                        this.AddReportMessage("Replace {0} of package type {1} with {2} of package type {3})",
                                                                               item.ReleaseID, item.PackageType,
                                                                               component.ReleaseID, component.PackageType);
                                                    List<SoftwareComponent> newList = new List<SoftwareComponent>(listComponentsForDev);
                                                    newList.Remove(item);
                                                    newList.Add(component);
                                                    mapDevComponents.Remove(device.ComponentID);
                                                    mapDevComponents.Add(device.ComponentID, newList);
                                                    listRemove.Add(item);
                                                }
                                                else
                                                {
                                                    if (report)
                                                        this.AddReportMessage("Remove {0} (version {1}) already have {2} (version {3})",
                                                                           component.ReleaseID, component.VendorVersion,
                                                                           item.ReleaseID, item.VendorVersion);
                                                    listRemove.Add(component);
                                                }
                                            }
                                            else
                                            {
                                                if (report)
                                                    this.AddReportMessage("Remove {0} (version {1}) already have {2} (version {3})",
                                                                           component.ReleaseID, component.VendorVersion,
                                                                           item.ReleaseID, item.VendorVersion);
                                                listRemove.Add(component);
                                            }
                                        }
                                        else
                                        {
                                            // A package of another type joins the device's list
                                            // only if it is not already there and no kept package
                                            // has its type and an equal version.
                                            List<SoftwareComponent> newList = new List<SoftwareComponent>(listComponentsForDev);
                                            var sameTypeEqualVersion = newList.Where(recordedItem => recordedItem.ComponentType.Value == component.ComponentType.Value &&
                                                           Versioning.VersionCompare(recordedItem.VendorVersion, component.VendorVersion) == VersionCompareResult.VersionEqual).ToList();
                                            if (!newList.Contains(component) && sameTypeEqualVersion != null && sameTypeEqualVersion.Count == 0)
                                            {
                                                newList.Add(component);
                                                mapDevComponents.Remove(device.ComponentID);
                                                mapDevComponents.Add(device.ComponentID, newList);
                                            }
                                        }
                                }
                            
                        }
                        else
                        {
                            // The first package seen for a device starts that device's list, and
                            // nothing is removed.
                            List<SoftwareComponent> newList = new List<SoftwareComponent>();
                            newList.Add(component);
                            mapDevComponents.Add(device.ComponentID, newList);
                        }
                    }
                }

                // List.Remove drops only the first equal element. A package listed in listRemove
                // several times is removed once, and the later calls do nothing.
                listRemove.ForEach(component => listResult.Remove(component));

                return listResult;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Keeps packages whose supported models include one whose system ID SystemIDsAreSame
        /// accepts against the inventory's ID. Packages that name no models at all are kept only
        /// when includeUndefined is true. The loop runs in parallel, so the result is not in input
        /// order.
        /// </summary>
        public List<SoftwareComponent> GetInventorySystemIdComponents(List<SoftwareComponent> listComponents, bool includeUndefined)
        {
            List<SoftwareComponent> listResult = new List<SoftwareComponent>();

            try
            {
                object sync = new object();

                string thisSystemID = _inventory.GetSystemID();

                Parallel.ForEach(listComponents, (component) =>
                {
                    List<ComponentModel> listModels = new List<ComponentModel>();

                    if (component.SupportedSystems != null)

                        foreach (ComponentBrand brand in component.SupportedSystems.Brands)
                        {
                            listModels.AddRange(brand.Models);
                        }

                    if (listModels.Count() > 0)
                    {
                        foreach (ComponentModel model in listModels)
                        {
                            if (SystemIDsAreSame(model.SystemID, thisSystemID))
                            {
                                lock (sync)
                                {
                                    listResult.Add(component);
                                    // break leaves the model loop after the first match, so a
                                    // package listed under several matching models is added once.
                                    break;
                                }
                            }
                        }
                    }
                    else if (includeUndefined)
                        lock (sync)
                        {
                            listResult.Add(component);
                        }
                });
                return listResult;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }


        /// <summary>
        /// Keeps a package when any of its OS entries has a matching architecture ("any" matches
        /// all) and the same vendor and version as the running OS, all compared in lower case.
        /// Packages with no OS entries are kept. Because an empty CPU means x86, such an entry can
        /// match only on an x86 system.
        /// </summary>
        public List<SoftwareComponent> GetInventoryOSComponents(List<SoftwareComponent> listComponents)
        {
            List<SoftwareComponent> listResult = new List<SoftwareComponent>();

            try
            {
                object sync = new object();

                // The inventory is asked for the OS info three times. A null Arch, Vendor or
                // Version makes ToLower throw here, and the error is logged and rethrown.
                string sysOsCpu = this._inventory.GetOperatingSystemInfo().Arch.ToLower();
                string sysOsVendor = this._inventory.GetOperatingSystemInfo().Vendor.ToLower();
                string sysOsVersion = this._inventory.GetOperatingSystemInfo().Version.ToLower();

                Parallel.ForEach(listComponents,
                    (component) =>
                    {
                        if (component.SupportedOperatingSystems != null
                            && component.SupportedOperatingSystems.OSs.Count > 0)
                        {
                            foreach (ComponentOS os in component.SupportedOperatingSystems.OSs)
                            {
                                string cpu = os.CpuArchitecture;
                                if (string.IsNullOrEmpty(cpu))
                                    cpu = OS_ARCH_32BIT;

                                if (cpu.ToLower() == sysOsCpu || cpu.ToLower() == "any")
                                {
                                    // Vendor and Version must match exactly after lowering, with
                                    // no ranges or prefixes, so "10.0" does not match "10".
                                    if (os.Vendor.ToLower() == sysOsVendor
                                        && os.Version.ToLower() == sysOsVersion)
                                    {
                                        lock (sync)
                                        {
                                            listResult.Add(component);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                            lock (sync)
                            {
                                listResult.Add(component);
                            }
                    }
                    );
                return listResult;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }
        #endregion

        #region Prerequisite Check and Dependency Chain Methods

        /// <summary>
        /// Replaces components which need a prerequisite installed first with that prerequisite
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        public List<ComponentInfo> GetPrerequisiteComponents(List<ComponentInfo> components)
        {
            // Returns the list with each package replaced by its deepest missing prerequisite for
            // each matching device. A package whose device walk yields a new prerequisite is left
            // out, and the prerequisite's PrerequisiteFor points back to it. A package with no
            // prerequisite, or whose prerequisite is already in the result, is added as it is.
            List<ComponentInfo> listResult = new List<ComponentInfo>();
            this.AddReportMessage("Checking packages for prerequisites ...");

            try
            {
                foreach (ComponentInfo component in components)
                {
                    bool prerequisiteAdded = false;

                    // Every inventory device is checked, so one package can pull in several
                    // different prerequisites, one for each device match.
                    foreach (InvColDevice icDevice in _inventory.GetSystemDevices())
                    {
                        ComponentDeviceUpdateResult updateResult = IsComponentADeviceUpdate(icDevice, component.SoftwareComponent);
                        if (updateResult.IsUpdate)
                        {
                            SoftwareComponent prereqComponent = SearchDependencies(component.SoftwareComponent, updateResult.CatalogComponentDeviceId,
                                                                                   updateResult.ICVersion, icDevice);
                            if (prereqComponent != null)
                            {
                                // When this prerequisite is already listed, prerequisiteAdded
                                // stays false, and the package itself is added as well.
                                if (!listResult.Any(info => info.SoftwareComponent == prereqComponent))
                                {
                                    ComponentInfo prereqInfo = new ComponentInfo(prereqComponent);
                                    prereqInfo.SystemApplicability = component.SystemApplicability;
                                    prereqInfo.PrerequisiteFor = component;
                                    this.AddReportMessage("Replace {0} (version {1}) with prerequisite {2} (version {3})",
                                                            component.ReleaseID, component.Version,
                                                            prereqInfo.ReleaseID, prereqInfo.Version);
                                    listResult.Add(prereqInfo);
                                    prerequisiteAdded = true;
                                }
                            }
                        }
                    }

                    if (!prerequisiteAdded)
                    {
                        listResult.Add(component);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
            return listResult;
        }

        /// <summary>
        /// Searches Catalog for a Prerequisite        
        /// </summary>
        /// <param name="component"></param>
        /// <param name="componentID"></param>
        /// <param name="localVersion"></param>
        /// <param name="invColDevice"></param>
        /// <returns></returns>
        private SoftwareComponent SearchDependencies(SoftwareComponent component, string componentID,
                                                     string localVersion, InvColDevice invColDevice)
        {
            // Finds the catalog device with exactly this componentID, then its first dependency on
            // the same ComponentID whose ComponentType is among the inventory device's application
            // types. If the local version is older than the dependency's version, the prerequisite
            // package is fetched by PrerequisiteID and searched the same way. The deepest package
            // found is returned; null means nothing is required.
            SoftwareComponent result = null;

            try
            {
                ComponentDependency dependency = null;
                // Find compares ComponentID with exact case. The componentID passed in is the
                // catalog's own spelling from CatalogComponentDeviceId, so the lookup finds that
                // device.
                ComponentDevice device = component.SupportedDevices.Devices.Find(dev => dev.ComponentID == componentID);

                if (device != null && device.Dependencies != null)
                {
                    // ComponentType is compared with exact case here, unlike the case-insensitive
                    // type checks elsewhere in the class.
                    dependency = device.Dependencies.FirstOrDefault(dep => dep.ComponentID == device.ComponentID &&
                                 invColDevice.DeviceApplications.Where(x => x.ComponentType == dep.ComponentType).ToList().Count > 0);
                    // Example: local version 1.0 and a dependency requiring 2.0 fetch prerequisite
                    // B. If B's own dependency on the same device asks for 1.5, 1.0 is still
                    // older, so B's prerequisite A is returned instead of B.
                    if (dependency != null && Versioning.VersionCompare(localVersion, dependency.Version) == VersionCompareResult.VersionLesser)
                    {
                        result = _catalog.GetComponentByIdentifier(dependency.PrerequisiteID);
                        if (result != null)
                        {
                            // The recursion keeps the original componentID, local version and
                            // device, so every level is judged against what is installed now, not
                            // against the prerequisite it would install.
                            SoftwareComponent deeperPrerequisite = SearchDependencies(result, componentID, localVersion, invColDevice);
                            if (deeperPrerequisite != null)
                            {
                                result = deeperPrerequisite;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Compares a catalog system ID with the inventory system ID, ignoring leading zeros on
        /// both sides: the inventory ID's leading zeros are trimmed and the pattern accepts any
        /// number of them. Example: systemID "007B" gives ^0*7B$, which matches "7B" and "0007B"
        /// but not "7b", because the match is case-sensitive.
        /// </summary>
        public bool SystemIDsAreSame(string platformBiosID, string systemID)
        {
            bool result = false;

            Regex regEx = new Regex(GetSystemIDRegEx(systemID), RegexOptions.CultureInvariant);
            if (regEx.IsMatch(platformBiosID))
                result = true;

            regEx = null;

            return result;
        }

        private string GetSystemIDRegEx(string id)
        {
            return string.Format("^0*{0}$", id.TrimStart(new char[] { '0' }));
        }

        #endregion

        #region Dependency Information

        /// <summary>
        /// This Method helps to process and build dependency tree for the components
        /// </summary>
        /// <param name="components">List of SoftwareComponent containing component updates information</param>
        /// <returns>List of ComponentInfo containing dependency information for the components</returns>
        public List<ComponentInfo> GetDependencyInformation(List<ComponentInfo> components)
        {
            // Expects a non-empty list and, through the static system component list, an earlier
            // GetSystemUpdates call. Builds one tree per component, reconciles the trees across
            // components, then sets the dock flags. The same ComponentInfo objects are mutated and
            // returned.
            if (components == null)
            {
                throw new ArgumentNullException("components", "Components list to process is null");
            }

            if (components.Count == 0)
            {
                throw new ArgumentException("components", "No components found to process");
            }

            this.AddReportMessage("Building dependency information for the components ...");
            List<ComponentInfo> updatedComponents = new List<ComponentInfo>();
            List<ComponentInfo> processedComponents = new List<ComponentInfo>();

            // Copied so that BuildDependencyTree looks prerequisites up in a list that does not
            // change while the components are processed.
            _componentsToProcess = new List<ComponentInfo>(components);

            if (_systemComponents != null && _systemComponents.Count > 0)
            {
                // Appends to the static list without clearing it, so entries from earlier calls in
                // the process remain. Manifest prerequisites are added only when system components
                // exist.
                _systemCompsAndPreReqComps.AddRange(_systemComponents);

                if (this._catalog.Manifest != null &&
                    this._catalog.Manifest.Prerequisites != null &&
                    this._catalog.Manifest.Prerequisites.SoftwareComponents != null &&
                    this._catalog.Manifest.Prerequisites.SoftwareComponents.Count > 0)
                {
                    _systemCompsAndPreReqComps.AddRange(this._catalog.Manifest.Prerequisites.SoftwareComponents);
                }
            }

            components = _componentsToProcess;

            if (components != null && components.Count > 0)
            {
                foreach (ComponentInfo component in components)
                {
                    // Trees are built in input order. A later BuildDependencyTree may overwrite
                    // the Dependency of a component processed earlier when that component appears
                    // as its child, and the merge step that follows reconciles this.
                    BuildDependencyTree(component);
                    processedComponents.Add(component);
                }

                // UpdateDockInfo runs after the merge because it reads HasDependency and
                // IsDependency, which MergeDependencyInformation sets.
                updatedComponents = this.UpdateIntraComponentDependencyData(processedComponents);
                updatedComponents = this.UpdateDockInfo(updatedComponents);
            }
            else
            {
                throw (new NullReferenceException("Components unavailable to process dependency information"));
            }
            return updatedComponents;
        }

        private List<ComponentInfo> UpdateDockInfo(List<ComponentInfo> components)
        {
            if (components == null)
            {
                throw new ArgumentNullException("components", "Components list to process is null");
            }

            if (components.Count == 0)
            {
                throw new ArgumentException("components", "No components available to process");
            }

            List<ComponentInfo> updatedComponents = new List<ComponentInfo>();
            try
            {
                foreach (ComponentInfo component in components)
                {
                    // A component is treated as a dock update if it is a staged dock package or
                    // has any place in a dependency chain, either as a parent or as a child.
                    component.IsDockUpdate =
                        ((component.SoftwareComponent.StagedDockComponent == true) ||
                            (component.HasDependency == true) || (component.IsDependency == true)) ? true : false;

                    updatedComponents.Add(component);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failure returns the components handled so far.
                _logger.WriteToLog(ex);
            }
            return updatedComponents;
        }

        /// <summary>
        /// This method returns that corresponding component in catalog which is prerequisite to the component "component".
        /// </summary>
        /// <param name="referenceComp">Component to be checked</param>
        /// <param name="components">List of components in the catalog</param>
        /// <returns></returns>
        private ComponentInfo GetComponentToReplace(ComponentInfo referenceComp, List<ComponentInfo> components)
        {
            // Returns the first other component (one with a different ReleaseID) that has the same
            // ComponentType and an equal version and shares at least one catalog device
            // ComponentID with referenceComp. Returns null when there is none.
            if (referenceComp == null)
            {
                throw new ArgumentNullException("referenceComp", "The look up component is null");
            }

            if (components == null)
            {
                throw new ArgumentNullException("components", "Components list is null");
            }

            ComponentInfo returnValue = null;

            // get list of component which are of same type as "component"
            List<ComponentInfo> componentsOfSameType = components
                                                        .FindAll(comp =>
                                                            comp.SoftwareComponent.ComponentType.Value ==
                                                            referenceComp.SoftwareComponent.ComponentType.Value).ToList();

            if (componentsOfSameType != null && componentsOfSameType.Count > 0)
            {
                foreach (ComponentInfo comp in componentsOfSameType)
                {
                    if (comp.ReleaseID != referenceComp.ReleaseID &&
                        Versioning.VersionCompare(comp.Version, referenceComp.Version) == VersionCompareResult.VersionEqual &&
                        comp.SoftwareComponent.SupportedDevices.Devices != null &&
                        comp.SoftwareComponent.SupportedDevices.Devices.Count > 0)
                    {
                        foreach (ComponentDevice device in comp.SoftwareComponent.SupportedDevices.Devices)
                        {
                            if (referenceComp.SoftwareComponent.SupportedDevices.Devices != null &&
                                referenceComp.SoftwareComponent.SupportedDevices.Devices.Count > 0)
                            {
                                foreach (ComponentDevice referenceDevice in referenceComp.SoftwareComponent.SupportedDevices.Devices)
                                {
                                    if (referenceDevice.ComponentID == device.ComponentID)
                                    {
                                        return comp;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// This method helps in making the data related to the inter component dependencies consistent.
        /// </summary>
        /// <param name="processedComponents">List of processed components</param>
        /// <returns>The updated list of components containing dependency information</returns>
        private List<ComponentInfo> UpdateIntraComponentDependencyData(List<ComponentInfo> processedComponents)
        {
            // MergeDependencyInformation mutates each component in place and returns null, so the
            // current component itself is what gets added in every case.
            if (processedComponents == null)
            {
                throw new ArgumentNullException("processedComponents", "Components list is null");
            }

            if (processedComponents.Count == 0)
            {
                throw new ArgumentException("processedComponents", "No components found to update dependency data");
            }
            List<ComponentInfo> updatedComponents = new List<ComponentInfo>();

            foreach (ComponentInfo currentComponent in processedComponents)
            {
                var updatedComponent = this.MergeDependencyInformation(currentComponent, processedComponents);
                if (updatedComponent == null)
                {
                    updatedComponents.Add(currentComponent);
                }
                else
                {
                    updatedComponents.Add(updatedComponent);
                }
            }
            return updatedComponents;
        }

        /// <summary>
        /// This method helps to merge the dependency information of components.
        /// In an intra component scenario, data may not be accurate
        /// such as the child info of one component may not be updated in other component
        /// this method helps to make the data consistent by checking if the current component is a dependency
        /// of another component. If yes, the childinfo of the node corresponding to the current component in 
        /// the dependency tree of the other component gets updated with the dependency information of the 
        /// current component's treenode.
        /// </summary>
        /// <param name="currentComponent">Current component for which dependency data is to be updated</param>
        /// <param name="processedComponents">List of components to be checked for dependency</param>
        /// <returns>Updated current component with inter component dependency information</returns>
        private ComponentInfo MergeDependencyInformation(ComponentInfo currentComponent, List<ComponentInfo> processedComponents)
        {
            if (currentComponent == null)
            {
                throw new ArgumentNullException("currentComponent", "Invalid component data found");
            }

            if (processedComponents == null)
            {
                throw new ArgumentNullException("processedComponents", "Invalid components list");
            }

            if (processedComponents.Count == 0)
            {
                throw new ArgumentException("processedComponents", "No components found to process");

            }

            ComponentInfo updatedComponent = null;
            List<DependencyTreeNode> currentComponentRootNodes = new List<DependencyTreeNode>();
            List<DependencyTreeNode> currentParentComponentNodes = new List<DependencyTreeNode>();

            // Every processed component, the current one included, is searched: its tree is
            // flattened and the nodes carrying the current ReleaseID are collected. The root lists
            // and parent lists of those nodes are gathered and, at the end, installed on the
            // current component's own node.
            foreach (ComponentInfo parentComponent in processedComponents)
            {
                var parentComponentAllNodes = new List<DependencyTreeNode>();

                if (parentComponent.Dependency != null)
                {
                    parentComponentAllNodes = DependencyUtils
                        .GetFlattenedTreeNodes(parentComponent.Dependency).ToList();
                }

                if (parentComponentAllNodes != null && parentComponentAllNodes.Count > 0)
                {
                    var parentComponentNodesMatchingCurrentComponent = parentComponentAllNodes
                                        .Where(component => component.Component.ReleaseID == currentComponent.ReleaseID).ToList();

                    if (parentComponentNodesMatchingCurrentComponent != null && parentComponentNodesMatchingCurrentComponent.Count > 0)
                    {
                        // A component that appears in another tree but has no tree of its own gets
                        // a bare node, so the lists below have a place to be stored.
                        if (currentComponent.Dependency == null)
                        {
                            currentComponent.Dependency = new DependencyTreeNode(currentComponent,
                                                                                 currentComponent.ReleaseID);
                        }

                        //Update plan dependency
                        var matchingRootNodes = parentComponentNodesMatchingCurrentComponent.SelectMany<DependencyTreeNode, DependencyTreeNode>
                                            (component => component.RootComponentNode);

                        if (matchingRootNodes != null && matchingRootNodes.Count() > 0)
                        {
                            if(currentComponent.Dependency.RootComponentNode == null)
                            {
                                currentComponent.Dependency.RootComponentNode = new List<DependencyTreeNode>();
                            }

                            // Joining the node's existing roots with the matches and keeping the
                            // first node per ReleaseID removes duplicates within this parent. The
                            // accumulator can still gather repeats across parents until the final
                            // grouping below.
                            currentComponentRootNodes.AddRange(currentComponent.Dependency.RootComponentNode
                                                                       .Concat(matchingRootNodes).GroupBy(component => component.Component.ReleaseID)
                                                                       .Select(compPerReleaseID => compPerReleaseID.FirstOrDefault())
                                                                       .ToList());
                        }

                        //Update undo dependency
                        var matchingParentNodes = parentComponentNodesMatchingCurrentComponent.SelectMany<DependencyTreeNode, DependencyTreeNode>
                                                         (component => component.ParentDependencyComponent).Distinct();

                        if (matchingParentNodes != null && matchingParentNodes.Count() > 0)
                        {
                             if(currentComponent.Dependency.ParentDependencyComponent == null)
                             {
                                currentComponent.Dependency.ParentDependencyComponent = new List<DependencyTreeNode>();
                             }

                            // Parent nodes are gathered the same way as the root nodes, keeping
                            // one node per ReleaseID for this parent.
                            currentParentComponentNodes.AddRange(currentComponent.Dependency.ParentDependencyComponent
                                                                     .Concat(matchingParentNodes)
                                                                     .GroupBy(component => component.Component.ReleaseID)
                                                                     .Select(compPerReleaseID => compPerReleaseID.FirstOrDefault())
                                                                     .ToList());
                        }
                    }
                }
            }

            if (currentComponent.Dependency != null)
            {
                // Replaces both lists with the accumulated nodes, one per ReleaseID. If no tree
                // held the current ReleaseID, the accumulators are empty and both lists become
                // empty.
                currentComponent.Dependency.RootComponentNode = currentComponentRootNodes
                                                                .GroupBy(component => component.Component.ReleaseID)
                                                                .Select(compPerReleaseID => compPerReleaseID.FirstOrDefault())
                                                                .ToList();

                currentComponent.Dependency.ParentDependencyComponent = currentParentComponentNodes
                                                                .GroupBy(component => component.Component.ReleaseID)
                                                                .Select(compPerReleaseID => compPerReleaseID.FirstOrDefault())
                                                                .ToList();

                // HasDependency means this component has children in its tree, and IsDependency
                // means some tree lists it under a parent. DetermineUpdatesToInstall relies on
                // these two flags.
                if (currentComponent.Dependency.ChildDependencyComponents != null &&
                    currentComponent.Dependency.ChildDependencyComponents.Count > 0)
                {
                    currentComponent.HasDependency = true;
                }

                if (currentComponent.Dependency.ParentDependencyComponent != null &&
                    currentComponent.Dependency.ParentDependencyComponent.Count > 0)
                {
                    currentComponent.IsDependency = true;
                }
            }

            return updatedComponent;
        }

        /// <summary>
        /// This method helps to build the dependency tree for the current component.
        /// The dependency tree is built by adding the information about all the child 
        /// components (their release id, deviceid & dependency)
        /// and recursively updating the same for each child components
        /// This method also adds the root node to the list of root nodes for each of the child nodes of the current component
        /// </summary>
        /// <param name="currentComponent">Current component for which dependency tree is to be built</param>
        private void BuildDependencyTree(ComponentInfo currentComponent)
        {
            // Each dependency whose prerequisite is in _componentsToProcess becomes a child. The
            // child's own subtree is built first, and then the child is attached with its children
            // and a root list holding this root. currentComponent.Dependency is set only if at
            // least one child was found; otherwise it keeps whatever value it had.
            if (currentComponent == null)
            {
                throw new ArgumentNullException("currentComponent", "Invalid component data found");
            }

            if (this._componentsToProcess == null)
            {
                throw new NullReferenceException("Invalid component data found");
            }

            DependencyTreeNode currentComponentRootNode = new DependencyTreeNode(currentComponent,
                                                                                 currentComponent.SoftwareComponent.Identifier);
            List<ComponentDependency> dependencies = this.GetComponentDependencies(currentComponent);

            if (dependencies != null && dependencies.Count > 0) //To prevent supported devices null reference
            {
                foreach (var dependency in dependencies)
                {
                    ComponentInfo child = this._componentsToProcess.Find(component => component.SoftwareComponent.Identifier == dependency.PrerequisiteID);
                    if (child != null)
                    {
                        // The reboot flag belongs to the dependency link but is stored on the
                        // child, so a child shared by several parents ends with the flag of the
                        // last link processed.
                        child.RequiresRebootToContinue = this.ConvertToBool(dependency.RebootFlag);

                        // Called before AddChild, so child.Dependency already holds the child's
                        // subtree and its ChildDependencyComponents can be attached.
                        this.BuildChildDependencyTree(currentComponentRootNode, currentComponentRootNode, child);

                        List<DependencyTreeNode> rootNode = new List<DependencyTreeNode>();
                        rootNode.Add(currentComponentRootNode);

                        if (child.Dependency == null)
                        {
                            currentComponentRootNode.AddChild(child, child.SoftwareComponent.Identifier, null,
                                                                     rootNode);
                        }
                        else
                        {
                            currentComponentRootNode.AddChild(child, child.SoftwareComponent.Identifier,
                                                              child.Dependency.ChildDependencyComponents, rootNode);
                        }
                        currentComponent.Dependency = currentComponentRootNode;
                    }
                }
            }
        }

        /// <summary>
        /// This method helps to build the dependency tree for the child node of the current component being processed
        /// The dependency tree is built by adding the information about all the child 
        /// components (their release id, deviceid & dependency)
        /// and recursively updating the same for each child components
        /// This method also adds the current component's root node to the list of root nodes for each of the child nodes
        /// of the current component
        /// </summary>
        /// <param name="currentComponentRootNode">Root node for the current component's dependency tree</param>
        /// <param name="parentComponent">The component above the childComponent in the tree</param>
        /// <param name="childComponent">Child component to process</param>
        private void BuildChildDependencyTree(DependencyTreeNode currentComponentRootNode,
                                              DependencyTreeNode parentComponent, ComponentInfo childComponent)
        {
            // Recursive helper. It creates a fresh node for childComponent, attaches each
            // grandchild found in _componentsToProcess after building that grandchild's subtree,
            // and stores the node on childComponent.Dependency. Every node in the subtree gets a
            // root list holding only the top-level root. The walk needs prerequisite links without
            // cycles; a cycle recurses until the stack overflows.
            if (currentComponentRootNode == null)
            {
                throw new ArgumentNullException("currentComponentRootNode", "Component root node is null");
            }

            if (parentComponent == null)
            {
                throw new ArgumentNullException("parentComponent", "Component parent node is null");
            }

            if (childComponent == null)
            {
                throw new ArgumentNullException("childComponent", "Component is null");
            }

            _logger.WriteToLog(string.Format("Processing dependency information for - Component:{0}, Parent node:{1}, Root node :{2}", 
                                              childComponent.ReleaseID, parentComponent.Component.ReleaseID, 
                                              currentComponentRootNode.Component.ReleaseID), LogLevel.Debug);

            DependencyTreeNode childComponentRootNode = new DependencyTreeNode(childComponent,
                                                         childComponent.SoftwareComponent.Identifier);
            List<DependencyTreeNode> rootNode = new List<DependencyTreeNode>();
            rootNode.Add(currentComponentRootNode);

            // Get the dependencies of the child component
            List<ComponentDependency> dependencyList = this.GetComponentDependencies(childComponent);

            if (dependencyList != null && dependencyList.Count > 0)
            {
                foreach (ComponentDependency dependency in dependencyList)
                {
                    ComponentInfo grandChild = this._componentsToProcess.Find(comp => comp.SoftwareComponent.Identifier == dependency.PrerequisiteID);
                    if (grandChild != null)
                    {
                        grandChild.RequiresRebootToContinue = this.ConvertToBool(dependency.RebootFlag);
                        // Set inside the loop, but to the same list every time.
                        childComponentRootNode.RootComponentNode = rootNode;
                        // If the dependency's child also has some dependencies of its own, they are to be resolved first
                        this.BuildChildDependencyTree(currentComponentRootNode, childComponentRootNode, grandChild);

                        if (grandChild.Dependency == null)
                        {
                            childComponentRootNode.AddChild(grandChild, grandChild.SoftwareComponent.Identifier, null, rootNode);
                        }
                        else
                        {
                            childComponentRootNode.AddChild(grandChild, grandChild.SoftwareComponent.Identifier,
                                                            grandChild.Dependency.ChildDependencyComponents, rootNode);
                        }
                        // Overwrites any node this component received from an earlier tree, so a
                        // component shared by several roots keeps the node from the latest walk.
                        childComponent.Dependency = childComponentRootNode;
                    }
                }
            }
            else
            {
                _logger.WriteToLog(string.Format("No dependencies found for component:{0}", childComponent.ReleaseID),
                                        LogLevel.Debug);
                // A leaf's node has no children, but it still records the top-level root.
                childComponentRootNode.RootComponentNode = rootNode;
                childComponent.Dependency = childComponentRootNode;
            }
        }

        /// <summary>
        /// Collects dependencies from all catalog devices and keeps only those whose PrerequisiteID
        /// is the Identifier of a system package or a manifest prerequisite package. It then keeps
        /// the first dependency for each PrerequisiteID. Errors are logged, and the list collected
        /// so far is returned.
        /// </summary>
        private List<ComponentDependency> GetComponentDependencies(ComponentInfo currentComponent)
        {
            if (currentComponent == null)
            {
                throw new ArgumentNullException("currentComponent", "Current component is null");
            }

            List<ComponentDependency> dependencies = new List<ComponentDependency>();

            try
            {
                List<ComponentDevice> supportedDevices = currentComponent.SoftwareComponent.SupportedDevices.Devices;
                if (supportedDevices != null && supportedDevices.Count > 0)
                {
                    // Aggregate Dependencies from Device(s)
                    foreach (ComponentDevice device in supportedDevices)
                    {
                        if (device.Dependencies != null && device.Dependencies.Count > 0)
                        {
                            dependencies.AddRange(device.Dependencies);
                        }
                    }

                    if (dependencies != null && dependencies.Count > 0)
                    {
                        if (_systemCompsAndPreReqComps != null)
                        {
                            // Keep only the dependencies whose prerequisite is among the system or prerequisite components
                            dependencies = dependencies.Where(softwareComponent => _systemCompsAndPreReqComps.Any(dependency => dependency.Identifier == softwareComponent.PrerequisiteID)).ToList();
                        }
                        else
                        {
                            this._logger.WriteToLog("Cannot update the component dependencies list based on system or OS, as the list of system components is null", LogLevel.Debug);
                        }

                        // Example: two devices that both depend on prerequisite P with different
                        // reboot flags collapse to the first device's entry, so that entry's
                        // RebootFlag is the one used.
                        dependencies = dependencies.GroupBy(component => component.PrerequisiteID)
                                                        .Select(group => group.First()).ToList();
                    }
                }
                else
                {
                    _logger.WriteToLog(string.Format("Supported devices not found for the component: {0}", currentComponent.ReleaseID), LogLevel.Debug);
                }
            }
            catch (Exception ex)
            {
                if (currentComponent != null)
                {
                    _logger.WriteToLog(string.Format("Error retrieving dependencies for the component: {0}", currentComponent.ReleaseID), LogLevel.Debug);
                }

                _logger.WriteToLog(ex);
            }
            return dependencies;
        }

        /// <summary>
        /// Boolean.TryParse accepts "true" or "false" in any case, with surrounding whitespace.
        /// Null, empty or any other text leaves result false.
        /// </summary>
        private bool ConvertToBool(string value)
        {
            bool result = false;
            Boolean.TryParse(value, out result);
            return result;
        }

        #endregion

        #region Update Determination

        /// <summary>
        /// Orders the updates for this run. Leaf prerequisites (IsDependency without HasDependency)
        /// come first, each followed by the chain of parents reachable without a reboot, and then
        /// every component outside any chain. Parents are reached only through leaves that do not
        /// require a reboot, and only up to the first parent that does. Components with
        /// HasDependency that are not reached this way are not added here.
        /// </summary>
        public List<ComponentInfo> DetermineUpdatesToInstall(List<ComponentInfo> components)
        {
            List<ComponentInfo> determinedUpdates = new List<ComponentInfo>();


            //Consider Only Components with Dependency
            List<ComponentInfo> dependencyUpdates = components.Where(update => (update.HasDependency == true || update.IsDependency == true)).ToList();

            //Get Components Which Are Just Dependecys
            List<ComponentInfo> dependencies = dependencyUpdates.Where(update => update.IsDependency == true).Where(update => update.HasDependency == false).ToList();

            //Determine Upgrades and Populate List
            if (dependencies != null && dependencies.Count > 0)
            {
                foreach (ComponentInfo dependency in dependencies)
                {
                    // A leaf is added even when it requires a reboot; only its parents are held
                    // back in that case.
                    determinedUpdates.Add(dependency);

                    if (dependency.RequiresRebootToContinue == false)
                    {
                        // _updatesForCurrentRun is cleared for each leaf, so entries found for an
                        // earlier leaf or call are not added again.
                        this._updatesForCurrentRun.Clear();
                        this.GetDependencyUpdatesForCurrentRun(dependency, components);

                        if (this._updatesForCurrentRun != null && this._updatesForCurrentRun.Count > 0)
                        {
                            foreach (var update in this._updatesForCurrentRun)
                            {
                                // Parents are looked up in dependencyUpdates by ReleaseID, so the
                                // entry added is the one from the input list. A parent reached
                                // from two leaves is added once for each leaf.
                                var dependencyUpdate = dependencyUpdates.Where(listComponent => listComponent.ReleaseID == update.ReleaseID).FirstOrDefault();
                                if (dependencyUpdate != null)
                                {
                                    determinedUpdates.Add(dependencyUpdate);
                                }
                            }
                        }
                    }
                }
            }

            //Populate SingleRun Updates
            determinedUpdates.AddRange(components.Where(update => update.HasDependency == false).Where(component => component.IsDependency == false).ToList());

            return determinedUpdates;
        }

        /// <summary>
        /// Walks upward through ParentDependencyComponent, matching parents to components by
        /// ReleaseID, and records each parent that does not require a reboot before recursing into
        /// it. A parent that requires a reboot is neither added nor walked past, so the chain stops
        /// there.
        /// </summary>
        private void GetDependencyUpdatesForCurrentRun(ComponentInfo node, List<ComponentInfo> components)
        {
            if (node != null && node.Dependency != null && node.Dependency.ParentDependencyComponent != null && node.Dependency.ParentDependencyComponent.Count > 0)
            {
                // Example: leaf A has parent B (no reboot), whose parent C requires a reboot. B is
                // added, C is not, and C's parents are never visited.
                var parentUpdates = components.Where(component => node.Dependency.ParentDependencyComponent.Any(parentComponent => parentComponent.Component.ReleaseID == component.ReleaseID)).ToList();
                if (parentUpdates != null && parentUpdates.Count > 0)
                {
                    foreach (ComponentInfo parent in parentUpdates)
                    {
                        //Does not handle lternating reboot and single run updates
                        if (!parent.RequiresRebootToContinue)
                        {
                            _updatesForCurrentRun.Add(parent);
                            this.GetDependencyUpdatesForCurrentRun(parent, components);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
