/*
 * Settings storage choices: the registry (0, the default) or a settings file.
 */
namespace Torritix.CommandUpdate.Preferences
{
    public enum PreferencesSettingsProviderModes
    {
        RegistryStorage,
        SettingFileStorage
    }
}
