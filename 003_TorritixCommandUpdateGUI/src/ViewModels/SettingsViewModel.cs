namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the settings window and its tabs. Issue 11 brings its work in.
    /// </summary>
    public class SettingsViewModel
    {
    }
}
