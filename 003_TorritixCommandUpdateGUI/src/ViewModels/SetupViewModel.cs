namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the first-run setup window. Issue 11 brings its work in.
    /// </summary>
    public class SetupViewModel
    {
        /// <summary>
        /// True when the program was started for the out-of-box experience (/oobe).
        /// </summary>
        public bool IsOutOfBoxExperience
        {
            get { return App.IsRunningOutOfBoxExperience; }
        }
    }
}
