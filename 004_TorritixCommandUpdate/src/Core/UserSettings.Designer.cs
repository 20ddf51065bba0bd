namespace Torritix.CommandUpdate.Core
{


	[global::System.Configuration.SettingsProvider(typeof(global::Torritix.CommandUpdate.Preferences.PreferencesSettingsProvider))]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
	public sealed partial class UserSettings : global::Torritix.CommandUpdate.Preferences.PolicySettingsBase
	{
		private static UserSettings defaultInstance = (UserSettings)global::System.Configuration.SettingsBase.Synchronized(new UserSettings());

		public static UserSettings Default => defaultInstance;

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"C:\ProgramData\Torritix\CommandUpdate")]
		public string LoggingPath
		{
			get
			{
				return (string)this["LoggingPath"];
			}
			set
			{
				// Null restores the default folder.
				this["LoggingPath"] = value ?? (string)this.Properties["LoggingPath"].DefaultValue;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"$DEFAULT$")]
		public string InventoryPath
		{
			get
			{
				return (string)this["InventoryPath"];
			}
			set
			{
				this["InventoryPath"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"$DEFAULT$")]
		public string DownloadPath
		{
			get
			{
				return (string)this["DownloadPath"];
			}
			set
			{
				this["DownloadPath"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string ReportPath
		{
			get
			{
				return (string)this["ReportPath"];
			}
			set
			{
				this["ReportPath"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"$DEFAULT$")]
		public string Catalog
		{
			get
			{
				return (string)this["Catalog"];
			}
			set
			{
				this["Catalog"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"$DEFAULT$")]
		public string DriverCabPath
		{
			get
			{
				return (string)this["DriverCabPath"];
			}
			set
			{
				this["DriverCabPath"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool IsAdvancedDriverRestoreEnabled
		{
			get
			{
				return (bool)this["IsAdvancedDriverRestoreEnabled"];
			}
			set
			{
				this["IsAdvancedDriverRestoreEnabled"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool DownloadMultiThreaded
		{
			get
			{
				return (bool)this["DownloadMultiThreaded"];
			}
			set
			{
				this["DownloadMultiThreaded"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"60")]
		public int DownloadRequestTimeout
		{
			get
			{
				return (int)this["DownloadRequestTimeout"];
			}
			set
			{
				this["DownloadRequestTimeout"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"60")]
		public int DownloadReadTimeout
		{
			get
			{
				return (int)this["DownloadReadTimeout"];
			}
			set
			{
				this["DownloadReadTimeout"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"5")]
		public int DownloadRetries
		{
			get
			{
				return (int)this["DownloadRetries"];
			}
			set
			{
				this["DownloadRetries"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"600000")]
		public int ComponentTimeout
		{
			get
			{
				return (int)this["ComponentTimeout"];
			}
			set
			{
				this["ComponentTimeout"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string HiddenUpdatesList
		{
			get
			{
				return (string)this["HiddenUpdatesList"];
			}
			set
			{
				this["HiddenUpdatesList"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"7")]
		public int LogViewLastDays
		{
			get
			{
				return (int)this["LogViewLastDays"];
			}
			set
			{
				this["LogViewLastDays"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string Language
		{
			get
			{
				return (string)this["Language"];
			}
			set
			{
				this["Language"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"False")]
		public bool ProxyEnabled
		{
			get
			{
				return (bool)this["ProxyEnabled"];
			}
			set
			{
				this["ProxyEnabled"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string ProxyServer
		{
			get
			{
				return (string)this["ProxyServer"];
			}
			set
			{
				this["ProxyServer"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string ProxyPort
		{
			get
			{
				return (string)this["ProxyPort"];
			}
			set
			{
				this["ProxyPort"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool ProxyBypassForLocal
		{
			get
			{
				return (bool)this["ProxyBypassForLocal"];
			}
			set
			{
				this["ProxyBypassForLocal"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"False")]
		public bool ProxyAuthenticationEnabled
		{
			get
			{
				return (bool)this["ProxyAuthenticationEnabled"];
			}
			set
			{
				this["ProxyAuthenticationEnabled"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string ProxyUserName
		{
			get
			{
				return (string)this["ProxyUserName"];
			}
			set
			{
				this["ProxyUserName"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string ProxyPassword
		{
			get
			{
				return (string)this["ProxyPassword"];
			}
			set
			{
				this["ProxyPassword"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string RequiredRebootPending
		{
			get
			{
				return (string)this["RequiredRebootPending"];
			}
			set
			{
				this["RequiredRebootPending"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"$DEFAULT$")]
		public string SystemRestorePointName
		{
			get
			{
				return (string)this["SystemRestorePointName"];
			}
			set
			{
				this["SystemRestorePointName"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"False")]
		public bool AutoReboot
		{
			get
			{
				return (bool)this["AutoReboot"];
			}
			set
			{
				this["AutoReboot"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Normal")]
		public global::Torritix.CommandUpdate.Core.InterfaceModes InterfaceMode
		{
			get
			{
				return (global::Torritix.CommandUpdate.Core.InterfaceModes)this["InterfaceMode"];
			}
			set
			{
				this["InterfaceMode"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Off")]
		public global::Torritix.CommandUpdate.Core.ScheduledExecutionModes ScheduledExecution
		{
			get
			{
				return (global::Torritix.CommandUpdate.Core.ScheduledExecutionModes)this["ScheduledExecution"];
			}
			set
			{
				this["ScheduledExecution"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Weekly")]
		public global::Torritix.CommandUpdate.Core.Frequency ScheduledFrequency
		{
			get
			{
				return (global::Torritix.CommandUpdate.Core.Frequency)this["ScheduledFrequency"];
			}
			set
			{
				this["ScheduledFrequency"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"0")]
		public string ScheduledDays
		{
			get
			{
				return (string)this["ScheduledDays"];
			}
			set
			{
				this["ScheduledDays"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"0")]
		public string ScheduledHour
		{
			get
			{
				return (string)this["ScheduledHour"];
			}
			set
			{
				this["ScheduledHour"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"0")]
		public string ScheduledMinute
		{
			get
			{
				return (string)this["ScheduledMinute"];
			}
			set
			{
				this["ScheduledMinute"] = value;
			}
		}

		// What a scheduled (unattended) run of the GUI does, and how many minutes it waits before
		// a restart an update needs (the GUI's RebootWaitOption values; 0 = no restart). Edited
		// on the settings screen's schedule tab.
		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"ScanNotify")]
		public global::Torritix.CommandUpdate.Core.AutomationModes AutomationMode
		{
			get
			{
				return (global::Torritix.CommandUpdate.Core.AutomationModes)this["AutomationMode"];
			}
			set
			{
				this["AutomationMode"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"0")]
		public int RebootWait
		{
			get
			{
				return (int)this["RebootWait"];
			}
			set
			{
				this["RebootWait"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterCriticality_Urgent
		{
			get
			{
				return (bool)this["FilterCriticality_Urgent"];
			}
			set
			{
				this["FilterCriticality_Urgent"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterCriticality_Recommended
		{
			get
			{
				return (bool)this["FilterCriticality_Recommended"];
			}
			set
			{
				this["FilterCriticality_Recommended"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterCriticality_Optional
		{
			get
			{
				return (bool)this["FilterCriticality_Optional"];
			}
			set
			{
				this["FilterCriticality_Optional"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterUpdateType_Application
		{
			get
			{
				return (bool)this["FilterUpdateType_Application"];
			}
			set
			{
				this["FilterUpdateType_Application"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterUpdateType_BIOS
		{
			get
			{
				return (bool)this["FilterUpdateType_BIOS"];
			}
			set
			{
				this["FilterUpdateType_BIOS"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterUpdateType_Driver
		{
			get
			{
				return (bool)this["FilterUpdateType_Driver"];
			}
			set
			{
				this["FilterUpdateType_Driver"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterUpdateType_Firmware
		{
			get
			{
				return (bool)this["FilterUpdateType_Firmware"];
			}
			set
			{
				this["FilterUpdateType_Firmware"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterUpdateType_Utility
		{
			get
			{
				return (bool)this["FilterUpdateType_Utility"];
			}
			set
			{
				this["FilterUpdateType_Utility"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterUpdateType_Other
		{
			get
			{
				return (bool)this["FilterUpdateType_Other"];
			}
			set
			{
				this["FilterUpdateType_Other"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"False")]
		public bool FilterUpdateType_Patch
		{
			get
			{
				return (bool)this["FilterUpdateType_Patch"];
			}
			set
			{
				this["FilterUpdateType_Patch"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterDeviceCategory_Audio
		{
			get
			{
				return (bool)this["FilterDeviceCategory_Audio"];
			}
			set
			{
				this["FilterDeviceCategory_Audio"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterDeviceCategory_Chipset
		{
			get
			{
				return (bool)this["FilterDeviceCategory_Chipset"];
			}
			set
			{
				this["FilterDeviceCategory_Chipset"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterDeviceCategory_Input
		{
			get
			{
				return (bool)this["FilterDeviceCategory_Input"];
			}
			set
			{
				this["FilterDeviceCategory_Input"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterDeviceCategory_Network
		{
			get
			{
				return (bool)this["FilterDeviceCategory_Network"];
			}
			set
			{
				this["FilterDeviceCategory_Network"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterDeviceCategory_Storage
		{
			get
			{
				return (bool)this["FilterDeviceCategory_Storage"];
			}
			set
			{
				this["FilterDeviceCategory_Storage"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterDeviceCategory_Video
		{
			get
			{
				return (bool)this["FilterDeviceCategory_Video"];
			}
			set
			{
				this["FilterDeviceCategory_Video"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterDeviceCategory_Security
		{
			get
			{
				return (bool)this["FilterDeviceCategory_Security"];
			}
			set
			{
				this["FilterDeviceCategory_Security"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterDeviceCategory_Docks
		{
			get
			{
				return (bool)this["FilterDeviceCategory_Docks"];
			}
			set
			{
				this["FilterDeviceCategory_Docks"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool FilterDeviceCategory_Other
		{
			get
			{
				return (bool)this["FilterDeviceCategory_Other"];
			}
			set
			{
				this["FilterDeviceCategory_Other"] = value;
			}
		}
	}
}
