using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Reads and writes registry keys and values named by full paths such as
    /// HKEY_LOCAL_MACHINE\SOFTWARE\Key (HKLM\..., HKCU\... also; a path without a hive is under
    /// HKEY_LOCAL_MACHINE). A value path is the key path followed by the value name. Both '\' and
    /// '/' separate the parts.
    /// </summary>
    public class SystemRegistry
    {
        public bool RegKeyExists(string key)
        {
            RegistryLocation location = Parse(key, false);
            using (RegistryKey regKey = Open(location, false))
            {
                return regKey != null;
            }
        }

        public void SetRegValue(string valuePath, object value, RegistryValueKind kind)
        {
            RegistryLocation location = Parse(valuePath, true);
            SetValue(location, value, kind);
        }

        public void SetRegValue(string key, string valueName, object value, RegistryValueKind kind)
        {
            RegistryLocation location = Parse(key, false);
            location.Value = valueName;
            SetValue(location, value, kind);
        }

        /// <summary>
        /// Deletes a value; a missing key or value is no error.
        /// </summary>
        public void DeleteRegValue(string valuePath)
        {
            RegistryLocation location = Parse(valuePath, true);
            using (RegistryKey regKey = Open(location, true))
            {
                if (regKey != null)
                {
                    regKey.DeleteValue(location.Value, false);
                }
            }
        }

        public object GetRegValue(string key, string valueName, object defaultValue)
        {
            RegistryLocation location = Parse(key, false);
            using (RegistryKey regKey = Open(location, false))
            {
                return regKey == null ? defaultValue : regKey.GetValue(valueName, defaultValue);
            }
        }

        public void AddValueNames_ValueData(string key, string valueName, string valueData)
        {
            SetRegValue(key, valueName, valueData, RegistryValueKind.String);
        }

        /// <summary>
        /// Deletes a key with all its subkeys and values; a missing key is no error.
        /// </summary>
        public void DeleteRegKey(string key)
        {
            RegistryLocation location = Parse(key, false);
            using (RegistryKey root = RegistryKey.OpenBaseKey(location.Hive, RegistryView.Default))
            {
                root.DeleteSubKeyTree(location.Key, false);
            }
        }

        /// <summary>
        /// Returns every value of a key as name and text; an empty dictionary when the key is missing.
        /// </summary>
        public Dictionary<string, string> GetAllValueNamesAndAllValueDataFromAKey(string key)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            RegistryLocation location = Parse(key, false);
            using (RegistryKey regKey = Open(location, false))
            {
                if (regKey != null)
                {
                    foreach (string name in regKey.GetValueNames())
                    {
                        object data = regKey.GetValue(name);
                        values[name] = data == null ? null : data.ToString();
                    }
                }
            }
            return values;
        }

        private static void SetValue(RegistryLocation location, object value, RegistryValueKind kind)
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(location.Hive, RegistryView.Default))
            using (RegistryKey regKey = root.CreateSubKey(location.Key))
            {
                if (kind == RegistryValueKind.Unknown)
                {
                    regKey.SetValue(location.Value, value);
                }
                else
                {
                    regKey.SetValue(location.Value, value, kind);
                }
            }
        }

        private static RegistryKey Open(RegistryLocation location, bool writable)
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(location.Hive, RegistryView.Default))
            {
                return root.OpenSubKey(location.Key, writable);
            }
        }

        private static RegistryLocation Parse(string path, bool hasValueName)
        {
            List<string> parts = new List<string>(path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries));
            RegistryLocation location = new RegistryLocation { Hive = RegistryHive.LocalMachine, Root = "HKEY_LOCAL_MACHINE" };
            if (parts.Count > 0)
            {
                switch (parts[0].ToUpperInvariant())
                {
                    case "HKEY_LOCAL_MACHINE": case "HKLM": location.Hive = RegistryHive.LocalMachine; break;
                    case "HKEY_CURRENT_USER": case "HKCU": location.Hive = RegistryHive.CurrentUser; break;
                    case "HKEY_CLASSES_ROOT": case "HKCR": location.Hive = RegistryHive.ClassesRoot; break;
                    case "HKEY_USERS": case "HKU": location.Hive = RegistryHive.Users; break;
                    case "HKEY_CURRENT_CONFIG": case "HKCC": location.Hive = RegistryHive.CurrentConfig; break;
                    default: parts.Insert(0, location.Root); break;
                }
                location.Root = parts[0];
                parts.RemoveAt(0);
            }
            if (hasValueName && parts.Count > 0)
            {
                location.Value = parts[parts.Count - 1];
                parts.RemoveAt(parts.Count - 1);
            }
            location.Key = string.Join("\\", parts);
            return location;
        }
    }
}
