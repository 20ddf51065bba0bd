using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the update history window: every install the log records (Normal entries
    /// whose data Type is Install, written with GetLogDataForDupInstall or
    /// GetLogDataForDpinstInstall), however old. The list is read again each time the window opens.
    /// </summary>
    public class UpdateHistoryViewModel
    {
        public UpdateHistoryViewModel()
        {
            History = new ObservableCollection<LogEntry>();
            ListSortState.Keep(History, GUISettings.Default.UpdateHistorySortColumn, GUISettings.Default.UpdateHistorySortDirection, sort =>
            {
                GUISettings.Default.UpdateHistorySortColumn = sort.PropertyName;
                GUISettings.Default.UpdateHistorySortDirection = sort.Direction;
            });
        }

        public ObservableCollection<LogEntry> History { get; private set; }

        public void Load()
        {
            try
            {
                List<LogEntry> installs = MainViewModel.ApiCommand.GetHistory(IsInstallEntry);

                History.Clear();
                installs.ForEach(History.Add);
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-UHVM1", ApplicationErrorType.Error, true);
            }
        }

        /// <summary>
        /// GetHistory's filter: a Normal entry whose data Type is Install.
        /// </summary>
        private static bool IsInstallEntry(XElement logEntry)
        {
            XElement data = logEntry.Element(LogEntryXmlFields.data);
            return (string)logEntry.Element(LogEntryXmlFields.level) == LogLevel.Normal.ToString()
                && data != null
                && (string)data.Element(LogDataXmlFields.Type) == LogDataType.Install;
        }
    }
}
