/*
 * Tracks the BitLocker boot status stored in the registry and tells subscribers when it changes.
 * The constructor reads the status once. The event's add accessor starts a single WMI registry
 * watcher when the first handler arrives. Each change it reports refreshes CurrentStatus before
 * the handlers run, and the remove accessor stops and releases that watcher when the last handler
 * leaves. GetBitLockerStatus turns the registry string into one of three CoreBitLockerState
 * values, using value names taken from InternalSettings.
 */
using System;
using System.Diagnostics;
using System.Management;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Sets up and Enables a registry watcher with a delegate that will respond when the BitLocker status changes
    /// </summary>
    public partial class BitLockerStatusWatcher
    {
        /// <summary>
        /// Delegate that is called when the registry watcher sees a BitLocker status change
        /// </summary>
        private EventArrivedEventHandler _watcherDelegate;

        /// <summary>
        /// The registry watcher, running while the event has subscribers.
        /// </summary>
        private ManagementEventWatcher _registryWatcher;

        /// <summary>
        /// BitLockerStatusWatcher constructor.
        /// </summary>
        public BitLockerStatusWatcher()
        {
            _watcherDelegate = null;
            this.CurrentStatus = GetBitLockerStatus();
        }

        public event EventArrivedEventHandler OnBitLockerStatusChange
        {
            add
            {
                // Only the first subscriber builds a watcher; later ones just join the delegate
                // chain. Status is re-read here so a new subscriber starts from the present state,
                // not the one seen at construction.
                if (_watcherDelegate == null)
                {
                    CurrentStatus = GetBitLockerStatus();
                    Logger theLogger = new Logger();
                    LogEntry entry = new LogEntry()
                    {
                        Level = LogLevel.Debug,
                        Message = "Enter function"
                    };
                    theLogger.WriteToLog(entry);

                    entry = new LogEntry()
                    {
                        Level = LogLevel.Debug,
                        Message = "Watching Key:" + @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\BitlockerStatus"
                    };
                    entry.Data.Add("Value", "{0}");
                    theLogger.WriteToLog(entry);

                    ManagementEventWatcher watcher = new ManagementEventWatcher();
                    // WQL escapes backslashes inside strings, so each key separator is written as
                    // four in the C# literal. That gives two in the query text. The query fires
                    // only for changes to the BootStatus value under HKEY_LOCAL_MACHINE.
                    WqlEventQuery query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='SYSTEM\\\\CurrentControlSet\\\\Control\\\\BitlockerStatus' AND ValueName='BootStatus'");
                    watcher.Query = query;
                    // Every subscriber is called through the delegate, including later ones, once
                    // CurrentStatus holds the new state.
                    watcher.EventArrived += (sender, e) =>
                    {
                        CurrentStatus = GetBitLockerStatus();
                        // The handler chain is copied to a local first, so a remove on another
                        // thread between the null check and the call cannot leave a null delegate
                        // to invoke.
                        EventArrivedEventHandler handlers = _watcherDelegate;
                        if (handlers != null)
                        {
                            handlers(sender, e);
                        }
                    };
                    watcher.Start();
                    _registryWatcher = watcher;

                    entry = new LogEntry()
                    {
                        Level = LogLevel.Debug,
                        Message = "Exit function"
                    };
                    theLogger.WriteToLog(entry);
                }
                // This runs after the watcher has started, whether or not this call created it.
                _watcherDelegate += value;
            }
            remove
            {
                // Removing a handler that was never added leaves the chain unchanged.
                _watcherDelegate -= value;
                // The last subscriber gone stops the watcher; the next one starts a new one.
                if (_watcherDelegate == null && _registryWatcher != null)
                {
                    _registryWatcher.Stop();
                    _registryWatcher.Dispose();
                    _registryWatcher = null;
                }
            }
        }

        /// <summary>
        /// Current BitLocker status of the system
        /// </summary>
        public CoreBitLockerState CurrentStatus
        {
            get;
            private set;
        }

        private CoreBitLockerState GetBitLockerStatus()
        {
            Logger theLogger = new Logger();
            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            theLogger.WriteToLog(entry);

            // If the key is absent, OpenSubKey gives null, and statusValue is then null.
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(InternalSettings.Default.BitlockerStatusPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            String statusValue = (regKey == null) ? null : (String)regKey.GetValue(InternalSettings.Default.BitlockerStatus);
            if (regKey != null) { regKey.Close(); }

            // A missing key, a missing value or any unmatched string all end as
            // STATUS_NOT_ENABLED. The two comparisons are case-sensitive.
            CoreBitLockerState retStatus = CoreBitLockerState.STATUS_NOT_ENABLED;
            if (String.Compare(statusValue, InternalSettings.Default.BitlockerExpectedOnValue) == 0)
            {
                retStatus = CoreBitLockerState.STATUS_ENABLED_ENCRYPTION_COMPLETE;
            }

            // This test runs after the first one, so if both settings held the same string, the
            // result would be STATUS_ENABLED_ENCRYPTION_INPROGRESS.
            if (String.Compare(statusValue, InternalSettings.Default.BitlockerExpectedConvertingValue) == 0)
            {
                retStatus = CoreBitLockerState.STATUS_ENABLED_ENCRYPTION_INPROGRESS;
            }

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Get current bitlocker status is:" + retStatus.ToString()
            };
            theLogger.WriteToLog(entry);

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            theLogger.WriteToLog(entry);
            return retStatus;
        }
    }
}
