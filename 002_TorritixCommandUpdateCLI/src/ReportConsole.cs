/*
 * Runs the report command as a chain of steps, each of which calls a method on Program.ApiCommand
 * with a completion callback and a failure callback. When the inventory path is the default
 * symbol, the chain is: component update, then system scan, then determining updates. Any other
 * path goes straight to determining updates. Completion handlers start the next step, and failure
 * handlers log, set FatalError and clear IsRunning. Run waits on that flag, so the command only
 * finishes once a handler ends the chain or an exception escapes it. The final step writes either
 * a standard update report or an ISV report that groups updates per inventoried device, with the
 * schema version read from an embedded XSD.
 */
namespace Torritix.CommandUpdate.CLI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Xml.Linq;
    using System.Reflection;
    using System.Threading;
    using Torritix.CommandUpdate.Core;
    using Torritix.CommandUpdate.Download;
    using Torritix.CommandUpdate.Logging;
    using Torritix.CommandUpdate.Query;
    using Torritix.CommandUpdate.Scan;
    using Torritix.CommandUpdate.Utilities;

    /// <summary>
    /// This class defines the report commands.
    /// </summary>
    public class ReportConsole : IConsoleProcess
    {
        #region Constants, Fields and Properties

        /// <summary>
        /// An error message displayed when check for updates failed.
        /// </summary>
        private const string MSG_APP_ERROR = "Error: Check for updates ended. ";

        /// <summary>
        /// An element string.
        /// </summary>
        private const string ELEMENT = "element";

        /// <summary>
        /// A complexType string.
        /// </summary>
        private const string COMPLEXTYPE = "complexType";

        /// <summary>
        /// An attribute string.
        /// </summary>
        private const string ATTRIBUTE = "attribute";

        /// <summary>
        /// A fixed string.
        /// </summary>
        private const string FIXED = "fixed";

        /// <summary>
        /// A namespace URL.
        /// </summary>
        private const string NAMESPACE = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// A default version number
        /// </summary>
        private const string DEFAULT_VERSION_NUMBER = "1.0";

        /// <summary>
        /// An error message for failing to create the report file.
        /// </summary>
        private const string ERROR_CREATING_REPORT = "Error creating report.";

        /// <summary>
        /// Gets a value indicating whether this console is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ReportConsole class.
        /// </summary>
        public ReportConsole()
        {
            // The flag stays false until Run starts the chain; every handler that ends the chain
            // sets it back to false.
            this.IsRunning = false;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Starts the console.
        /// </summary>
        public void Run()
        {
            // The flag is set before the chain starts. If a callback runs synchronously and clears
            // the flag inside CheckForUpdates, setting it afterwards would overwrite that and
            // leave the wait loop spinning forever.
            this.IsRunning = true;

            try
            {
                // This only starts the chain; the remaining steps happen in the callbacks and may
                // finish after this call returns.
                this.CheckForUpdates();

                // Polls every 1280 milliseconds until a completion or failure handler clears
                // IsRunning.
                while (this.IsRunning)
                {
                    Thread.Sleep(1280);
                }
            }
            catch (Exception exc)
            {
                // An exception thrown while starting the chain is tagged with an error code under
                // the key Error, logged and mapped to FatalError. Run then returns without
                // waiting, because the exception has already left the loop.
                exc.Data.Add("Error", "CLI-RC1");
                Program.Log.WriteToLog(exc);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }
                
        /// <summary>
        /// Checks for updates.
        /// </summary>
        private void CheckForUpdates()
        {
            Program.DisplayMessage("Check for updates started...");
            string path = UserSettings.Default.InventoryPath;
            // The comparison is case-insensitive because both sides go through ToUpper, so
            // "default" and "DEFAULT" match the same symbol.
            if (path.ToUpper() == InternalSettings.Default.DefaultPathSymbol.ToUpper())
            {
                // The return keeps Step2CompareFilter from also running here; on this path it is
                // reached through the scan completion handler instead.
                this.Step1LiveUpdate();
                return;
            }

            this.Step2CompareFilter();
        }

        /// <summary>
        /// Performs the live update step in check for update process.
        /// </summary>
        private void Step1LiveUpdate()
        {
            Program.DisplayMessage("Checking for application component updates...");
            try
            {
                // The outcome arrives through one of the two callbacks. A synchronous throw is
                // sent to the same failure handler, so both kinds of failure end the chain the
                // same way.
                Program.ApiCommand.UpdateInventoryCollector(this.Step1LiveUpdate_Complete, this.Step1LiveUpdate_Failed);
            }
            catch (Exception exc)
            {
                this.Step1LiveUpdate_Failed(exc);
            }
        }

        /// <summary>
        /// Performs the live update failed step in check for update process.
        /// </summary>
        /// <param name="ex">An exception.</param>
        private void Step1LiveUpdate_Failed(Exception ex)
        {
            // Each failure handler follows the same pattern: tag the exception with a
            // step-specific code, log it, show a message, set FatalError and clear IsRunning so
            // that Run returns.
            ex.Data.Add("Error", "CLI-RC2");
            Program.Log.WriteToLog(ex);

            Program.DisplayMessage(MSG_APP_ERROR);
            Program.ReturnCode = ReturnCodes.FatalError;
            this.IsRunning = false;
        }

        /// <summary>
        /// Performs the live update complete step in check for update process.
        /// </summary>
        /// <param name="result">An update result.</param>
        private void Step1LiveUpdate_Complete(InternalUpdateResults result)
        {
            // Create the output.
            var info = new Dictionary<string, string>();
            // The info dictionary is passed alongside the message and carries the component type
            // name plus, in two of the three cases, a version.
            info.Add("Name", result.InternalUpdateType.ToString());

            // There are three outcomes. An available and completed update reports the new version.
            // An available but unfinished update shows a failure message with no info and leaves
            // the return code unchanged. No available update reports the local version.
            if (result.IsUpdateAvailable && result.IsUpdateCompleted)
            {
                info.Add("Version", result.UpdateVersion);
                Program.DisplayMessage(String.Format("{0} application component(s) updated.", 1), info);
            }
            else if (result.IsUpdateAvailable && !result.IsUpdateCompleted)
            {
                Program.DisplayMessage(String.Format("{0} application component update(s) failed.", 1));
            }
            else
            {
                info.Add("Version", result.LocalVersion);
                Program.DisplayMessage("No application component updates found.", info);
            }

            // The scan runs after every outcome, so a failed component update does not stop the
            // check.
            this.Step1Scan();
        }

        /// <summary>
        /// Performs the scan step in check for update process.
        /// </summary>
        private void Step1Scan()
        {
            Program.DisplayMessage("Scanning system devices...");
            try
            {
                // Same pattern as the component update: callback results and synchronous throws
                // both end in one of the two scan handlers.
                Program.ApiCommand.ScanSystem(this.Step1Scan_Complete, this.Step1Scan_Failed);
            }
            catch (Exception exc)
            {
                this.Step1Scan_Failed(exc);
            }
        }

        /// <summary>
        /// Performs the scan failed step of the check for updates step.
        /// </summary>
        /// <param name="ex">An exception.</param>
        private void Step1Scan_Failed(Exception ex)
        {
            ex.Data.Add("Error", "CLI-RC3");
            Program.Log.WriteToLog(ex);

            Program.DisplayMessage(MSG_APP_ERROR);
            Program.ReturnCode = ReturnCodes.FatalError;
            this.IsRunning = false;
        }

        /// <summary>
        /// Performs the scan complete step of the check for updates step.
        /// </summary>
        /// <param name="result">A scan result.</param>
        private void Step1Scan_Complete(ScanResults result)
        {
            // The scan counts as successful only if it exited with code 0. For example, Exited
            // true with ExitCode 1, or Exited false, ends the check with FatalError. Nothing is
            // logged in that case because there is no exception.
            if (result.Exited && result.ExitCode == 0)
            {
                Program.DisplayMessage("Determining available updates...");
                this.Step2CompareFilter();
            }
            else
            {
                Program.DisplayMessage("Error: Check for updates ended.  (System Scan failed)");
                Program.ReturnCode = ReturnCodes.FatalError;
                this.IsRunning = false;
            }
        }

        /// <summary>
        /// Performs the compare and filter step of the check for updates step.
        /// </summary>
        private void Step2CompareFilter()
        {
            try
            {
                // The completion callback receives the available components, a model-supported
                // flag and the determination report text.
                Program.ApiCommand.DetermineUpdates(this.Step2CompareFilter_Complete, this.Step2CompareFilter_Failed);
            }
            catch (Exception exc)
            {
                this.Step2CompareFilter_Failed(exc);
            }
        }

        /// <summary>
        /// Performs the compare and filter failed step of the check for updates step.
        /// </summary>
        /// <param name="ex">An exception.</param>
        private void Step2CompareFilter_Failed(Exception ex)
        {
            ex.Data.Add("Error", "CLI-RC4");
            Program.Log.WriteToLog(ex);

            Program.DisplayMessage("Error: Check for updates ended.  (Determining updates failed)");
            Program.ReturnCode = ReturnCodes.FatalError;
            this.IsRunning = false;
        }

        /// <summary>
        /// Performs the compare and filter complete step of the check for updates step.
        /// </summary>
        /// <param name="available">Available updates.</param>
        /// <param name="modelSupported">A model supported flag.</param>
        /// <param name="report">An update report.</param>
        private void Step2CompareFilter_Complete(List<ComponentInfo> available, bool modelSupported, string report)
        {
            // An unsupported model ends the check without changing ReturnCode. The message depends
            // on the catalog flag exposed by Program.ApiCommand.
            if (!modelSupported)
            {
                if (Program.ApiCommand.CatalogIsTorritix)
                {
                    Program.DisplayMessage("This application does not currently support your system model");
                }
                else
                {
                    Program.DisplayMessage("The update source location does not support your system model");
                }

                this.IsRunning = false;
                return;
            }

            // The list starts empty, so a null available list yields zero updates and leads to the
            // no-report path.
            var updates = new List<ComponentInfo>();
            if (null != available)
            {
                // For non-ISV catalogs, only components whose SystemApplicability is Config are
                // kept, and hidden release IDs are then removed.
                if (InternalSettings.Default.CatalogType != ClientCatalogType.ISVCatalog)
                {
                    updates = available.Where(component => component.SystemApplicability == SystemApplicabilityType.Config).ToList<ComponentInfo>();

                    // The hidden list is split on commas and spaces with empty entries dropped;
                    // "A1, B2,,C3" gives A1, B2 and C3. Contains on the array then matches release
                    // IDs exactly, with case counting.
                    var hiddenList = UserSettings.Default.HiddenUpdatesList.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    updates.RemoveAll(update => hiddenList.Contains(update.ReleaseID));
                }
                else
                {
                    // ISV catalogs use the available list unfiltered; the same list object is
                    // reused, not copied.
                    updates = available;
                }
            }

            var output = new Dictionary<string, string>();
            // The determination report text is passed with Type set to Log, alongside the count
            // message.
            output.Add("Type", "Log");
            output.Add("Data", report);
            Program.DisplayMessage(String.Format("{0} update(s) were found.", updates.Count()), output);

            if (updates.Count > 0)
            {
                // Report creation runs inside this completion handler, and it clears IsRunning
                // itself on every exit.
                this.Step2CreateReport(updates);
            }
            else
            {
                Program.DisplayMessage("No report created. There were no updates.", false, true);
                this.IsRunning = false;
            }
        }

        /// <summary>
        /// Performs the create report step of the check for update process.
        /// </summary>
        /// <param name="updates">A list of updates.</param>
        private void Step2CreateReport(List<ComponentInfo> updates)
        {
            // Keeps the flag set while the report is built; each return below and the final line
            // clear it.
            IsRunning = true;

            // Verify updates are present for the report.
            if (updates == null || !updates.Any())
            {
                // This guard covers a null or empty list even though the caller only calls here
                // when the count is above zero.
                Program.DisplayMessage("No report created. There were no updates.", false, true);
                this.IsRunning = false;
                return;
            }

            try
            {
                // Typed as the shared base so that a single SaveToFile call at the end writes
                // either report type.
                XmlSerialized report = null;

                if (InternalSettings.Default.CatalogType != ClientCatalogType.ISVCatalog)
                {
                    // Both Version and schemaVersion come from the fixed schemaVersion attribute
                    // of the updates element in the embedded report schema, or "1.0" if it can't
                    // be read.
                    report = new ReportData();
                    ((ReportData)report).Version = GetVersionForReport();
                    ((ReportData)report).schemaVersion = GetVersionForReport();
                    // One UpdateData is added per component. ComponentID holds the distinct
                    // component IDs of the supported devices, or null when ExcludeIgnoredDevices
                    // is set, in which case the serializer writes no componentID elements.
                    updates.ForEach(update => ((ReportData)report).Updates.Add(new UpdateData
                    {
                        Category = update.Category,
                        Date = update.Date,
                        File = update.SoftwareComponent.FilePath,
                        Name = update.Name,
                        ReleaseID = update.ReleaseID,
                        Type = update.DisplayUpdateType,
                        Urgency = update.DisplayUrgency,
                        Version = update.DisplayVersion,
                        Bytes = update.DownloadSize.ToString(),
                        ComponentID = !Commands.ExcludeIgnoredDevices ?
                                      update.SoftwareComponent.SupportedDevices.Devices.Select(device => device.ComponentID).Distinct().ToList() : null
                    }));
                }
                else
                {
                    // If no update has any ISV data report, nothing is written, no folder is
                    // created and ReturnCode stays unchanged.
                    if (updates.All(update => !update.ISVDataReports.Any()))
                    {
                        Program.DisplayMessage(String.Format("No devices found for ISV report"));
                        this.IsRunning = false;
                        return;
                    }

                    // The ISV report's schemaVersion is read the same way, from the
                    // ISVCertifiedDrivers element of its own embedded schema.
                    report = new ISVCertifiedDrivers();
                    ((ISVCertifiedDrivers)report).schemaVersion = GetVersionForISVReport();

                    foreach (var update in updates)
                    {
                        // Updates without a certification list are skipped silently. Updates that
                        // have certifications but no data reports are logged as warnings and
                        // skipped.
                        if (update.ISVCertifications != null && update.ISVCertifications.ISVCertificationList != null && update.ISVCertifications.ISVCertificationList.Any())
                        {
                            if (!update.ISVDataReports.Any())
                            {
                                Program.Log.WriteToLog(String.Format("Compatible device not found for update {0}, and will not be included in the report.", update.ReleaseID), LogLevel.Warning);
                                continue;
                            }
                            
                            // An InventoriedDevice is built for each data report, using the
                            // inventory collector's name for both the device and its driver.
                            foreach (var data in update.ISVDataReports)
                            {
                                var icDevice = new InventoriedDevice();
                                icDevice.Name.Value = data.NameFromInventoryCollector;
                                icDevice.Driver = new Driver();
                                icDevice.Driver.Name.Value = data.NameFromInventoryCollector;
                                icDevice.Driver.Name.Language = null;
                                icDevice.Driver.version = data.VersionFromInventoryCollector;
                                icDevice.Driver.packageVersion = data.PackageVersionFromInventoryCollector;
                                UInt64 deviceId;
                                // The component ID must parse as an unsigned 64-bit number.
                                // "12345" passes, while "abc" or "-1" aborts the whole report: no
                                // file is saved, IsRunning is cleared and ReturnCode is left
                                // unchanged.
                                if (!UInt64.TryParse(data.ComponentIDForReport, out deviceId))
                                {
                                    Program.Log.WriteToLog(String.Format("Invalid componentID: {0} found for component: {1}", data.ComponentIDForReport, update.ReleaseID), LogLevel.Warning);
                                    Program.DisplayMessage("Invalid data found, cannot create report.");
                                    this.IsRunning = false;
                                    return;
                                }

                                icDevice.componentID = deviceId;
                                
                                var icUpdate = new Update();
                                icUpdate.Name.Value = update.Name;
                                icUpdate.Name.Language = null;
                                // The component's criticality value is converted to Int16 for the
                                // Criticality element's value attribute.
                                icUpdate.Criticality = new Criticality()
                                {
                                    value = Convert.ToInt16(update.SoftwareComponent.Criticality.Value)
                                };

                                icUpdate.releaseID = update.ReleaseID;
                                icUpdate.releaseDate = update.Date;
                                // An empty version becomes null, so the serializer omits the
                                // vendorVersion attribute instead of writing an empty one.
                                icUpdate.vendorVersion = update.Version == String.Empty ? null : update.Version;
                                // Devices are grouped by componentID. If two data reports both
                                // carry ID 42, the second one's Update is appended to the first
                                // device and its newly built device is discarded, so the first
                                // report seen decides the name and driver.
                                var existingDevice = ((ISVCertifiedDrivers)report).InventoriedDevice.FirstOrDefault(idd => idd.componentID == icDevice.componentID);

                                if (existingDevice == null)
                                {
                                    icDevice.Update.Add(icUpdate);
                                    icDevice.Name.Language = null;
                                    ((ISVCertifiedDrivers)report).InventoriedDevice.Add(icDevice);
                                }
                                else
                                {
                                    existingDevice.Name.Language = null;
                                    existingDevice.Update.Add(icUpdate);
                                }

                                // Certifications are added to icUpdate after it has already been
                                // placed in the report. They still appear in the output because
                                // the report holds the same object.
                                foreach (var cert in update.ISVCertifications.ISVCertificationList)
                                {
                                    // A certification without ISVInfo aborts the whole report
                                    // before SaveToFile, so partial ISV data is never written.
                                    if (cert.ISVInfo == null)
                                    {
                                        Program.Log.WriteToLog(String.Format("Invalid certification data found in the certifications list, for update {0}", update.ReleaseID), LogLevel.Warning);
                                        Program.DisplayMessage("Invalid data found, cannot create report.");
                                        this.IsRunning = false;
                                        return;
                                    }

                                    var icCert = new ISVCertification();
                                    icCert.Name.Value = (String)cert.ISVInfo.Name.Display;
                                    icCert.Name.Language = null;
                                    // Replaces the list from the field initializer with a new
                                    // empty one before the products are added.
                                    icCert.ISVProduct = new List<ISVProduct>();
                        
                                    foreach (var prod in cert.ISVInfo.ISVProductList)
                                    {
                                        var icProd = new ISVProduct();
                                        icProd.Name.Value = (String)prod.Display;
                                        icProd.Name.Language = null;
                                        // Convert failures on the product ID or AllVersions throw
                                        // and are handled by the general catch below, which tags
                                        // the error as CLI-RC5.
                                        icProd.productID = Convert.ToUInt64(prod.ProductID);
                                        icProd.allVersions = Convert.ToBoolean(prod.AllVersions);
                                        // An empty product version becomes null so that the
                                        // version attribute is omitted.
                                        icProd.version = prod.Version == String.Empty ? null : prod.Version;
                                        icCert.ISVProduct.Add(icProd);
                                    }

                                    icUpdate.ISVCertification.Add(icCert);
                                }
                            }
                        }
                    }
                }

                // Create the folder if it does not already exist.
                string folderPath = Path.GetDirectoryName(UserSettings.Default.ReportPath);
                // GetDirectoryName returns an empty string for a bare file name, which names the
                // current folder, so no folder is created for it.
                if (!String.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
                {
                    // CreateDirectory also creates any missing parent folders in the path.
                    Directory.CreateDirectory(folderPath);
                }

                // Notify when the file already exists, it will be recreated
                if (File.Exists(UserSettings.Default.ReportPath))
                {
                    // This only informs the user; the save below targets the same path.
                    Program.DisplayMessage(String.Format("The file already exists, recreating the report file."));
                }

                // The path is read from settings again here, so the folder check, the existence
                // notice and the save all use the same value.
                report.SaveToFile(UserSettings.Default.ReportPath);
                Program.DisplayMessage(String.Format("Report created at {0}", UserSettings.Default.ReportPath));
            }
            catch (System.IO.IOException ioe)
            {
                // IO errors are tagged under the key "IO Error" instead of "Error". This more
                // specific catch has to come before the general one.
                ioe.Data.Add("IO Error", "CLI-RC6");
                Program.Log.WriteToLog(ioe);
                Program.DisplayMessage(ReportConsole.ERROR_CREATING_REPORT);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
            catch (Exception exc)
            {
                exc.Data.Add("Error", "CLI-RC5");
                Program.Log.WriteToLog(exc);
                Program.DisplayMessage(ReportConsole.ERROR_CREATING_REPORT);
                Program.ReturnCode = ReturnCodes.FatalError;
            }

            // Reached after success and after either caught error; the early returns above clear
            // the flag themselves.
            this.IsRunning = false;
        }

        /// <summary>
        /// Gets the version for the ISV report
        /// </summary>
        /// <returns>Returns the version for the ISV report</returns>
        public static string GetVersionForISVReport()
        {
            // The ISV report's version is the fixed schemaVersion of the ISVCertifiedDrivers
            // element in its embedded schema resource.
            return GetSchemaVersion("Torritix.CommandUpdate.CLI.DCUISVReport.xsd", "ISVCertifiedDrivers");
        }

        /// <summary>
        /// Gets the report schema version from the embedded xsd
        /// </summary>
        /// <returns>Returns the report version</returns>
        public static string GetVersionForReport()
        {
            // The standard report's version is the fixed schemaVersion of the updates element in
            // its embedded schema resource.
            return GetSchemaVersion("Torritix.CommandUpdate.CLI.DCUReport.xsd", "updates");
        }

        /// <summary>
        /// Attempts to acquire the schema version from the generated xsd
        /// </summary>
        /// <param name="resourceName">The embedded resource name</param>
        /// <param name="elementToLocate">The element to search for as part of the schema</param>
        /// <returns>Returns the version, or 1.0 if unable to locate</returns>
        private static string GetSchemaVersion(string resourceName, string elementToLocate)
        {
            try
            {
                var executing = Assembly.GetExecutingAssembly();
                XNamespace xsd = XNamespace.Get(NAMESPACE);
                // GetManifestResourceStream returns null for an unknown resource name, which makes
                // XDocument.Load throw. The catch below then falls back to the default.
                using (Stream stream = executing.GetManifestResourceStream(resourceName))
                {
                    var xDoc = XDocument.Load(stream);
                    // Every schema element in the document is visited, and the value of its first
                    // attribute, whatever that attribute is, is compared with elementToLocate.
                    foreach (var element in xDoc.Descendants(xsd + ELEMENT))
                    {
                        if (element.FirstAttribute.Value == elementToLocate)
                        {
                            // If the element has no schemaVersion attribute,
                            // schemaVersionDeclaration is null and the next line throws; the catch
                            // then logs it and the default is used.
                            var schemaVersionDeclaration = element.Elements(xsd + COMPLEXTYPE).Elements(xsd + ATTRIBUTE).FirstOrDefault(x => x.Attribute("name").Value == "schemaVersion");
                            // For example, an updates element whose complexType declares a
                            // schemaVersion attribute with fixed "1.1" returns "1.1". Without a
                            // fixed attribute, the search continues through the remaining
                            // elements.
                            var fixedSchemaVersionAttribute = schemaVersionDeclaration.Attributes(FIXED).FirstOrDefault();
                            if (fixedSchemaVersionAttribute != null)
                            {
                                return fixedSchemaVersionAttribute.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged but not rethrown, so report creation still proceeds, using the
                // default version.
                ex.Data.Add("Error", "CLI-RC10");
                Program.Log.WriteToLog(ex);
            }

            // Returned when the resource cannot be read or no matching element declares a fixed
            // schemaVersion.
            return DEFAULT_VERSION_NUMBER;
        }
        #endregion
    }
}
