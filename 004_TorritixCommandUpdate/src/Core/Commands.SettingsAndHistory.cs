using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Torritix.CommandUpdate.Apply;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Preferences;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Scheduling;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Core
{
    public partial class Commands
    {
        /// <summary>
        /// Performs the preferences import taking care of data that should not be imported.
        /// </summary>
        /// <param name="importFilePath">Filepath to import XML file.</param>
        public void ImportUserSettings(string importFilePath)
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add( "ImportFile", importFilePath );
            entry.Data.Add( "Remove", InternalSettings.Default.ExportImportRemoveSettings );
            log.WriteToLog( entry );
            
            SettingsCollection settingsStore = new SettingsCollection();

            // ReadAllText and ImportFromXml are not guarded here. A missing file or invalid XML
            // throws to the caller before any setting is changed.
            string saveSettingsXml = File.ReadAllText( importFilePath );
            settingsStore.ImportFromXml( saveSettingsXml );

            //Remove unrestorable settings
            List<string> removeSettings = new List<string>(InternalSettings.Default.ExportImportRemoveSettings.Split( new char[] { ' ' } ));
            // The list is split on single spaces, so names must not contain spaces. Names not
            // present in the imported file are ignored.
            foreach( string name in removeSettings )
            {
                if( settingsStore.Contains( name ) )
                {
                    log.WriteToLog( string.Format( "Skip Import of {0} ", name ), LogLevel.Debug );                    
                    // The excluded settings are removed before the collection is published, so
                    // they never reach the saved store, and the current values of those settings
                    // are no longer held in the saved collection either.
                    settingsStore.Remove( name );
                }
            }

            foreach( string name in settingsStore.Keys )
            {
                log.WriteToLog( string.Format( "Import Name: {0} Value: {1}", name, settingsStore[name] ), LogLevel.Debug );
            }

            // The collection must be assigned before RefreshAllSettings so that the caches reload
            // from the imported values instead of the old ones.
            PreferencesSettingsProvider.SavedSettingsCollection = settingsStore;
            
            //Reload settings caches.
            RefreshAllSettings();
            log.WriteToLog( "Setting caches refreshed", LogLevel.Debug );
            
            // Refresh Display But Keep Going
            GetCurrentSchedule();

            entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Exit function" };
            entry.Data.Add( "SettingsCount", PreferencesSettingsProvider.SavedSettingsCollection.Count.ToString() );
            entry.Data.Add( "DocType", PreferencesSettingsProvider.SavedSettingsCollection.DocType );
            entry.Data.Add( "DocVersion", PreferencesSettingsProvider.SavedSettingsCollection.DocVersion );
            log.WriteToLog( entry );
        }

        /// <summary>
        /// Restores the default settings.
        /// </summary>
        public void RestoreDefaultSettings()
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog( entry );

            UserSettings.Default.Reset();
            
            // Re-Load all Settings sections
            RefreshAllSettings();
            log.WriteToLog( "Setting caches refreshed", LogLevel.Debug );

            // Refresh Display But Keep Going
            GetCurrentSchedule();
            log.WriteToLog( "Scheduled Task refreshed", LogLevel.Debug );
                        
            entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Exit function" };
            log.WriteToLog( entry );
        }

        /// <summary>
        /// Queries if specified setting name was enforced via policy.
        /// </summary>
        /// <param name="name">Name of the setting.</param>
        /// <returns></returns>
        public bool IsEnforcedViaPolicy(string name)
        {
            bool isEnforced = false;
            
            // The internal policy is consulted only when a user policy exists. If UserSettings
            // returns null, the result is false even if InternalSettings holds a policy.
            SettingsCollection policySource = UserSettings.Default.GetPolicy();
            if( policySource != null )
            {
                isEnforced = policySource.Contains( name );
                if( isEnforced == false )
                {
                    policySource = InternalSettings.Default.GetPolicy();
                    if( policySource != null )
                    {
                        isEnforced = policySource.Contains( name );
                    }
                }
            }            

            LogEntry entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Query policy for value" };
            entry.Data.Add( "name", name );
            entry.Data.Add( "result", isEnforced.ToString() );
            new Logger().WriteToLog( entry );

            return isEnforced;
        }

        /// <summary>
        /// Loads the settings once and then deletes a policy file.
        /// </summary>
        /// <param name="policyFilePath">Policy file path.</param>
        public void ImportPolicyFile(string policyFilePath, bool deleteFile = false)
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add( "policyFilePath", policyFilePath );
            entry.Data.Add( "Remove", InternalSettings.Default.ExportImportRemoveSettings );
            entry.Data.Add( "DeleteFile", deleteFile.ToString() );
            log.WriteToLog( entry );

            SettingsCollection policySettings = new SettingsCollection();

            // The read is outside the try block, so a missing or locked policy file throws to the
            // caller. Only parse and filter errors are caught below.
            string policyFileData = File.ReadAllText( policyFilePath );
            entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Policy file data read" };
            // The full policy XML is written to the debug log.
            entry.Data.Add( "policyXml", policyFileData );
            log.WriteToLog( entry );
            
            try
            {
                policySettings.ImportFromXml( policyFileData );

                //Remove unrestorable settings
                List<string> removeSettings = new List<string>(InternalSettings.Default.ExportImportRemoveSettings.Split( new char[] { ' ' } ));
                foreach( string name in removeSettings )
                {
                    if( policySettings.Contains( name ) )
                    {
                        log.WriteToLog( string.Format( "Skip Policy Import of {0} ", name ), LogLevel.Debug );
                        policySettings.Remove( name );
                    }
                }

                entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Policy object created" };
                entry.Data.Add( "items", policySettings.Count.ToString() );
                log.WriteToLog( entry );
            }
            catch( Exception ex )
            {
                entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Policy file Invalid or Empty" };
                entry.Data.Add( "Error", ex.Message );
                log.WriteToLog( entry );
                policySettings = null;
                return;
            }

            // Create New Policy Document
            UserSettings.Default.SetPolicy( policySettings );
            InternalSettings.Default.SetPolicy( policySettings );
            log.WriteToLog( "New policy set/imported", LogLevel.Debug );

            // Remove Policy Document from System
            if( deleteFile == true )
            {
                // Delete fails on a read-only file. Resetting the attributes to Normal first lets
                // a read-only or hidden policy file be removed.
                File.SetAttributes( policyFilePath, FileAttributes.Normal ); // remove readonly/hidden
                File.Delete( policyFilePath );                
            }
            
            RefreshAllSettings();
            log.WriteToLog( "Setting caches refreshed", LogLevel.Debug );
                        
            // Refresh Display But Keep Going
            GetCurrentSchedule();

            log.WriteToLog( "Exit function", LogLevel.Debug );
        }
        
        /// <summary>
        /// Performs query to determine if catalog is loaded
        /// </summary>
        /// <returns>true if catalog has been loaded; otherwise, false</returns>
        public bool IsCatalogLoaded { get { if(_catalog != null && _catalog.Manifest != null) {var components = _catalog.GetComponents(); if(components == null || components.Count == 0) { return false; } return true; } else { return false; }  } }

        /// <summary>
        /// Performs query if the catalog is released by Torritix.
        /// </summary>
        /// <returns>true is the catalog is released by Torritix; otherwise, false</returns>
        public bool CatalogIsTorritix {get { return _isTorritixCatalog; } }

        /// <summary>
        /// Instructs the engine to load the catalog. Status can be queried directly via IsCatalogLoaded.
        /// </summary>
        public void CatalogLoad()
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog( entry );

            // The loader's result is used without a null check. CatalogIsTorritix reflects the
            // last load.
            _catalog = DupCatalog.LoadFirstAvailableUpdateCatalog();
            _isTorritixCatalog = _catalog.IsLocationTorritix;
            
            log.WriteToLog( "Exit function", LogLevel.Debug );
        }
        
        /// <summary>
        /// Instructs the engine to refresh the currently loaded catalog.
        /// </summary>
        public void CatalogRefresh()
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog( entry );

            // Clearing the cached catalog and setting _isScanSystemRequired makes the next
            // operation reload and rescan instead of reusing stale results.
            _catalog = null;
            _isTorritixCatalog = false;
            DupCatalog.ClearCache();
            _isScanSystemRequired = true;
            
            log.WriteToLog( "Exit function", LogLevel.Debug );
        }
        
        /// <summary>
        /// Performs query to determine if DriverCabLibrary catalog is loaded
        /// </summary>
        /// <returns>true if catalog has been loaded; otherwise, false</returns>
        public bool IsDriverLibraryCatalogLoaded { get { if(_driverCabsCatalog != null && _driverCabsCatalog.Manifest != null) {var driverPackages = _driverCabsCatalog.GetDriverPackages(); if(driverPackages == null || driverPackages.Count == 0) { return false; } return true; } else { return false; }  } }
             
         /// <summary>
        /// Instructs the engine to load the DriverCabLibrary catalog. Status can be queried directly via IsDriverLibraryCatalogLoaded.
        /// </summary>
        public void DriverLibraryCatalogLoad()
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog( entry );

            _driverCabsCatalog = DriverLibraryCatalog.LoadDriverCabCatalog();
            // This writes the same flag as CatalogLoad, so CatalogIsTorritix reports whichever
            // catalog was loaded most recently.
            _isTorritixCatalog = _driverCabsCatalog.IsLocationTorritix;
           
            log.WriteToLog( "Exit function", LogLevel.Debug );
        }

        /// <summary>
        /// Performs query to determine if local system is a notebook.
        /// </summary>
        /// <returns>true is the local system is a notebook; otherwise, false</returns>
        public bool IsNotebook() { return _system.IsNotebook(); }

        /// <summary>
        /// Performs query to determine if local system is a server.
        /// </summary>
        /// <returns>true is the local system is a server; otherwise, false</returns>
        public bool IsServer() { return _system.IsServer(); }

        /// <summary>
        /// Performs query to determine if local system is a Torritix system.
        /// </summary>
        /// <returns>true is the local system is a Torritix system; otherwise, false</returns>
        public bool IsTorritixSystem() { return _system.IsTorritixSystem(); }

        /// <summary>
        /// Instructs engine to restart system and returns true if successful; otherwise false.
        /// Supports only Vista+. XP will return false always.
        /// </summary>
        public bool RebootSystem() 
        {
            // The sandbox directory is cleaned before the restart is requested, because nothing in
            // this method runs after a successful reboot.
            CleanupSandboxDirectory();
            return _system.Reboot(); 
        }

        /// <summary>
        /// Provides the timestamp of when the system rebooted last.
        /// </summary>
        /// <returns>DateTime the last reboot occurred</returns>
        public DateTime LastSystemRebootTime() { return _system.LastRebootTime(); }

        /// <summary>
        /// Performs query to determine the model name of the local system.
        /// </summary>
        /// <returns>WmiSystem Product Name if able; otherwise Unknown.</returns>
        public string GetSystemModelName()
        { 
            string systemModel = string.Empty;
            // DisplaySystemName takes priority over everything. Demo mode applies only when it is
            // empty, and the real model is queried only when both settings are empty.
            if( string.IsNullOrEmpty( InternalSettings.Default.DisplaySystemName ) )
            {
                if( string.IsNullOrEmpty( InternalSettings.Default.DemoMode ) )
                {
                    systemModel = _system.GetModelName();
                }
                else
                {
                    string systemId = GetSystemIdFromInventory();
                    if( string.IsNullOrEmpty( systemId ) )
                    {
                        systemModel = "Demo System";                
                    }
                    else
                    {                
                        // For example, an inventory system id of "ABC" gives "Demo System (ABC)".
                        // An empty or null id gives plain "Demo System".
                        systemModel = string.Format( "Demo System ({0})", systemId );
                    }
                }
            }
            else
            {
                systemModel = InternalSettings.Default.DisplaySystemName;
            }
            return systemModel;
        }

        /// <summary>
        /// Attempts to identify the type of system in terms of it's possible actual chassis type even though when using Torritix Command | Update
        /// the application can only run on desktop or notebook (laptop/tablet).
        /// </summary>
        /// <returns>this can only return Desktop or Laptop (notebook) or Tablet.</returns>
        public SystemType GetSystemType()
        {
            SystemType systemChassis = SystemType.Laptop;

            // A configured DisplaySystemType other than Unknown is returned as is, without
            // querying the hardware.
            if( InternalSettings.Default.DisplaySystemType != SystemType.Unknown )
            {
                systemChassis = InternalSettings.Default.DisplaySystemType;
            }
            else
            {
                string model = _system.GetModelName();
                // The model-name check runs before the chassis query, so a model matching
                // REGEX_TABLET is reported as Tablet whatever its chassis type.
                if( System.Text.RegularExpressions.Regex.IsMatch( model, REGEX_TABLET, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant ) )
                {
                    systemChassis = SystemType.Tablet;
                    return systemChassis;
                }

                SystemChassisType chassisType = _system.GetChassisType();
                switch( chassisType )
                {
                    case SystemChassisType.Portable:
                    case SystemChassisType.Laptop:
                        systemChassis = SystemType.Laptop;
                        break;
                    case SystemChassisType.MiniTower:
                    case SystemChassisType.Tower:
                    case SystemChassisType.SpaceSaving:
                        systemChassis = SystemType.Tower;
                        break;
                    case SystemChassisType.AllInOne:
                        systemChassis = SystemType.AllInOne;
                        break;
                    case SystemChassisType.Desktop:
                    case SystemChassisType.LowProfileDesktop:
                        systemChassis = SystemType.Desktop;
                        break;
                    // Chassis types not listed here, including unknown ones, are reported as
                    // Laptop.
                    default:
                        // This is a best effort guess for the device...
                        systemChassis = SystemType.Laptop;
                        break;
                }
            }

            return systemChassis;
        }

        /// <summary>
        /// Identifies the service tag associated with system in wmi.
        /// </summary>
        /// <returns>Baseboard SerialNumber</returns>
        public string GetSystemServiceTag() { return _system.GetServiceTag(); }

        /// <summary>
        /// Performs query to determine if local system is attached to AC power.
        /// </summary>
        /// <returns>true if the local system is attached to AC power; otherwise, false</returns>
        public bool IsSystemPowerAdapterConnected() { return _system.IsPowerAdapterConnected(); }

        /// <summary>
        /// Queries if the Trusted Platform Module is being utilized with Bit Locker Enabled and returns TRUE/FALSE based on the result.
        /// </summary>
        /// <returns>true if the local system is BitLocker/TPM; otherwise, false</returns>
        public bool IsBitLockerEnabledWithTPM() { return _system.IsBitLockerEnabled() && _system.IsTrustedPlatformModuleUtilized(); }

        /// <summary>
        /// Queries the system and returns the name of the operating system installed (ie: Microsoft Windows 7 x64 Edition).
        /// </summary>
        /// <returns>WmiOperatingSystem Caption or early matching registry product name</returns>
        public string GetOperatingSystemTitle() { return _system.GetOperatingSystemTitle(); }

        /// <summary>
        /// Queries the system and returns more information about the operating system installed than what the Title contains (ie: Microsoft Windows 7 x64 Edition Service Pack 1).
        /// </summary>
        /// <returns>Similar to Get-Title, but better</returns>
        public string GetOperatingSystemFullDisplayString() { return _system.GetOperatingSystemFullDisplayString(); }

        /// <summary>
        /// Queries the system (via WMI) and retrieves the A0 and A4 BIOS versions and returns in a "(A<A0_VERSION>,A<A4_VERSION>)"
        /// </summary>
        /// <returns>$(A<A0_VERSION>,A<A4_VERSION>), if A0 and A4 are the same, it's (A<AX_VERSION>)</returns>
        public string GetBiosVersion() { return _system.GetBiosVersion(); }

        /// <summary>
        /// Identifies the current schedule.
        /// </summary>
        /// <returns>The schedule instance used to update the system.</returns>
        public IScheduleInfo GetCurrentSchedule()
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog( entry );

            // Null is returned when reading the schedule fails. Callers that only refresh the
            // display ignore the result, so a scheduler error never stops an import or a reset.
            IScheduleInfo schedule = null;
            try
            {
                schedule = new Scheduler().GetSchedule();
            }
            catch( Exception ex )
            {
                log.WriteToLog( ex );
            }

            entry = new LogEntry(){ Level = LogLevel.Debug, Message = "Exit function" };
            log.WriteToLog( entry );

            return schedule;
        }

        /// <summary>
        /// Applies a new schedule.
        /// </summary>
        /// <param name="newSchedule">New schedule information.</param>
        public void SetSchedule(IScheduleInfo newSchedule)
        {
            try
            {
                // Scheduler failures are logged and swallowed, so the caller cannot tell from this
                // method whether the schedule was applied.
                new Scheduler().SetSchedule( newSchedule );
            }
            catch( Exception ex )
            {
                new Logger().WriteToLog( ex );
            }
        }

        /// <summary>
        /// Clears the schedule.
        /// </summary>
        public void ClearSchedule()
        {
            try
            {
                // As in SetSchedule, a failure is only logged.
                new Scheduler().ClearSchedule();
            }
            catch( Exception ex )
            {
                new Logger().WriteToLog( ex );
            }
        }

        /// <summary>
        /// Queries the history saved to the log and returns to the specified search record.
        /// Blocks until method has completed.
        /// If the searchFilter is not found or is not supplied, then the entire log will be returned to the user.
        /// </summary>
        /// <param name="searchFilter">Predicate to identify the log entries of interest. Use XElement.Attribute().Value instead element.</param>
        /// <returns>List of log entries.</returns>
        public List<LogEntry> GetHistory(Func<XElement, bool> searchFilter)
        {
            Logger log = new Logger();

            if( searchFilter == null )
            {
                // A null filter falls back to the default, so callers get only Normal entries from
                // the configured number of recent days, not the whole log.
                searchFilter = DefaultHistoryFilter;
            }

            List<LogEntry> recordList = new List<LogEntry>();

            LogManager mgr = new LogManager();
            string fileContents = string.Empty;
            try
            {
                fileContents = mgr.ReadLog();
            }
            catch( FileNotFoundException fnfe )
            {
                //If the log is missing, it's not a problem. Just return the empty list.
                log.WriteToLog( string.Format( CultureInfo.InvariantCulture, "{0} Expecting: {1}", fnfe.Message, fnfe.FileName ), LogLevel.Debug );
                return recordList;
            }
                        
            // Get Document
            XDocument logDocument;            
            try
            {
                logDocument = XDocument.Parse( fileContents );
            }
            catch
            {
                // The document from the first parse is not kept. Whichever text is in fileContents
                // after this block, the original or the recovered one, is parsed again below.
                try
                {
                    // Attempt to Recover
                    mgr.RecoverLog();
                    fileContents = mgr.ReadLog();
                }
                catch( Exception ex )
                {
                    // No Secondary File, Clear Primary, User Not Allowed to Debug
                    if( InternalSettings.Default.DebugMode != DebugModes.On )
                    {
                        mgr.ClearLog();
                    }
                    log.WriteToLog( "Recovery Failed", LogLevel.Debug );                    
                    log.WriteToLog( ex );
                    return recordList;
                }                                
            }
                        
            // Use Document
            try
            {
                // Any exception in this block goes to the catch below, which returns only the
                // entries built before the failure. A recovered log that still does not parse
                // therefore yields an empty list.
                logDocument = XDocument.Parse( fileContents );
                
                // Iterate Elements
                IEnumerable<XElement> elements = logDocument.Element( "LogEntries" ).Elements( "LogEntry" ).Where( element => searchFilter( element ) );
                foreach( XElement logElement in elements )
                {
                    // Level
                    string levelString = (string)logElement.Element( "level" );
                    if( levelString == null )
                    {
                        levelString = string.Empty;
                    }
                    LogLevel level;
                    // Levels are compared as exact, case-sensitive enum names. A missing or
                    // unknown level becomes Debug, so such entries never appear as Normal.
                    if( levelString == LogLevel.Normal.ToString() )
                    {
                        level = LogLevel.Normal;
                    }
                    else if( levelString == LogLevel.Debug.ToString() )
                    {
                        level = LogLevel.Debug;
                    }
                    else
                    {
                        //Log outside the regular log levels don't get shown.
                        level = LogLevel.Debug;
                    }

                    //Timestamp
                    DateTime timestamp;
                    // A missing or unparseable timestamp leaves DateTime.MinValue in the entry;
                    // the return value is ignored on purpose.
                    DateTime.TryParse( (string)logElement.Element( "timestamp" ), out timestamp );

                    // Data
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    if( logElement.Element( "data" ) != null && logElement.Element( "data" ).HasElements )
                    {
                        foreach( XElement dataElement in logElement.Element( "data" ).Elements() )
                        {
                            // Two child elements with the same name make Dictionary.Add throw. The
                            // catch then ends the whole read and returns the entries parsed before
                            // this one.
                            data.Add( dataElement.Name.ToString(), dataElement.Value );
                        }
                    }

                    // New Log Entry
                    LogEntry entry = new LogEntry()
                    {
                        Level = level,
                        Timestamp = timestamp,
                        Source = (string)logElement.Element( "source" ),
                        Message = (string)logElement.Element( "message" ),
                        Data = data
                    };
                    recordList.Add( entry );
                }
            }
            catch( Exception ex )
            {
                LogEntry entry = new LogEntry()
                {
                    Level = LogLevel.Debug,
                    Message = "Unable to Load Log Entries"
                };
                entry.Data.Add( "ExceptionMessage", ex.Message );
                entry.Data.Add( "ExceptionSource", ex.Source );
                entry.Data.Add( "ExceptionStackTrace", ex.StackTrace );
                log.WriteToLog( entry );

                // Show Users What Records Were Last Parsed Even if Most Are Dropped at End
                if( recordList != null )
                {
                    return recordList;
                }
            }
             
            return recordList;
        }

        /// <summary>
        /// Default search filter use to only return results from the configured number of last days and only normal level entries.
        /// </summary>
        /// <param name="logEntry">Log to evaluate.</param>
        /// <returns>True if match; otherwise false.</returns>
        private bool DefaultHistoryFilter(XElement logEntry)
        {
            bool match = false;
            // A missing level element casts to null and is excluded, the same as a Debug entry.
            if( (string)logEntry.Element( "level" ) != LogLevel.Normal.ToString() )
            {
                return match;
            }

            DateTime logEntryTimestamp;
            if( !DateTime.TryParse( (string)logEntry.Element( "timestamp" ), out logEntryTimestamp ) )
            {
                return match;
            }

            // The cutoff is exactly LogViewLastDays times 24 hours before now, in local time, and
            // only entries strictly later than it match. For example, with 7 days at noon on the
            // 10th, an entry from noon on the 3rd is excluded and one a second later is included.
            // A negative setting puts the cutoff in the future, so nothing matches.
            DateTime cutoff = DateTime.Now - new TimeSpan( UserSettings.Default.LogViewLastDays, 0, 0, 0 );
            if( logEntryTimestamp > cutoff )
            {
                match = true;
            }
            
            return match;
        }

