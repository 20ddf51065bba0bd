/*
 * Watches for WMI modification events on BitLocker encryptable volumes and forwards each one to
 * the parameterless delegates registered at construction. The constructor stores the handler first
 * and then builds and starts the watcher. Events arrive on a WMI callback thread, and the handlers
 * run there. If starting fails with a ManagementException, the error is logged and not rethrown,
 * so the object still exists but no events will come. Dispose stops the watcher and clears it.
 */
using Torritix.CommandUpdate.Logging;
using System;
using System.Management;

namespace Torritix.CommandUpdate.Utilities
{
    public partial class BitLockerStatusWatcher : IDisposable
    {
        #region Private and Public Variables

        private OnChangedEventHandler _onBitLockerStatusChangedHandlers;
        private ManagementEventWatcher _bitLockerStatusWatcher;
        /// <summary>
        /// Get the delegates for Lock/Unlock state changed handler.
        /// </summary>
        public OnChangedEventHandler ChangedHandlers { get { return _onBitLockerStatusChangedHandlers; } }

        #endregion

        /// <summary>
        /// Constructor for BitlockerSatusWatcher class.
        /// </summary>
        /// <param name="onStatusChanged">Delegate for event </param>
        public BitLockerStatusWatcher(OnChangedEventHandler onStatusChanged)
        {
            Logger logger = new Logger();
            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            logger.WriteToLog(entry);

            // The handler is stored before Start, so an event that arrives right after the watcher
            // starts already has a delegate to call.
            _onBitLockerStatusChangedHandlers += onStatusChanged;

            //sometimes ProtectionStatus remains the same on locking, so StatusChange does not always map to a lock event.

            string wmiNamespace = "root\\cimv2\\Security\\MicrosoftVolumeEncryption";
            // WITHIN 2 makes WMI poll every 2 seconds. A change to any property of any encryptable
            // volume raises the event, not only lock or unlock changes.
            string wmiQuery = "SELECT * FROM __InstanceModificationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_EncryptableVolume'";

            try
            {
                var scope = new ManagementScope(wmiNamespace);
                WqlEventQuery query = new WqlEventQuery(wmiQuery);
                _bitLockerStatusWatcher = new ManagementEventWatcher(scope, query);
                _bitLockerStatusWatcher.EventArrived += new EventArrivedEventHandler(BitLockerStatusChangeEventArrived);
                _bitLockerStatusWatcher.Start();
            }
            catch (ManagementException ex)
            {
                // The scope and query are attached to the exception so the log shows which WMI
                // request failed; _bitLockerStatusWatcher may stay null after this.
                ex.Data.Add("Scope", wmiNamespace);
                ex.Data.Add("Query", wmiQuery);
                logger.WriteToLog(ex);
            }
        }

        private void BitLockerStatusChangeEventArrived(object sender, EventArrivedEventArgs e)
        {
            // The delegate is copied to a local first, so it cannot become null between the check
            // and the call.
            OnChangedEventHandler handler = _onBitLockerStatusChangedHandlers;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Disposes the WMI schedule event watcher.
        /// </summary>
        public void Dispose()
        {
            if (_bitLockerStatusWatcher != null)
            {
                // The watcher is stopped before it is disposed. It is then set to null so a second
                // Dispose call does nothing.
                _bitLockerStatusWatcher.Stop();
                _bitLockerStatusWatcher.Dispose();
                _bitLockerStatusWatcher = null;
            }
        }
    }
}
