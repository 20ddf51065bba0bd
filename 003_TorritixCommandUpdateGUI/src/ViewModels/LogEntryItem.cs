/*
 * View model for one row in the activity log. It wraps a LogEntry with display flags that its
 * creator sets. It can open a detail dialog for the entry.
 */
using Torritix.CommandUpdate.GUI.Views;
using Torritix.CommandUpdate.Logging;
using Torritix.Clarity.MVVM;
using System.Windows.Input;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    public class LogEntryItem
    {
        public LogEntry Entry { get; set; }

        public bool HasMoreInfo { get; set; }

        public string DataType { get; set; }

        public bool IsError { get; set; }

        /// <summary>
        /// Settable from outside, so whoever builds the item decides what closing does.
        /// </summary>
        public ICommand CloseCommand { get; set; }

        private DelegateCommand _showMoreCmd = null;
        public ICommand ShowMoreInformationCommand
        {
            get
            {
                if (_showMoreCmd == null)
                {
                    _showMoreCmd = new DelegateCommand(DoShowMoreInformation);
                }
                return _showMoreCmd;
            }
        }
        /// <summary>
        /// Opens the detail view modally with this item as its data context, and blocks until the
        /// dialog is closed.
        /// </summary>
        private void DoShowMoreInformation()
        {
            new ActivityLogInfoView() { DataContext = this }.ShowDialog();
        }
    }
}