#region Logging
        
        /// <summary>
        /// Attempts to move the legacy log file to the new location.
        /// </summary>
        public void FixupExistingLog()
        {
            //This is a sanity check of the log location. If the log does not exist in the default location, we should check if
            //it exists in the legacy location and move it to the default location.
            try
            {
                // The files are moved: each is copied over any file of the same name in the new
                // directory, then deleted, so a later start finds nothing to move again.
                if( Directory.Exists( InternalSettings.Default.AppDataDirectory ) )
                {
                    List<string> files = new List<string>( Directory.GetFiles( InternalSettings.Default.AppDataDirectory, "*", SearchOption.TopDirectoryOnly ) );
                    files.ForEach( delegate( string file )
                                  {
                                      File.Copy( file, Path.Combine( InternalSettings.Default.AppProgramDataDirectory, Path.GetFileName( file ) ), true );
                                      File.Delete( file );
                                  } );
                }
            }
            catch( Exception ex )
            {
                ex.Data.Add( "LegacyPath", InternalSettings.Default.AppDataDirectory );
                ex.Data.Add( "NewPath", InternalSettings.Default.AppProgramDataDirectory );
                new Logger().WriteToLog( ex );                
            }

            // This is a separate try block, so a failed copy of the legacy files does not prevent
            // the temp directory and the version stamp from being created.
            try
            {
                CreateTempDirectory();

                //As part of the fixup process, we will write out the application version number to the log
                LogManager.UpdateIfExistsCurrentLogWithAppVersion();
            }
            catch( Exception ex )
            {
                ex.Data.Add( "TempDir", InternalSettings.Default.DefaultTempDataDirectory );
                new Logger().WriteToLog( ex );
            }
        }

        /// <summary>
        /// Clears all existing log entries.
        /// </summary>
        public void ClearLogs()
        {
            LogManager manager = new LogManager();
            manager.ClearLog();
        }

        /// <summary>
        /// Exports the log details to a flat file (log.txt).
        /// </summary>
        /// <param name="destination">Log destination (default is AppData location).</param>
        public void ExportLog(string destination)
        {
            LogManager manager = new LogManager();
            manager.ExportLog( destination );
        }
