/*
 * Reads system facts through WMI (model, manufacturer, OEM strings, BIOS serial number and
 * version, OS caption, last boot time, battery state, chassis type, BitLocker volume protection
 * and TPM flags). It also calls WMI methods to reboot, create a restore point and change a
 * service. Each public method stands alone: it builds its own Logger, logs entry, runs a WQL query
 * or a class call, and logs scope, query and result. On ManagementException it copies that context
 * into the exception's Data before logging it. The model, OEM, manufacturer, BIOS, OS name, boot
 * time and chassis readers rethrow, while the others return a fallback; the private InvokeMethod
 * helper reads one output value for the BitLocker and TPM methods.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Management;
using System.Windows.Forms;

using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Provides access to Windows Instrumentation for various types of System Information.
    /// </summary>
    public class WMI
    {
        /// <summary>
        /// The path names both the namespace and the class after the colon, so ManagementClass can
        /// be built from it alone, without a separate scope.
        /// </summary>
        private const string BITLOCKER_CLASS_PATH = @"root\cimv2\Security\MicrosoftVolumeEncryption:Win32_EncryptableVolume";
        private const string BITLOCKER_PROPERTY_DRIVE_LETTER = "DriveLetter";
        private const string BITLOCKER_METHOD_GETPROTECTIONSTATUS = "GetProtectionStatus";

        private const string TPM_CLASS_PATH = @"root\cimv2\Security\MicrosoftTpm:Win32_Tpm";
        /// <summary>
        /// Each of these three methods is invoked once on the TPM instance, and a true output sets
        /// the matching TrustedPlatformModuleState flag.
        /// </summary>
        private const string TPM_METHOD_ISACTIVATED = "IsActivated";
        private const string TPM_METHOD_ISENABLED = "IsEnabled";
        private const string TPM_METHOD_ISOWNED = "IsOwned";

        /// <summary>
        /// Returns one Model string for each Win32_ComputerSystem instance, in enumeration order,
        /// or an empty list when the query yields none.
        /// </summary>
        public List<String> GetComputerSystemModel()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            List<string> results = new List<string>();

            string scope = @"root\CIMV2";
            string query = "SELECT Model FROM Win32_ComputerSystem";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        // ToString is called on the raw property value, so a null Model raises
                        // NullReferenceException, which the ManagementException handler below does
                        // not catch.
                        results.Add(instance["Model"].ToString());
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                // Results are joined with commas for the log, so two values "A" and "B" log as
                // "A,B" and an empty list logs an empty string.
                entry.Data.Add("Result", String.Join(",", results.ToArray()));
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                // Scope and query go into the exception's Data so the logged record shows what
                // failed, and the bare throw keeps the original stack trace for the caller.
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
                throw;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            log.WriteToLog(entry);

            return results;
        }

        /// <summary>
        /// Flattens the OEMStringArray of every Win32_ComputerSystem instance into one list, so two
        /// instances with two strings each give four entries.
        /// </summary>
        public List<String> GetOEMStrings()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            List<string> results = new List<string>();

            string scope = @"root\CIMV2";
            string query = "SELECT OEMStringArray FROM Win32_ComputerSystem";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        // The per-instance try means a null array (NullReferenceException at
                        // Length) or a failed cast is only logged at Debug level, and the loop
                        // goes on with the next instance instead of reaching the outer handler.
                        try
                        {
                            string[] oemStrings = (string[])instance["OEMStringArray"];
                            if (oemStrings.Length > 0)
                            {
                                results.AddRange(oemStrings);
                            }
                        }
                        catch (Exception ex)
                        {
                            entry = new LogEntry
                            {
                                Level = LogLevel.Debug,
                                Message = "WMI Result Conversion Error"
                            };
                            entry.Data.Add("Message", ex.Message);
                            log.WriteToLog(entry);
                        }
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                entry.Data.Add("Result", String.Join(",", results.ToArray()));
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
                throw;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            log.WriteToLog(entry);

            return results;
        }

        /// <summary>
        /// Same query pattern as the model reader, returning one Manufacturer string per
        /// Win32_ComputerSystem instance and rethrowing any ManagementException after logging.
        /// </summary>
        public List<String> GetComputerSystemManufacturer()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            List<string> results = new List<string>();

            string scope = @"root\CIMV2";
            string query = "SELECT Manufacturer FROM Win32_ComputerSystem";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        results.Add(instance["Manufacturer"].ToString());
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                entry.Data.Add("Result", String.Join(",", results.ToArray()));
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
                throw;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            log.WriteToLog(entry);

            return results;
        }

        /// <summary>
        /// The service tag is the serial number of Win32_BIOS, not a Win32_ComputerSystem
        /// property.
        /// </summary>
        public List<String> GetBiosSerialNumber()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            List<string> results = new List<string>();

            string scope = @"root\CIMV2";
            string query = "SELECT SerialNumber FROM Win32_BIOS";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        // One entry per Win32_BIOS instance, and as with the other readers a null
                        // property value throws outside the ManagementException handler.
                        results.Add(instance["SerialNumber"].ToString());
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                entry.Data.Add("Result", String.Join(",", results.ToArray()));
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
                throw;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            log.WriteToLog(entry);

            return results;
        }

        /// <summary>
        /// Returns the Caption of each Win32_OperatingSystem instance; unlike RebootLocalSystem and
        /// LastRebootTime, this query has no Primary filter.
        /// </summary>
        public List<String> GetComputerSystemOperatingSystemName()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            List<string> results = new List<string>();

            string scope = @"root\CIMV2";
            string query = "SELECT Caption FROM Win32_OperatingSystem";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        results.Add(instance["Caption"].ToString());
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                entry.Data.Add("Result", String.Join(",", results.ToArray()));
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
                throw;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            log.WriteToLog(entry);

            return results;
        }

        /// <summary>
        /// Returns true once the Reboot method call on the first primary OS instance returns
        /// without a ManagementException; false when no instance matches or every call fails.
        /// </summary>
        public bool RebootLocalSystem()
        {
            bool success = false;

            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            string scope = @"root\CIMV2";
            // Primary = true limits the query to the operating system instance that is running, so
            // the reboot targets the local system.
            string query = "SELECT * FROM Win32_OperatingSystem WHERE Primary = true";

            try
            {
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                log.WriteToLog(entry);

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        try
                        {
                            // Reboot needs the shutdown privilege enabled in the caller's token;
                            // EnablePrivileges asks WMI to enable it, and Impersonate lets the
                            // provider act with the caller's identity.
                            instance.Scope.Options.EnablePrivileges = true;
                            instance.Scope.Options.Impersonation = ImpersonationLevel.Impersonate;
                            // Reboot takes no input parameters, so null is passed for both the
                            // arguments and the invoke options.
                            ManagementBaseObject retVal = instance.InvokeMethod("Reboot", null, null);

                            // Logging
                            entry = new LogEntry
                            {
                                Level = LogLevel.Debug,
                                Message = "WMI Method Results"
                            };
                            // ReturnValue is only logged: a nonzero WMI code still reaches the
                            // success assignment below, so true means the call returned, not that
                            // the reboot was accepted.
                            entry.Data.Add("OS", instance["Name"].ToString());
                            entry.Data.Add("ReturnValue", retVal["ReturnValue"].ToString());
                            log.WriteToLog(entry);

                            success = true;
                            // The break stops after the first instance whose call returns, so a
                            // later instance is never asked to reboot.
                            break;
                        }
                        catch (ManagementException me)
                        {
                            // A failure on one instance is logged and resets success to false, and
                            // the loop moves on to any further instance.
                            log.WriteToLog(me);
                            success = false;
                        }
                    }
                }
            }
            catch (ManagementException me)
            {
                // A failed query returns false here, before the exit entry is written.
                log.WriteToLog(me);
                return success;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            entry.Data.Add("Result", success.ToString());
            log.WriteToLog(entry);

            return success;
        }

        /// <summary>
        /// Reads from Win32_Battery whether the system runs on AC power: BatteryStatus 2 (AC, not
        /// discharging) and 6-9 (charging) mean Online, other values Offline. A system without a
        /// battery runs on AC power, so no instance gives Online; a failed query gives Unknown.
        /// </summary>
        public PowerLineStatus GetPowerLineStatus()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            PowerLineStatus powerLineStatus = PowerLineStatus.Online;

            string scope = @"root\CIMV2";
            string query = "SELECT BatteryStatus FROM Win32_Battery";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    // Only the first battery decides the result because of the break below, so a
                    // second battery that is charging is ignored.
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        UInt16 batteryStatus = (UInt16)instance["BatteryStatus"];
                        // Worked values: BatteryStatus 1 gives Offline, 2 gives Online, 8 gives
                        // Online, and 10 gives Offline because it lies outside 6 to 9.
                        powerLineStatus = (batteryStatus == 2 || (batteryStatus >= 6 && batteryStatus <= 9)) ? PowerLineStatus.Online : PowerLineStatus.Offline;
                        break;
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                entry.Data.Add("Result", powerLineStatus.ToString());
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
                // Unlike the readers that rethrow, this method swallows the exception and reports
                // Unknown, so callers must treat Unknown as a distinct case.
                powerLineStatus = PowerLineStatus.Unknown;
            }

            return powerLineStatus;
        }

        public DateTime LastRebootTime()
        {
            // When no primary OS instance is returned, the result stays at the current UTC time,
            // so the caller sees a boot time of now.
            DateTime lastBootTime = DateTime.Now.ToUniversalTime();

            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            string scope = @"root\CIMV2";
            string query = "SELECT LastBootUpTime FROM Win32_OperatingSystem WHERE Primary = true";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        // LastBootUpTime is a DMTF datetime string; ManagementDateTimeConverter
                        // turns it into a local DateTime, which is then converted to UTC. If
                        // several instances came back, the last one would win.
                        lastBootTime = ManagementDateTimeConverter.ToDateTime(instance["LastBootUpTime"].ToString()).ToUniversalTime();
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                entry.Data.Add("Result", lastBootTime.ToString());
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
                throw;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            log.WriteToLog(entry);

            return lastBootTime;
        }

        /// <summary>
        /// Lists the System Restore points as SystemRestorePointInfo objects, one per SystemRestore
        /// instance.
        /// </summary>
        public List<SystemRestorePointInfo> GetSystemRestorePoints()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            List<SystemRestorePointInfo> points = new List<SystemRestorePointInfo>();

            // The SystemRestore class lives in root\DEFAULT, not root\CIMV2, so this scope differs
            // from the other queries.
            string scope = @"root\DEFAULT";
            string query = "SELECT * FROM SystemRestore";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        SystemRestorePointInfo point = new SystemRestorePointInfo(instance);
                        points.Add(point);
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                entry.Data.Add("Result", String.Format("{0} System Restore Points Found", points.Count));
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                // The exception is not rethrown: the caller receives whatever points were gathered
                // before the failure, which is an empty list if the query fails at the start.
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            log.WriteToLog(entry);

            return points;
        }

        /// <summary>
        /// Calls the static CreateRestorePoint method of SystemRestore with the given description
        /// and enum codes, and returns true only when WMI reports ReturnValue 0.
        /// </summary>
        public bool SystemRestorePointEvent(string name, SystemRestorePointType rpType, SystemRestoreEventType eType)
        {
            bool success = false;

            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            entry.Data.Add("Name", name);
            entry.Data.Add("Type", rpType.ToString());
            entry.Data.Add("Event", eType.ToString());
            log.WriteToLog(entry);

            string scope = @"root\DEFAULT";
            string className = "SystemRestore";
            string method = "CreateRestorePoint";
            try
            {
                int result = -1;

                // An empty ManagementObject pointed at the class name (not at an instance) makes
                // InvokeMethod call the class-level static method.
                using (ManagementObject managementClass = new ManagementObject())
                {
                    managementClass.Scope.Path = new ManagementPath(scope);
                    // EnablePrivileges lets WMI enable any privileges in the caller's token that
                    // the restore point call needs.
                    managementClass.Scope.Options.EnablePrivileges = true;
                    managementClass.Path.RelativePath = className;
                    using (ManagementBaseObject inParams = managementClass.GetMethodParameters(method))
                    {
                        inParams["Description"] = name;
                        // The enums are cast to int, so their numeric values are exactly what the
                        // WMI method receives and must match the codes CreateRestorePoint expects.
                        inParams["EventType"] = (int)eType;
                        inParams["RestorePointType"] = (int)rpType;
                        using (ManagementBaseObject outParams = managementClass.InvokeMethod(method, inParams, null))
                        {
                            // Convert.ToInt32 accepts the boxed unsigned return value, which a
                            // direct (int) unboxing cast would reject.
                            result = Convert.ToInt32(outParams["ReturnValue"]);
                        }
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Method Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Class", className);
                entry.Data.Add("Method", method);
                entry.Data.Add("ReturnValue", result.ToString());
                log.WriteToLog(entry);

                // Only code 0 counts as success; any other code is logged above and the method
                // returns false after writing the exit entry.
                if (result == 0)
                {
                    success = true;
                }
            }
            catch (ManagementException me)
            {
                me.Data.Add("Scope", scope);
                me.Data.Add("Class", className);
                me.Data.Add("Method", method);
                log.WriteToLog(me);
                return success;
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                ce.Data.Add("Scope", scope);
                ce.Data.Add("Class", className);
                ce.Data.Add("Method", method);
                log.WriteToLog(ce);
                return success;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            entry.Data.Add("Result", success.ToString());
            log.WriteToLog(entry);

            return success;
        }

        /// <summary>
        /// Invokes a parameterless WMI method that has one output parameter, and returns that
        /// output only when the method's return code is 0; otherwise, or on ManagementException, it
        /// returns null.
        /// </summary>
        private Object InvokeMethod(ManagementObject classInstance, string methodName)
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            if (classInstance != null)
            {
                entry.Data.Add("Class", classInstance.ClassPath.ToString());
            }
            else
            {
                // A null instance is logged as the text "null" so the entry is still written
                // before the guard below skips the call.
                entry.Data.Add("Class", "null");
            }
            entry.Data.Add("Method", methodName);
            log.WriteToLog(entry);

            Object output = null;

            try
            {
                // With a null instance or a blank method name, no call is made and null is
                // returned.
                if (classInstance != null && !String.IsNullOrWhiteSpace(methodName))
                {
                    // The one-element array is passed to InvokeMethod(string, object[]), which
                    // writes the method's output parameters back into the array, so element 0
                    // receives the single output value.
                    Object[] methodArgs = { null };

                    uint retVal = (UInt32)classInstance.InvokeMethod(methodName, methodArgs);
                    // A nonzero return code leaves output null, which callers cannot tell apart
                    // from a thrown ManagementException.
                    if (retVal == 0)
                    {
                        output = methodArgs[0];
                    }

                    // Logging
                    entry = new LogEntry
                    {
                        Level = LogLevel.Debug,
                        Message = "WMI Method Results"
                    };
                    entry.Data.Add("Class", classInstance.ClassPath.ToString());
                    entry.Data.Add("Method", methodName);
                    entry.Data.Add("ReturnValue", output == null ? "null" : output.ToString());
                    log.WriteToLog(entry);
                }
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Class", classInstance != null ? classInstance.ClassPath.ToString() : "null");
                ex.Data.Add("Method", methodName);
                // The exception is logged and swallowed, so callers such as the BitLocker and TPM
                // readers get null and apply their own default.
                log.WriteToLog(ex);
            }

            return output;
        }

        /// <summary>
        /// Builds one BitLockerInformation per Win32_EncryptableVolume instance, pairing its
        /// DriveLetter with the protection status read through InvokeMethod.
        /// </summary>
        public List<BitLockerInformation> GetBitLockerDriveInformation()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            List<BitLockerInformation> results = new List<BitLockerInformation>();
            try
            {
                using (ManagementClass mc = new ManagementClass(BITLOCKER_CLASS_PATH))
                {
                    using (ManagementObjectCollection instances = mc.GetInstances())
                    {
                        // With no instances the list stays empty and no volume is reported.
                        if (instances != null && instances.Count > 0)
                        {
                            foreach (ManagementObject instance in instances)
                            {
                                string driveLetter = (string)instance[BITLOCKER_PROPERTY_DRIVE_LETTER];
                                // A failed call returns null; that volume is then Unavailable, as
                                // BitLockerInformation defaults, and the other volumes are kept.
                                BitLockerStatus status = (BitLockerStatus)(InvokeMethod(instance, BITLOCKER_METHOD_GETPROTECTIONSTATUS) ?? BitLockerStatus.Unavailable);
                                results.Add(new BitLockerInformation(driveLetter, status));
                            }
                        }
                    }
                }
            }
            catch (ManagementException mex)
            {
                // Access to the class failing is logged and swallowed; the list returned holds the
                // volumes added before the failure, which is none if GetInstances itself failed.
                mex.Data.Add("ClassPath", BITLOCKER_CLASS_PATH);
                log.WriteToLog(mex);
            }

            return results;
        }

        public TrustedPlatformModuleState GetTrustedPlatformModuleState()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            // State starts as None and only gains flags by OR, so a missing TPM instance or a
            // failed query leaves it None.
            TrustedPlatformModuleState state = TrustedPlatformModuleState.None;
            try
            {
                using (ManagementClass mc = new ManagementClass(TPM_CLASS_PATH))
                {
                    using (ManagementObjectCollection instances = mc.GetInstances())
                    {
                        if (instances != null && instances.Count > 0)
                        {
                            // only 1 TPM per system so break after we find it
                            foreach (ManagementObject instance in instances)
                            {
                                // A failed call returns null, which leaves its flag unset.
                                state |= ((bool?)InvokeMethod(instance, TPM_METHOD_ISENABLED) == true ? TrustedPlatformModuleState.Enabled : TrustedPlatformModuleState.None);
                                // Worked example: IsEnabled true, IsActivated true and IsOwned
                                // returning null give Enabled | Activated, with Owned left unset.
                                state |= ((bool?)InvokeMethod(instance, TPM_METHOD_ISACTIVATED) == true ? TrustedPlatformModuleState.Activated : TrustedPlatformModuleState.None);
                                state |= ((bool?)InvokeMethod(instance, TPM_METHOD_ISOWNED) == true ? TrustedPlatformModuleState.Owned : TrustedPlatformModuleState.None);
                                break;
                            }
                        }
                    }
                }
            }
            catch (ManagementException mex)
            {
                // Flags already set before the failure are kept, since the method returns state as
                // accumulated.
                mex.Data.Add("ClassPath", TPM_CLASS_PATH);
                log.WriteToLog(mex);
            }

            return state;
        }

        /// <summary>
        /// Returns the SMBIOSBIOSVersion of each Win32_BIOS instance; WQL class names are
        /// case-insensitive, so Win32_Bios here names the same class as Win32_BIOS above.
        /// </summary>
        public List<String> GetSmbiosBiosVersion()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            List<String> results = new List<String>();

            string scope = @"root\CIMV2";
            string query = "SELECT SmbiosBiosVersion FROM Win32_Bios";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        results.Add(instance["SmbiosBiosVersion"].ToString());
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                entry.Data.Add("Result", String.Join(",", results.ToArray()));
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
                throw;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            log.WriteToLog(entry);

            return results;
        }

        public bool ServiceTurnOnDesktopInteract(string name)
        {
            bool success = false;

            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            string scope = @"root\CIMV2";
            // The service name is placed in a WMI object path, so the name "abc" gives
            // Win32_Service.Name='abc'.
            string instance = String.Format("Win32_Service.Name='{0}'", name);

            try
            {
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Instance", instance);
                log.WriteToLog(entry);

                ManagementScope mgmtScope = new ManagementScope(scope)
                {
                    Options =
                    {
                        EnablePrivileges = true,
                        Impersonation = ImpersonationLevel.Impersonate
                    }
                };
                // Connect throws ManagementException if the namespace cannot be reached, which the
                // outer handler logs before returning false.
                mgmtScope.Connect();

                using (var service = new ManagementObject(instance))
                {
                    try
                    {
                        // Only DesktopInteract is set in the parameters of the Change method.
                        ManagementBaseObject inParams = service.GetMethodParameters("Change");
                        inParams["DesktopInteract"] = true;

                        ManagementBaseObject outParams = service.InvokeMethod("Change", inParams, null);

                        // Logging
                        entry = new LogEntry
                        {
                            Level = LogLevel.Debug,
                            Message = "WMI Method Results"
                        };
                        entry.Data.Add("Service", name);
                        entry.Data.Add("ReturnValue", outParams["ReturnValue"].ToString());
                        log.WriteToLog(entry);

                        // Success means the Change call returned; its ReturnValue is only logged,
                        // so a nonzero WMI code still yields true.
                        success = true;
                    }
                    catch (ManagementException me)
                    {
                        log.WriteToLog(me);
                        success = false;
                    }
                }
            }
            catch (ManagementException me)
            {
                // Returns false before the exit entry is written, as in RebootLocalSystem.
                log.WriteToLog(me);
                return success;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            entry.Data.Add("Result", success.ToString());
            log.WriteToLog(entry);

            return success;
        }

        public int GetSystemChassisType()
        {
            Logger log = new Logger();

            // Log Entry - Function Enter
            LogEntry entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Enter function"
            };
            log.WriteToLog(entry);

            // Stays 0 when the query yields no enclosure instance.
            int chassisType = 0;

            string scope = @"root\CIMV2";
            string query = "SELECT * FROM Win32_SystemEnclosure";

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        UInt16[] chassisTypes = (UInt16[])instance["ChassisTypes"];
                        // Only the first entry of the first enclosure is used, so ChassisTypes {9,
                        // 3} gives 9. An empty array throws IndexOutOfRangeException, which the
                        // ManagementException handler does not catch.
                        chassisType = chassisTypes[0];
                        break;
                    }
                }

                // Logging
                entry = new LogEntry
                {
                    Level = LogLevel.Debug,
                    Message = "WMI Query Results"
                };
                entry.Data.Add("Scope", scope);
                entry.Data.Add("Query", query);
                entry.Data.Add("Result", chassisType.ToString());
                log.WriteToLog(entry);
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Scope", scope);
                ex.Data.Add("Query", query);
                log.WriteToLog(ex);
                // As with the other hardware readers, the exception is rethrown after logging
                // rather than turned into a default value.
                throw;
            }

            // Logging
            entry = new LogEntry
            {
                Level = LogLevel.Debug,
                Message = "Exit function"
            };
            log.WriteToLog(entry);

            return chassisType;
        }
    }
}
