using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Torritix.CommandUpdate.Preferences
{
  /// <summary>
  /// Custom settings provider that uses a single settings collection file for all settings
  /// </summary>
  public class SettingsCollectionFileSettingsProvider: CustomSettingsProviderBase
  {
    #region Protected and Internal properties

    /// <summary>
    /// Path of the Settings XML file in the file system
    /// </summary>
    public static string SettingsFilePath
    {
      get
      {
        return __settingsCollectionFilePath;
      }
      set
      {
        // Null or empty clears the path; the extension check below runs only for a non-empty
        // value.
        if (String.IsNullOrEmpty(value))
        {
          __settingsCollectionFilePath = null;
        }
        else
        {
          if (!Path.HasExtension(value) || Path.GetExtension(value).ToLower() != ".xml")
          {
            throw new ArgumentException("Settings File Path must specify an XML file extension");
          }
        }

        // A path to a file that does not exist yet is dropped to null, so this setter can only
        // point at an existing file.
        if (File.Exists(value))
        {
          __settingsCollectionFilePath = value;
        }
        else
        {
          __settingsCollectionFilePath = null;
        }
      }
    }
    /// <summary>
    /// Defaults to Settings.xml beside the running executable, not the working directory.
    /// </summary>
    protected static string __settingsCollectionFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml");

    /// <summary>
    /// Importer property access to the Saved settings collection speeds up nested operations - 
    /// saving a settings that does not currently exist may require loading all settings to determine the new
    /// value type before persisting.
    /// </summary>
    public static SettingsCollection SavedSettingsCollection
    {
      // Each read reparses the whole file into a fresh collection, so changes to the returned
      // object are not saved until it is assigned back.
      get
      {
        SettingsCollection savedSettings = new SettingsCollection();
        if (File.Exists(__settingsCollectionFilePath))
        {
          string settingsXml = File.ReadAllText(__settingsCollectionFilePath);
          savedSettings.ImportFromXml(settingsXml);
        }
        return savedSettings;
      }
      set
      {
        // Assigning null deletes the file; the attributes are reset first so a read-only file can
        // still be deleted.
        if (value == null)
        {
          File.SetAttributes(__settingsCollectionFilePath, FileAttributes.Normal);
          File.Delete(__settingsCollectionFilePath);
        }
        else
        {
          // The file is written as UTF-16 (Encoding.Unicode), matching the encoding passed to the
          // exporter.
          File.WriteAllText(__settingsCollectionFilePath, value.ExportToXml(Encoding.Unicode), Encoding.Unicode);
        }
      }
    }

    /// <summary>
    /// Checks whether the settings can be saved to the settings file object 
    /// </summary>
    /// <returns></returns>
    public static bool CanSaveSettings()
    {
      // Default
      bool settingsCanBeSaved = true;

      // With no path configured, nothing can be saved and the file system is not touched.
      if (String.IsNullOrEmpty(__settingsCollectionFilePath))
      {
        settingsCanBeSaved = false;
      }
      else
      {
        try
        {
          // Determine whether the file exists
          if (!File.Exists(__settingsCollectionFilePath))
          {
            // Create an empty collection and save it to ensure we can create the file
            var defaultCollection = new SettingsCollection();
            // Writing an empty collection proves the directory is writable; the probe file is
            // deleted again below so a missing file stays missing.
            SavedSettingsCollection = defaultCollection;

            // Ensure the file system has time to close settings file after creation
            Thread.Sleep(123);
            
            // immediately delete after ensuring our write access
            File.SetAttributes(__settingsCollectionFilePath, FileAttributes.Normal);
            // Any failure in creating or deleting the probe falls to the catch and reports false.
            File.Delete(__settingsCollectionFilePath);
          }
          else
          {
            FileAttributes attributes = File.GetAttributes(__settingsCollectionFilePath);
            bool isReadOnly = (attributes & FileAttributes.ReadOnly) > 0;
            bool isArchiveReadOnly = (attributes & FileAttributes.Archive) > 0;

            // Clearing ReadOnly or Archive replaces all attributes with Normal, so other flags on
            // the file are lost too.
            if (isReadOnly || isArchiveReadOnly)
            {
              File.SetAttributes(__settingsCollectionFilePath, FileAttributes.Normal);
            }

            // test saving back settings
            var savedSettingsCollection = SavedSettingsCollection;
            // Reads and writes the same content back as a real write test; a locked or unwritable
            // file throws and gives false.
            SavedSettingsCollection = savedSettingsCollection;
          }
        }
        catch (Exception)
        {
          settingsCanBeSaved = false;
        }
      }

      return settingsCanBeSaved;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Save a setting and persist to the settings file.  
    /// </summary>
    /// <remarks>
    /// 1. Saving a setting will overwrite the existing setting or, if no previous setting exists, create a new entry.
    /// 2. Setting the value to NULL will remove the setting from the collection.
    /// 3. Saved empty settings will be stored in the XML as a Serializable empty string with type SettingsObject.
    /// 4. Saved settings are strongly typed and must be de-serialized into the correct Type.  
    /// </remarks>
    /// <param name="name">Custom setting variable name</param>
    /// <param name="value">object to persist to XML file.  Serializable object types will be saved with their .NET Type name; strings with type="System.String."</param>
    internal override void SaveSetting(string name, object value)
    {
      // Read, change, write: each save rewrites the whole file.
      SettingsCollection settings = SavedSettingsCollection;

      if (value == null)
      {
        settings.Remove(name);
      }
      else
      {
        settings[name] = value;
      }

      SavedSettingsCollection = settings;
    }

    /// <summary>
    /// Load a saved setting from the XML file
    /// </summary>
    /// <param name="name">Custom setting variable name</param>
    /// <param name="defaultValue">value to return if the setting has NULL value / is not found in the file </param>
    /// <returns>object value of the setting</returns>
    internal override object LoadSetting(string name, object defaultValue)
    {
      // Get Value
      object value = null;
      if (File.Exists(__settingsCollectionFilePath))
      {
        var settings = SavedSettingsCollection;
        if (settings.Contains(name))
        {
          // The value comes back as a string whatever type was stored.
          value = settings.ValueAs<string>(name);
        }
      }

      if (value == null)
      {
        return defaultValue;
      }

      return value;
    }

    /// <summary>
    /// Resets settings for the current settings type
    /// </summary>
    /// <param name="context"></param>
    public override void Reset(SettingsContext context)
    {
      var settingNames = new List<string>();
      var type = (Type)context["SettingsClassType"];

      // Only public-typed properties declared on the settings class itself are reset; inherited
      // ones are kept.
      var info = type.GetProperties();
      foreach (PropertyInfo pi in info)
      {
        if (pi.DeclaringType.FullName == type.FullName && pi.PropertyType.IsPublic)
        {
          settingNames.Add(pi.Name);
        }
      }

      // Remove the specified names from the settings file
      var settings = SavedSettingsCollection;
      foreach (string name in settingNames)
      {
        if (settings.Contains(name))
        {
          settings.Remove(name);
        }
      }

      SavedSettingsCollection = settings;
    }
    #endregion
  }
}
