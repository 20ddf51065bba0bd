/*
 * Holds Commands helpers for the update workflow: collecting hidden updates from log history, and
 * passing BitLocker and power-status changes to registered listeners. It also chains updates
 * through a scheduled task with optional demo-file rotation, reads the ignore list from the
 * registry, wraps text, formats XML, and creates and cleans the download sandbox directories. Each
 * watch setup method creates one underlying subscription on first use and adds callbacks to a
 * multicast delegate until the matching cleanup clears them. HiddenUpdates reports through
 * callbacks stored on the instance and resets them when it finishes. Many methods log failures and
 * return a status or fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Windows;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Preferences;
using Torritix.CommandUpdate.Logging;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System.Diagnostics;

using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Core
{
    public partial class Commands
    {

        /// <summary>
        /// This field and _forceSingleUpdate below are static, so each value is shared by every
        /// Commands instance rather than held per object.
        /// </summary>
        private static bool _excludeIgnoredDevices = true;

        private static string _forceSingleUpdate = string.Empty;

        /// <summary>
        /// Runs one hidden-updates request: it builds the hidden list, filters the log history with
        /// it, and keeps one entry per ReleaseID for the completion callback. Any exception goes to
        /// the error callback instead. An exception thrown by the completion callback itself also
        /// lands in the catch and reaches the error callback.
        /// </summary>
        private void HiddenUpdates()
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter HiddenUpdates function" };
            log.WriteToLog(entry);
            List<LogEntry> results = null;
            List<String> uniqueList = new List<String>();
            List<LogEntry> toSave = new List<LogEntry>();
            try
            {
                // This must run before GetHistory, because HiddenUpdateLogFilter reads hiddenList
                // for every entry. Commas and spaces both separate IDs and empty pieces are
                // dropped, so "A, B,,C" gives A, B and C.
                hiddenList = UserSettings.Default.HiddenUpdatesList.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                results = GetHistory(HiddenUpdateLogFilter);
                // Keeps the first entry seen for each ReleaseID, in history order; for IDs X, Y,
                // X, only the first X and Y are saved. The Contains check is a linear scan over
                // the IDs kept so far.
                results.ForEach(delegate(LogEntry logObject)
                {
                    if (!uniqueList.Contains(logObject.Data["ReleaseID"]))
                    {
                        uniqueList.Add(logObject.Data["ReleaseID"]);
                        toSave.Add(logObject);
                    }
                }
                );
                
                if (_retrieveHiddenUpdatesCompleteCallback != null)
                {
                    log.WriteToLog("Invoke Callback", LogLevel.Debug);
                    _retrieveHiddenUpdatesCompleteCallback(toSave);
                    log.WriteToLog("Callback Return", LogLevel.Debug);
                }
                else
                {
                    log.WriteToLog("Callback Skipped", LogLevel.Debug);
                }
            }
            catch (Exception e)
            {
                entry = new LogEntry() { Level = LogLevel.Debug, Message = e.Message };
                entry.Data.Add("Error", e.GetType().ToString());
                log.WriteToLog(entry);
                if (_retrieveHiddenUpdatesErrorCallback != null)
                {
                    log.WriteToLog("Invoke Callback", LogLevel.Debug);
                    _retrieveHiddenUpdatesErrorCallback(e);
                    log.WriteToLog("Callback Return", LogLevel.Debug);
                }
                else
                {
                    log.WriteToLog("Callback Skipped", LogLevel.Debug);
                }
            }
            finally
            {
                // Clearing the flag and both callbacks here means a later request never reuses
                // these callbacks and can start again, whether this request succeeded or failed.
                _isRetrieveHiddenUpdatesInProgress = false;
                _retrieveHiddenUpdatesCompleteCallback = null;
                _retrieveHiddenUpdatesErrorCallback = null;
                log.WriteToLog("Exit function", LogLevel.Debug);
            }
        }

        /// <summary>
        /// Accepts an XML log entry only when its level text equals the Normal level name, its data
        /// Type is exactly "Hidden", and its ReleaseID is in hiddenList. A missing Type or
        /// ReleaseID element casts to null, so the entry is rejected. All comparisons are
        /// case-sensitive.
        /// </summary>
        private bool HiddenUpdateLogFilter(XElement logEntry)
        {
            bool toReturn = false;
            if (((string)logEntry.Element(XName.Get("level")) == LogLevel.Normal.ToString()))
            {
                var data = logEntry.Element(XName.Get("data"));
                string type = (string)data.Element(XName.Get("Type"));
                string releaseID = (string)data.Element(XName.Get("ReleaseID"));
                toReturn = ((type == "Hidden") && (hiddenList.Contains(releaseID)));

            }
            return toReturn;
        }

        /// <summary>
        /// The single BitLocker watcher is created on the first call; later calls only add to the
        /// listener chain. Registering the same callback twice makes it run twice per change.
        /// </summary>
        public void SetupBitLockerWatch(WatchChangeNotification callback)
        {
            if (_bitlockerStateWatcher == null)
            {
                _bitlockerStateWatcher = new BitLockerStatusWatcher(OnBitlockerStateChange);
            }
            _bitlockerStateListeners += callback;
        }

        private void OnBitlockerStateChange()
        {
            // The listener delegate is null when nobody is registered, so it is checked before
            // being invoked.
            if (_bitlockerStateListeners != null)
            {
                _bitlockerStateListeners();
            }

        }

        /// <summary>
        /// Disposes the watcher and drops every listener together, so a later SetupBitLockerWatch
        /// starts with a fresh watcher and only its own callback.
        /// </summary>
        public void CleanupBitLockerWatches()
        {
            if (_bitlockerStateWatcher != null)
            {
                _bitlockerStateWatcher.Dispose();
                _bitlockerStateWatcher = null;
                _bitlockerStateListeners = null;
            }
        }

        public void SetupPowerStatusWatch(WatchChangeNotification callback)
        {
            // The flag keeps the static SystemEvents subscription to one, however many callbacks
            // are added.
            if (!_watchingPowerMode)
            {
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(PowerModeChangedSystemEventHandler);
                _watchingPowerMode = true;
            }
            _powerStatusListeners += callback;
        }

        private void PowerModeChangedSystemEventHandler(object sender, PowerModeChangedEventArgs e)
        {
            // Only StatusChange events, such as a switch between AC and battery, reach listeners;
            // Suspend and Resume are ignored. The flag check stops listener calls once cleanup has
            // cleared it.
            if (_watchingPowerMode && e.Mode == PowerModes.StatusChange)
            {
                if (_powerStatusListeners != null)
                {
                    _powerStatusListeners();
                }
            }
        }

        public void CleanupPowerStatusWatches()
        {
            if (_watchingPowerMode)
            {
                // A new delegate instance removes the earlier subscription, because delegate
                // equality compares the target object and method, not instance identity.
                SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(PowerModeChangedSystemEventHandler);
                _watchingPowerMode = false;
                _powerStatusListeners = null;
            }
        }

        public void SetupForChainedUpdate()
        {
            var log = new Logger();
            try
            {
                // Demo-file rotation runs only when a demo path is set and a chained reboot is
                // pending; the scheduled task below is created in every case. The counter is
                // raised in memory before any file check, even when nothing is saved afterwards.
                if (InternalSettings.Default.DemoMode.Length > 0 &&
                    InternalSettings.Default.ChainedUpdateAndRebootRequired)
                {
                    InternalSettings.Default.ChainedUpdateCounter += 1;
                    string path = InternalSettings.Default.DemoMode;
                    int updateJobId = InternalSettings.Default.ChainedUpdateCounter;
                    if (File.Exists(path))
                    {
                        string directory = Path.GetDirectoryName(path);
                        string filename = Path.GetFileName(path);
                        // Splits a file name into a prefix ending in an underscore, a trailing
                        // number, and an .xml extension in any letter case. With the counter at 4,
                        // Report_3.xml becomes Report_4.xml. A name that does not match keeps its
                        // name, so the same existing path is saved again.
                        var regex = new Regex(@"^(.*_)(\d+)(\.(?i)(xml))$");
                        var match = regex.Match(filename);
                        if (match.Success)
                        {
                            // Rename demo file using the update job ID (i.e. if update job ID is 2 and demo file is named 'MyDemo_1_.xml', rename to 'MyDemo_2_.xml')
                            filename = String.Format("{0}{1}{2}", match.Groups[1].Value, updateJobId.ToString(), match.Groups[3].Value);
                        }
                        

                        // Update demo file in variables and settings
                        path = Path.Combine(directory, filename);

                        // The settings switch to the next demo file only if that file already
                        // exists on disk; the counter is saved in the same branch.
                        if (File.Exists(path))
                        {
                            InternalSettings.Default.DemoMode = path;
                            InternalSettings.Default.Save("DemoMode");

                            InternalSettings.Default.Save("ChainedUpdateCounter");
                        }
                        else
                        {
                            // Demo file doesn't exist, but don't throw. Just log, and leave the auto apply task without demo mode turned on
                            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Demo file does not exist, demo settings will not be updated for Auto apply" };
                            log.WriteToLog(entry);
                        }
                    }
                }

                // Reached whether or not demo mode applied. CreateChainedUpdateScheduledTask logs
                // its own failures, so they never reach the outer catch.
                CreateChainedUpdateScheduledTask();

            }
            catch (Exception ex)
            {
                log.WriteToLog(ex);
            }
        }

        public void RemoveChainedUpdate()
        {
            try
            {
                // Resetting to 1 means the next SetupForChainedUpdate raises the counter to 2
                // before it derives the demo file name.
                InternalSettings.Default.ChainedUpdateCounter = 1;
                InternalSettings.Default.Save("ChainedUpdateCounter");
                DeleteChainedUpdateScheduledTask();
            }
            catch (Exception ex)
            {
                var log = new Logger();
                log.WriteToLog(ex);
            }
        }

        private void CreateChainedUpdateScheduledTask()
        {
            try
            {
                var taskScheduler = new ChainedUpdateTaskScheduler();
                taskScheduler.CreateAutoApplyTask();
            }
            catch (Exception ex)
            {
                var log = new Logger();
                log.WriteToLog(ex);
            }
        }

        private void DeleteChainedUpdateScheduledTask()
        {
            var log = new Logger();
            try
            {
                var taskScheduler = new ChainedUpdateTaskScheduler();    
                // The result is only logged and is not passed back to the caller.
                var deleteTaskResult = taskScheduler.DeleteAutoApplyTask(false);
                if (deleteTaskResult)
                {
                    log.WriteToLog("Deleted auto apply task", LogLevel.Debug);
                }
                else
                {
                    log.WriteToLog("Failed to delete auto apply task", LogLevel.Debug);
                }
            }
            catch (Exception ex)
            {
                log.WriteToLog(ex);
            }
        }

        /// <summary>
        /// Turns every value under the ignore-list registry key into an IgnoredComponent made of
        /// the value name and value data. Any failure returns null instead of an empty list.
        /// Callers must therefore treat null as an error and an empty list as meaning no ignored
        /// devices.
        /// </summary>
        public IgnoreList GetIgnoredDevices()
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(entry);

            IgnoreList ignorelist = new IgnoreList();
            try
            {
                SystemRegistry reg = new SystemRegistry();
                System.Collections.Generic.Dictionary<string, string> namesValues = reg.GetAllValueNamesAndAllValueDataFromAKey(InternalSettings.RegistryIgnoreListPath);
                ignorelist.IgnoreItemList = new List<IgnoredComponent>();
                foreach (System.Collections.Generic.KeyValuePair<string, string> kvp in namesValues)
                {
                    ignorelist.IgnoreItemList.Add(new IgnoredComponent(kvp.Key, kvp.Value));
                }
            }
            catch (Exception e)
            {
                log.WriteToLog(e);
                ignorelist = null;
            }
            return ignorelist;
        }

        /// <summary>
        /// Searches every software component's supported devices in manifest order. The first
        /// device whose ComponentID matches exactly, case-sensitive, supplies its ToString text. A
        /// blank ID, a missing catalog or manifest, or no match gives an empty string.
        /// </summary>
        public string GetDescriptionFromComponentID(string componentID)
        {
            if (string.IsNullOrWhiteSpace(componentID))
            {
                return string.Empty;
            }
            if (_catalog == null || _catalog.Manifest == null ||
                _catalog.Manifest.SoftwareComponents == null)
            {
                return string.Empty;
            }
            foreach (SoftwareComponent sc in _catalog.Manifest.SoftwareComponents)
            {
                if (sc != null && sc.SupportedDevices != null && sc.SupportedDevices.Devices != null)
                {
                    foreach (ComponentDevice cd in sc.SupportedDevices.Devices)
                    {
                        if (cd != null && cd.ComponentID == componentID)
                        {
                            return cd.ToString();
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Zips the logging folder into exportPath and reports success by checking afterwards that
        /// the file exists. An exception from the zip step is logged and gives false.
        /// </summary>
        public bool ExportDiagnostics(string exportPath)
        {
            bool success = false;

            Logger log = new Logger();

            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("Path", exportPath);
            log.WriteToLog(entry);
            try
            {
                ZipFile.CreateZipFile(UserSettings.Default.LoggingPath, exportPath);

                if (System.IO.File.Exists(exportPath))
                {
                    success = true;
                }
                else
                {
                    entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Unable to create diagnostics file" };
                    entry.Data.Add("File", exportPath);
                    log.WriteToLog(entry);
                }
            }
            catch (Exception e)
            {
                log.WriteToLog(e);
            }
            log.WriteToLog("Exit function", LogLevel.Debug);
            return success;
        }

        /// <summary>
        /// Broke an inputted string into strings smaller than or equal to the given size
        /// </summary>
        /// <param name="textblock">The input multi-line string whitespace is contracted</param>
        /// <param name="size">the size of returned string or the maximum size of any returned string</param>
        /// <returns>A list of strings with each string of the list of size</returns>
        public List<string> ReWrapText(string textblock, int size)
        {
            // Cuts the collapsed text into pieces of at most size characters, breaking at the last
            // space inside each window; it cuts mid-word only when the window has no usable space.
            // For "hello world foo" with size 8, index 8 is not a space and the back-scan stops at
            // the space at 5, giving "hello". The next window gives "world", and the remaining
            // "foo" is added after the loop. size must be at least 1.
            List<string> returnValue = new List<string>();
            // replace \n, \r , \t, etc. with a space. Changer multiline into a single long string
            string working = Regex.Replace(textblock, @"\s+", " ");

            int currentIndex = 0;
            while (working.Length > currentIndex + size)
            {
                string current = string.Empty;
                char boundry = working[currentIndex + size];
                // When the character just past the window is a space, the whole window is a clean
                // cut; that space then leads the next piece and is trimmed off.
                if (boundry == ' ')
                {
                    current = working.Substring(currentIndex, size);
                    currentIndex += size;
                }
                else
                {
                    // can we find a break
                    int currentOffset = size - 1;
                    boundry = working[currentOffset + currentIndex];
                    // Scans back from the last character of the window. Reaching offset 0 means a
                    // hard cut, even if the window's first character is a space.
                    while ((boundry != ' ') && (currentOffset > 0))
                    {
                        boundry = working[(--currentOffset) + currentIndex];
                    }
                    if (currentOffset == 0)
                    {
                        current = working.Substring(currentIndex, size);
                        currentIndex += size;
                    }
                    else
                    {
                        // Cuts just before the space that was found, so the piece is currentOffset
                        // characters long, shorter than size, and the space starts the next piece.
                        current = working.Substring(currentIndex, currentOffset);
                        currentIndex += currentOffset;
                    }
                }
                // Trimming can make a piece shorter than its cut length, but never longer than
                // size.
                returnValue.Add(current.Trim());
            }

            // deal with the dangler
            if (currentIndex < working.Length)
            {
                // What remains is at most size characters, because the loop runs only while more
                // than size characters are left.
                returnValue.Add(working.Substring(currentIndex).Trim());
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the XML out again with tab indentation and the platform newline. Setting
        /// XmlResolver to null keeps LoadXml from resolving external resources such as DTDs. Input
        /// that fails to parse, or any other error, is logged and the input is returned unchanged.
        /// </summary>
        public string BeautifyXml(string xml)
        {
            try
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);

                var sb = new StringBuilder();
                var settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = ("\t");
                settings.NewLineChars = Environment.NewLine;
                settings.NewLineHandling = NewLineHandling.Replace;
                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    doc.Save(writer);
                }
                return sb.ToString();
            }
            catch (Exception e) // Not specific with exception Type to handle all exceptions in one place.
            {
                Logger log = new Logger();
                log.WriteToLog(e);
                return xml; // Returning original XML on Exception.
            }
        }

        /// <summary>
        /// Limit the given lines to the length specified in maxLineLength by adding in line breaks, but not breaking words.
        /// </summary>
        /// <param name="textblock">The input multi-line string</param>
        /// <param name="maxLineLength">The length of returned string should be smaller than or equal to maxLineLength</param>
        /// <returns>A list of strings composed by any lines that exceed maxlineLength, split by additional line breaks</returns>
        public List<string> LimitLineLength(string textblock, int maxLineLength)
        {
            // Uses the same windowed break as ReWrapText, but on each existing line, and a
            // backslash also counts as a break point, so paths wrap at separators. Splitting on \n
            // and \r with empty entries removed means CRLF pairs and blank lines produce no output
            // lines.
            List<string> returnValue = new List<string>();
            // remove previous line breaks
            string[] blocks = textblock.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // for each block, preserving existing returns, add in needed returns.
            foreach (string block in blocks)
            {
                // replace \t, etc. with a space. Changer multiline into a single long string
                string working = Regex.Replace(block, @"\s+", " ");

                int currentIndex = 0;
                while (working.Length > currentIndex + maxLineLength)
                {
                    string current = string.Empty;
                    char boundary = working[currentIndex + maxLineLength];

                    // A break character just past the window keeps the whole window. A backslash
                    // there starts the next line, since Trim removes only whitespace.
                    if (boundary == ' ' || boundary == '\\')
                    {
                        current = working.Substring(currentIndex, maxLineLength);
                        currentIndex += maxLineLength;
                    }
                    else
                    {
                        // can we find a break
                        int currentOffset = maxLineLength - 1;
                        boundary = working[currentOffset + currentIndex];
                        // Example with maxLineLength 8 and C:\Program Files\App: the back-scan
                        // stops at the backslash at 2, giving "C:". The space at 10 then gives
                        // "\Program", the backslash at 16 gives "Files" after trimming, and "\App"
                        // is left over.
                        while (boundary != ' ' && boundary != '\\' && (currentOffset > 0))
                        {
                            boundary = working[(--currentOffset) + currentIndex];
                        }
                        // No break point after the window start, so the word is cut hard at
                        // maxLineLength.
                        if (currentOffset == 0)
                        {
                            current = working.Substring(currentIndex, maxLineLength);
                            currentIndex += maxLineLength;
                        }
                        else
                        {
                            current = working.Substring(currentIndex, currentOffset);
                            currentIndex += currentOffset;
                        }
                    }
                    returnValue.Add(current.Trim());
                }

                // deal with trailing characters
                if (currentIndex < working.Length)
                {
                    // The leftover is added for every line, so each input line gives at least one
                    // entry; that entry is empty if the line held only whitespace.
                    returnValue.Add(working.Substring(currentIndex).Trim());
                }
            }
            return returnValue;
        }

        public bool IsDownloadFilterInDefaultState()
        {
            Logger log = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(entry);

            // The default state means every setting whose name starts with FilterCriticality,
            // FilterUpdateType or FilterDeviceCategory is true, except FilterUpdateType_Patch,
            // which must be false. Starting from true, any one mismatch sets false. No matching
            // settings leaves true, and a non-boolean value throws on the cast and is reported as
            // false through the catch.
            bool result = true;
            try
            {
                var settings = UserSettings.Default.SearchSettingNames("^FilterCriticality|^FilterUpdateType|^FilterDeviceCategory");
                settings.ForEach(
                    delegate(string setting)
                    {
                        if (setting == "FilterUpdateType_Patch")
                        {
                            if (((bool)UserSettings.Default[setting]))
                                result = false;
                        }
                        else if (!((bool)UserSettings.Default[setting]))
                            result = false;
                    }
                );
            }
            catch (Exception e)
            {
                log.WriteToLog(e);
                result = false;
            }
            entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
            entry.Data.Add("Result", result.ToString());
            log.WriteToLog(entry);
            return result;
        }

        /// <summary>
        /// Makes sure the download directory exists and, if it lies outside the default temp data
        /// area, also creates that area. On failure, a non-default location is reverted: any
        /// DownloadPath policy entry is removed, TempBaseDownloadDirectory is cleared and saved,
        /// and creation is tried again, returning ValueReverted or UnrecoverableError. A failure
        /// while already on the default path cannot be reverted and gives UnrecoverableError.
        /// </summary>
        public CreateSandboxDirectoryResult CreateSandboxDirectory()
        {
            var log = new Logger();
            LogEntry entry = null;

            try
            {
                //Check to make sure user settings path is not pointing to system directory.
                var systemRoot = Environment.GetFolderPath(Environment.SpecialFolder.System);
                // This is a plain prefix test done after lowercasing. Any path under the System
                // folder is refused and leads into the revert path below; a host without a System
                // folder (empty path, which every path starts with) has none to refuse.
                if (systemRoot.Length > 0 && UserSettings.Default.TempBaseDownloadDirectory.ToLowerInvariant().StartsWith(systemRoot.ToLowerInvariant()))
                    throw new Exception("The System directory and its subdirectories are not valid download locations");

                if (!Directory.Exists(UserSettings.Default.TempDownloadDirectory))
                {
                    entry = new LogEntry { Level = LogLevel.Debug, Message = "Create TempDownloadDirectory" };
                    entry.Data.Add("Path", UserSettings.Default.TempDownloadDirectory);
                    log.WriteToLog(entry);
                    Directory.CreateDirectory(UserSettings.Default.TempDownloadDirectory);
                }
                // This is a substring test, not a prefix test: any download path that contains the
                // default temp data path text skips creating it.
                if (!UserSettings.Default.TempDownloadDirectory.Contains(InternalSettings.Default.DefaultTempDataDirectory))
                    CreateTempDirectory();

                entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit Function" };
                entry.Data.Add("Result", CreateSandboxDirectoryResult.Success.ToString());
                log.WriteToLog(entry);
                return CreateSandboxDirectoryResult.Success;
            }
            catch (Exception e)
            {
                log.WriteToLog(e);
                bool usingDefaultPath = false;
                // This diagnostic step swallows its own exceptions. If reading the settings fails,
                // usingDefaultPath stays false and the revert is still attempted.
                try
                {
                    usingDefaultPath = UserSettings.Default.DownloadPath == InternalSettings.Default.DefaultPathSymbol;
                    entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Current Download Path Not Accessible" };
                    entry.Data.Add("Path", UserSettings.Default.TempDownloadDirectory);
                    entry.Data.Add("IsDefault", usingDefaultPath.ToString());
                    log.WriteToLog(entry);
                }
                catch { }

                if (!usingDefaultPath)
                {
                    if (IsEnforcedViaPolicy("DownloadPath"))
                    {
                        var current = UserSettings.Default.GetPolicy();
                        current.Remove("DownloadPath");
                        UserSettings.Default.SetPolicy(current);
                    }
                    // After this reset, the TempDownloadDirectory read below is used for a single
                    // retry; a second failure ends in UnrecoverableError, not another revert.
                    UserSettings.Default.TempBaseDownloadDirectory = null;
                    UserSettings.Default.Save();

                    try
                    {
                        if (!Directory.Exists(UserSettings.Default.TempDownloadDirectory))
                        {
                            entry = new LogEntry { Level = LogLevel.Debug, Message = "Create TempDownloadDirectory" };
                            entry.Data.Add("Path", UserSettings.Default.TempDownloadDirectory);
                            log.WriteToLog(entry);
                            Directory.CreateDirectory(UserSettings.Default.TempDownloadDirectory);
                        }

                        entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit Function" };
                        entry.Data.Add("Result", CreateSandboxDirectoryResult.ValueReverted.ToString());
                        log.WriteToLog(entry);
                        return CreateSandboxDirectoryResult.ValueReverted;
                    }
                    catch (Exception exc)
                    {
                        log.WriteToLog(exc);
                        entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit Function" };
                        entry.Data.Add("Result", CreateSandboxDirectoryResult.UnrecoverableError.ToString());
                        log.WriteToLog(entry);
                        return CreateSandboxDirectoryResult.UnrecoverableError;
                    }
                }

                entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit Function" };
                entry.Data.Add("Result", CreateSandboxDirectoryResult.UnrecoverableError.ToString());
                log.WriteToLog(entry);
                return CreateSandboxDirectoryResult.UnrecoverableError;
            }
        }

        public void CleanupSandboxDirectory()
        {

            // Deletes the default temp data directory recursively, then a download directory lying
            // outside it, then the top-level files of the app data directory. Any exception stops
            // the remaining steps and is only logged.
            try
            {
                // remove all content in temporary directory.
                if (Directory.Exists(InternalSettings.Default.DefaultTempDataDirectory))
                    Directory.Delete(InternalSettings.Default.DefaultTempDataDirectory, true);

                // remove directory directory path incase it is out of the sandbox and the TempBaseDownloadDirectory
                var sandboxDirectory = InternalSettings.Default.DefaultTempDataDirectory;
                // The trailing separator makes the containment test match only paths inside the
                // sandbox. With sandbox ...\Sbx, the path ...\Sbx\dl is skipped, since it was
                // already removed above, while ...\SbxOld is deleted.
                if (!sandboxDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    sandboxDirectory += Path.DirectorySeparatorChar;
                if (!UserSettings.Default.TempDownloadDirectory.Contains(sandboxDirectory) &&
                    Directory.Exists(UserSettings.Default.TempDownloadDirectory))
                    Directory.Delete(UserSettings.Default.TempDownloadDirectory, true);

                if (Directory.Exists(InternalSettings.Default.AppDataDirectory))
                {
                    var paths = new List<string>(Directory.GetFiles(InternalSettings.Default.AppDataDirectory, "*", SearchOption.TopDirectoryOnly));
                    paths.ForEach(
                        delegate(string file)
                        {
                            // Resetting the attributes first lets File.Delete remove read-only
                            // files, which it otherwise refuses to delete. Subdirectories of the
                            // app data directory are left in place.
                            File.SetAttributes(file, FileAttributes.Normal);
                            File.Delete(file);
                        }
                    );
                }
            }
            catch (Exception e)
            {
                var log = new Logger();
                log.WriteToLog(e);
            }


        }

        /// <summary>
        /// Creates the default temp data directory, including any missing parents, if it is absent.
        /// Errors are not caught here; in CreateSandboxDirectory this call sits inside the try, so
        /// its catch handles them.
        /// </summary>
        private void CreateTempDirectory()
        {
            var log = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            log.WriteToLog(entry);

            if (!Directory.Exists(InternalSettings.Default.DefaultTempDataDirectory))
            {
                entry = new LogEntry { Level = LogLevel.Debug, Message = "Create DefaultTempDataDirectory" };
                entry.Data.Add("Path", InternalSettings.Default.DefaultTempDataDirectory);
                log.WriteToLog(entry);
                Directory.CreateDirectory(InternalSettings.Default.DefaultTempDataDirectory);
            }
        }

    }
}
