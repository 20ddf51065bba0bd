using System;
using System.Diagnostics;
using System.Management;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Sets up and Enables a DeviceWatcher with a delegate that will respond when Device-State changes
    /// </summary>
    public partial class BitLockerStatusWatcher
    {
        /// <summary>
        /// Delegate that is called when DeviceWatcher sees a device state change
        /// </summary>
        private EventArrivedEventHandler _watherDelegate;

        /// <summary>
        /// The registry watcher, running while the event has subscribers.
        /// </summary>
        private ManagementEventWatcher _registryWatcher;

        /// <summary>
        /// BitLockerStatusWatcher constructor.
        /// </summary>
        public BitLockerStatusWatcher()
        {
            _watherDelegate = null;
            this.CurrentStatus = GetBitLockerStatus();
        }

        public event EventArrivedEventHandler OnBitLockerStatusChange
        {
            add
            {
                if (_watherDelegate == null)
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
                    WqlEventQuery query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='SYSTEM\\\\CurrentControlSet\\\\Control\\\\BitlockerStatus' AND ValueName='BootStatus'");
                    watcher.Query = query;
                    // Every subscriber is called through the delegate, including later ones, once
                    // CurrentStatus holds the new state.
                    watcher.EventArrived += (sender, e) =>
                    {
                        CurrentStatus = GetBitLockerStatus();
                        EventArrivedEventHandler handlers = _watherDelegate;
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
                _watherDelegate += value;
            }
            remove
            {
                _watherDelegate -= value;
                // The last subscriber gone stops the watcher; the next one starts a new one.
                if (_watherDelegate == null && _registryWatcher != null)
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

            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(InternalSettings.Default.BitlockerStatusPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            String bits = (regKey == null) ? null : (String)regKey.GetValue(InternalSettings.Default.BitlockerStatus);
            if (regKey != null) { regKey.Close(); }

            CoreBitLockerState retStatus = CoreBitLockerState.STATUS_NOT_ENABLED;
            if (String.Compare(bits, InternalSettings.Default.BitlockerExpectedOnValue) == 0)
            {
                retStatus = CoreBitLockerState.STATUS_ENABLED_ENCRYPTION_COMPLETE;
            }

            if (String.Compare(bits, InternalSettings.Default.BitlockerExpectedConvertingValue) == 0)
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
