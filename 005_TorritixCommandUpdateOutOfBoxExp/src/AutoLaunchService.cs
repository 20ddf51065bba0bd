/*
 * Runs as a Windows service that counts distinct system reboots and, once the count reaches a
 * configured threshold, registers a run-once command for the setup program and disables its own
 * startup. OnStart hands the work to Process on a background task; Process updates the counter,
 * performs the setup when due, then stops the service through StopService in every case.
 * AutoLaunchSettings carries the pending flag, counter and last reboot stamp across starts.
 */
namespace Torritix.CommandUpdate.OutOfBoxExperience.Service {
	using Torritix.CommandUpdate.Core;
	using Torritix.CommandUpdate.Logging;
	using Torritix.CommandUpdate.Preferences;
	using Torritix.CommandUpdate.Utilities;
	using Microsoft.Win32;
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.ServiceProcess;
	using System.Threading.Tasks;

	public class AutoLaunchService : ServiceBase {		
		private Commands _cmds = null;
		private IContainer components = null;

		public AutoLaunchService() {
			_cmds = new Commands();
			// Points the settings provider at the auto-launch registry path before Process first
			// reads AutoLaunchSettings, so the counter and flags are read from and written to that
			// location.
			PreferencesSettingsProvider.SettingsRegistryPath = InternalSettings.Default.RegistryAutoLaunch;
			this.ServiceName = InternalSettings.Default.AutoLaunchServiceName;
			this.AutoLog = false;
		}

		protected override void OnStart(string[] args) {
			var logger = new Logger();
			var logEntry = new LogEntry { Level = LogLevel.Info, Message = "Enter function" };
			logger.WriteToLog(logEntry);

			// Process runs on a separate task so OnStart returns to the service control manager
			// without waiting; the service ends itself when Process finishes.
			Task.Factory.StartNew(Process);

			logEntry = new LogEntry { Level = LogLevel.Info, Message = "Exit function" };
			logger.WriteToLog(logEntry);
		}

		private void Process() {
			var logger = new Logger();
			var logEntry = new LogEntry { Level = LogLevel.Info, Message = "Enter function" };
			logger.WriteToLog(logEntry);

			if (AutoLaunchSettings.Default.IsSetupAutoLaunchPending) {
				// Check and update the counter
				try {
					var currentSystem = new CurrentSystem();
					var currentSystemRestart = currentSystem.LastRebootTime().ToString();
					// Counts a start only when the last reboot time differs from the stored stamp,
					// so repeated starts within one boot add nothing; a new boot raises the
					// counter by one and stores its time.
					if (AutoLaunchSettings.Default.LastRebootTimestamp != currentSystemRestart) {
						AutoLaunchSettings.Default.StartupCounter += 1;
						AutoLaunchSettings.Default.LastRebootTimestamp = currentSystemRestart;
					}
				} catch (System.Exception ex) {
					logger.WriteToLog(ex);
				}

				// Check if Counter is greater than or equal to threshold, setup auto logon activity and set service to disable
				try {
					// Separate try blocks let a failed reboot-time read still reach this check;
					// with a threshold of 3, the third counted boot triggers setup. The pending
					// flag is cleared only after both setup calls return, so a failure retries on
					// the next start.
					if (AutoLaunchSettings.Default.StartupCounter >= AutoLaunchSettings.Default.LaunchCountThreshold) {
						SetupAutoLaunch();
						SetupServiceDisable();
						AutoLaunchSettings.Default.IsSetupAutoLaunchPending = false;
					}
				} catch (System.Exception ex) {
					logger.WriteToLog(ex);
				}
			}

			StopService();
			logEntry = new LogEntry { Level = LogLevel.Info, Message = "Exit function" };
			logger.WriteToLog(logEntry);
		}

		protected override void OnStop() {
			var logger = new Logger();
			var logEntry = new LogEntry { Level = LogLevel.Info, Message = "Enter function" };
			logger.WriteToLog(logEntry);
		}

		private void StopService() {
			var logger = new Logger();
			var logEntry = new LogEntry { Level = LogLevel.Info, Message = "Enter function" };
			logger.WriteToLog(logEntry);

			ServiceController service = new ServiceController(InternalSettings.Default.AutoLaunchServiceName);
			try {
				service.Stop();
				// WaitForStatus has no timeout here, so this call blocks until the service reports
				// Stopped.
				service.WaitForStatus(ServiceControllerStatus.Stopped);
			} catch (Exception e) {
				logger.WriteToLog(e);
			} finally {
				service.Dispose();
			}
			logEntry = new LogEntry { Level = LogLevel.Info, Message = "Exit function" };
			logger.WriteToLog(logEntry);
		}

		private void SetupAutoLaunch() {
			var logger = new Logger();
			var logEntry = new LogEntry { Level = LogLevel.Info, Message = "Enter function" };
			logger.WriteToLog(logEntry);

			var appInstallPath = InternalSettings.Default.AppInstallationPath;
			var oobeCommand = string.Format("{0} {1}", Path.Combine(appInstallPath, InternalSettings.Default.AutoLaunchTaskSetup), InternalSettings.Default.AutoLaunchSetupCmdArg);

			this._cmds.SetRunOnceEntry(InternalSettings.Default.AutoLaunchServiceName, oobeCommand);

			logEntry = new LogEntry { Level = LogLevel.Info, Message = "Exit function" };
			logEntry.Data.Add("Command", oobeCommand);
			logger.WriteToLog(logEntry);
		}

		private void SetupServiceDisable() {
			var logger = new Logger();
			var logEntry = new LogEntry { Level = LogLevel.Info, Message = "Enter function" };
			logger.WriteToLog(logEntry);

			this._cmds.SetServiceStartValue(InternalSettings.Default.AutoLaunchServiceName, ServiceStartType.Disabled);

			logEntry = new LogEntry { Level = LogLevel.Info, Message = "Exit function" };
			logger.WriteToLog(logEntry);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.AutoLog = false;
			// 
			// AutoLaunchService
			// 
			this.ServiceName = "dcu-oobe";
		} 

		#endregion
	}
}
