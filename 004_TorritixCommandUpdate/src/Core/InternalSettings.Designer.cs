namespace Torritix.CommandUpdate.Core
{


	[global::System.Configuration.SettingsProvider(typeof(global::Torritix.CommandUpdate.Preferences.PreferencesSettingsProvider))]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
	public sealed partial class InternalSettings : global::Torritix.CommandUpdate.Preferences.PolicySettingsBase
	{
		private static InternalSettings defaultInstance = (InternalSettings)global::System.Configuration.SettingsBase.Synchronized(new InternalSettings());

		public static InternalSettings Default => defaultInstance;

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"C:\Program Files (x86)\Torritix\CommandUpdate")]
		public string AppInstallationPath
		{
			get
			{
				return (string)this["AppInstallationPath"];
			}
			set
			{
				this["AppInstallationPath"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"TorritixCommandUpdateGUI.exe")]
		public string AppExeFile
		{
			get
			{
				return (string)this["AppExeFile"];
			}
			set
			{
				this["AppExeFile"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"1.0.0")]
		public string AppDisplayProductVersion
		{
			get
			{
				return (string)this["AppDisplayProductVersion"];
			}
			set
			{
				this["AppDisplayProductVersion"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"C:\ProgramData\Torritix\ClientSystemUpdate")]
		public string AppDataDirectory
		{
			get
			{
				return (string)this["AppDataDirectory"];
			}
			set
			{
				this["AppDataDirectory"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"C:\ProgramData\Torritix\CommandUpdate")]
		public string AppProgramDataDirectory
		{
			get
			{
				return (string)this["AppProgramDataDirectory"];
			}
			set
			{
				this["AppProgramDataDirectory"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"C:\ProgramData\Torritix\CommandUpdate\Temp")]
		public string DefaultTempDataDirectory
		{
			get
			{
				return (string)this["DefaultTempDataDirectory"];
			}
			set
			{
				this["DefaultTempDataDirectory"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Global\TorritixCommandUpdate")]
		public string AppMutexName
		{
			get
			{
				return (string)this["AppMutexName"];
			}
			set
			{
				this["AppMutexName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Global\TorritixCommandUpdateActivate")]
		public string AppInstanceActivateEventName
		{
			get
			{
				return (string)this["AppInstanceActivateEventName"];
			}
			set
			{
				this["AppInstanceActivateEventName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Policy.xml")]
		public string PolicyFile
		{
			get
			{
				return (string)this["PolicyFile"];
			}
			set
			{
				this["PolicyFile"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"$DEFAULT$")]
		public string DefaultPathSymbol
		{
			get
			{
				return (string)this["DefaultPathSymbol"];
			}
			set
			{
				this["DefaultPathSymbol"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"$DEFAULT$")]
		public string TorritixSymbol
		{
			get
			{
				return (string)this["TorritixSymbol"];
			}
			set
			{
				this["TorritixSymbol"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\CommandUpdate\Preferences\Settings")]
		public string RegistryPreferences
		{
			get
			{
				return (string)this["RegistryPreferences"];
			}
			set
			{
				this["RegistryPreferences"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\CommandUpdate\Preferences\AutoLaunch")]
		public string RegistryAutoLaunch
		{
			get
			{
				return (string)this["RegistryAutoLaunch"];
			}
			set
			{
				this["RegistryAutoLaunch"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce")]
		public string RegistryRunOnce
		{
			get
			{
				return (string)this["RegistryRunOnce"];
			}
			set
			{
				this["RegistryRunOnce"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\{0}")]
		public string RegistryServiceFormat
		{
			get
			{
				return (string)this["RegistryServiceFormat"];
			}
			set
			{
				this["RegistryServiceFormat"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\{0}\Start")]
		public string RegistryServiceStartFormat
		{
			get
			{
				return (string)this["RegistryServiceStartFormat"];
			}
			set
			{
				this["RegistryServiceStartFormat"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"SYSTEM\CurrentControlSet\Control\BitlockerStatus")]
		public string BitlockerStatusPath
		{
			get
			{
				return (string)this["BitlockerStatusPath"];
			}
			set
			{
				this["BitlockerStatusPath"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"BootStatus")]
		public string BitlockerStatus
		{
			get
			{
				return (string)this["BitlockerStatus"];
			}
			set
			{
				this["BitlockerStatus"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"1")]
		public string BitlockerExpectedOnValue
		{
			get
			{
				return (string)this["BitlockerExpectedOnValue"];
			}
			set
			{
				this["BitlockerExpectedOnValue"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"2")]
		public string BitlockerExpectedConvertingValue
		{
			get
			{
				return (string)this["BitlockerExpectedConvertingValue"];
			}
			set
			{
				this["BitlockerExpectedConvertingValue"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"CommandUpdateLog.xml")]
		public string LogFileName
		{
			get
			{
				return (string)this["LogFileName"];
			}
			set
			{
				this["LogFileName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"1.0")]
		public string LogVersion
		{
			get
			{
				return (string)this["LogVersion"];
			}
			set
			{
				this["LogVersion"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Torritix Command Update")]
		public string LogAppName
		{
			get
			{
				return (string)this["LogAppName"];
			}
			set
			{
				this["LogAppName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"1000")]
		public int LogPreserveEntries
		{
			get
			{
				return (int)this["LogPreserveEntries"];
			}
			set
			{
				this["LogPreserveEntries"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Off")]
		public global::Torritix.CommandUpdate.Core.DebugModes DebugMode
		{
			get
			{
				return (global::Torritix.CommandUpdate.Core.DebugModes)this["DebugMode"];
			}
			set
			{
				this["DebugMode"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string DemoMode
		{
			get
			{
				return (string)this["DemoMode"];
			}
			set
			{
				this["DemoMode"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"")]
		public string DisplaySystemName
		{
			get
			{
				return (string)this["DisplaySystemName"];
			}
			set
			{
				this["DisplaySystemName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Auto")]
		public global::Torritix.CommandUpdate.Core.SystemType DisplaySystemType
		{
			get
			{
				return (global::Torritix.CommandUpdate.Core.SystemType)this["DisplaySystemType"];
			}
			set
			{
				this["DisplaySystemType"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"PDK")]
		public global::Torritix.CommandUpdate.Core.ClientCatalogType CatalogType
		{
			get
			{
				return (global::Torritix.CommandUpdate.Core.ClientCatalogType)this["CatalogType"];
			}
			set
			{
				this["CatalogType"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"$DEFAULT$")]
		public string IsvCatalog
		{
			get
			{
				return (string)this["IsvCatalog"];
			}
			set
			{
				this["IsvCatalog"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"https://downloads.torritix.com/catalog/TorritixClientCatalog.cab")]
		public string TorritixClientRepository
		{
			get
			{
				return (string)this["TorritixClientRepository"];
			}
			set
			{
				this["TorritixClientRepository"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"https://downloads.torritix.com/catalog/TorritixClientIsvCatalog.cab")]
		public string TorritixClientIsvRepository
		{
			get
			{
				return (string)this["TorritixClientIsvRepository"];
			}
			set
			{
				this["TorritixClientIsvRepository"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"https://downloads.torritix.com/catalog/TorritixServerCatalog.cab")]
		public string TorritixServerRepository
		{
			get
			{
				return (string)this["TorritixServerRepository"];
			}
			set
			{
				this["TorritixServerRepository"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"https://downloads.torritix.com/catalog/TorritixDriverLibraryCatalog.cab")]
		public string TorritixDriverPackCatalog
		{
			get
			{
				return (string)this["TorritixDriverPackCatalog"];
			}
			set
			{
				this["TorritixDriverPackCatalog"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"^\s*torritix")]
		public string RegexIsTorritix
		{
			get
			{
				return (string)this["RegexIsTorritix"];
			}
			set
			{
				this["RegexIsTorritix"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"(notebook|laptop)")]
		public string RegexIsNotebook
		{
			get
			{
				return (string)this["RegexIsNotebook"];
			}
			set
			{
				this["RegexIsNotebook"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"server")]
		public string RegexIsServer
		{
			get
			{
				return (string)this["RegexIsServer"];
			}
			set
			{
				this["RegexIsServer"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"^([a-zA-Z]:\\|\\\\|/)")]
		public string RegexLocalCatalogPath
		{
			get
			{
				return (string)this["RegexLocalCatalogPath"];
			}
			set
			{
				this["RegexLocalCatalogPath"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"^(https?|ftp)://([a-z0-9-]+\.)*torritix\.com(/|$)")]
		public string RegexTorritixCatalogBaseLocation
		{
			get
			{
				return (string)this["RegexTorritixCatalogBaseLocation"];
			}
			set
			{
				this["RegexTorritixCatalogBaseLocation"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"$DEFAULT$")]
		public string CabCatalogPath
		{
			get
			{
				return (string)this["CabCatalogPath"];
			}
			set
			{
				this["CabCatalogPath"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"DriverLibraryCatalog.xml")]
		public string CabCatalogManifestFileName
		{
			get
			{
				return (string)this["CabCatalogManifestFileName"];
			}
			set
			{
				this["CabCatalogManifestFileName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"DriverLibraryManifest.xml")]
		public string DriverLibraryManifestFileName
		{
			get
			{
				return (string)this["DriverLibraryManifestFileName"];
			}
			set
			{
				this["DriverLibraryManifestFileName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"DownloadsCatalog.xml")]
		public string DownloadsCatalogFile
		{
			get
			{
				return (string)this["DownloadsCatalogFile"];
			}
			set
			{
				this["DownloadsCatalogFile"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Inventory.xml")]
		public string ScanInventoryFile
		{
			get
			{
				return (string)this["ScanInventoryFile"];
			}
			set
			{
				this["ScanInventoryFile"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"InventoryErrors.xml")]
		public string ScanErrorFile
		{
			get
			{
				return (string)this["ScanErrorFile"];
			}
			set
			{
				this["ScanErrorFile"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"InventoryCollector.exe")]
		public string InvColTempName
		{
			get
			{
				return (string)this["InvColTempName"];
			}
			set
			{
				this["InvColTempName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@".bak")]
		public string FileBackupExtension
		{
			get
			{
				return (string)this["FileBackupExtension"];
			}
			set
			{
				this["FileBackupExtension"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"W64")]
		public string InvColOSCodeX64
		{
			get
			{
				return (string)this["InvColOSCodeX64"];
			}
			set
			{
				this["InvColOSCodeX64"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"WIN")]
		public string InvColOSCodeX86
		{
			get
			{
				return (string)this["InvColOSCodeX86"];
			}
			set
			{
				this["InvColOSCodeX86"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"False")]
		public bool AllowInvColDowngrade
		{
			get
			{
				return (bool)this["AllowInvColDowngrade"];
			}
			set
			{
				this["AllowInvColDowngrade"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"True")]
		public bool EnableCabSignatureCheck
		{
			get
			{
				return (bool)this["EnableCabSignatureCheck"];
			}
			set
			{
				this["EnableCabSignatureCheck"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"False")]
		public bool ExternalLocalizationData
		{
			get
			{
				return (bool)this["ExternalLocalizationData"];
			}
			set
			{
				this["ExternalLocalizationData"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"1800000")]
		public int ScanTimeoutMilliseconds
		{
			get
			{
				return (int)this["ScanTimeoutMilliseconds"];
			}
			set
			{
				this["ScanTimeoutMilliseconds"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"LINUX LINUX64")]
		public string LinuxPackageTypeCodes
		{
			get
			{
				return (string)this["LinuxPackageTypeCodes"];
			}
			set
			{
				this["LinuxPackageTypeCodes"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"RequiredRebootPending DemoMode ChainedUpdateCounter")]
		public string ExportImportRemoveSettings
		{
			get
			{
				return (string)this["ExportImportRemoveSettings"];
			}
			set
			{
				this["ExportImportRemoveSettings"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"C:\ProgramData\Torritix\CommandUpdate\Log\{0}.txt")]
		public string ApplyDupLogFile
		{
			get
			{
				return (string)this["ApplyDupLogFile"];
			}
			set
			{
				this["ApplyDupLogFile"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"False")]
		public bool ApplyDupForceOption
		{
			get
			{
				return (bool)this["ApplyDupForceOption"];
			}
			set
			{
				this["ApplyDupForceOption"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"False")]
		public bool ChainedUpdateAndRebootRequired
		{
			get
			{
				return (bool)this["ChainedUpdateAndRebootRequired"];
			}
			set
			{
				this["ChainedUpdateAndRebootRequired"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"1")]
		public int ChainedUpdateCounter
		{
			get
			{
				return (int)this["ChainedUpdateCounter"];
			}
			set
			{
				this["ChainedUpdateCounter"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Torritix\CommandUpdate Chained Update")]
		public string ChainedUpdateTaskName
		{
			get
			{
				return (string)this["ChainedUpdateTaskName"];
			}
			set
			{
				this["ChainedUpdateTaskName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"<?xml version=""1.0"" encoding=""UTF-16""?>
<Task version=""1.2"" xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task"">
  <RegistrationInfo>
    <Author>Torritix</Author>
  </RegistrationInfo>
  <Triggers>
    <LogonTrigger>
      <Enabled>true</Enabled>
      <UserId>$USER_ID$</UserId>
    </LogonTrigger>
  </Triggers>
  <Principals>
    <Principal id=""Author"">
      <UserId>$USER_ID$</UserId>
      <LogonType>InteractiveToken</LogonType>
      <RunLevel>HighestAvailable</RunLevel>
    </Principal>
  </Principals>
  <Settings>
    <MultipleInstancesPolicy>IgnoreNew</MultipleInstancesPolicy>
    <DisallowStartIfOnBatteries>false</DisallowStartIfOnBatteries>
    <StopIfGoingOnBatteries>false</StopIfGoingOnBatteries>
    <StartWhenAvailable>true</StartWhenAvailable>
    <RunOnlyIfNetworkAvailable>false</RunOnlyIfNetworkAvailable>
    <Enabled>true</Enabled>
    <ExecutionTimeLimit>PT0S</ExecutionTimeLimit>
  </Settings>
  <Actions Context=""Author"">
    <Exec>
      <Command>$TASK_CMD$</Command>
      <Arguments>$TASK_ARGS$</Arguments>
    </Exec>
  </Actions>
</Task>")]
		public string ChainedUpdateTaskXml
		{
			get
			{
				return (string)this["ChainedUpdateTaskXml"];
			}
			set
			{
				this["ChainedUpdateTaskXml"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"/chainedupdate")]
		public string ChainedUpdateTaskCmdArg
		{
			get
			{
				return (string)this["ChainedUpdateTaskCmdArg"];
			}
			set
			{
				this["ChainedUpdateTaskCmdArg"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Torritix\CommandUpdate")]
		public string ScheduleTaskName
		{
			get
			{
				return (string)this["ScheduleTaskName"];
			}
			set
			{
				this["ScheduleTaskName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"<?xml version=""1.0"" encoding=""UTF-16""?>
<Task version=""1.2"" xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task"">
  <RegistrationInfo>
    <Author>Torritix</Author>
  </RegistrationInfo>
  <Triggers>
    <CalendarTrigger>
      <StartBoundary>$START_DATE_TIME$</StartBoundary>
      <Enabled>true</Enabled>
      $SCHEDULE_BY_XML$
    </CalendarTrigger>
  </Triggers>
  <Principals>
    <Principal id=""Author"">
      <UserId>$USER_ID$</UserId>
      <LogonType>InteractiveToken</LogonType>
      <RunLevel>HighestAvailable</RunLevel>
    </Principal>
  </Principals>
  <Settings>
    <MultipleInstancesPolicy>IgnoreNew</MultipleInstancesPolicy>
    <DisallowStartIfOnBatteries>false</DisallowStartIfOnBatteries>
    <StopIfGoingOnBatteries>false</StopIfGoingOnBatteries>
    <StartWhenAvailable>true</StartWhenAvailable>
    <RunOnlyIfNetworkAvailable>false</RunOnlyIfNetworkAvailable>
    <Enabled>true</Enabled>
    <ExecutionTimeLimit>PT0S</ExecutionTimeLimit>
  </Settings>
  <Actions Context=""Author"">
    <Exec>
      <Command>$TASK_CMD$</Command>
      <Arguments>$TASK_ARGS$</Arguments>
    </Exec>
  </Actions>
</Task>")]
		public string ScheduleTaskXmlTemplate
		{
			get
			{
				return (string)this["ScheduleTaskXmlTemplate"];
			}
			set
			{
				this["ScheduleTaskXmlTemplate"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"/auto")]
		public string ScheduleCmdArgs
		{
			get
			{
				return (string)this["ScheduleCmdArgs"];
			}
			set
			{
				this["ScheduleCmdArgs"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"1")]
		public string ScheduleDefaultDayOfMonth
		{
			get
			{
				return (string)this["ScheduleDefaultDayOfMonth"];
			}
			set
			{
				this["ScheduleDefaultDayOfMonth"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"Torritix\CommandUpdate Out Of Box Experience")]
		public string AutoLaunchTaskName
		{
			get
			{
				return (string)this["AutoLaunchTaskName"];
			}
			set
			{
				this["AutoLaunchTaskName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"<?xml version=""1.0"" encoding=""UTF-16""?>
<Task version=""1.2"" xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task"">
  <RegistrationInfo>
    <Author>Torritix</Author>
  </RegistrationInfo>
  <Triggers>
    <TimeTrigger>
      <StartBoundary>$START_DATE_TIME$</StartBoundary>
      <Enabled>true</Enabled>
    </TimeTrigger>
  </Triggers>
  <Principals>
    <Principal id=""Author"">
      <UserId>$USER_ID$</UserId>
      <LogonType>InteractiveToken</LogonType>
      <RunLevel>HighestAvailable</RunLevel>
    </Principal>
  </Principals>
  <Settings>
    <MultipleInstancesPolicy>IgnoreNew</MultipleInstancesPolicy>
    <DisallowStartIfOnBatteries>false</DisallowStartIfOnBatteries>
    <StopIfGoingOnBatteries>false</StopIfGoingOnBatteries>
    <StartWhenAvailable>true</StartWhenAvailable>
    <RunOnlyIfNetworkAvailable>false</RunOnlyIfNetworkAvailable>
    <Enabled>true</Enabled>
    <ExecutionTimeLimit>PT0S</ExecutionTimeLimit>
  </Settings>
  <Actions Context=""Author"">
    <Exec>
      <Command>$TASK_CMD$</Command>
      <Arguments>$TASK_ARGS$</Arguments>
    </Exec>
  </Actions>
</Task>")]
		public string AutoLaunchTaskXml
		{
			get
			{
				return (string)this["AutoLaunchTaskXml"];
			}
			set
			{
				this["AutoLaunchTaskXml"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"/oobe")]
		public string AutoLaunchTaskCmdArg
		{
			get
			{
				return (string)this["AutoLaunchTaskCmdArg"];
			}
			set
			{
				this["AutoLaunchTaskCmdArg"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"AutoLaunchTask.xml")]
		public string AutoLaunchTaskConfigurationFileName
		{
			get
			{
				return (string)this["AutoLaunchTaskConfigurationFileName"];
			}
			set
			{
				this["AutoLaunchTaskConfigurationFileName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"TorritixCommandUpdateAutoLaunch")]
		public string AutoLaunchServiceName
		{
			get
			{
				return (string)this["AutoLaunchServiceName"];
			}
			set
			{
				this["AutoLaunchServiceName"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"TorritixCommandUpdateOutOfBoxExpSetup.exe")]
		public string AutoLaunchTaskSetup
		{
			get
			{
				return (string)this["AutoLaunchTaskSetup"];
			}
			set
			{
				this["AutoLaunchTaskSetup"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"/task")]
		public string AutoLaunchSetupCmdArg
		{
			get
			{
				return (string)this["AutoLaunchSetupCmdArg"];
			}
			set
			{
				this["AutoLaunchSetupCmdArg"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue(@"False")]
		public bool IsFirstDownloadForCU
		{
			get
			{
				return (bool)this["IsFirstDownloadForCU"];
			}
			set
			{
				this["IsFirstDownloadForCU"] = value;
			}
		}
	}
}