#endregion
#region Log Helpers

        /// <summary>
        /// Generates a dictionary containing the information associated with a hide operation.
        /// </summary>
        /// <param name="component">The component being hidden.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForHide( ComponentInfo component )
        {
            Dictionary<string, string> data = new Dictionary<string, string>
            {
                { "Type", "Hidden" },
                { "ReleaseID", component.ReleaseID },
                { "Name", component.Name },
                { "Description", component.Description },
                { "Version", component.DisplayVersion },
                { "Criticality", component.DisplayUrgency },
                { "Date", component.Date },
                { "UpdateType", component.DisplayUpdateType },
                { "Category", component.Category }
            };
            return data;
        }

        /// <summary>
        /// Generates a dictionary containing the information associated with a download success.
        /// </summary>
        /// <param name="component">The component being downloaded.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForDownloadSuccess( ComponentInfo component )
        {
            return GetLogDataForDownload( component, false, null );
        }

        /// <summary>
        /// Generates a dictionary containing the information associated with a download failure.
        /// </summary>
        /// <param name="component">The component being downloaded.</param>
        /// <param name="error">Status of download failure.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForDownloadFail( ComponentInfo component, DownloadStatus error )
        {
            return GetLogDataForDownload( component, true, error );
        }

        /// <summary>
        /// Creates the dictionary for a download operation.
        /// </summary>
        /// <param name="component">The component being downloaded.</param>
        /// <param name="failed">Flag to identify if the download succeed (false) or failed (true).</param>
        /// <param name="error">If failed is true, the error is included in the data.</param>
        /// <returns>A dictionary of string data.</returns>
        private Dictionary<string, string> GetLogDataForDownload( ComponentInfo component, bool failed, DownloadStatus error )
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Type", "Download");
            data.Add("ReleaseID", component.ReleaseID );
            data.Add("Name", component.Name );
            data.Add("Version", component.DisplayVersion );
            data.Add("Criticality", component.DisplayUrgency );
            data.Add("Date", component.Date );
            data.Add("UpdateType", component.DisplayUpdateType );
            data.Add("Category", component.Category );
            string componentSize;
            // Size is recorded only on success, and Error and ErrorCode only on failure with a
            // non-null status.
            if( failed )
            {
                data.Add( "Status", "Failed" );
                
                if( error != null )
                {
                    data.Add( "Error", error.Message );
                    data.Add( "ErrorCode", error.Code.ToString() );
                }
            }
            else
            {
                componentSize = component.FileSize;

                // FileSize is expected to be non-null; an empty size is left out of the data
                // rather than recorded as blank.
                if( componentSize.Length > 0 ) //fileSize defaults to string.Empty so if no size is specified, do not record.
                {
                    data.Add( "Size", componentSize );
                }

                data.Add( "Status", "Success" );
            }
            return data;
        }

        /// <summary>
        /// Generates a dictionary containing the information associated with a download success of a driver library package.
        /// </summary>
        /// <param name="package">The driver library package being downloaded.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForDownloadSuccess( DriverPackage package )
        {
            // A call with only a package binds to this overload and not to the one with the
            // optional path, because C# prefers the candidate that needs no default arguments.
            return GetLogDataForDownload( package, string.Empty, false, null );
        }

        /// <summary>
        /// Generates a dictionary containing the information associated with a download success of a driver library package.
        /// </summary>
        /// <param name="package">The driver library package being downloaded.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string,string> GetLogDataForDownloadSuccess(DriverPackage package, string path = "")
        { 
            return GetLogDataForDownload( package, path, false, null );
        }
        
        /// <summary>
        /// Generates a dictionary containing the information associated with a download failure.
        /// </summary>
        /// <param name="package">The driver library package being downloaded.</param>
        /// <param name="error">Status of download failure.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForDownloadFail( DriverPackage package, DownloadStatus error )
        {
            return GetLogDataForDownload( package, string.Empty, true, error );
        }

        /// <summary>
        /// With two arguments this overload loses to the one above, which has no optional path. The
        /// path is used only when it is passed explicitly.
        /// </summary>
        public Dictionary<string,string> GetLogDataForDownloadFail(DriverPackage package, DownloadStatus error, string path = "")
        {
            return GetLogDataForDownload( package, path, true, error );
        }
        
        /// <summary>
        /// Creates the dictionary for a download operation.
        /// </summary>
        /// <param name="package">The driver library package being downloaded.</param>
        /// <param name="failed">Flag to identify if the download succeed (false) or failed (true).</param>
        /// <param name="error">If failed is true, the error is included in the data.</param>
        /// <returns>A dictionary of string data.</returns>
        private Dictionary<string, string> GetLogDataForDownload(DriverPackage package, string path, bool failed, DownloadStatus error)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add( "Type", "Download" );
            // A package supplies the identity fields and the path is then ignored. Without a
            // package, Name comes from the file name of the path; with neither, only Type and
            // Status are recorded.
            if( package != null )
            {
                data.Add( "ReleaseID", package.ReleaseID );
                data.Add( "Name", (string)package.DriverCabFileName.Display );
                data.Add( "Version", package.TorritixVersion );
                data.Add( "Date", package.ReleaseDate );
            }
            else if(string.IsNullOrEmpty(path) == false)
            {
                data.Add( "Name", Path.GetFileName(path));
            }
            
            if( failed )
            {
                data.Add( "Status", "Failed" );
                if( error != null )
                {
                    data.Add( "Error", error.Message );
                    data.Add( "ErrorCode", error.Code.ToString() );
                }
            }
            else
            {
                if( package != null )
                {
                    data.Add( "Size", package.Size.ToString() );
                }
                data.Add( "Status", "Success" );
            }
            return data;
        }
        /// <summary>
        /// Generates a dictionary containing the information associated with a DUP install.
        /// </summary>
        /// <param name="component">The component being installed.</param>
        /// <param name="update">The installation itself.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForDupInstall(ComponentInfo component, TorritixUpdatePackage update)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Type", "Install");
            data.Add( "Process", "DUP" );
            data.Add( "ReleaseID", update.ReleaseID );
            data.Add( "Name", update.Name );
            data.Add( "Version", update.Version );
            data.Add( "Criticality", component.DisplayUrgency );
            data.Add( "Date", component.Date );
            data.Add( "UpdateType", component.DisplayUpdateType );
            data.Add( "Category", component.Category );

            // Framework is recorded only for application-type packages whose update type is not
            // BIOS, compared case-insensitively by upper-casing.
            if( update.Type == ExecutableType.Application && update.UpdateType.ToUpper() != "BIOS" )
            {
                data.Add( "Framework", update.DupFrameworkVersion );
            }
            
            // Reboot is "Yes" only for RequiresReboot. RebootingSystem counts as success below but
            // is recorded as "No".
            string rebootRequired = update.State == DriverUpdateState.RequiresReboot ? "Yes":"No";
            data.Add( "Reboot", rebootRequired );

            if( update.State == DriverUpdateState.Success || 
                update.State == DriverUpdateState.RequiresReboot || 
                update.State == DriverUpdateState.RebootingSystem )
            {
                data.Add( "ExitCode", update.Results.ExitCode.ToString() );
                data.Add( "Status", "Success" );
            }
            else if( update.State == DriverUpdateState.ExitedWithErrors )
            {
                data.Add( "ExitCode", update.Results.ExitCode.ToString() );
                data.Add( "Status", "Failed" );
            }
            else
            {
                if( !string.IsNullOrEmpty( update.Message ) )
                {
                    data.Add( "Error", update.Message );
                }
                // Without an exit code, the numeric value of the state enum is recorded as
                // ErrorCode.
                data.Add( "ErrorCode", ( (int)update.State).ToString() );
                data.Add( "Status", "Failed" );
            }
            
            return data;
        }

        /// <summary>
        /// Log the output from underlying helper engine if the DUP Operation resulted in this data.
        /// </summary>
        /// <param name="update">The update to retrieve the output from.</param>
        /// <returns>NULL value if there is no data to write; otherwise, the information dictionary that can then be logged.</returns>
        public Dictionary<string, string> GetLogDataForInstallerLog(DriverUpdate update)
        {
            // Null is returned when there are no results or no output, so callers must check
            // before logging.
            Dictionary<string, string> data = null;
            if( update.Results != null && !string.IsNullOrEmpty( update.Results.LogOutput ) )
            {
                data = new Dictionary<string, string>();
                data.Add( "Type", "Log" );
                // Splitting on NewLine and on lone "\r" and dropping empty pieces removes blank
                // lines. For example, "a\r\n\r\nb" is rejoined as "a\r\nb".
                string[] entries = update.Results.LogOutput.Split( new string[] { Environment.NewLine, "\r" }, StringSplitOptions.RemoveEmptyEntries );
                data.Add( "Data", string.Join( Environment.NewLine, entries ) );
            }
            return data;
        }

        /// <summary>
        /// Generates a dictionary containing the information associated with a dpinst install.
        /// </summary>
        /// <param name="update">The installation itself.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForDpinstInstall(InfDriver update)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add( "Type", "Install" );
            data.Add( "Process", "Dpinst" );
            data.Add( "ReleaseID", update.ReleaseID );
            data.Add( "Name", update.Name );
            // No Date or Criticality is recorded for dpinst installs, so history rows for them
            // lack those fields.
            data.Add( "Version", update.Version ); //Date not included since it is not available for this update type
            data.Add( "UpdateType", update.ReleaseType );
            data.Add( "Category", update.DriverCategory );

            string rebootRequired = update.State == DriverUpdateState.RequiresReboot ? "Yes" : "No";
            data.Add( "Reboot", rebootRequired );

            if( update.State == DriverUpdateState.Success ||
                update.State == DriverUpdateState.RequiresReboot ||
                update.State == DriverUpdateState.RebootingSystem )
            {
                // Results is read for the success and ExitedWithErrors states and must be set for
                // them.
                data.Add( "ExitCode", update.Results.ExitCode.ToString() );
                data.Add( "Status", "Success" );
            }
            else if( update.State == DriverUpdateState.ExitedWithErrors )
            {
                data.Add( "ExitCode", update.Results.ExitCode.ToString() );
                data.Add( "Status", "Failed" );
            }
            else
            {
                if( !string.IsNullOrEmpty( update.Message ) )
                {
                    data.Add( "Error", update.Message );
                }
                data.Add( "ErrorCode", ((int)update.State).ToString() );
                data.Add( "Status", "Failed" );
            }

            return data;
        }

        /// <summary>
        /// Generates a dictionary containing the information associated with the updates selected for installation.
        /// </summary>
        /// <param name="components">The updates to be installed.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForUpdateSelections( List<ComponentInfo> components )
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add( "Type", "Log" );
            // One line per component in the form "ReleaseID: Name". An empty list gives an empty
            // Data value, and a null list throws.
            IEnumerable<string> componentStrings = components.Select( component => string.Format( "{0}: {1}", component.ReleaseID, component.Name ) );
            data.Add( "Data", string.Join( Environment.NewLine, componentStrings ) );
            return data;
        }

        /// <summary>
        /// Generates a dictionary containing the information associated with an error.
        /// </summary>
        /// <param name="location">The source location of the error.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForError( string location )
        {
            return GetLogDataForError( location, null );
        }
                
        /// <summary>
        /// Generates a dictionary containing the information associated with an error.
        /// </summary>
        /// <param name="location">The source location of the error.</param>
        /// <param name="ex">The exception that caused the error.</param>
        /// <returns>A dictionary of string data.</returns>
        public Dictionary<string, string> GetLogDataForError( string location, Exception ex )
        {
            // For example, location "Scan" with a message "Timeout" and inner message "Socket"
            // gives "Scan", "Timeout" and "(Socket)" on three lines. Only one level of inner
            // exception is included.
            string errorInfo = location;
            if( ex != null )
            {
                errorInfo += Environment.NewLine + ex.Message;
                if( ex.InnerException != null )
                {
                    errorInfo += Environment.NewLine + "(" + ex.InnerException.Message + ")";
                }
            }
            Dictionary<string, string> data = new Dictionary<string,string>
            {
                { "Type", "Error" },
                { "Data", errorInfo }
            };

            return data;
        }
#endregion
    }
}
