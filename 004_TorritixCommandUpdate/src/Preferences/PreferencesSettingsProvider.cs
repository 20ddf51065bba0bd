using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Preferences
{
    /// <summary>
    /// The settings provider of the product's settings classes. In <see cref="Mode"/>
    /// SettingFileStorage the settings are kept in the settings file (see
    /// <see cref="SettingsCollectionFileSettingsProvider"/>); in RegistryStorage each setting is a
    /// string value named after it under the key <see cref="SettingsRegistryPath"/>.
    /// A policy of a settings class is kept beside its settings: in the file
    /// &lt;ClassName&gt;.Policy.xml next to the settings file, or as the values of the subkey
    /// Policy\&lt;ClassName&gt; of the settings key.
    /// </summary>
    public class PreferencesSettingsProvider : SettingsCollectionFileSettingsProvider
    {
        private const string PolicyKey = "Policy";

        public static PreferencesSettingsProviderModes Mode { get; set; } = PreferencesSettingsProviderModes.SettingFileStorage;

        /// <summary>
        /// Registry key of the settings in RegistryStorage mode, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\...
        /// </summary>
        public static string SettingsRegistryPath { get; set; }

        private static bool IsRegistryMode
        {
            get { return Mode == PreferencesSettingsProviderModes.RegistryStorage; }
        }

        /// <summary>
        /// All saved settings of the current storage; assigning replaces them, null removes them.
        /// </summary>
        public new static SettingsCollection SavedSettingsCollection
        {
            get
            {
                if (!IsRegistryMode)
                {
                    return SettingsCollectionFileSettingsProvider.SavedSettingsCollection;
                }
                return ReadRegistryCollection(SettingsRegistryPath);
            }
            set
            {
                if (!IsRegistryMode)
                {
                    SettingsCollectionFileSettingsProvider.SavedSettingsCollection = value;
                    return;
                }
                WriteRegistryCollection(SettingsRegistryPath, value);
            }
        }

        /// <summary>
        /// Checks whether settings can be written to the current storage.
        /// </summary>
        public new static bool CanSaveSettings()
        {
            if (!IsRegistryMode)
            {
                return SettingsCollectionFileSettingsProvider.CanSaveSettings();
            }
            try
            {
                SystemRegistry reg = new SystemRegistry();
                // Writing and removing a probe value proves the key is writable.
                string probe = "CanSave" + Guid.NewGuid().ToString("N");
                reg.SetRegValue(SettingsRegistryPath, probe, string.Empty, RegistryValueKind.String);
                reg.DeleteRegValue(SettingsRegistryPath + "\\" + probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal override void SaveSetting(string name, object value)
        {
            if (!IsRegistryMode)
            {
                base.SaveSetting(name, value);
                return;
            }
            SystemRegistry reg = new SystemRegistry();
            if (value == null)
            {
                reg.DeleteRegValue(SettingsRegistryPath + "\\" + name);
            }
            else
            {
                reg.SetRegValue(SettingsRegistryPath, name, value.ToString(), RegistryValueKind.String);
            }
        }

        internal override object LoadSetting(string name, object defaultValue)
        {
            if (!IsRegistryMode)
            {
                return base.LoadSetting(name, defaultValue);
            }
            object value = new SystemRegistry().GetRegValue(SettingsRegistryPath, name, null);
            return value == null ? defaultValue : value.ToString();
        }

        public override void Reset(SettingsContext context)
        {
            if (!IsRegistryMode)
            {
                base.Reset(context);
                return;
            }
            Type type = (Type)context["SettingsClassType"];
            SystemRegistry reg = new SystemRegistry();
            foreach (PropertyInfo pi in type.GetProperties())
            {
                if (pi.DeclaringType.FullName == type.FullName && pi.PropertyType.IsPublic)
                {
                    reg.DeleteRegValue(SettingsRegistryPath + "\\" + pi.Name);
                }
            }
        }

        /// <summary>
        /// Returns the stored policy of a settings class, or null when it has none.
        /// </summary>
        internal static SettingsCollection LoadPolicy(string settingsClassName)
        {
            if (IsRegistryMode)
            {
                string key = PolicyRegistryPath(settingsClassName);
                return new SystemRegistry().RegKeyExists(key) ? ReadRegistryCollection(key) : null;
            }
            string file = PolicyFilePath(settingsClassName);
            if (file == null || !File.Exists(file))
            {
                return null;
            }
            SettingsCollection policy = new SettingsCollection();
            policy.ImportFromXml(File.ReadAllText(file));
            return policy;
        }

        /// <summary>
        /// Stores the policy of a settings class; null removes it.
        /// </summary>
        internal static void SavePolicy(string settingsClassName, SettingsCollection policy)
        {
            if (IsRegistryMode)
            {
                string key = PolicyRegistryPath(settingsClassName);
                if (policy == null)
                {
                    new SystemRegistry().DeleteRegKey(key);
                }
                else
                {
                    WriteRegistryCollection(key, policy);
                }
                return;
            }
            string file = PolicyFilePath(settingsClassName);
            if (file == null)
            {
                throw new InvalidOperationException("No settings file is set, so a policy cannot be stored.");
            }
            if (policy == null)
            {
                if (File.Exists(file))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
            }
            else
            {
                File.WriteAllText(file, policy.ExportToXml(Encoding.Unicode), Encoding.Unicode);
            }
        }

        /// <summary>
        /// Puts the policy values in place of the loaded values of a settings object, so they
        /// win over what the user saved. Names the class does not have are left out.
        /// </summary>
        internal static void ApplyPolicy(ApplicationSettingsBase settings, SettingsCollection policy)
        {
            if (policy == null)
            {
                return;
            }
            foreach (string name in policy.Keys)
            {
                SettingsPropertyValue value = settings.PropertyValues[name];
                if (value != null)
                {
                    string data = policy.ValueAs<string>(name);
                    value.SerializedValue = name.ToLower().Contains("password") && !string.IsNullOrEmpty(data) ? TryDecrypt(data) : data;
                    value.IsDirty = false;
                }
            }
        }

        /// <summary>
        /// Saves one setting of a settings object through its provider.
        /// </summary>
        internal static void SaveOne(ApplicationSettingsBase settings, string name)
        {
            // Reading the setting first loads the values if they are not loaded yet.
            object current = settings[name];
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            values.Add(settings.PropertyValues[name]);
            settings.Properties[name].Provider.SetPropertyValues(settings.Context, values);
        }

        private static string PolicyFilePath(string settingsClassName)
        {
            return string.IsNullOrEmpty(__settingsCollectionFilePath) ? null : Path.Combine(Path.GetDirectoryName(__settingsCollectionFilePath), settingsClassName + ".Policy.xml");
        }

        private static string PolicyRegistryPath(string settingsClassName)
        {
            return SettingsRegistryPath + "\\" + PolicyKey + "\\" + settingsClassName;
        }

        private static SettingsCollection ReadRegistryCollection(string key)
        {
            SettingsCollection settings = new SettingsCollection();
            foreach (KeyValuePair<string, string> value in new SystemRegistry().GetAllValueNamesAndAllValueDataFromAKey(key))
            {
                settings[value.Key] = value.Value;
            }
            return settings;
        }

        private static void WriteRegistryCollection(string key, SettingsCollection settings)
        {
            SystemRegistry reg = new SystemRegistry();
            foreach (string name in ReadRegistryCollection(key).Keys)
            {
                if (settings == null || !settings.Contains(name))
                {
                    reg.DeleteRegValue(key + "\\" + name);
                }
            }
            if (settings != null)
            {
                foreach (string name in settings.Keys)
                {
                    reg.SetRegValue(key, name, Convert.ToString(settings[name]) ?? string.Empty, RegistryValueKind.String);
                }
            }
        }
    }
}
