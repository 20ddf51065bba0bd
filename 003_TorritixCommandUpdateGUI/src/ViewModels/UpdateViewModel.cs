using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Torritix.Clarity.MVVM;
using Torritix.CommandUpdate.Apply;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.GUI.Views;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Scan;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the update page (UpdateView, CustomizeView, ReadyForInstallView): check,
    /// select, download, install, restart, driver restore, and the unattended and chained runs.
    /// Each step is one core call whose callbacks (on core worker threads) are brought back to
    /// the UI thread and move CurrentState, the visual state UpdateView shows. The call order is
    /// the one the CLI uses (UpdateConsole, DriverInstallationConsole).
    /// </summary>
    public class UpdateViewModel : INotifyPropertyChanged
    {
        #region Visual states (UpdateView.xaml)
        public const string StateWelcome = "Welcome";
        public const string StateLastUpdateRequiresRestart = "Last_Update_Requires_Restart";
        public const string StateCheckInvColUpdate = "Maintenance_Check_InvColUpdate";
        public const string StateCheckScanning = "Maintenance_Check_Scanning";
        public const string StateCheckDeterminingUpdates = "Maintenance_Check_DeterminingUpdates";
        public const string StateCheckAvailableUpdates = "Maintenance_Check_AvailableUpdates";
        public const string StateCheckNoAvailableUpdates = "Maintenance_Check_NoAvailableUpdates";
        public const string StateCheckAllUpdatesHidden = "Maintenance_Check_AllUpdatesHidden";
        public const string StateCheckModelNotSupported = "Maintenance_Check_ModelNotSupported";
        public const string StateCheckError = "Maintenance_Check_Error";
        public const string StateUpdateDownloading = "Maintenance_Update_Downloading";
        public const string StateUpdateDownloadsPartialFail = "Maintenance_Update_Downloads_PartialFail";
        public const string StateUpdateDownloadsTotalFail = "Maintenance_Update_Downloads_TotalFail";
        public const string StateUpdateDownloadsReady = "Maintenance_Update_DownloadsReady";
        public const string StateUpdateInstalling = "Maintenance_Update_Installing";
        public const string StateUpdateComplete = "Maintenance_Update_Complete";
        public const string StateUpdateCompleteWithRestart = "Maintenance_Update_CompleteWithRestart";
        public const string StateUpdateError = "Maintenance_Update_Error";
        public const string StateRestoreInvColUpdate = "Restore_Check_InvColUpdate";
        public const string StateRestoreScanning = "Restore_Scanning";
        public const string StateRestoreDetermineCabFile = "Restore_DetermineCabFile";
        public const string StateRestoreDownloading = "Restore_Downloading";
        public const string StateRestoreDownloadingFail = "Restore_Downloading_Fail";
        public const string StateRestoreExtracting = "Restore_Extracting";
        public const string StateRestoreVerify = "Restore_Verify";
        public const string StateRestoreInstalling = "Restore_Installing";
        public const string StateRestoreComplete = "Restore_Complete";
        public const string StateRestoreCompleteWithRestart = "Restore_CompleteWithRestart";
        public const string StateRestoreCabVerificationError = "Restore_CabVerificationError";
        public const string StateRestoreError = "Restore_Error";
        #endregion

        #region Private Members
        private bool _isInitialized;
        private string _currentState = StateWelcome;

        /// <summary>
        /// Raised on every new run and on cancel; a callback of an older run finds another
        /// number and is dropped, so a cancelled step never moves the page on (its complete or
        /// error callback can only end the cancel, OnUi).
        /// </summary>
        private int _runId;
        private bool _isCancelling;
        /// <summary>
        /// What ends the cancel the page waits for: the cancel callback of the step, or the step's
        /// own complete or error callback when the step ended or failed first (OnUi's endsStep).
        /// </summary>
        private Action _endCancel;
        /// <summary>
        /// The step to repeat with "retry" after an error.
        /// </summary>
        private Action _lastOperation;

        private string _progressText = string.Empty;
        private double _progressValue;
        private bool _isProgressIndeterminate = true;
        private string _resultText = string.Empty;
        private string _warningMessage = string.Empty;
        private UpdateResult _result;

        /// <summary>
        /// What the last DetermineUpdates returned, so that a change of power or BitLocker state
        /// can filter it again without a new check.
        /// </summary>
        private List<ComponentInfo> _determined;
        private List<UpdateComponent> _updates = new List<UpdateComponent>();
        private List<UpdateComponent> _downloadedUpdates = new List<UpdateComponent>();
        private List<ComponentInfo> _installList = new List<ComponentInfo>();
        private bool _isPowerWarningVisible;
        private bool _isBitLockerWarningVisible;
        private bool _isUpdatingSelection;

        /// <summary>
        /// Boot time read at the start of a check; an install that needs a restart stores it in
        /// RequiredRebootPending, so the page knows the restart is still owed until the next boot.
        /// </summary>
        private DateTime _lastSystemReboot = DateTime.Now.ToUniversalTime();
        private UpdatesProgress _installProgress;
        private int _numProgress;
        private int _numDrivers;
        private bool _isRestartRequired;

        /// <summary>
        /// Exit code of an unattended run (App.ReturnCodes).
        /// </summary>
        private App.ReturnCodes _exitCode = App.ReturnCodes.Normal;
        private bool _isUnattendedDone;
        private ReadyForInstallView _readyForInstallView;

        private DelegateCommand _checkCmd;
        private DelegateCommand _customizeCmd;
        private DelegateCommand _downloadAndInstallCmd;
        private DelegateCommand _retryDownloadsCmd;
        private DelegateCommand _installDownloadsCmd;
        private DelegateCommand _confirmInstallCmd;
        private DelegateCommand _restartCmd;
        private DelegateCommand _cancelCmd;
        private DelegateCommand _retryLastCmd;
        private DelegateCommand _closeCmd;
        private DelegateCommand _restoreCmd;
        private DelegateCommand _showCustomizeHelpCmd;
        private DelegateCommand _showReadyForInstallHelpCmd;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties
        /// <summary>
        /// Name of the visual state UpdateView shows (VisualStateHelper.State).
        /// </summary>
        public string CurrentState
        {
            get { return _currentState; }
            private set { _currentState = value; OnPropertyChanged("CurrentState"); }
        }

        public string ProgressText
        {
            get { return _progressText; }
            private set { _progressText = value; OnPropertyChanged("ProgressText"); }
        }

        /// <summary>
        /// Percent done of a download (0-100); other steps show an indeterminate bar.
        /// </summary>
        public double ProgressValue
        {
            get { return _progressValue; }
            private set { _progressValue = value; OnPropertyChanged("ProgressValue"); }
        }

        public bool IsProgressIndeterminate
        {
            get { return _isProgressIndeterminate; }
            private set { _isProgressIndeterminate = value; OnPropertyChanged("IsProgressIndeterminate"); }
        }

        /// <summary>
        /// Text of the result states (no updates, errors, download failures, driver restore).
        /// </summary>
        public string ResultText
        {
            get { return _resultText; }
            private set { _resultText = value; OnPropertyChanged("ResultText"); }
        }

        /// <summary>
        /// Outcome of the last install, shown through UpdateResultsToTextConverter.
        /// </summary>
        public UpdateResult Result
        {
            get { return _result; }
            private set { _result = value; OnPropertyChanged("Result"); }
        }

        public string WarningMessage
        {
            get { return _warningMessage; }
            private set
            {
                _warningMessage = value;
                OnPropertyChanged("WarningMessage");
                OnPropertyChanged("IsWarningMessageVisible");
            }
        }

        public bool IsWarningMessageVisible
        {
            get { return !string.IsNullOrEmpty(_warningMessage); }
        }

        /// <summary>
        /// Every update found by the last check, hidden ones included (CustomizeView).
        /// </summary>
        public List<UpdateComponent> Updates
        {
            get { return _updates; }
        }

        /// <summary>
        /// The updates of one urgency, dock solutions apart (UpdateListToSummaryTextConverter
        /// counts the ones not hidden).
        /// </summary>
        public List<UpdateComponent> CriticalUpdates
        {
            get { return GetGroup(ComponentUrgencyType.Urgent); }
        }

        public List<UpdateComponent> RecommendedUpdates
        {
            get { return GetGroup(ComponentUrgencyType.Recommended); }
        }

        public List<UpdateComponent> OptionalUpdates
        {
            get { return GetGroup(ComponentUrgencyType.Optional); }
        }

        public List<UpdateComponent> DockUpdates
        {
            get { return _updates.FindAll(update => update.Info.IsDockUpdate); }
        }

        /// <summary>
        /// Updates downloaded and waiting to be installed (ReadyForInstallView, view_downloads).
        /// </summary>
        public List<UpdateComponent> DownloadedUpdates
        {
            get { return _downloadedUpdates; }
        }

        public bool HasCriticalUpdates { get { return HasVisible(CriticalUpdates); } }
        public bool HasRecommendedUpdates { get { return HasVisible(RecommendedUpdates); } }
        public bool HasOptionalUpdates { get { return HasVisible(OptionalUpdates); } }
        public bool HasDockUpdates { get { return HasVisible(DockUpdates); } }
        public bool HasHiddenUpdates { get { return _updates.Any(update => update.IsHidden); } }
        public bool HasSelectedUpdates { get { return _updates.Any(update => update.IsSelected); } }

        /// <summary>
        /// Checked when any update of the urgency is selected; checking selects every one of
        /// them that is not hidden, unchecking clears them all.
        /// </summary>
        public bool IsCriticalSelected
        {
            get { return CriticalUpdates.Any(update => update.IsSelected); }
            set { SelectGroup(CriticalUpdates, value); }
        }

        public bool IsRecommendedSelected
        {
            get { return RecommendedUpdates.Any(update => update.IsSelected); }
            set { SelectGroup(RecommendedUpdates, value); }
        }

        public bool IsOptionalSelected
        {
            get { return OptionalUpdates.Any(update => update.IsSelected); }
            set { SelectGroup(OptionalUpdates, value); }
        }

        /// <summary>
        /// The dock solution: the dock updates are chosen together.
        /// </summary>
        public bool IsDockSelected
        {
            get { return DockUpdates.Any(update => update.IsSelected); }
            set { SelectGroup(DockUpdates, value); }
        }

        /// <summary>
        /// The last install asked for a restart that has not happened yet (the boot time stored in
        /// RequiredRebootPending is still the current one).
        /// </summary>
        public bool IsRebootPending
        {
            get
            {
                try
                {
                    return UserSettings.Default.RequiredRebootPending == MainViewModel.ApiCommand.LastSystemRebootTime().ToString();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// BIOS and firmware updates were left out because the system runs on battery.
        /// </summary>
        public bool IsPowerWarningVisible
        {
            get { return _isPowerWarningVisible; }
            private set { _isPowerWarningVisible = value; OnPropertyChanged("IsPowerWarningVisible"); }
        }

        /// <summary>
        /// BIOS and firmware updates were left out because BitLocker with TPM is on.
        /// </summary>
        public bool IsBitLockerWarningVisible
        {
            get { return _isBitLockerWarningVisible; }
            private set { _isBitLockerWarningVisible = value; OnPropertyChanged("IsBitLockerWarningVisible"); }
        }

        public bool IsDockWarningVisible
        {
            get { return IsDockSelected; }
        }

        public bool IsPrerequisiteWarningVisible
        {
            get { return _updates.Any(update => update.IsSelected && update.IsPrerequisite); }
        }

        /// <summary>
        /// A BIOS or firmware update is selected: power adapter and docks must stay connected.
        /// </summary>
        public bool IsPeripheralWarningVisible
        {
            get { return _updates.Any(update => update.IsSelected && IsBiosOrFirmware(update.Info)); }
        }

        /// <summary>
        /// This run continues a chained update, or the selection needs more than one cycle
        /// (dependencies, restart to continue).
        /// </summary>
        public bool IsChainedUpdateInfoVisible
        {
            get
            {
                return App.IsRunningChainedUpdate ||
                       _updates.Any(update => update.IsSelected && (update.Info.RequiresRebootToContinue || update.Info.HasDependency || update.Info.IsDependency));
            }
        }

        public bool IsAdvancedDriverRestoreEnabled
        {
            get { return UserSettings.Default.IsAdvancedDriverRestoreEnabled; }
        }
        #endregion

        #region Commands
        public ICommand CheckCommand
        {
            get { return _checkCmd ?? (_checkCmd = new DelegateCommand(StartCheck)); }
        }

        public ICommand CustomizeCommand
        {
            get { return _customizeCmd ?? (_customizeCmd = new DelegateCommand(ShowCustomize)); }
        }

        public ICommand DownloadAndInstallCommand
        {
            get { return _downloadAndInstallCmd ?? (_downloadAndInstallCmd = new DelegateCommand(Download)); }
        }

        public ICommand RetryDownloadsCommand
        {
            get { return _retryDownloadsCmd ?? (_retryDownloadsCmd = new DelegateCommand(RetryDownloads)); }
        }

        /// <summary>
        /// Opens ReadyForInstallView over the downloaded updates.
        /// </summary>
        public ICommand InstallDownloadsCommand
        {
            get { return _installDownloadsCmd ?? (_installDownloadsCmd = new DelegateCommand(ShowReadyForInstall)); }
        }

        /// <summary>
        /// The Install button of ReadyForInstallView.
        /// </summary>
        public ICommand ConfirmInstallCommand
        {
            get { return _confirmInstallCmd ?? (_confirmInstallCmd = new DelegateCommand(ConfirmInstall)); }
        }

        public ICommand RestartCommand
        {
            get { return _restartCmd ?? (_restartCmd = new DelegateCommand(Restart)); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCmd ?? (_cancelCmd = new DelegateCommand(Cancel)); }
        }

        public ICommand RetryLastCommand
        {
            get { return _retryLastCmd ?? (_retryLastCmd = new DelegateCommand(RetryLast)); }
        }

        /// <summary>
        /// Leaves a result and goes back to the start of the page.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCmd ?? (_closeCmd = new DelegateCommand(GoToStart)); }
        }

        public ICommand RestoreCommand
        {
            get { return _restoreCmd ?? (_restoreCmd = new DelegateCommand(StartRestore)); }
        }

        public ICommand ShowCustomizeHelpCommand
        {
            get { return _showCustomizeHelpCmd ?? (_showCustomizeHelpCmd = new DelegateCommand(() => MainViewModel.ShowHelp(PageKeys.Customize))); }
        }

        public ICommand ShowReadyForInstallHelpCommand
        {
            get { return _showReadyForInstallHelpCmd ?? (_showReadyForInstallHelpCmd = new DelegateCommand(() => MainViewModel.ShowHelp(PageKeys.ReadyForInstall))); }
        }
        #endregion

        #region Start
        /// <summary>
        /// Starts the page: App.OnStartup calls it for unattended and chained runs, UpdateView
        /// on its first showing; only the first call counts. The power and BitLocker watches
        /// refresh the warnings; unattended and chained runs check at once.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;

            try
            {
                MainViewModel.ApiCommand.SetupPowerStatusWatch(OnPowerOrBitLockerChanged);
                MainViewModel.ApiCommand.SetupBitLockerWatch(OnPowerOrBitLockerChanged);
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-UVM1", ApplicationErrorType.Error, false);
            }

            if (App.IsRunningUnattended)
            {
                // A click on the tray icon or an alert during the run hands it to the user.
                App.SetTaskTrayEventHandler(UnattendedTaskTrayEventHandler);
            }

            if (App.IsRunningChainedUpdate)
            {
                // This run is the one the chained-update task started: the task has done its job.
                MainViewModel.ApiCommand.RemoveChainedUpdate();
            }

            GoToStart();

            if ((App.IsRunningUnattended || App.IsRunningChainedUpdate) && CurrentState == StateWelcome)
            {
                StartCheck();
            }
        }

        /// <summary>
        /// The start of the page: a restart still owed blocks new checks, as in the CLI.
        /// </summary>
        private void GoToStart()
        {
            _runId++;
            CloseReadyForInstall();
            ResultText = string.Empty;
            OnPropertyChanged("IsAdvancedDriverRestoreEnabled");
            OnPropertyChanged("IsRebootPending");
            CurrentState = IsRebootPending ? StateLastUpdateRequiresRestart : StateWelcome;

            if (App.IsRunningUnattended && CurrentState == StateLastUpdateRequiresRestart)
            {
                EndUnattended(App.ReturnCodes.RebootRequired, "localUpdatePreviousRequiresRestart");
            }
        }
        #endregion

        #region Check for updates: collector update, scan, determine updates
        private void StartCheck()
        {
            _runId++;
            _lastOperation = StartCheck;
            _exitCode = App.ReturnCodes.Normal;
            WarningMessage = string.Empty;
            Result = null;

            try
            {
                _lastSystemReboot = MainViewModel.ApiCommand.LastSystemRebootTime();
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-UVM2", ApplicationErrorType.Error, false);
            }

            if (UserSettings.Default.RequiredRebootPending == _lastSystemReboot.ToString())
            {
                GoToStart();
                return;
            }

            Log(Text("localCheckStartedLog"));
            App.SetTaskTrayIcon(TaskTrayIcons.Scan);
            App.SetTaskTrayIconToolTipMessage("localCheckingForUpdates");
            UpdateInventoryCollector(StateCheckInvColUpdate, Scan);
        }

        /// <summary>
        /// Shared by both flows: brings the inventory collector up to date, then goes on to
        /// next (a failed component update does not stop the run, as in the CLI).
        /// </summary>
        private void UpdateInventoryCollector(string state, Action next)
        {
            int run = _runId;
            SetProgress(state, "localProgressComponentUpdate");
            try
            {
                MainViewModel.ApiCommand.UpdateInventoryCollector(
                    result => OnUi(run, () => UpdateInventoryCollector_Complete(result, next), endsStep: true),
                    ex => OnUi(run, () => StepFailed(ex, "GUI-UVM3"), endsStep: true));
            }
            catch (Exception ex)
            {
                StepFailed(ex, "GUI-UVM3");
            }
        }

        private void UpdateInventoryCollector_Complete(InternalUpdateResults result, Action next)
        {
            var data = new Dictionary<string, string>();
            data.Add("Name", result.InternalUpdateType.ToString());
            if (result.IsUpdateAvailable && result.IsUpdateCompleted)
            {
                data.Add("Version", result.UpdateVersion);
                Log(Text("localComponentUpdatedLog"), data);
            }
            else if (result.IsUpdateAvailable)
            {
                Log(Text("localComponentUpdateFailedLog"));
            }
            else
            {
                data.Add("Version", result.LocalVersion);
                Log(Text("localComponentCurrentLog"), data);
            }
            next();
        }

        private void Scan()
        {
            int run = _runId;
            SetProgress(StateCheckScanning, "localProgressScanning");
            try
            {
                MainViewModel.ApiCommand.ScanSystem(
                    new ScanSystemComplete(result => OnUi(run, () => Scan_Complete(result), endsStep: true)),
                    new FatalError(ex => OnUi(run, () => StepFailed(ex, "GUI-UVM4"), endsStep: true)));
            }
            catch (Exception ex)
            {
                StepFailed(ex, "GUI-UVM4");
            }
        }

        private void Scan_Complete(ScanResults result)
        {
            if (result.Exited && result.ExitCode == 0)
            {
                DetermineUpdates();
            }
            else
            {
                StepFailed(new ApplicationException(Text("localScanFailed")), "GUI-UVM4");
            }
        }

        private void DetermineUpdates()
        {
            int run = _runId;
            SetProgress(StateCheckDeterminingUpdates, "localProgressDetermining");
            try
            {
                MainViewModel.ApiCommand.DetermineUpdates(
                    (available, modelSupported, report) => OnUi(run, () => DetermineUpdates_Complete(available, modelSupported, report)),
                    ex => OnUi(run, () => StepFailed(ex, "GUI-UVM5")));
            }
            catch (Exception ex)
            {
                StepFailed(ex, "GUI-UVM5");
            }
        }

        /// <summary>
        /// The result states: model not supported, no updates, all hidden, or available. Updates
        /// hidden by the user stay in the list, marked hidden and not selected, so the customize
        /// window can show them again.
        /// </summary>
        private void DetermineUpdates_Complete(List<ComponentInfo> available, bool modelSupported, string report)
        {
            App.SetTaskTrayIcon(TaskTrayIcons.Normal);
            var data = new Dictionary<string, string>() { { "Type", "Log" }, { "Data", report } };

            if (!modelSupported)
            {
                ResultText = Text(MainViewModel.ApiCommand.CatalogIsTorritix ? "localModelNotSupported" : "localSourceModelNotSupported");
                Log(ResultText, data);
                CurrentState = StateCheckModelNotSupported;
                EndUnattended(App.ReturnCodes.Normal, null);
                return;
            }

            _determined = available ?? new List<ComponentInfo>();
            int skipped = BuildUpdateList();

            if (_updates.Count == 0)
            {
                ResultText = Text(skipped > 0 ? "localNoInstallableUpdates" : "localNoUpdates");
                Log(ResultText, data);
                CurrentState = StateCheckNoAvailableUpdates;
                EndUnattended(App.ReturnCodes.Normal, null);
            }
            else if (_updates.All(update => update.IsHidden))
            {
                ResultText = Text("localAllUpdatesHidden");
                Log(ResultText, data);
                CurrentState = StateCheckAllUpdatesHidden;
                EndUnattended(App.ReturnCodes.Normal, null);
            }
            else
            {
                Log(string.Format(Text("localUpdatesFoundLogFormat"), _updates.Count(update => !update.IsHidden)), data);
                CurrentState = StateCheckAvailableUpdates;

                // Runs nobody watches go straight on: unattended runs (unless their AutomationMode
                // only checks and tells) and the first download of a chained update.
                if (App.IsRunningUnattended && UserSettings.Default.AutomationMode == AutomationModes.ScanNotify)
                {
                    EndUnattended(App.ReturnCodes.Normal, "localUpdatesAvailableAlert");
                }
                else if (App.IsRunningUnattended || (App.IsRunningChainedUpdate && InternalSettings.Default.IsFirstDownloadForCU))
                {
                    Download();
                }
            }
        }

        /// <summary>
        /// The settings window changed the update filters: while a check's result is shown, the
        /// core filters the last check's updates again (no new scan) and the result is decided anew.
        /// </summary>
        public void ReFilterUpdates()
        {
            List<ComponentInfo> updates;
            if ((CurrentState == StateCheckAvailableUpdates || CurrentState == StateCheckAllUpdatesHidden || CurrentState == StateCheckNoAvailableUpdates) &&
                (updates = MainViewModel.ApiCommand.ReFilterUpdates()) != null)
            {
                DetermineUpdates_Complete(updates, true, string.Empty);
            }
        }

        /// <summary>
        /// Filters the determined updates as the CLI does (those matching this configuration; BIOS and firmware
        /// left out on battery or with BitLocker and TPM), marks the hidden ones and selects the
        /// rest. Returns how many were left out.
        /// </summary>
        private int BuildUpdateList()
        {
            foreach (UpdateComponent old in _updates)
            {
                old.PropertyChanged -= Update_PropertyChanged;
            }

            List<ComponentInfo> updates = _determined.Where(update => update.SystemApplicability == SystemApplicabilityType.Config).ToList();
            int skipped = 0;

            bool onBattery = !MainViewModel.ApiCommand.IsSystemPowerAdapterConnected();
            IsPowerWarningVisible = onBattery && updates.Any(IsBiosOrFirmware);
            if (onBattery)
            {
                skipped += updates.RemoveAll(IsBiosOrFirmware);
            }

            bool bitLocker = MainViewModel.ApiCommand.IsBitLockerEnabledWithTPM();
            IsBitLockerWarningVisible = bitLocker && updates.Any(IsBiosOrFirmware);
            if (bitLocker)
            {
                skipped += updates.RemoveAll(IsBiosOrFirmware);
            }

            string[] hiddenList = GetHiddenList();
            _updates = updates.Select(info => new UpdateComponent(info)).ToList();
            foreach (UpdateComponent update in _updates)
            {
                update.IsHidden = hiddenList.Contains(update.Info.ReleaseID);
                update.IsSelected = !update.IsHidden;
                update.PropertyChanged += Update_PropertyChanged;
            }

            OnSelectionChanged();
            return skipped;
        }

        /// <summary>
        /// Power adapter plugged in or out, BitLocker switched: the warnings and, while the
        /// result is shown, the list follow (the watches call from other threads).
        /// </summary>
        private void OnPowerOrBitLockerChanged()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (CurrentState == StateCheckAvailableUpdates && _determined != null)
                {
                    BuildUpdateList();
                }
            }));
        }
        #endregion

        #region Selection, customize, hide
        private List<UpdateComponent> GetGroup(ComponentUrgencyType urgency)
        {
            return _updates.FindAll(update => !update.Info.IsDockUpdate && update.Info.Urgency == urgency);
        }

        private static bool HasVisible(List<UpdateComponent> updates)
        {
            return updates.Any(update => !update.IsHidden);
        }

        private static bool IsBiosOrFirmware(ComponentInfo update)
        {
            return update.UpdateType == ComponentUpdateType.BIOS || update.UpdateType == ComponentUpdateType.Firmware;
        }

        private static string[] GetHiddenList()
        {
            return (UserSettings.Default.HiddenUpdatesList ?? string.Empty).Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private void SelectGroup(List<UpdateComponent> group, bool selected)
        {
            _isUpdatingSelection = true;
            foreach (UpdateComponent update in group)
            {
                update.IsSelected = selected && !update.IsHidden;
            }
            _isUpdatingSelection = false;
            OnSelectionChanged();
        }

        /// <summary>
        /// A change made in the customize window. Hiding deselects the update, adds it to the
        /// hidden list and logs it (Type=Hidden); showing or selecting it again takes it off the
        /// list.
        /// </summary>
        private void Update_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateComponent update = (UpdateComponent)sender;
            if (e.PropertyName == "IsSelected" && update.IsSelected && update.IsHidden)
            {
                // Selecting a hidden update shows it again.
                update.IsHidden = false;
            }
            if (e.PropertyName == "IsHidden")
            {
                List<string> hiddenList = GetHiddenList().ToList();
                if (update.IsHidden)
                {
                    update.IsSelected = false;
                    if (!hiddenList.Contains(update.Info.ReleaseID))
                    {
                        hiddenList.Add(update.Info.ReleaseID);
                    }
                    Log(string.Format(Text("localUpdateHiddenLogFormat"), update.Info.ReleaseID, update.Info.Name),
                        MainViewModel.ApiCommand.GetLogDataForHide(update.Info));
                }
                else
                {
                    hiddenList.Remove(update.Info.ReleaseID);
                }

                try
                {
                    UserSettings.Default.HiddenUpdatesList = string.Join(",", hiddenList.ToArray());
                    UserSettings.Default.Save("HiddenUpdatesList");
                }
                catch (Exception ex)
                {
                    MainViewModel.ApplicationError(ex, "GUI-UVM6", ApplicationErrorType.Error, true);
                }
            }

            if (!_isUpdatingSelection)
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// The lists are handed to converters as they are, so each change re-announces them.
        /// </summary>
        private void OnSelectionChanged()
        {
            OnPropertyChanged("Updates");
            OnPropertyChanged("CriticalUpdates");
            OnPropertyChanged("RecommendedUpdates");
            OnPropertyChanged("OptionalUpdates");
            OnPropertyChanged("DockUpdates");
            OnPropertyChanged("HasCriticalUpdates");
            OnPropertyChanged("HasRecommendedUpdates");
            OnPropertyChanged("HasOptionalUpdates");
            OnPropertyChanged("HasDockUpdates");
            OnPropertyChanged("HasHiddenUpdates");
            OnPropertyChanged("HasSelectedUpdates");
            OnPropertyChanged("IsCriticalSelected");
            OnPropertyChanged("IsRecommendedSelected");
            OnPropertyChanged("IsOptionalSelected");
            OnPropertyChanged("IsDockSelected");
            OnPropertyChanged("IsDockWarningVisible");
            OnPropertyChanged("IsPrerequisiteWarningVisible");
            OnPropertyChanged("IsPeripheralWarningVisible");
            OnPropertyChanged("IsChainedUpdateInfoVisible");
        }

        /// <summary>
        /// Opens the customize window; what is hidden there leaves the result page, so the
        /// result state is decided again when it closes.
        /// </summary>
        private void ShowCustomize()
        {
            new CustomizeView().ShowDialog(MainWindow.Instance.WindowStackId);

            if (CurrentState == StateCheckAvailableUpdates || CurrentState == StateCheckAllUpdatesHidden)
            {
                if (_updates.All(update => update.IsHidden))
                {
                    ResultText = Text("localAllUpdatesHidden");
                    CurrentState = StateCheckAllUpdatesHidden;
                }
                else
                {
                    CurrentState = StateCheckAvailableUpdates;
                }
            }
        }
        #endregion

        #region Download
        /// <summary>
        /// Downloads the selected updates into the sandbox directory. With dependencies among
        /// them the core picks the set that can be installed (DetermineUpdatesToInstall).
        /// </summary>
        private void Download()
        {
            List<ComponentInfo> selected = _updates.Where(update => update.IsSelected).Select(update => update.Info).ToList();
            if (selected.Count == 0)
            {
                return;
            }

            _runId++;
            int run = _runId;
            _lastOperation = Download;
            Result = null;

            if (selected.Count > 1 && selected.Any(update => update.HasDependency || update.IsDependency))
            {
                selected = MainViewModel.ApiCommand.DetermineUpdatesToInstall(selected) ?? selected;
            }

            CreateSandboxDirectoryResult sandbox = MainViewModel.ApiCommand.CreateSandboxDirectory();
            if (sandbox == CreateSandboxDirectoryResult.UnrecoverableError)
            {
                UpdateFailed(new ApplicationException(Text("localDownloadLocationError")), "GUI-UVM7");
                return;
            }
            if (sandbox == CreateSandboxDirectoryResult.ValueReverted)
            {
                WarningMessage = Text("localDownloadLocationReverted");
            }

            Log(string.Format(Text("localUpdatesSelectedLogFormat"), selected.Count), MainViewModel.ApiCommand.GetLogDataForUpdateSelections(selected));

            App.SetTaskTrayIcon(TaskTrayIcons.Download);
            App.SetTaskTrayIconToolTipMessage("localDownloadingUpdates");
            SetProgress(StateUpdateDownloading, "localProgressDownloading");
            IsProgressIndeterminate = false;
            ProgressValue = 0;
            try
            {
                MainViewModel.ApiCommand.DownloadUpdates(selected,
                    (status, successful, failed) => OnUi(run, () => Download_Complete(status, successful, failed)),
                    progress => OnUi(run, () => Download_Progress(progress)),
                    ex => OnUi(run, () => UpdateFailed(ex, "GUI-UVM8")));
            }
            catch (Exception ex)
            {
                UpdateFailed(ex, "GUI-UVM8");
            }
        }

        private void RetryDownloads()
        {
            _runId++;
            int run = _runId;
            SetProgress(StateUpdateDownloading, "localProgressDownloading");
            IsProgressIndeterminate = false;
            ProgressValue = 0;
            App.SetTaskTrayIcon(TaskTrayIcons.Download);
            try
            {
                MainViewModel.ApiCommand.DownloadRetry(
                    (status, successful, failed) => OnUi(run, () => Download_Complete(status, successful, failed)),
                    progress => OnUi(run, () => Download_Progress(progress)),
                    ex => OnUi(run, () => UpdateFailed(ex, "GUI-UVM8")));
            }
            catch (Exception ex)
            {
                UpdateFailed(ex, "GUI-UVM8");
            }
        }

        private void Download_Progress(DownloadProgress progress)
        {
            if (progress.TotalBytes > 0)
            {
                ProgressValue = (double)progress.DownloadedBytes / (double)progress.TotalBytes * 100;
            }
            ProgressText = string.Format(Text("localDownloadProgressFormat"), progress.CurrentDownloads, progress.TotalDownloads);
        }

        /// <summary>
        /// Logs each download; updates whose dependencies failed are dropped
        /// (GetUpdatesToInstall). Nothing left: total failure; some failed: partial failure,
        /// from where the user retries or installs what came; all came: ready for install.
        /// </summary>
        private void Download_Complete(DownloadStatus status, List<ComponentInfo> successful, Dictionary<ComponentInfo, DownloadStatus> failed)
        {
            App.SetTaskTrayIcon(TaskTrayIcons.Normal);
            successful = successful ?? new List<ComponentInfo>();
            failed = failed ?? new Dictionary<ComponentInfo, DownloadStatus>();

            List<ComponentInfo> toInstall = MainViewModel.ApiCommand.GetUpdatesToInstall(successful);
            List<string> lines = new List<string>();
            foreach (ComponentInfo update in successful.Where(update => !toInstall.Contains(update)))
            {
                lines.Add(string.Format(Text("localDependencyNotDownloadedFormat"), update.ReleaseID, update.Name));
            }

            foreach (ComponentInfo update in toInstall)
            {
                Log(string.Format("Download Update: {0} ({1})", update.ReleaseID, update.DisplayUpdateType), MainViewModel.ApiCommand.GetLogDataForDownloadSuccess(update));
            }
            foreach (KeyValuePair<ComponentInfo, DownloadStatus> item in failed)
            {
                Log(string.Format("Download Update: {0} ({1})", item.Key.ReleaseID, item.Key.DisplayUpdateType), MainViewModel.ApiCommand.GetLogDataForDownloadFail(item.Key, item.Value));
                lines.Add(string.Format(Text("localDownloadFailedFormat"), item.Key.ReleaseID, item.Key.Name));
            }

            _installList = toInstall;
            _downloadedUpdates = _updates.Where(update => toInstall.Any(info => info.ReleaseID == update.Info.ReleaseID)).ToList();
            OnPropertyChanged("DownloadedUpdates");
            ResultText = string.Join(Environment.NewLine, lines.ToArray());

            if (toInstall.Count == 0)
            {
                _lastOperation = Download;
                CurrentState = StateUpdateDownloadsTotalFail;
                EndUnattended(App.ReturnCodes.Error, "localDownloadsFailedAlert");
            }
            else if (App.IsRunningUnattended && UserSettings.Default.AutomationMode == AutomationModes.ScanDownloadNotify)
            {
                CurrentState = failed.Count > 0 ? StateUpdateDownloadsPartialFail : StateUpdateDownloadsReady;
                EndUnattended(App.ReturnCodes.Normal, "localUpdatesDownloadedAlert");
            }
            else if (failed.Count > 0)
            {
                CurrentState = StateUpdateDownloadsPartialFail;
                if (App.IsRunningUnattended)
                {
                    Install();
                }
            }
            else
            {
                CurrentState = StateUpdateDownloadsReady;
                if (App.IsRunningUnattended || (App.IsRunningChainedUpdate && InternalSettings.Default.IsFirstDownloadForCU))
                {
                    InternalSettings.Default.IsFirstDownloadForCU = false;
                    Install();
                }
                else
                {
                    ShowReadyForInstall();
                }
            }
        }
        #endregion

        #region Ready for install, install
        /// <summary>
        /// The last word before installing: ReadyForInstallView lists the downloaded updates
        /// with the warnings and the auto-restart option; its Install button installs.
        /// </summary>
        private void ShowReadyForInstall()
        {
            if (_readyForInstallView != null || _installList.Count == 0)
            {
                return;
            }

            _readyForInstallView = new ReadyForInstallView();
            _readyForInstallView.DataContext = this;
            _readyForInstallView.ShowDialog(MainWindow.Instance.WindowStackId);
            _readyForInstallView = null;
        }

        private void ConfirmInstall()
        {
            CloseReadyForInstall();
            Install();
        }

        private void CloseReadyForInstall()
        {
            if (_readyForInstallView != null)
            {
                _readyForInstallView.Close();
                _readyForInstallView = null;
            }
        }

        private void Install()
        {
            _runId++;
            int run = _runId;
            _lastOperation = Install;

            // "$DEFAULT$" stands for the product's own restore point name (in memory only).
            if (UserSettings.Default.SystemRestorePointName.ToUpper() == "$DEFAULT$")
            {
                UserSettings.Default.SystemRestorePointName = "Client Command Updates";
            }

            Result = new UpdateResult() { Total = _installList.Count };
            _isRestartRequired = false;
            _numProgress = 1;

            App.SetTaskTrayIcon(TaskTrayIcons.Install);
            App.SetTaskTrayIconToolTipMessage("localInstallingUpdates");
            SetProgress(StateUpdateInstalling, "localProgressPreparingInstall");
            try
            {
                MainViewModel.ApiCommand.InstallUpdates(
                    packages => OnUi(run, () => Install_Complete(), endsStep: true),
                    ex => OnUi(run, () => UpdateFailed(ex, "GUI-UVM9"), endsStep: true),
                    progress => OnUi(run, () => Install_Progress(progress)),
                    package => OnUi(run, () => _numProgress++),
                    package => OnUi(run, () => Install_PackageStateChange(package)),
                    App.IsRunningUnattended);
            }
            catch (Exception ex)
            {
                UpdateFailed(ex, "GUI-UVM9");
            }
        }

        private void Install_Progress(UpdatesProgress progress)
        {
            _installProgress = progress;
            switch (progress)
            {
                case UpdatesProgress.CreateRestorePoint:
                    ProgressText = Text("localProgressRestorePoint");
                    break;
                case UpdatesProgress.AuthenticodeValidate:
                    ProgressText = Text("localProgressValidating");
                    break;
            }
        }

        /// <summary>
        /// Counts and logs each package as the CLI does; a package that needs a restart stores
        /// (and saves, so a later start of the program knows) the boot time in
        /// RequiredRebootPending.
        /// </summary>
        private void Install_PackageStateChange(TorritixUpdatePackage package)
        {
            ComponentInfo comp = _installList.Find(item => item.ReleaseID == package.ReleaseID);
            string title = comp == null ? package.ReleaseID : string.Format("Install Update: {0} ({1})", comp.ReleaseID, comp.DisplayUpdateType);

            if (package.State == DriverUpdateState.Running)
            {
                ProgressText = string.Format(Text("localInstallProgressFormat"), package.Name, _numProgress, Result.Total);
                return;
            }

            if (package.State == DriverUpdateState.Success || package.State == DriverUpdateState.SuccessRebootRequired ||
                package.State == DriverUpdateState.RebootRequired)
            {
                if (package.State == DriverUpdateState.SuccessRebootRequired)
                {
                    _isRestartRequired = true;
                    UserSettings.Default.RequiredRebootPending = _lastSystemReboot.ToString();
                    UserSettings.Default.Save("RequiredRebootPending");
                }
                else if (package.State == DriverUpdateState.Success && package.RequiresRebootToContinue)
                {
                    _isRestartRequired = true;
                }
                Result.Succeeded++;
            }
            else
            {
                Result.Failed++;
            }

            if (comp != null)
            {
                Log(title, MainViewModel.ApiCommand.GetLogDataForDupInstall(comp, package));
            }

            var installLogInfo = MainViewModel.ApiCommand.GetLogDataForInstallerLog(package);
            if (installLogInfo != null)
            {
                new Logger().WriteToLog(new LogEntry() { Level = LogLevel.Debug, Message = "GUI: Install Log Information: " + package.ReleaseID, Data = installLogInfo });
            }
        }

        /// <summary>
        /// Complete, or complete with restart; with the auto-restart option (attended) or the
        /// AutoReboot setting (unattended) the restart follows at once. An unattended run in
        /// ScanDownloadApplyReboot mode restarts after RebootWait minutes (0: it does not), unless
        /// the user has taken the run over by then.
        /// </summary>
        private void Install_Complete()
        {
            App.SetTaskTrayIcon(TaskTrayIcons.Normal);
            UpdateResult result = new UpdateResult()
            {
                Total = Result.Total,
                Succeeded = Result.Succeeded,
                Failed = Result.Failed,
                IsRestartRequired = _isRestartRequired || InternalSettings.Default.ChainedUpdateAndRebootRequired
            };
            Result = result;
            OnPropertyChanged("IsRebootPending");
            Log(string.Format(Text("localUpdatesInstalledLogFormat"), result.Succeeded, result.Total));
            _downloadedUpdates = new List<UpdateComponent>();
            OnPropertyChanged("DownloadedUpdates");

            if (result.IsRestartRequired)
            {
                CurrentState = StateUpdateCompleteWithRestart;
                bool autoRestart = App.IsRunningUnattended ? UserSettings.Default.AutoReboot : GUISettings.Default.AutoReboot;
                if (autoRestart)
                {
                    Restart();
                    return;
                }
                if (App.IsRunningUnattended && UserSettings.Default.AutomationMode == AutomationModes.ScanDownloadApplyReboot && UserSettings.Default.RebootWait > 0)
                {
                    App.ShowTaskTrayAlertText(string.Format(Text("localRestartWaitAlertFormat"), UserSettings.Default.RebootWait), false);
                    DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMinutes(UserSettings.Default.RebootWait) };
                    timer.Tick += (sender, e) =>
                    {
                        timer.Stop();
                        if (App.IsRunningUnattended)
                        {
                            Restart();
                        }
                    };
                    timer.Start();
                    return;
                }
                EndUnattended(App.ReturnCodes.RebootRequired, "localUpdatesInstalledRestartAlert");
            }
            else
            {
                CurrentState = StateUpdateComplete;
                EndUnattended(result.AllSuccessful ? App.ReturnCodes.Normal : App.ReturnCodes.Error,
                              result.AllSuccessful ? "localUpdatesInstalledAlert" : "localUpdatesFailedAlert");
            }
        }

        /// <summary>
        /// Restarts the system; when the installed updates need another cycle, the chained-update
        /// task that starts this program again after the restart is created first.
        /// </summary>
        private void Restart()
        {
            try
            {
                if (InternalSettings.Default.ChainedUpdateAndRebootRequired)
                {
                    MainViewModel.ApiCommand.SetupForChainedUpdate();
                }

                if (!MainViewModel.ApiCommand.RebootSystem())
                {
                    throw new ApplicationException(Text("localRestartFailed"));
                }

                if (App.IsRunningUnattended)
                {
                    EndUnattended(App.ReturnCodes.RebootRequired, null);
                }
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-UVM10", ApplicationErrorType.Error, true);
                EndUnattended(App.ReturnCodes.Error, null);
            }
        }
        #endregion

        #region Advanced driver restore
        /// <summary>
        /// Driver restore: collector update, scan, driver library (catalog or the configured
        /// path), download, verify, extract, install (DriverInstallationConsole's order).
        /// </summary>
        private void StartRestore()
        {
            _runId++;
            _lastOperation = StartRestore;
            Result = null;
            try
            {
                _lastSystemReboot = MainViewModel.ApiCommand.LastSystemRebootTime();
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-UVM2", ApplicationErrorType.Error, false);
            }
            Log(Text("localRestoreStartedLog"));
            UpdateInventoryCollector(StateRestoreInvColUpdate, RestoreScan);
        }

        private void RestoreScan()
        {
            int run = _runId;
            SetProgress(StateRestoreScanning, "localProgressScanning");
            try
            {
                MainViewModel.ApiCommand.ScanSystem(
                    new ScanSystemComplete(result => OnUi(run, () => RestoreScan_Complete(result), endsStep: true)),
                    new FatalError(ex => OnUi(run, () => StepFailed(ex, "GUI-UVM11"), endsStep: true)));
            }
            catch (Exception ex)
            {
                StepFailed(ex, "GUI-UVM11");
            }
        }

        private void RestoreScan_Complete(ScanResults result)
        {
            if (!(result.Exited && result.ExitState == ScanExitStates.ScanComplete))
            {
                StepFailed(new ApplicationException(Text("localScanFailed")), "GUI-UVM11");
                return;
            }

            string cabPath = UserSettings.Default.DriverCabPath;
            if (string.IsNullOrEmpty(cabPath) || cabPath.ToUpper() == InternalSettings.Default.TorritixSymbol)
            {
                DetermineSystemDriverLibrary();
            }
            else
            {
                // A configured library is taken as it is; verification checks it afterwards.
                DownloadDriverLibrary(() => MainViewModel.ApiCommand.DownloadDriverLibrary(cabPath, DriverLibraryComplete(), DriverLibraryProgress(), DriverLibraryError()));
            }
        }

        private void DetermineSystemDriverLibrary()
        {
            int run = _runId;
            SetProgress(StateRestoreDetermineCabFile, "localProgressDetermineLibrary");
            try
            {
                MainViewModel.ApiCommand.DetermineSystemDriverLibrary(
                    (result, library) => OnUi(run, () => DetermineSystemDriverLibrary_Complete(result, library)),
                    ex => OnUi(run, () => StepFailed(ex, "GUI-UVM12")));
            }
            catch (Exception ex)
            {
                StepFailed(ex, "GUI-UVM12");
            }
        }

        private void DetermineSystemDriverLibrary_Complete(DetermineSystemDriverLibraryResult result, DriverPackage library)
        {
            switch (result)
            {
                case DetermineSystemDriverLibraryResult.Success:
                    DownloadDriverLibrary(() => MainViewModel.ApiCommand.DownloadDriverLibrary(library, DriverLibraryComplete(), DriverLibraryProgress(), DriverLibraryError(), false));
                    break;
                case DetermineSystemDriverLibraryResult.OsNotFound:
                    RestoreResult(StateRestoreError, "localRestoreOsNotSupported");
                    break;
                case DetermineSystemDriverLibraryResult.ModelNotSupported:
                    RestoreResult(StateRestoreError, "localModelNotSupported");
                    break;
                default:
                    RestoreResult(StateRestoreError, "localRestoreNoLibrary");
                    break;
            }
        }

        private void DownloadDriverLibrary(Action download)
        {
            _lastOperation = () => DownloadDriverLibrary(download);
            SetProgress(StateRestoreDownloading, "localProgressDownloadingLibrary");
            IsProgressIndeterminate = false;
            ProgressValue = 0;
            try
            {
                download();
            }
            catch (Exception ex)
            {
                RestoreDownloadFailed(ex);
            }
        }

        private void RetryDriverLibraryDownload()
        {
            _runId++;
            SetProgress(StateRestoreDownloading, "localProgressDownloadingLibrary");
            IsProgressIndeterminate = false;
            ProgressValue = 0;
            try
            {
                MainViewModel.ApiCommand.DownloadDriverLibraryRetry(DriverLibraryComplete(), DriverLibraryProgress(), DriverLibraryError());
            }
            catch (Exception ex)
            {
                RestoreDownloadFailed(ex);
            }
        }

        private DriverLibraryDownloadComplete DriverLibraryComplete()
        {
            int run = _runId;
            return (status, path) => OnUi(run, () => DriverLibraryDownload_Complete(status, path));
        }

        private DriverLibraryDownloadProgress DriverLibraryProgress()
        {
            int run = _runId;
            return progress => OnUi(run, () =>
            {
                if (progress.TotalBytes > 0)
                {
                    ProgressValue = (double)progress.DownloadedBytes / (double)progress.TotalBytes * 100;
                }
            });
        }

        private FatalError DriverLibraryError()
        {
            int run = _runId;
            return ex => OnUi(run, () => RestoreDownloadFailed(ex));
        }

        private void RestoreDownloadFailed(Exception ex)
        {
            ex.Data["Error"] = "GUI-UVM13";
            new Logger().WriteToLog(ex);
            ResultText = Text("localRestoreDownloadFailed");
            CurrentState = StateRestoreDownloadingFail;
        }

        private void DriverLibraryDownload_Complete(DownloadStatus status, string path)
        {
            if (status == null || status.Status != DownloadStatusValue.SUCCESS)
            {
                RestoreDownloadFailed(new ApplicationException(Text("localRestoreDownloadFailed")));
                return;
            }

            int run = _runId;
            SetProgress(StateRestoreVerify, "localProgressVerifying");
            try
            {
                MainViewModel.ApiCommand.VerifyDriverLibrary(path,
                    (result, cabPath) => OnUi(run, () => VerifyDriverLibrary_Complete(result, cabPath)),
                    ex => OnUi(run, () => StepFailed(ex, "GUI-UVM14")));
            }
            catch (Exception ex)
            {
                StepFailed(ex, "GUI-UVM14");
            }
        }

        private void VerifyDriverLibrary_Complete(VerifyDriverLibraryResult result, string path)
        {
            switch (result)
            {
                case VerifyDriverLibraryResult.ValidForSystem:
                    ExtractDriverLibrary(path);
                    break;
                case VerifyDriverLibraryResult.ModelMismatch:
                    RestoreResult(StateRestoreCabVerificationError, "localVerifyModelMismatch");
                    break;
                case VerifyDriverLibraryResult.OsMismatch:
                    RestoreResult(StateRestoreCabVerificationError, "localVerifyOsMismatch");
                    break;
                default:
                    RestoreResult(StateRestoreCabVerificationError, "localVerifyNoDrivers");
                    break;
            }
        }

        private void ExtractDriverLibrary(string path)
        {
            int run = _runId;
            SetProgress(StateRestoreExtracting, "localProgressExtracting");
            try
            {
                MainViewModel.ApiCommand.DriverLibraryExtract(path,
                    (drivers, created) => OnUi(run, () => Extract_Complete(drivers)),
                    ex => OnUi(run, () => StepFailed(ex, "GUI-UVM15")));
            }
            catch (Exception ex)
            {
                StepFailed(ex, "GUI-UVM15");
            }
        }

        private void Extract_Complete(List<ReleaseDriverInfo> drivers)
        {
            if (drivers == null || drivers.Count == 0)
            {
                StepFailed(new ApplicationException(Text("localRestoreNoDrivers")), "GUI-UVM15");
                return;
            }

            if (UserSettings.Default.SystemRestorePointName.ToUpper() == "$DEFAULT$")
            {
                UserSettings.Default.SystemRestorePointName = "Client Command Updates";
            }

            int run = _runId;
            _numDrivers = drivers.Count;
            _numProgress = 1;
            _isRestartRequired = false;
            Result = new UpdateResult() { Total = drivers.Count };
            App.SetTaskTrayIcon(TaskTrayIcons.Install);
            SetProgress(StateRestoreInstalling, "localProgressPreparingInstall");
            try
            {
                MainViewModel.ApiCommand.InstallInfDrivers(
                    list => OnUi(run, () => InstallDrivers_Complete(list), endsStep: true),
                    ex => OnUi(run, () => StepFailed(ex, "GUI-UVM16"), endsStep: true),
                    progress => OnUi(run, () => ProgressText = Text(progress == InfDriversInstallProgress.RestorePoint ? "localProgressRestorePoint" : "localProgressInstallingDrivers")),
                    driver => OnUi(run, () => _numProgress++),
                    driver => OnUi(run, () => InstallDrivers_StateChange(driver)));
            }
            catch (Exception ex)
            {
                StepFailed(ex, "GUI-UVM16");
            }
        }

        private void InstallDrivers_StateChange(InfDriver driver)
        {
            if (driver.State == DriverUpdateState.Installing)
            {
                ProgressText = string.Format(Text("localInstallProgressFormat"), driver.Name, _numProgress, _numDrivers);
                return;
            }

            if (driver.State == DriverUpdateState.Success || driver.State == DriverUpdateState.NeedReboot)
            {
                if (driver.State == DriverUpdateState.NeedReboot)
                {
                    _isRestartRequired = true;
                    UserSettings.Default.RequiredRebootPending = _lastSystemReboot.ToString();
                    UserSettings.Default.Save("RequiredRebootPending");
                }
                Result.Succeeded++;
            }
            else if (driver.State == DriverUpdateState.Failed || driver.State == DriverUpdateState.PreCheck)
            {
                Result.Failed++;
            }
            else
            {
                return;
            }

            Log(string.Format("Install Driver: {0} ({1})", driver.ReleaseID, driver.ReleaseType), MainViewModel.ApiCommand.GetLogDataForDpinstInstall(driver));
            var installLogData = MainViewModel.ApiCommand.GetLogDataForInstallerLog(driver);
            if (installLogData != null)
            {
                Log(string.Format("Install Log Information: {0} ({1})", driver.ReleaseID, driver.ReleaseType), installLogData);
            }
        }

        /// <summary>
        /// After one success advanced restore switches itself off, as in the CLI.
        /// </summary>
        private void InstallDrivers_Complete(List<InfDriver> drivers)
        {
            App.SetTaskTrayIcon(TaskTrayIcons.Normal);
            UpdateResult result = new UpdateResult()
            {
                Total = drivers == null ? Result.Total : drivers.Count,
                Succeeded = Result.Succeeded,
                Failed = Result.Failed,
                IsRestartRequired = _isRestartRequired
            };
            Result = result;
            Log(string.Format(Text("localDriversInstalledLogFormat"), result.Succeeded, result.Total));

            if (result.Succeeded > 0)
            {
                UserSettings.Default.IsAdvancedDriverRestoreEnabled = false;
                UserSettings.Default.Save("IsAdvancedDriverRestoreEnabled");
                OnPropertyChanged("IsAdvancedDriverRestoreEnabled");
            }

            ResultText = string.Format(Text("localDriversInstalledFormat"), result.Succeeded, result.Total);
            CurrentState = result.IsRestartRequired ? StateRestoreCompleteWithRestart : StateRestoreComplete;
        }

        private void RestoreResult(string state, string resourceKey)
        {
            App.SetTaskTrayIcon(TaskTrayIcons.Normal);
            ResultText = Text(resourceKey);
            Log(ResultText);
            CurrentState = state;
        }
        #endregion

        #region Cancel, retry, errors
        /// <summary>
        /// Cancels the running step with the core's cancel call of that step. Steps whose cancel
        /// reports back stay on their state ("cancelling") until it does, or until the step's own
        /// complete or error callback comes instead.
        /// </summary>
        private void Cancel()
        {
            if (_isCancelling)
            {
                return;
            }

            Commands api = MainViewModel.ApiCommand;
            int run = ++_runId;
            CancelRequestComplete done = () => OnUi(run, EndCancel);

            switch (CurrentState)
            {
                case StateCheckInvColUpdate:
                case StateRestoreInvColUpdate:
                    WaitForCancel(Cancelled);
                    api.UpdateInventoryCollector_Cancel(done);
                    break;
                case StateCheckScanning:
                case StateRestoreScanning:
                    WaitForCancel(Cancelled);
                    api.ScanSystem_Cancel(done);
                    break;
                case StateCheckDeterminingUpdates:
                    api.DetermineUpdates_Cancel();
                    Cancelled();
                    break;
                case StateUpdateDownloading:
                case StateUpdateDownloadsPartialFail:
                case StateUpdateDownloadsReady:
                    api.DownloadUpdates_Cancel();
                    Cancelled();
                    break;
                case StateUpdateInstalling:
                    WaitForCancel(Install_Complete);
                    api.InstallUpdates_Cancel(done);
                    break;
                case StateRestoreDetermineCabFile:
                    api.DetermineSystemDriverLibrary_Cancel();
                    Cancelled();
                    break;
                case StateRestoreDownloading:
                    api.DownloadDriverLibrary_Cancel();
                    Cancelled();
                    break;
                case StateRestoreExtracting:
                    api.CabExtraction_Cancel();
                    Cancelled();
                    break;
                case StateRestoreVerify:
                    api.VerifyDriverLibrary_Cancel();
                    Cancelled();
                    break;
                case StateRestoreInstalling:
                    WaitForCancel(() => InstallDrivers_Complete(null));
                    api.InstallCabDrivers_Cancel(done);
                    break;
                default:
                    Cancelled();
                    break;
            }
        }

        private void WaitForCancel(Action end)
        {
            _isCancelling = true;
            _endCancel = end;
            ProgressText = Text("localCancelling");
        }

        /// <summary>
        /// Ends the cancel once; a later callback of the cancel or of the step is dropped.
        /// </summary>
        private void EndCancel()
        {
            _isCancelling = false;
            _runId++;
            _endCancel();
        }

        private void Cancelled()
        {
            _isCancelling = false;
            App.SetTaskTrayIcon(TaskTrayIcons.Normal);
            Log(Text("localCancelledLog"));
            GoToStart();
        }

        private void RetryLast()
        {
            if (CurrentState == StateRestoreDownloadingFail)
            {
                RetryDriverLibraryDownload();
            }
            else if (_lastOperation != null)
            {
                _lastOperation();
            }
        }

        /// <summary>
        /// A failed step of a check or of a driver restore: logged with its code, shown as the
        /// error state of its flow.
        /// </summary>
        private void StepFailed(Exception ex, string errorCode)
        {
            bool restore = CurrentState.StartsWith("Restore_");
            MainViewModel.ApplicationError(ex, errorCode, ApplicationErrorType.Error, false);
            App.SetTaskTrayIcon(TaskTrayIcons.Normal);
            ResultText = string.Format(Text(restore ? "localRestoreErrorFormat" : "localCheckErrorFormat"), ex.Message);
            CurrentState = restore ? StateRestoreError : StateCheckError;
            EndUnattended(App.ReturnCodes.Error, "localCheckErrorAlert");
        }

        private void UpdateFailed(Exception ex, string errorCode)
        {
            MainViewModel.ApplicationError(ex, errorCode, ApplicationErrorType.Error, false);
            App.SetTaskTrayIcon(TaskTrayIcons.Normal);
            ResultText = string.Format(Text("localUpdateErrorFormat"), ex.Message);
            CurrentState = StateUpdateError;
            EndUnattended(App.ReturnCodes.Error, "localUpdatesFailedAlert");
        }
        #endregion

        #region Unattended runs
        /// <summary>
        /// End of an unattended run that nobody took over. With something to tell, a tray alert
        /// tells it and the program ends when the alert goes; a click on it shows the window
        /// instead and the user goes on. Otherwise the program ends at once.
        /// </summary>
        private void EndUnattended(App.ReturnCodes code, string alertKey)
        {
            if (!App.IsRunningUnattended)
            {
                return;
            }

            _exitCode = code;
            if (alertKey == null)
            {
                Application.Current.Shutdown((int)_exitCode);
                return;
            }

            App.ShowTaskTrayAlert(alertKey);
            _isUnattendedDone = true;
        }

        /// <summary>
        /// Tray handler of an unattended run. A click hands the run to the user: the main
        /// window's handler comes back and shows the window, and the run ends with it. The close
        /// of the last alert ends a finished run.
        /// </summary>
        private void UnattendedTaskTrayEventHandler(object sender, TaskTrayEventArgs e)
        {
            if (e.EventType == TaskTrayEventType.AlertClose)
            {
                if (_isUnattendedDone)
                {
                    App.TaskTrayAlertReminderOff();
                    Application.Current.Shutdown((int)_exitCode);
                }
                return;
            }

            App.IsRunningUnattended = false;
            App.TaskTrayAlertReminderOff();
            MainViewModel main = MainWindow.Instance.DataContext as MainViewModel;
            if (main != null)
            {
                App.SetTaskTrayEventHandler(main.TaskTrayEventHandler);
                main.TaskTrayEventHandler(sender, e);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Runs a core callback on the UI thread, unless its run was cancelled or replaced. The
        /// complete or error callback (endsStep) of the step a cancel waits for ends the cancel:
        /// the step ended or failed before the cancel reached it, and the core calls no cancel
        /// callback then.
        /// </summary>
        private void OnUi(int run, Action action, bool endsStep = false)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (run == _runId)
                {
                    action();
                }
                else if (endsStep && _isCancelling && run == _runId - 1)
                {
                    EndCancel();
                }
            }));
        }

        private void SetProgress(string state, string textKey)
        {
            _isCancelling = false;
            IsProgressIndeterminate = true;
            ProgressValue = 0;
            ProgressText = Text(textKey);
            CurrentState = state;
        }

        private static string Text(string key)
        {
            return App.TryLoadResource<string>(key) ?? key;
        }

        private static void Log(string message, Dictionary<string, string> data = null)
        {
            try
            {
                LogEntry entry = new LogEntry() { Level = LogLevel.Normal, Message = message };
                if (data != null)
                {
                    entry.Data = data;
                }
                new Logger().WriteToLog(entry);
            }
            catch (Exception)
            {
                // The log is not worth stopping an update for.
            }
        }

        /// <summary>
        /// (Internal: the settings window tells the page that IsAdvancedDriverRestoreEnabled was saved.)
        /// </summary>
        internal void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
