/*
 * Answers questions about the local machine and performs a few system actions, mostly by creating
 * a WMI helper for each query and reading its results. Hardware, OS and user facts are cached in
 * static fields shared by every instance for the life of the process. Flags use the UNKNOWN/NO/YES
 * values and strings count as unset while empty, so the first call queries and logs and later
 * calls return the cached value. Network, power, chassis, BitLocker, TPM and restore-point methods
 * query on every call, and Reboot makes sure its WMI call runs on an STA thread.
 */
namespace Torritix.CommandUpdate.Utilities
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Windows.Media;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
	using Torritix.CommandUpdate.Core;
	using Torritix.CommandUpdate.Logging;
	using System.Security.Principal;

	public class CurrentSystem
	{
		/// <summary>
		/// Values for the tri-state cache fields; a field still at UNKNOWN means its method has not
		/// run yet in this process.
		/// </summary>
		private const int UNKNOWN = -1;
		private const int NO = 0;
		private const int YES = 1;
		private static int _isTorritixSystem = UNKNOWN;
		private static int _isTorritixBranded = UNKNOWN;
		private static int _isTorritixOEM = UNKNOWN;
		private static int _isNotebook = UNKNOWN;
		private static int _isServer = UNKNOWN;
		private static int _isAdministrator = UNKNOWN;
		/// <summary>
		/// Starts true, so the first IsPowerAdapterConnected call logs only if the adapter is not
		/// online.
		/// </summary>
		private static bool _powerLastState = true;
		private static int _isWinXP = UNKNOWN;
		private static int _isWin8 = UNKNOWN;
		private static int _isX64 = UNKNOWN;
		/// <summary>
		/// Empty means not found yet; if WMI returns no non-empty value the field stays empty and
		/// the next call queries again.
		/// </summary>
		private static string _modelName = String.Empty;
		private static string _serviceTag = String.Empty;
		private static string _osName = String.Empty;
		private static string _biosVersion = String.Empty;
		/// <summary>
		/// Written by GetChassisType on every call; GetChassisType itself does not read it back.
		/// </summary>
		private static SystemChassisType _systemChassisType = SystemChassisType.None;

		/// <summary>
		/// Returns the current graphical performance mode.
		/// </summary>
		/// <returns></returns>
		/// <remarks>Even though the capability is saved as UInt32, the range is only 0-3 if you want to view just the
		/// rendering tier. Therefore it's safe to for the comparison before shifting bits to low bits.</remarks>
		public GraphicsPerformanceModes GraphicsPerformance()
		{
			GraphicsPerformanceModes graphicsPerformance = GraphicsPerformanceModes.HardwareRendering;
			// Tier keeps the rendering tier in its high word: 0x00020000 >> 16 gives 2, which
			// matches no case and keeps the HardwareRendering default, while 0 and 1 map to
			// software and mixed rendering.
			int currentTier = RenderCapability.Tier >> 16;
			switch (currentTier)
			{
				case 0:
					graphicsPerformance = GraphicsPerformanceModes.SoftwareRendering;
					break;
				case 1:
					graphicsPerformance = GraphicsPerformanceModes.MixedRendering;
					break;
			}

			return graphicsPerformance;
		}

		/// <summary>
		/// Returns if the current system has at least one network interface available. 
		/// </summary>
		/// <returns></returns>
		public bool IsNetworkConnectionOnline()
		{
			// Reports whether any network interface is up, not whether a remote host is reachable;
			// it is not cached and logs on every call.
			bool networkOnline = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
			LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Query Network Available" };
			entry.Data.Add("Result", networkOnline.ToString());
			Logger log = new Logger();
			log.WriteToLog(entry);
			

			return networkOnline;
		}

		public bool IsPowerAdapterConnected()
		{
			bool powerAdapterConnected = false;

			// Only PowerLineStatus.Online counts as connected; Offline and Unknown both return
			// false.
			PowerLineStatus status = new WMI().GetPowerLineStatus();
			powerAdapterConnected = status == PowerLineStatus.Online;
			// Logs only when the state differs from the previous call, so repeated polling does
			// not fill the log.
			if (powerAdapterConnected != _powerLastState)
			{
				_powerLastState = powerAdapterConnected;
				LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Power Adapter Status" };
				entry.Data.Add("Status", status.ToString());
				entry.Data.Add("Result", powerAdapterConnected.ToString());
				Logger log = new Logger();
				log.WriteToLog(entry);
			}
			return powerAdapterConnected;
		}

		/// <summary>
		/// Checks if user is adminstrator or not
		/// </summary>
		/// <returns></returns>
		public bool IsUserAdministrator()
		{
			bool isLocalAdmin = false;
			if (_isAdministrator == UNKNOWN)
			{
				WindowsIdentity identity = WindowsIdentity.GetCurrent();
				WindowsPrincipal principal = new WindowsPrincipal(identity);
				// The role check uses the identity of the current process; the first answer is
				// cached and the user name is logged once.
				isLocalAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
				_isAdministrator = (isLocalAdmin) ? YES : NO;

				Logger log = new Logger();
				LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
				entry.Data.Add("UserIdentity", identity.Name);
				entry.Data.Add("Result", isLocalAdmin.ToString());
				log.WriteToLog(entry);
			}
			else
			{
				isLocalAdmin = _isAdministrator == YES;
			}

			return isLocalAdmin;
		}


		public string GetBiosVersion()
		{
			string version = string.Empty;

			if (string.IsNullOrEmpty(_biosVersion))
			{
				//Get the version of the BIOS. Look for the SMBIOS version stored in Win32_Bios
				WMI wmi = new WMI();
				List<string> biosVersions = wmi.GetSmbiosBiosVersion();
				// Takes the first non-empty entry from WMI, while the log still records every
				// entry returned.
				foreach (string vers in biosVersions)
				{
					if (!string.IsNullOrEmpty(vers))
					{
						version = vers;
						_biosVersion = version;
						break;
					}

				}

				Logger log = new Logger();
				LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
				entry.Data.Add("Value", string.Join(" ", biosVersions));
				entry.Data.Add("Result", version);
				log.WriteToLog(entry);
			}
			else
			{
				version = _biosVersion;
			}
			return version;
		}

		/// <summary>
		/// Query current operating system and return name
		/// </summary>
		/// <returns></returns>
		public string GetOperatingSystemTitle()
		{

			string name = string.Empty;
			if (string.IsNullOrEmpty(_osName))
			{
                WMI wmi = new WMI();
                List<string> wmiOSNames = wmi.GetComputerSystemOperatingSystemName();
                foreach (string nm in wmiOSNames)
                {
                    if (!string.IsNullOrEmpty(nm))
                    {
                        name = nm;
                        _osName = name;
                        break;
                    }
                }

                Logger log = new Logger();
                LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
                entry.Data.Add("Value", string.Join(" ", wmiOSNames));
                entry.Data.Add("Result", name);
                log.WriteToLog(entry);
			}
			else 
			{
				name = _osName;
			}

			return name;
		}

		public string GetOperatingSystemFullDisplayString()
		{
			// Example: title "Windows 7 Professional " on a 64-bit OS with ServicePack "Service
			// Pack 1" and version 6.1.7601.65536 gives "Windows 7 Professional 64-bit Service Pack
			// 1 6.1.7601.65536"; Trim drops trailing spaces first.
			string operatingSystemName = GetOperatingSystemTitle().Trim();
			OperatingSystem osVersion = Environment.OSVersion;
			if (Environment.Is64BitOperatingSystem)
			{
				operatingSystemName += " 64-bit";
			}
			else
			{
				operatingSystemName += " 32-bit";
			}

		    if (!string.IsNullOrEmpty(osVersion.ServicePack))
		    {
		        operatingSystemName += " " + osVersion.ServicePack;
		    }
            operatingSystemName += " " + Environment.OSVersion.Version.ToString();
			return operatingSystemName;
		}

		/// <summary>
		/// Determine if WinXP
		/// </summary>
		/// <returns></returns>
		public bool IsWinXP()
		{
			bool winXP = false;

			if (_isWinXP == UNKNOWN)
			{
				// Any major version 5 counts, so 5.0, 5.1 and 5.2 all report true.
				winXP = (Environment.OSVersion.Version.Major == 5);
				_isWinXP = (winXP) ? YES : NO;
				Logger log = new Logger();
				LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
				entry.Data.Add("MajorVersion", Environment.OSVersion.Version.Major.ToString());
				entry.Data.Add("MinorVersion", Environment.OSVersion.Version.Minor.ToString());
				entry.Data.Add("Result", winXP.ToString());
				log.WriteToLog(entry);
			}
			else
			{
				winXP = _isWinXP == YES;
			}
			return winXP;
		}

		public bool IsWin8()
		{
			bool win8 = false;

			if (_isWin8 == UNKNOWN)
			{
				// Only exactly 6.2 counts; 6.1 or 6.3 report false.
				win8 = Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 2;
				_isWin8 = (win8) ? YES : NO;
				Logger log = new Logger();
				LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Exit function" };
				entry.Data.Add("MajorVersion", Environment.OSVersion.Version.Major.ToString());
				entry.Data.Add("MinorVersion", Environment.OSVersion.Version.Minor.ToString());
				entry.Data.Add("Result", win8.ToString());
				log.WriteToLog(entry);
			}
			else
			{
				win8 = _isWin8 == YES;
			}
			return win8;
		}

        public bool IsX64OS()
        {
            bool x64 = false;
            if (_isX64 == UNKNOWN)
            {
                // Reports the bitness of the OS, not of this process, so a 32-bit process on a
                // 64-bit OS still gets true.
                x64 = Environment.Is64BitOperatingSystem;
                _isX64 = (x64) ? YES : NO;
                Logger log = new Logger();
                LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Exit function" };
                entry.Data.Add("Result", x64.ToString());
                log.WriteToLog(entry);
            }
            else
            {
                x64 = _isX64 == YES;
            }

            return x64;
        }

		/// <summary>
		/// Validates Torritix System
		/// </summary>
		/// <returns></returns>
        public bool IsTorritixSystem()
		{
			// Both checks share one cached answer, so after the first call neither WMI nor the
			// regex in InternalSettings is consulted again until the process restarts.
			bool torritixSystem = false;
			if (_isTorritixSystem == UNKNOWN)
			{
				// Check to see if the system is made by The Torritix
				WMI wmi = new WMI();
				// Manufacturer strings are checked first; a match sets both the branded flag and
				// the system flag to YES.
				List<string> wmiManufacturers = wmi.GetComputerSystemManufacturer();

				torritixSystem = wmiManufacturers.Exists((name) =>
				{
					return Regex.IsMatch(name, InternalSettings.Default.RegexIsTorritix, RegexOptions.IgnoreCase);
				});
				_isTorritixBranded = (torritixSystem) ? YES : NO;
				_isTorritixSystem = _isTorritixBranded;
				// _isTorritixOEM is written only on this path, so it stays UNKNOWN when the
				// manufacturer matched.
				if (!torritixSystem)
				{
					// OEM strings are tried only when no manufacturer matched; a match here sets
					// the system flag to YES but leaves the branded flag at NO.
					List<string> oemStrings = wmi.GetOEMStrings();

					torritixSystem = oemStrings.Exists((name) =>
					{
						return Regex.IsMatch(name, InternalSettings.Default.RegexIsTorritix, RegexOptions.IgnoreCase);
					});

					_isTorritixSystem = (torritixSystem) ? YES : NO;
					_isTorritixOEM = _isTorritixSystem;
				}

				Logger log = new Logger();
				LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Exit function" };
				// The log records only the manufacturer values, even when the OEM strings decided
				// the result.
				entry.Data.Add("Value", string.Join(" ", wmiManufacturers));
				entry.Data.Add("Regex", InternalSettings.Default.RegexIsTorritix);
				entry.Data.Add("Result", torritixSystem.ToString());
				log.WriteToLog(entry);
			}
			else
			{
				torritixSystem = _isTorritixSystem == YES;
			}

			return torritixSystem;
		}

		public bool IsTorritixBrandedSystem()
		{
			//IsTorritixSystem sets this value. This ensures that it has actually been run.
			IsTorritixSystem();

			// A system recognised only through its OEM strings yields false here, since the
			// branded flag comes from the manufacturer check alone.
			return _isTorritixBranded == YES;
		}

		/// <summary>
		/// Returns the model name of the system
		/// </summary>
		/// <returns></returns>
		public string GetModelName()
		{
			string model = string.Empty;

			if (string.IsNullOrEmpty(_modelName))
			{
                WMI wmi = new WMI();
                // The model list is taken in WMI order and the first non-empty value wins.
                List<string> wmiModels = wmi.GetComputerSystemModel();
                foreach (string m in wmiModels)
                {
                    if (!string.IsNullOrEmpty(m))
                    {
                        model = m;
                        _modelName = model;
                        break;
                    }
                }

                Logger log = new Logger();
                LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Exit function" };
                entry.Data.Add("Value", string.Join(" ", wmiModels));
                entry.Data.Add("Result", model);
                log.WriteToLog(entry);
			}
			else
			{
				model = _modelName;
			}

			return model;
		}

		/// <summary>
		/// Returns the service tag for the system
		/// </summary>
		/// <returns></returns>
		public string GetServiceTag()
		{
			string tag = string.Empty;

			if (string.IsNullOrEmpty(_serviceTag))
			{
                WMI wmi = new WMI();
                // The service tag is read from the BIOS serial number values reported by WMI.
                List<string> wmiTags = wmi.GetBiosSerialNumber();
                foreach (string t in wmiTags)
                {
                    if (!string.IsNullOrEmpty(t))
                    {
                        tag = t;
                        _serviceTag = tag;
                        break;
                    }
                }

                Logger log = new Logger();
                LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Exit function" };
                entry.Data.Add("Value", string.Join(" ", wmiTags));
                entry.Data.Add("Result", tag);
                log.WriteToLog(entry);
			}
			else
			{
				tag = _serviceTag;
			}

			return tag;
		}

		/// <summary>
		/// Checks if system is laptop
		/// </summary>
		/// <returns></returns>
		public bool IsNotebook()
		{
			bool laptop = false;
			if (_isNotebook == UNKNOWN)
			{
				WMI wmi = new WMI();
				// Any single model string matching the notebook regex is enough. The model list is
				// queried afresh rather than taken from the GetModelName cache, and the result is
				// cached separately.
				List<string> wmiModels = wmi.GetComputerSystemModel();
				Predicate<string> compare = (model) =>
				{
					return Regex.IsMatch(model, InternalSettings.Default.RegexIsNotebook, RegexOptions.IgnoreCase);
				};
				laptop = wmiModels.Exists(compare);
				_isNotebook = laptop ? YES : NO;

				Logger log = new Logger();
				LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Exit function" };
				entry.Data.Add("Value", string.Join(" ", wmiModels));
				entry.Data.Add("Regex", InternalSettings.Default.RegexIsNotebook);
				entry.Data.Add("Result", laptop.ToString());
				log.WriteToLog(entry);
			}
			else
			{
				laptop = _isNotebook == YES;
			}
			return laptop;
		}

		/// <summary>
		/// Validates if system is server
		/// </summary>
		/// <returns></returns>
		public bool IsServer()
		{
			bool server = false;
			if (_isServer == UNKNOWN)
			{
				//Check to see if it is a Torritix Server or Chassis 
				WMI wmi = new WMI();
				// Same approach as IsNotebook with the server regex from InternalSettings; each
				// method keeps its own cached flag.
				List<string> wmiModels = wmi.GetComputerSystemModel();
				Predicate<string> compare = (model) =>
				{
					return Regex.IsMatch(model, InternalSettings.Default.RegexIsServer, RegexOptions.IgnoreCase);
				};
				server = wmiModels.Exists(compare);
				_isServer = server ? YES : NO;

				Logger log = new Logger();
				LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Exit function" };
				entry.Data.Add("Value", string.Join(" ", wmiModels));
				entry.Data.Add("Regex", InternalSettings.Default.RegexIsServer);
				entry.Data.Add("Result", server.ToString());
				log.WriteToLog(entry);
			}
			else
			{
				server = _isServer == YES;
			}

			return server;
		}

		/// <summary>
		/// Returns the chassis type of the system. See http://msdn.microsoft.com/en-us/library/aa394474(VS.85).aspx for options.
		/// </summary>
		/// <returns></returns>
		public SystemChassisType GetChassisType()
		{
			SystemChassisType type = SystemChassisType.None;
			WMI wmi = new WMI();
			int wmiType = wmi.GetSystemChassisType();
			// Values outside SystemChassisType fall back to None. Nothing is cached, so WMI is
			// queried on every call.
			if (Enum.IsDefined(typeof(SystemChassisType), wmiType))
			{
				type = (SystemChassisType)wmiType;
			}
			_systemChassisType = type;
			Logger log = new Logger();
			LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Exit function" };
			// Enum.GetName returns null for an undefined wmiType, so the log then shows no chassis
			// name while None is returned.
			entry.Data.Add("Chassistype", Enum.GetName(typeof(SystemChassisType), wmiType));
			log.WriteToLog(entry);
			return type;
		}

		/// <summary>
		/// Query the system for Boot time. 
		/// </summary>
		/// <returns></returns>
		public DateTime LastRebootTime()
		{
			WMI wmi = new WMI();
			DateTime rebootTime = wmi.LastRebootTime();

			return rebootTime;
		}

		/// <summary>
		/// Sends instruction to the system to reboot. 
		/// </summary>
		/// <returns></returns>
		public bool Reboot()
		{
			bool rebooted = false;
			// The WMI reboot needs an STA context: an STA caller runs it directly, otherwise
			// ThreadRunner is given RebootSTAExecute with ApartmentState.STA and normal priority,
			// and its bool result is returned.
			if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
			{
				rebooted = RebootSTAExecute();
			}
			else
			{
				ThreadRunner<bool> runner = new ThreadRunner<bool>(RebootSTAExecute, System.Threading.ApartmentState.STA, System.Threading.ThreadPriority.Normal);
				rebooted = runner.Start(false);
			}

			return rebooted;
		}

		/// <summary>
		/// Internal call to Reboot system. Needs to be called in an STA context.
		/// </summary>
		/// <returns></returns>
		private bool RebootSTAExecute()
		{
			WMI wmi = new WMI();
			return wmi.RebootLocalSystem();
		}

		/// <summary>
		/// Get a list of system restore points on the current system.
		/// </summary>
		/// <returns></returns>
		public List<SystemRestorePointInfo> ExistingRestorePoints()
		{
			WMI wmi = new WMI();
			List<SystemRestorePointInfo> points = wmi.GetSystemRestorePoints();

			return points;
		}

		/// <summary>
		/// End a Restore Point with given name. 
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool EndRestorePoint(string name)
		{
			// Uses DeviceDriverInstall, the same default as StartRestorePoint(string), so the
			// one-argument Start and End calls send the same type.
			return EndRestorePoint(name, SystemRestorePointType.DeviceDriverInstall);
		}

		/// <summary>
		/// End a Restore Point with given name and type. 
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public bool EndRestorePoint(string name, SystemRestorePointType type)
		{
			WMI wmi = new WMI();
			// Sends EndSystemChange; StartRestorePoint sends BeginSystemChange with the same name
			// and type arguments. The result is the success flag from WMI.
			bool success = wmi.SystemRestorePointEvent(name, type, SystemRestoreEventType.EndSystemChange);
			return success;

		}

		/// <summary>
		/// Start a new Restore point with given name and general update type. 
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool StartRestorePoint(string name)
		{
			return StartRestorePoint(name, SystemRestorePointType.DeviceDriverInstall);
		}

		/// <summary>
		/// Starts a restore point on the system by name and type. 
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public bool StartRestorePoint(string name, SystemRestorePointType type)
		{
			WMI wmi = new WMI();
			bool success = wmi.SystemRestorePointEvent(name, type, SystemRestoreEventType.BeginSystemChange);
			return success;
		}

		/// <summary>
		/// Determines if any lettered drive is currently BitLocked (or is BitLocking). 
		/// </summary>
		/// <returns></returns>
		public bool IsBitLockerEnabled()
		{
			bool isBitLocked = false;

			WMI wmi = new WMI();
			List<BitLockerInformation> infoList = wmi.GetBitLockerDriveInformation();

			// A null or empty result means no drive counts as locked. A drive whose status is
			// Unknown is treated as locked, so a single unreadable drive makes the method return
			// true.
			if (infoList != null && infoList.Count > 0)
			{
				foreach (BitLockerInformation info in infoList)
				{
					if (info.Status == BitLockerStatus.On || info.Status == BitLockerStatus.Unknown)
					{
						isBitLocked = true;
						break;
					}
				}
			}

			return isBitLocked;
		}

		public bool IsTrustedPlatformModuleUtilized()
		{
			bool isTpmUsed = false;

			WMI wmi = new WMI();
			TrustedPlatformModuleState state = wmi.GetTrustedPlatformModuleState();
			// The TPM counts as used only when the state has all three flags Enabled, Activated
			// and Owned; if any one is missing, the result is false.
			if (state.HasFlag(TrustedPlatformModuleState.Enabled) && state.HasFlag(TrustedPlatformModuleState.Activated) && state.HasFlag(TrustedPlatformModuleState.Owned))
			{
				isTpmUsed = true;
			}

			return isTpmUsed;
		}


	}
}
