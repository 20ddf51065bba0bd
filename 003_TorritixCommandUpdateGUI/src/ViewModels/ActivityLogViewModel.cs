using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Torritix.Clarity.MVVM;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.GUI.Views;
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the activity log window: the Normal entries of the log over the chosen number
    /// of days, one LogEntryItem each (its details open in ActivityLogInfoView), and the export of
    /// the whole log to a text file. The list is read again each time the window opens.
    /// </summary>
    public class ActivityLogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The name LogManager.ExportLog gives the export in a folder; offered as the file name.
        /// </summary>
        private const string ExportFileName = "log.txt";

        private DelegateCommand _exportCmd;
        private DelegateCommand _closeInfoCmd;

        public ActivityLogViewModel()
        {
            LogEntries = new ObservableCollection<LogEntryItem>();
            DateRangeOptions = (LogDateRangeOption[])Enum.GetValues(typeof(LogDateRangeOption));
            ListSortState.Keep(LogEntries, GUISettings.Default.ActivityLogSortColumn, GUISettings.Default.ActivityLogSortDirection, sort =>
            {
                GUISettings.Default.ActivityLogSortColumn = sort.PropertyName;
                GUISettings.Default.ActivityLogSortDirection = sort.Direction;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<LogEntryItem> LogEntries { get; private set; }

        public LogDateRangeOption[] DateRangeOptions { get; private set; }

        /// <summary>
        /// How far back the log reaches. The option's value is its number of days, kept in the
        /// core's LogViewLastDays setting, which GetHistory's default filter reads.
        /// </summary>
        public LogDateRangeOption DateRange
        {
            get { return (LogDateRangeOption)UserSettings.Default.LogViewLastDays; }
            set
            {
                if ((int)value == UserSettings.Default.LogViewLastDays)
                {
                    return;
                }

                try
                {
                    UserSettings.Default.LogViewLastDays = (int)value;
                    UserSettings.Default.Save("LogViewLastDays");
                }
                catch (Exception ex)
                {
                    MainViewModel.ApplicationError(ex, "GUI-ALVM3", ApplicationErrorType.Error, true);
                }
                OnPropertyChanged("DateRange");
                Load();
            }
        }

        /// <summary>
        /// False while a policy sets LogViewLastDays: the range is then shown read-only, as the
        /// settings window shows policy settings.
        /// </summary>
        public bool IsDateRangeEditable { get; private set; }

        public ICommand ExportCommand
        {
            get { return _exportCmd ?? (_exportCmd = new DelegateCommand(Export)); }
        }

        /// <summary>
        /// The close button of the details window (LogEntryItem.CloseCommand of every entry).
        /// </summary>
        public ICommand CloseInfoCommand
        {
            get
            {
                return _closeInfoCmd ?? (_closeInfoCmd = new DelegateCommand(() =>
                {
                    foreach (ActivityLogInfoView view in Application.Current.Windows.OfType<ActivityLogInfoView>().ToList())
                    {
                        view.Close();
                    }
                }));
            }
        }

        /// <summary>
        /// Reads the log again: GetHistory with no filter gives the Normal entries of the last
        /// LogViewLastDays days.
        /// </summary>
        public void Load()
        {
            try
            {
                IsDateRangeEditable = !MainViewModel.ApiCommand.IsEnforcedViaPolicy("LogViewLastDays");
                OnPropertyChanged("IsDateRangeEditable");

                List<LogEntry> entries = MainViewModel.ApiCommand.GetHistory(null);

                LogEntries.Clear();
                foreach (LogEntry entry in entries)
                {
                    string type;
                    entry.Data.TryGetValue(LogDataXmlFields.Type, out type);
                    LogEntries.Add(new LogEntryItem()
                    {
                        Entry = entry,
                        DataType = type,
                        IsError = type == LogDataType.Error,
                        HasMoreInfo = entry.Data.Count > 0,
                        CloseCommand = CloseInfoCommand
                    });
                }
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-ALVM1", ApplicationErrorType.Error, true);
            }
        }

        /// <summary>
        /// Writes the whole log as text (LogManager's tab-separated lines) to the file the user
        /// picks.
        /// </summary>
        private void Export()
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog()
                {
                    FileName = ExportFileName,
                    Filter = App.LoadResource<string>("localExportLogFilter")
                };
                if (dialog.ShowDialog() == true)
                {
                    MainViewModel.ApiCommand.ExportLog(dialog.FileName);
                }
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-ALVM2", ApplicationErrorType.Error, true);
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
