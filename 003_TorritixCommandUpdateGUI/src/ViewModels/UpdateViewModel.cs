namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the update page (UpdateView, CustomizeView, ReadyForInstallView): check,
    /// select, download, install, restart, driver restore, and the unattended and chained runs.
    /// Issue 10 brings its work in; until then it only has what start-up calls.
    /// </summary>
    public class UpdateViewModel
    {
        /// <summary>
        /// Starts the page: App.OnStartup calls it for unattended and chained runs, UpdateView
        /// on its first showing.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
