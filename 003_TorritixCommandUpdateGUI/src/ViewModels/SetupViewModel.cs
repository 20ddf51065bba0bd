namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the first-run setup window. The window shows the settings tabs a first run
    /// asks about (the schedule), so it edits, applies and cancels the same way as the settings
    /// window.
    /// </summary>
    public class SetupViewModel : SettingsViewModel
    {
        /// <summary>
        /// True when the program was started for the out-of-box experience (/oobe).
        /// </summary>
        public bool IsOutOfBoxExperience
        {
            get { return App.IsRunningOutOfBoxExperience; }
        }

        protected override string PageKey
        {
            get { return PageKeys.SetupPopup; }
        }
    }
}
