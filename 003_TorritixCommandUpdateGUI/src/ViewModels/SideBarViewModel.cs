using System.Windows.Input;
using Torritix.Clarity.MVVM;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.GUI.Views;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// The side bar of the main window: which system this is (picture, model name, service tag,
    /// read once from the core), and the way to the other screens. Each screen opens as a dialog
    /// of the main window, which is shaded while it is open.
    /// </summary>
    public class SideBarViewModel
    {
        private DelegateCommand _showUpdateHistoryCmd;
        private DelegateCommand _showActivityLogCmd;
        private DelegateCommand _showSettingsCmd;
        private DelegateCommand _showSystemDetailsCmd;
        private DelegateCommand _showHelpCmd;

        public SideBarViewModel()
        {
            SystemType = MainViewModel.ApiCommand.GetSystemType();
            SystemName = MainViewModel.ApiCommand.GetSystemModelName();
            ServiceTag = MainViewModel.ApiCommand.GetSystemServiceTag();
        }

        /// <summary>
        /// Chassis kind, shown as a picture through SystemTypeToImageConverter.
        /// </summary>
        public SystemType SystemType { get; private set; }

        public string SystemName { get; private set; }

        public string ServiceTag { get; private set; }

        public ICommand ShowUpdateHistoryCommand
        {
            get { return _showUpdateHistoryCmd ?? (_showUpdateHistoryCmd = new DelegateCommand(() => new UpdateHistoryView().ShowDialog(MainWindow.Instance.WindowStackId))); }
        }

        public ICommand ShowActivityLogCommand
        {
            get { return _showActivityLogCmd ?? (_showActivityLogCmd = new DelegateCommand(() => new ActivityLogView().ShowDialog(MainWindow.Instance.WindowStackId))); }
        }

        public ICommand ShowSettingsCommand
        {
            get { return _showSettingsCmd ?? (_showSettingsCmd = new DelegateCommand(() => new SettingsView().ShowDialog(MainWindow.Instance.WindowStackId))); }
        }

        public ICommand ShowSystemDetailsCommand
        {
            get { return _showSystemDetailsCmd ?? (_showSystemDetailsCmd = new DelegateCommand(() => new SystemDetailsView().ShowDialog(MainWindow.Instance.WindowStackId))); }
        }

        /// <summary>
        /// Help for the page the side bar sits on: the update page.
        /// </summary>
        public ICommand ShowHelpCommand
        {
            get { return _showHelpCmd ?? (_showHelpCmd = new DelegateCommand(() => MainViewModel.ShowHelp(PageKeys.Update))); }
        }
    }
}
