using System;
using System.IO;
using Microsoft.Win32;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Preferences;
using Xunit;

// Tests set process environment variables (TORRITIX_HOST, XDG_DATA_HOME) that the code under
// every other test reads, and a setenv beside another thread's getenv can crash the runtime: the
// test collections run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.CommandUpdate.Tests.Foundation
{
    /// <summary>
    /// Tests that change the process-wide settings (storage mode, settings file, log folder) run
    /// one after the other in this collection.
    /// </summary>
    [CollectionDefinition(Name)]
    public class GlobalSettingsCollection
    {
        public const string Name = "Global settings";
    }

    /// <summary>
    /// Points the settings at a fresh temporary settings file or registry key and the log at a
    /// temporary folder; disposing removes them and puts the defaults back.
    /// </summary>
    internal sealed class SettingsScope : IDisposable
    {
        private readonly string _savedFilePath = ProviderAccess.FilePath;
        private readonly PreferencesSettingsProviderModes _savedMode = PreferencesSettingsProvider.Mode;
        private readonly string _savedRegistryPath = PreferencesSettingsProvider.SettingsRegistryPath;

        public SettingsScope(PreferencesSettingsProviderModes mode)
        {
            Directory = Path.Combine(Path.GetTempPath(), "tcu-test-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            ProviderAccess.FilePath = Path.Combine(Directory, "Settings.xml");
            RegistryKey = @"HKEY_CURRENT_USER\Software\TorritixCommandUpdateTests" + Guid.NewGuid().ToString("N");
            PreferencesSettingsProvider.SettingsRegistryPath = RegistryKey;
            PreferencesSettingsProvider.Mode = mode;
            UserSettings.Default.Reload();
            InternalSettings.Default.Reload();
            UserSettings.Default.LoggingPath = Path.Combine(Directory, "Log");
        }

        public string Directory { get; }

        public string RegistryKey { get; }

        public void Dispose()
        {
            PreferencesSettingsProvider.Mode = _savedMode;
            PreferencesSettingsProvider.SettingsRegistryPath = _savedRegistryPath;
            ProviderAccess.FilePath = _savedFilePath;
            UserSettings.Default.Reload();
            InternalSettings.Default.Reload();
            Registry.CurrentUser.DeleteSubKeyTree(RegistryKey.Substring(@"HKEY_CURRENT_USER\".Length), false);
            System.IO.Directory.Delete(Directory, true);
        }

        /// <summary>
        /// Reaches the provider's settings file path, whose public setter accepts only existing files.
        /// </summary>
        private sealed class ProviderAccess : PreferencesSettingsProvider
        {
            public static string FilePath
            {
                get { return __settingsCollectionFilePath; }
                set { __settingsCollectionFilePath = value; }
            }
        }
    }
}
