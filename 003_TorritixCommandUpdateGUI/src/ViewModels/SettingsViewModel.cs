using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Scheduling;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the settings window and its tabs. It holds an editable copy of the user
    /// settings the tabs show, read by Load each time the window opens; the tabs bind to the
    /// copy by setting name ([ProxyServer]) or through the properties below. Apply writes the
    /// changed values that no policy enforces to UserSettings, checks a new download folder and
    /// sets the schedule; Cancel drops the copy. Import, export and restore defaults act on the
    /// saved settings at once and then reload the copy.
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The settings the tabs edit, besides the filters (found by name in Load).
        /// </summary>
        private static readonly string[] EditedSettings =
        {
            "DownloadPath", "Catalog", "IsAdvancedDriverRestoreEnabled", "DriverCabPath",
            "ProxyEnabled", "ProxyServer", "ProxyPort", "ProxyBypassForLocal",
            "ProxyAuthenticationEnabled", "ProxyUserName", "ProxyPassword",
            "ScheduledExecution", "ScheduledFrequency", "ScheduledDays", "ScheduledHour", "ScheduledMinute",
            "AutomationMode", "RebootWait",
        };

        /// <summary>
        /// Settings holding a path where the default symbol ($DEFAULT$) means the program's own.
        /// </summary>
        private static readonly string[] PathSettings = { "DownloadPath", "Catalog", "DriverCabPath" };

        // The choices of the lists, made once: every change notifies all properties, and a list
        // that came back as a new array would reset its selection.
        private static readonly DayOfWeek[] DayOfWeekList = (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek));
        private static readonly int[] DayOfMonthList = Enumerable.Range(1, 28).ToArray();
        private static readonly RebootWaitOption[] RebootWaitList = (RebootWaitOption[])Enum.GetValues(typeof(RebootWaitOption));

        private Dictionary<string, object> _values = new Dictionary<string, object>();
        private Dictionary<string, string> _customPaths = new Dictionary<string, string>();
        private DelegateCommand _applyCmd;
        private DelegateCommand _cancelCmd;
        private DelegateCommand _helpCmd;
        private DelegateCommand _browseDownloadPathCmd;
        private DelegateCommand _browseCatalogCmd;
        private DelegateCommand _browseDriverCabPathCmd;
        private DelegateCommand _importCmd;
        private DelegateCommand _exportCmd;
        private DelegateCommand _restoreDefaultsCmd;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The edited value of a setting, by its UserSettings name.
        /// </summary>
        public object this[string name]
        {
            get { return _values[name]; }
            set
            {
                _values[name] = value;
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// False for each setting a policy enforces: its controls are read-only.
        /// </summary>
        public Dictionary<string, bool> Editable { get; private set; }

        #region Paths

        public bool IsDefaultDownloadPath
        {
            get { return IsDefaultPath("DownloadPath"); }
            set { SetDefaultPath("DownloadPath", value); }
        }

        public string DownloadPath
        {
            get { return GetCustomPath("DownloadPath"); }
            set { SetCustomPath("DownloadPath", value); }
        }

        public bool IsDefaultCatalog
        {
            get { return IsDefaultPath("Catalog"); }
            set { SetDefaultPath("Catalog", value); }
        }

        /// <summary>
        /// One or more catalog locations (files or addresses), separated by ',' or ';'.
        /// </summary>
        public string Catalog
        {
            get { return GetCustomPath("Catalog"); }
            set { SetCustomPath("Catalog", value); }
        }

        public bool IsDefaultDriverCabPath
        {
            get { return IsDefaultPath("DriverCabPath"); }
            set { SetDefaultPath("DriverCabPath", value); }
        }

        public string DriverCabPath
        {
            get { return GetCustomPath("DriverCabPath"); }
            set { SetCustomPath("DriverCabPath", value); }
        }

        #endregion

        #region Schedule

        /// <summary>
        /// Off, or on with a weekly or monthly frequency (ScheduledExecution, ScheduledFrequency).
        /// </summary>
        public ScheduleModeOption ScheduleMode
        {
            get
            {
                if ((ScheduledExecutionModes)_values["ScheduledExecution"] == ScheduledExecutionModes.Off)
                {
                    return ScheduleModeOption.Off;
                }
                return (Frequency)_values["ScheduledFrequency"] == Frequency.Monthly ? ScheduleModeOption.Monthly : ScheduleModeOption.Weekly;
            }
            set
            {
                _values["ScheduledExecution"] = value == ScheduleModeOption.Off ? ScheduledExecutionModes.Off : ScheduledExecutionModes.On;
                if (value != ScheduleModeOption.Off)
                {
                    _values["ScheduledFrequency"] = value == ScheduleModeOption.Monthly ? Frequency.Monthly : Frequency.Weekly;
                }
                OnPropertyChanged(string.Empty);
            }
        }

        public DayOfWeek[] DaysOfWeek
        {
            get { return DayOfWeekList; }
        }

        /// <summary>
        /// 1 to 28, the days a monthly schedule keeps (ScheduleExtensions.GetDaysFromString).
        /// </summary>
        public int[] DaysOfMonth
        {
            get { return DayOfMonthList; }
        }

        /// <summary>
        /// The day of a weekly run; DayOfWeek's numbers are the scheduler's (0 is Sunday).
        /// </summary>
        public DayOfWeek ScheduleDayOfWeek
        {
            get
            {
                int[] days = ((string)_values["ScheduledDays"]).GetDaysFromString(Frequency.Weekly);
                return days.Length > 0 ? (DayOfWeek)days[0] : DayOfWeek.Sunday;
            }
            set { this["ScheduledDays"] = ((int)value).ToString(); }
        }

        /// <summary>
        /// The day of a monthly run; without a saved one, InternalSettings.ScheduleDefaultDayOfMonth.
        /// </summary>
        public int ScheduleDayOfMonth
        {
            get
            {
                int[] days = ((string)_values["ScheduledDays"]).GetDaysFromString(Frequency.Monthly);
                return days.Length > 0 ? days[0] : InternalSettings.Default.ScheduleDefaultDayOfMonth.GetIntFromString();
            }
            set { this["ScheduledDays"] = value.ToString(); }
        }

        /// <summary>
        /// The time of day of a run (ScheduledHour, ScheduledMinute), shown and typed through
        /// DateTimeToTimeStringConverter, which rounds it to a quarter hour.
        /// </summary>
        public DateTime ScheduleTime
        {
            get
            {
                return DateTime.Today.AddHours(((string)_values["ScheduledHour"]).GetIntFromString())
                                     .AddMinutes(((string)_values["ScheduledMinute"]).GetIntFromString());
            }
            set
            {
                _values["ScheduledHour"] = value.Hour.ToString();
                _values["ScheduledMinute"] = value.Minute.ToString();
                OnPropertyChanged(string.Empty);
            }
        }

        public RebootWaitOption[] RebootWaitOptions
        {
            get { return RebootWaitList; }
        }

        /// <summary>
        /// The wait before an automatic restart: the RebootWait setting holds its minutes.
        /// </summary>
        public RebootWaitOption RebootWait
        {
            get { return (RebootWaitOption)(int)_values["RebootWait"]; }
            set { this["RebootWait"] = (int)value; }
        }

        #endregion

        #region Commands

        public ICommand ApplyCommand
        {
            get { return _applyCmd ?? (_applyCmd = new DelegateCommand(Apply)); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCmd ?? (_cancelCmd = new DelegateCommand(CloseWindow)); }
        }

        public ICommand HelpCommand
        {
            get { return _helpCmd ?? (_helpCmd = new DelegateCommand(() => MainViewModel.ShowHelp(PageKey))); }
        }

        public ICommand BrowseDownloadPathCommand
        {
            get { return _browseDownloadPathCmd ?? (_browseDownloadPathCmd = new DelegateCommand(BrowseDownloadPath)); }
        }

        public ICommand BrowseCatalogCommand
        {
            get { return _browseCatalogCmd ?? (_browseCatalogCmd = new DelegateCommand(BrowseCatalog)); }
        }

        public ICommand BrowseDriverCabPathCommand
        {
            get { return _browseDriverCabPathCmd ?? (_browseDriverCabPathCmd = new DelegateCommand(BrowseDriverCabPath)); }
        }

        public ICommand ImportCommand
        {
            get { return _importCmd ?? (_importCmd = new DelegateCommand(Import)); }
        }

        public ICommand ExportCommand
        {
            get { return _exportCmd ?? (_exportCmd = new DelegateCommand(Export)); }
        }

        public ICommand RestoreDefaultsCommand
        {
            get { return _restoreDefaultsCmd ?? (_restoreDefaultsCmd = new DelegateCommand(RestoreDefaults)); }
        }

        #endregion

        /// <summary>
        /// The help page of the window.
        /// </summary>
        protected virtual string PageKey
        {
            get { return PageKeys.Settings; }
        }

        /// <summary>
        /// The saved settings the update catalog is loaded from (DupCatalog's
        /// LoadFirstAvailableUpdateSource); the core keeps a loaded catalog until CatalogRefresh.
        /// </summary>
        private static string CatalogSource
        {
            get { return string.Join("|", UserSettings.Default.Catalog, InternalSettings.Default.IsvCatalog, InternalSettings.Default.CatalogType); }
        }

        /// <summary>
        /// After the saved settings changed: a changed update source (the CatalogSource taken
        /// before) is loaded at the next check, and the update page shows the advanced driver
        /// restore setting.
        /// </summary>
        private static void SettingsSaved(string source)
        {
            if (CatalogSource != source)
            {
                MainViewModel.ApiCommand.CatalogRefresh();
            }
            MainViewModel.Update.OnPropertyChanged("IsAdvancedDriverRestoreEnabled");
        }

        /// <summary>
        /// Reads the edited copy and the policy locks from UserSettings; the window calls it each
        /// time it opens.
        /// </summary>
        public void Load()
        {
            try
            {
                // The filter settings, found by name as IsDownloadFilterInDefaultState finds them.
                List<string> filterSettings = UserSettings.Default.SearchSettingNames("^FilterCriticality|^FilterUpdateType|^FilterDeviceCategory");
                _values = new Dictionary<string, object>();
                Editable = new Dictionary<string, bool>();
                foreach (string name in EditedSettings.Concat(filterSettings))
                {
                    _values[name] = UserSettings.Default[name];
                    Editable[name] = !MainViewModel.ApiCommand.IsEnforcedViaPolicy(name);
                }
                _customPaths = new Dictionary<string, string>();
                foreach (string name in PathSettings)
                {
                    _customPaths[name] = IsDefaultPath(name) ? string.Empty : (string)_values[name];
                }
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-SVM1", ApplicationErrorType.Error, true);
            }
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Saves the changed values no policy enforces, then makes sure the download folder can be
        /// used (CreateSandboxDirectory, which falls back to the default folder), sets the
        /// schedule from the saved values (or clears it when scheduled runs are off), has the next
        /// check load a changed update source and, when the update filters changed, has the update
        /// page filter its result again; the update page shows the advanced driver restore setting.
        /// </summary>
        private void Apply()
        {
            try
            {
                foreach (string name in PathSettings)
                {
                    // A custom path left empty is the default one.
                    if (string.IsNullOrEmpty((string)_values[name]))
                    {
                        _values[name] = InternalSettings.Default.DefaultPathSymbol;
                    }
                }

                string source = CatalogSource;
                bool downloadPathChanged = false;
                bool filtersChanged = false;
                foreach (KeyValuePair<string, object> setting in _values)
                {
                    if (Editable[setting.Key] && !Equals(UserSettings.Default[setting.Key], setting.Value))
                    {
                        UserSettings.Default[setting.Key] = setting.Value;
                        downloadPathChanged |= setting.Key == "DownloadPath";
                        filtersChanged |= setting.Key.StartsWith("Filter");
                    }
                }
                UserSettings.Default.Save();
                SettingsSaved(source);

                if (downloadPathChanged)
                {
                    switch (MainViewModel.ApiCommand.CreateSandboxDirectory())
                    {
                        case CreateSandboxDirectoryResult.ValueReverted:
                            App.ShowWindowAlert("localDownloadLocationReverted");
                            break;
                        case CreateSandboxDirectoryResult.UnrecoverableError:
                            App.ShowWindowAlert("localDownloadLocationError", MessageBoxImage.Error);
                            break;
                    }
                }

                if (UserSettings.Default.ScheduledExecution == ScheduledExecutionModes.On)
                {
                    Frequency frequency = UserSettings.Default.ScheduledFrequency;
                    int day = frequency == Frequency.Monthly ? ScheduleDayOfMonth : (int)ScheduleDayOfWeek;
                    MainViewModel.ApiCommand.SetSchedule(new ScheduleInfo(frequency, new[] { day },
                        UserSettings.Default.ScheduledHour.GetIntFromString(), UserSettings.Default.ScheduledMinute.GetIntFromString()));
                }
                else
                {
                    MainViewModel.ApiCommand.ClearSchedule();
                }

                if (filtersChanged)
                {
                    MainViewModel.Update.ReFilterUpdates();
                }

                CloseWindow();
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-SVM2", ApplicationErrorType.Error, true);
            }
        }

        /// <summary>
        /// Replaces the saved settings with those of a settings file (ImportUserSettings, which also
        /// sets the schedule they hold) and shows them; a changed update source is loaded at the
        /// next check, and the update page shows the advanced driver restore setting.
        /// </summary>
        private void Import()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog() { Filter = App.LoadResource<string>("localSettingsFileFilter") };
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    string source = CatalogSource;
                    MainViewModel.ApiCommand.ImportUserSettings(dialog.FileName);
                    SettingsSaved(source);
                    Load();
                    App.ShowWindowAlert("localSettingsImported", MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    ex.Data["ImportFile"] = dialog.FileName;
                    MainViewModel.ApplicationError(ex, "GUI-SVM3", ApplicationErrorType.Error, true);
                }
            }
        }

        /// <summary>
        /// Writes the saved settings (not the unapplied edits) to a settings file.
        /// </summary>
        private void Export()
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog() { Filter = App.LoadResource<string>("localSettingsFileFilter"), DefaultExt = ".xml" };
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    MainViewModel.ApiCommand.ExportUserSettings(dialog.FileName);
                    App.ShowWindowAlert("localSettingsExported", MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    ex.Data["ExportFile"] = dialog.FileName;
                    MainViewModel.ApplicationError(ex, "GUI-SVM4", ApplicationErrorType.Error, true);
                }
            }
        }

        private void RestoreDefaults()
        {
            if (Torritix_MessageBox.Show(App.LoadResource<string>("localRestoreDefaults"), App.LoadResource<string>("localRestoreDefaultsQuestion"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    string source = CatalogSource;
                    MainViewModel.ApiCommand.RestoreDefaultSettings();
                    SettingsSaved(source);
                    Load();
                }
                catch (Exception ex)
                {
                    MainViewModel.ApplicationError(ex, "GUI-SVM5", ApplicationErrorType.Error, true);
                }
            }
        }

        private void BrowseDownloadPath()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = DownloadPath })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DownloadPath = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Adds a catalog file to the custom catalog locations.
        /// </summary>
        private void BrowseCatalog()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog() { Filter = App.LoadResource<string>("localCatalogFileFilter") };
            if (dialog.ShowDialog() == true)
            {
                Catalog = string.IsNullOrEmpty(Catalog) ? dialog.FileName : Catalog + ";" + dialog.FileName;
            }
        }

        private void BrowseDriverCabPath()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog() { Filter = App.LoadResource<string>("localDriverLibraryFileFilter") };
            if (dialog.ShowDialog() == true)
            {
                DriverCabPath = dialog.FileName;
            }
        }

        private bool IsDefaultPath(string name)
        {
            return string.Equals((string)_values[name], InternalSettings.Default.DefaultPathSymbol, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Choosing the default keeps the custom path typed so far, for when it is chosen again.
        /// </summary>
        private void SetDefaultPath(string name, bool isDefault)
        {
            this[name] = isDefault ? InternalSettings.Default.DefaultPathSymbol : _customPaths[name];
        }

        private string GetCustomPath(string name)
        {
            return _customPaths[name];
        }

        private void SetCustomPath(string name, string path)
        {
            _customPaths[name] = path;
            this[name] = path;
        }

        /// <summary>
        /// Closes the window showing this view model; a window that opens again reloads.
        /// </summary>
        private void CloseWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.DataContext == this)
                {
                    ((Torritix_Window)window).Close();
                    break;
                }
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
