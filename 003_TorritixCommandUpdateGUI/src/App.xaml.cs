/*
 * Runs the application's startup and shutdown: it merges style and localized string dictionaries,
 * enforces a single running copy through a named mutex, and turns command-line switches into
 * static mode flags. OnStartup tests the mutex first, then parses the arguments and checks
 * administrator rights. A later copy hands off to the running copy through a named auto-reset
 * event. The first copy registers a thread-pool wait on that event, creates the tray icon, applies
 * a policy file and opens a window. The tray icon, its click handler, animation thread and
 * reminder timer are static state shared by the tray methods, and OnExit tears them down and
 * releases the mutex only when this copy owns it.
 */
namespace Torritix.CommandUpdate.GUI
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Text.RegularExpressions;
    using System.Windows.Threading;

    using Microsoft.Win32;
    using Torritix.CommandUpdate.GUI.ViewModels;
    using Torritix.CommandUpdate.Logging;
    using Torritix.CommandUpdate.Preferences;
    using Torritix.CommandUpdate.Core;
    using Torritix.CommandUpdate.Utilities;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using Torritix.Clarity.Controls;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Private Members
        //--------------
        private const string OPTION_AUTOMATION = "Automation";
        /// <summary>
        /// Each pattern accepts one leading slash or dash followed by the switch name, matched
        /// case-insensitively through MatchOption, so "/A", "-auto" and "-AUTO" all match while
        /// "--auto" does not.
        /// </summary>
        private const string REGEX_AUTOMATION = @"^(?:/|-){1}(auto|a)$";
        private const string OPTION_OOBE = "OutOfBoxExperience";
        private const string REGEX_OOBE = @"^(?:/|-){1}oobe$";
        /// <summary>
        /// The OPTION_ names serve only as keys in CmdLineOptions; ParseCommandLine stores an empty
        /// string as each value, so only a key's presence carries meaning.
        /// </summary>
        private const string OPTION_CHAINED_UPDATE = "ChainedUpdate";
        private const string REGEX_CHAINED_UPDATE = @"^(?:/|-){1}(chainedupdate|cu)$";

        /// <summary>
        /// Named mutex created in the constructor; owning it marks this process as the first
        /// instance, and OnExit releases it only when _is1stInstance is true.
        /// </summary>
        private Mutex _1stInstanceMutex;
        private bool _is1stInstance;
        /// <summary>
        /// Named auto-reset event shared across processes: a later copy sets it and the first
        /// copy's registered wait then calls ActivateThisInstance. The creator flag records whether
        /// this process created the kernel object or opened an existing one.
        /// </summary>
        private EventWaitHandle _1stInstanceActivateEvent;
        private bool _isCreatorOf1stInstanceActivateEvent;
        private RegisteredWaitHandle _1stInstanceActivateWaitHandle;

        /// <summary>
        /// Static mode flags written by ParseCommandLine before any window exists and read by
        /// OnStartup to choose the startup path.
        /// </summary>
        private static bool _isRunningUnattended;
        private static bool _isRunningOutOfBoxExperience;
        private static bool _isRunningChainedUpdate;
        private Dispatcher _dispatcher;
        /// <summary>
        /// Polled from another thread by WaitForCancelAcknowledgeWorker; cleared by
        /// TaskCancelledAcknowledgement or by OnExit, either of which ends that loop.
        /// </summary>
        private bool _waitingOnCancelAck;

        /// <summary>
        /// Filled by ParseCommandLine; since every stored value is an empty string, ContainsKey is
        /// the only meaningful query.
        /// </summary>
        public static Dictionary<string, string> CmdLineOptions = new Dictionary<string, string>();

        #endregion

        #region Events

        /// <summary>
        /// Enumerated Process exit codes possible
        /// </summary>
        public enum ReturnCodes
        {
            /// <summary>
            /// Values passed to Shutdown become the process exit code; within this class only Error
            /// is used, for a non-administrator user and for a second copy.
            /// </summary>
            Normal = 0,
            RebootRequired = 1,
            FatalError = 2,
            Error = 3,
            InvalidSystem = 4
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Returns the flag indicating if this application is running unattended or not.
        /// </summary>
        public static bool IsRunningUnattended
        {
            get { return _isRunningUnattended; }
            set { _isRunningUnattended = value; }
        }

        /// <summary>
        /// Returns the flag indicating if this application is running in Out of Box Experience mode.
        /// </summary>
        public static bool IsRunningOutOfBoxExperience
        {
            get { return _isRunningOutOfBoxExperience; }
            set { _isRunningOutOfBoxExperience = value; }
        }

        /// <summary>
        /// Returns the flag indicating if this application is running in chained container mode.
        /// </summary>
        public static bool IsRunningChainedUpdate
        {
            get { return _isRunningChainedUpdate; }
            set { _isRunningChainedUpdate = value; }
        }

        /// <summary>
        /// Indicates an OEM-targeted build.
        /// </summary>
        public static bool IsOEM
        {
            // Always true, so every IsOEM branch in this class takes the OEM strings folder and
            // the OEM splash image.
            get { return true; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Later merged dictionaries take precedence for the same key, so the order is the shared
        /// library dictionary, then global styles, then localized strings from SetupLocalization.
        /// The message box defaults are read only after localization so that FindResource returns
        /// the localized title and button texts.
        /// </summary>
        public App()
            : base()
        {
            this.Resources = new ResourceDictionary();
            //Merge the shared assembly resource dictionary
            this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("/Clarity;component/ResourceLibrary.xaml", UriKind.Relative) });
            this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("/Resources/Styles/Global.xaml", UriKind.Relative) });

            // If the view model's type initializer throws, the exception is logged with the
            // settings paths and install flag attached, and construction continues rather than
            // failing.
            try
            {
                // Force static constructor to run
                var api = MainViewModel.ApiCommand;

            }
            catch (Exception ex)
            {
                ex.Data.Add("SettingsRegistryPath", PreferencesSettingsProvider.SettingsRegistryPath);
                ex.Data.Add("SettingsFilePath", PreferencesSettingsProvider.SettingsFilePath);
                ex.Data.Add("IsAppRunningFromInstallation", InternalSettings.Default.IsAppRunningFromInstallation.ToString());

                var logger = new Torritix.CommandUpdate.Logging.Logger();
                logger.WriteToLog(ex);
            }
            
            SetupLocalization();

            // Set Clarity MessageBox properties
            Torritix_MessageBox.DefaultTitle = this.FindResource("localApplicationTitle") as string;
            Torritix_MessageBox.DefaultIcon = this.FindResource("productIcon") as System.Windows.Media.ImageSource;

            Torritix_MessageBox.OkText = this.FindResource("localOKButton") as string;
            Torritix_MessageBox.CancelText = this.FindResource("localCancelButton") as string;
            Torritix_MessageBox.YesText = this.FindResource("localYesButton") as string;
            Torritix_MessageBox.NoText = this.FindResource("localNoButton") as string;

            // Created without taking ownership; OnStartup acquires it with a zero-timeout wait.
            // Every process using the same AppMutexName opens this same kernel object.
            _1stInstanceMutex = new Mutex(false, InternalSettings.Default.AppMutexName);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Loads string dictionaries from least to most specific so that more specific entries win.
        /// A Language setting of "en-GB" loads default, en, then en-gb; an empty setting under UI
        /// culture "de-DE" loads default, de, then de-de; a setting of "fr" loads default and fr
        /// only.
        /// </summary>
        private void SetupLocalization()
        {
            TryLoadResources("default");

            //two-letters language code - to find resources files for specified language
            string lang = UserSettings.Default.Language;
            if (string.IsNullOrEmpty(lang))
            {
                lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            }
            else
            {
                if (lang.Contains("-"))
                {
                    lang = lang.Split('-')[0];
                }
            }

            TryLoadResources(lang);

            //full 'Name' code - used for specific culture such as en-GB
            lang = UserSettings.Default.Language;
            if (string.IsNullOrEmpty(lang))
            {
                lang = Thread.CurrentThread.CurrentUICulture.Name;
            }
            if (lang.Contains("-"))
            {
                TryLoadResources(lang);
            }    
        }

        /// <summary>
        /// Merges up to two dictionaries for one name: the common strings file, then the edition
        /// file, both lower-cased. For example, "en-GB" gives /Resources/Strings/en-gb.xaml and
        /// then /Resources/Strings/OEM/en-gb.xaml. Setting Source loads the file at once, so a
        /// missing file throws here and is swallowed, leaving earlier merged strings in effect.
        /// </summary>
        protected void TryLoadResources(string name)
        {
            string resourceString = string.Format("/Resources/Strings/{0}.xaml", name.ToLower());
            try
            {
                Uri uri = new Uri(resourceString, UriKind.Relative);
                // With ExternalLocalizationData set, the same relative path is resolved against
                // the application's site of origin instead of compiled-in resources, so string
                // files can be replaced on disk.
                if (InternalSettings.Default.ExternalLocalizationData)
                {
                    uri = new Uri(@"pack://siteoforigin:,,," + resourceString);
                }
                this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = uri });
            }
            catch
            {
                // Continue loading default strings
            }

            if (IsOEM)
            {
                resourceString = string.Format("/Resources/Strings/OEM/{0}.xaml", name.ToLower());
            }
            else
            {
                resourceString = string.Format("/Resources/Strings/Torritix/{0}.xaml", name.ToLower());
            }
            try
            {
                Uri uri = new Uri(resourceString, UriKind.Relative);
                if (InternalSettings.Default.ExternalLocalizationData)
                {
                    uri = new Uri(@"pack://siteoforigin:,,," + resourceString);
                }
                this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = uri });
            }
            catch
            {
                // Continue loading default strings
            }
        }

        /// <summary>
        /// Order matters here: mutex ownership is decided before parsing, parsing before the splash
        /// so unattended runs show none, and the administrator check before the second-copy
        /// handling. Any exception escaping these steps is reported as GUI-A1 through
        /// ApplicationError instead of ending startup unhandled.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Captured on the UI thread so ActivateThisInstance, which runs on a thread-pool
            // thread, can marshal its work back here.
            _dispatcher = Dispatcher.CurrentDispatcher;

            try
            {
                // A zero timeout tests ownership without blocking. The result must be known before
                // the splash check below, so a second copy shows no splash. A mutex left by an
                // instance that ended without releasing it is acquired all the same.
                try
                {
                    _is1stInstance = _1stInstanceMutex.WaitOne(0, false);
                }
                catch (AbandonedMutexException)
                {
                    _is1stInstance = true;
                }

                ParseCommandLine(e.Args);

                if ((!IsRunningUnattended) && _is1stInstance) 
                {
                    if (IsOEM)
                    {
                        SplashScreen splashScreen = new System.Windows.SplashScreen(@".\Resources\Images\OEM\splash.png");
                        splashScreen.Show(true); //autoclose == true
                    }
                    else
                    {
                        SplashScreen splashScreen = new System.Windows.SplashScreen(@".\Resources\Images\Torritix\splash.png");
                        splashScreen.Show(true); //autoclose == true
                    }
                }

                // A non-administrator exits with Error before the single-instance handling, so
                // even a second copy without rights never signals the first; an unattended run
                // exits without a dialog.
                bool isAdminUser = new CurrentSystem().IsUserAdministrator();
                if (!isAdminUser)
                {
                    if (!IsRunningUnattended)
                    {
                        ShowWindowAlert("localNotAdministrator", MessageBoxImage.Warning);
                    }

                    Application.Current.Shutdown((int)ReturnCodes.Error);
                    return;
                }

                // If application already running, shut down this instance
                if (!_is1stInstance)
                {
                    // Three second-copy cases: an out-of-box run only logs, another unattended run
                    // shows a tray notice and waits, and an interactive run signals the first copy
                    // or warns when it cannot.
                    string logKey = String.Empty;
                    if (IsRunningOutOfBoxExperience)
                    {

                        // Do nothing
                        logKey = "localAppAlreadyRunning";

                    }
                    else {
                    
                            // An unattended second copy, such as a scheduled run, keeps a tray
                            // notice up until the icon is clicked or the worker's deadline passes;
                            // the worker then logs the cancellation itself, so this path skips the
                            // log entry and Shutdown below.
                            if (IsRunningUnattended)
                            {
                                CreateTaskTrayIcon();
                                // TaskCancelledAcknowledgement becomes the tray click handler, so
                                // clicking the icon clears _waitingOnCancelAck and ends the
                                // worker's wait.
                                SetTaskTrayEventHandler(TaskCancelledAcknowledgement);
                                ShowTaskTrayAlert("localScheduledTaskCancelled");
                                SetTaskTrayIconToolTipMessage("localScheduledTaskCancelledShort");
                                _waitingOnCancelAck = true;
                                Thread waitOnCancelAck = new Thread(WaitForCancelAcknowledgeWorker);
                                waitOnCancelAck.Start();

                                // Intentional ; do not let process globals release until process is terminated
                                return;
                            }                                
                            else
                            {
                                // Usually opens the event that the first copy created, so
                                // Send1stInstanceActivateEvent sets it. If this copy turned out to
                                // be the creator, no first copy holds the event, nothing is
                                // signalled, and the warning dialog appears instead.
                                Initialize1stInstanceActivateEvent();
                                if (!Send1stInstanceActivateEvent())
                                {
                                    ShowWindowAlert("localAppAlreadyRunning", MessageBoxImage.Warning);
                                }
                                logKey = "localAppAlreadyRunning";
                            }

                        
                    }

                    CreateAppAlreadyRunningLogEntry(logKey);

                    Application.Current.Shutdown((int)ReturnCodes.Error);
                    return;
                }

                // The first copy creates the named event here, or opens it if a later copy already
                // created it.
                Initialize1stInstanceActivateEvent();

                // executeOnlyOnce is false and the timeout is infinite, so the wait re-arms after
                // each signal and every later launch that sets the event calls
                // ActivateThisInstance on a pool thread.
                _1stInstanceActivateWaitHandle = ThreadPool.RegisterWaitForSingleObject(_1stInstanceActivateEvent,
                                                                                        new WaitOrTimerCallback(ActivateThisInstance), null,
                                                                                        Timeout.Infinite, false);

                // Created on the UI thread, which runs the message loop the WinForms icon needs.
                CreateTaskTrayIcon();

                //Import policy file if it exits, this has to be done after InternalSettings singleton class instantiation
                string policyFilePath = string.Empty;

                try
                {
                    // The policy file is looked up in the installation folder and imported before
                    // any window exists. A failure, including a missing setting, is reported as
                    // GUI-A2 without stopping startup.
                    policyFilePath = Path.Combine(InternalSettings.Default.AppInstallationPath, InternalSettings.Default.PolicyFile);
                    if (File.Exists(policyFilePath))
                    {
                        MainViewModel.ApiCommand.ImportPolicyFile(policyFilePath, true);
                        // no status bar message at the time this log written because of the status bar is not loaded yet.
                        new Logger().WriteToLog((string)(Current.FindResource("localPolicyFileApplied")));
                    }
                }
                catch (Exception ex)
                {
                    ex.Data.Add("PolicyFile", policyFilePath);
                    MainViewModel.ApplicationError(ex, "GUI-A2", ApplicationErrorType.Error, false);
                }

                // These two calls have no local handler; if either throws, the outer catch reports
                // GUI-A1 and no window is shown.
                MainViewModel.ApiCommand.FixupExistingLog();

                MainViewModel.ApiCommand.GetCurrentSchedule();

                try
                {
                    // Three steps on the configured auto-launch service: set its run-once entry to
                    // null, mark the service disabled, then disarm auto-launch. A failure in any
                    // step skips the remaining ones and is reported as GUI-A3.
                    MainViewModel.ApiCommand.SetRunOnceEntry(InternalSettings.Default.AutoLaunchServiceName, null);
                    MainViewModel.ApiCommand.SetServiceStartValue(InternalSettings.Default.AutoLaunchServiceName, ServiceStartType.Disabled);
                    MainViewModel.ApiCommand.DisarmAutoLaunch();
                }
                catch (Exception ex)
                {
                    MainViewModel.ApplicationError(ex, "GUI-A3", ApplicationErrorType.Error, false);
                }

                // A non-empty DemoMode opens the main window even when IsTorritixSystem returns
                // false.
                if (MainViewModel.ApiCommand.IsTorritixSystem() || InternalSettings.Default.DemoMode.Length > 0)
                {
                    // Constructing the window also sets MainWindow.Instance and its DataContext.
                    // Chained and interactive runs show it, while unattended runs only start
                    // MainViewModel.Update and never show it.
                    MainWindow window = new MainWindow();

                    if (IsRunningUnattended)
                    {
                        // The out-of-box run is the first run: the setup window asks for the
                        // schedule before the run goes on.
                        if (IsRunningOutOfBoxExperience)
                        {
                            new Views.SetupView().ShowDialog();
                        }
                        MainViewModel.Update.Initialize();
                    }
                    else if (IsRunningChainedUpdate)
                    {
                        MainViewModel.Update.Initialize();
                        window.Show();
                    }
                    else
                    {
                        window.Show();
                    }
                }
                else
                {
                    // Reached when the system check fails and DemoMode is empty; only this view is
                    // shown.
                    Views.InvalidSystemManufacturerView invalidManufacturerView = new Views.InvalidSystemManufacturerView();
                    invalidManufacturerView.Show();
                }
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-A1", ApplicationErrorType.Error, false);
            }
        }

        /// <summary>
        /// Runs on the UI thread, the same thread that acquired the mutex in OnStartup; this
        /// matters because a mutex can be released only by its owning thread. The activate wait is
        /// unregistered before its event is closed. Clearing _waitingOnCancelAck ends a pending
        /// cancel worker loop.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            MainViewModel.ApiCommand.CleanupSandboxDirectory();
            MainViewModel.ApiCommand.CleanupBitLockerWatches();
            MainViewModel.ApiCommand.CleanupPowerStatusWatches();
            DestroyTaskTrayIcon();
            _waitingOnCancelAck = false;

            if (_is1stInstance && (_1stInstanceActivateWaitHandle != null))
            {
                _1stInstanceActivateWaitHandle.Unregister(_1stInstanceActivateEvent);
            }

            if (_1stInstanceActivateEvent != null)
            {
                _1stInstanceActivateEvent.Close();
            }

            if (_is1stInstance && _1stInstanceMutex != null)
            {
                // Guarded by _is1stInstance because ReleaseMutex throws when the calling thread
                // does not own the mutex, which is the case in every second copy.
                _1stInstanceMutex.ReleaseMutex();
                _1stInstanceMutex.Close();
            }
        }

        /// <summary>
        /// Tray click handler for an unattended second copy; the only effect is to end
        /// WaitForCancelAcknowledgeWorker's loop.
        /// </summary>
        private void TaskCancelledAcknowledgement(object sender, TaskTrayEventArgs e)
        {
            _waitingOnCancelAck = false;
        }

        /// <summary>
        /// Polls the flag every 256 ms, at most about 28,000 checks over the two hours, then stops
        /// reminders, removes the icon and logs the cancellation whether it was acknowledged or
        /// timed out.
        /// </summary>
        private void WaitForCancelAcknowledgeWorker()
        {
            // No acknowledgement in 2 hours - waiter never phoned back
            DateTime timeout = DateTime.Now.AddHours(2);

            while (_waitingOnCancelAck && DateTime.Now < timeout)
            {
                Thread.Sleep(256);
            }

            TaskTrayAlertReminderOff();
            DestroyTaskTrayIcon();
            CreateAppAlreadyRunningLogEntry("localScheduledTaskCancelledLog");
        }

        /// <summary>
        /// Writes a localized message to the log. If the lookup or the write throws, the exception
        /// is logged instead, with the settings paths and the resource key attached.
        /// </summary>
        private void CreateAppAlreadyRunningLogEntry(string resourceKey)
        {
            try
            {
                string logMessage = (string)FindResource(resourceKey);
                new Logger().WriteToLog(logMessage);
            }
            catch (Exception ex)
            {
                ex.Data.Add("SettingsRegistryPath", PreferencesSettingsProvider.SettingsRegistryPath);
                ex.Data.Add("SettingsFilePath", PreferencesSettingsProvider.SettingsFilePath);
                ex.Data.Add("IsAppRunningFromInstallation", InternalSettings.Default.IsAppRunningFromInstallation.ToString());
                ex.Data.Add("ResourceKey", resourceKey);

                new Logger().WriteToLog(ex);
            }
        }

        /// <summary>
        /// Each argument is tested against all three patterns, so argument order and repeats do not
        /// matter and unrecognised arguments are ignored. Precedence then selects one mode: oobe
        /// sets both out-of-box and unattended, otherwise auto sets unattended, otherwise cu sets
        /// chained update. For example, "/oobe /cu" gives an unattended out-of-box run with chained
        /// mode left off.
        /// </summary>
        private void ParseCommandLine(string[] args)
        {
            for (int ix = 0; ix < args.Length; ix++)
            {
                string arg = args[ix];

                string arg2 = null;
                try
                {
                    arg2 = args[ix + 1];
                }
                catch (Exception cle)
                {
                    // Do nothing
                }

                if (MatchOption(arg, App.REGEX_OOBE))
                {
                    CmdLineOptions[OPTION_OOBE] = String.Empty;
                }

                if (MatchOption(arg, App.REGEX_AUTOMATION))
                {
                    CmdLineOptions[OPTION_AUTOMATION] = String.Empty;
                }
                if (MatchOption(arg, App.REGEX_CHAINED_UPDATE))
                {
                    CmdLineOptions[OPTION_CHAINED_UPDATE] = String.Empty;
                }
            }

            if (CmdLineOptions.ContainsKey(OPTION_OOBE))
            {
                App.IsRunningOutOfBoxExperience = true;
                App.IsRunningUnattended = true;
            }
            else if (CmdLineOptions.ContainsKey(OPTION_AUTOMATION))
            {
                App.IsRunningUnattended = true;
            }
            else if (CmdLineOptions.ContainsKey(OPTION_CHAINED_UPDATE))
            {
                App.IsRunningChainedUpdate = true;
                // The first-download flag for chained updates is set only in chained mode, never
                // alongside oobe or auto.
                InternalSettings.Default.IsFirstDownloadForCU = true;
            }
        }

        private bool MatchOption(string argText, string regexOption)
        {
            // Compiled caches the pattern across the repeated calls; Singleline affects only '.',
            // which none of these patterns use.
            return Regex.IsMatch(argText, regexOption, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        }

        /// <summary>
        /// Creates the named auto-reset event or opens the existing one, recording which happened.
        /// Both the first copy and interactive second copies call it.
        /// </summary>
        private void Initialize1stInstanceActivateEvent()
        {
            _1stInstanceActivateEvent = new EventWaitHandle(false, EventResetMode.AutoReset,
                                                             InternalSettings.Default.AppInstanceActivateEventName,
                                                             out _isCreatorOf1stInstanceActivateEvent);
        }

        /// <summary>
        /// Returns false without signalling when this process created the event but is not the
        /// first copy, because no first copy is waiting on it. Otherwise it sets the event and
        /// returns true, unless Set throws, in which case the exception is logged and false is
        /// returned.
        /// </summary>
        private bool Send1stInstanceActivateEvent()
        {
            bool retVal = false;

            if ((_isCreatorOf1stInstanceActivateEvent) && (!_is1stInstance))
            {
                return retVal;
            }

            try
            {
                _1stInstanceActivateEvent.Set();
                retVal = true;
            }
            catch (Exception ex)
            {
                new Logger().WriteToLog(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Called on a pool thread for each signal; Invoke blocks that thread until the current
        /// tray handler, replayed as an icon click, has run on the UI thread. When no handler is
        /// set or the dispatcher is not yet captured, the signal is dropped.
        /// </summary>
        private void ActivateThisInstance(object state, bool timedOut)
        {
            // If other instances try to launch the app, it will look for an AutoResetEvent
            // With the right name inside the kernel to exist - if found, it will signal it
            // and this instance will come up on focus or raise a dialog box which says the
            // Application is already running.

            if (__trayEventHandler != null && _dispatcher != null)
            {
                _dispatcher.Invoke(DispatcherPriority.Normal, __trayEventHandler, this, new TaskTrayEventArgs(TaskTrayEventType.IconClicked));
            }
        }

        /// <summary>
        /// Caption by icon type: Hand gives localError, Information gives localInformation,
        /// Question and Warning give localWarning. Error and Stop share Hand's value, and Asterisk
        /// and Exclamation share Information's and Warning's, so only None keeps the empty caption;
        /// a missing resource yields null.
        /// </summary>
        public static void ShowWindowAlertText(string text, MessageBoxImage msgBoxType = MessageBoxImage.Warning)
        {
            string caption = string.Empty;
            switch (msgBoxType)
            {
                case MessageBoxImage.Hand:
                    caption = Current.TryFindResource("localError") as string;
                    break;
                case MessageBoxImage.Information:
                    caption = Current.TryFindResource("localInformation") as string;
                    break;
                case MessageBoxImage.Question:
                case MessageBoxImage.Warning:
                    caption = Current.TryFindResource("localWarning") as string;
                    break;
            }

            Torritix_MessageBox.Show(caption, text, MessageBoxButton.OK, msgBoxType);
        }

        /// <summary>
        /// Shows nothing when the key is missing or maps to an empty or non-string resource.
        /// </summary>
        public static void ShowWindowAlert(string resourceKey, MessageBoxImage msgBoxType = MessageBoxImage.Warning)
        {
            string text = Current.TryFindResource(resourceKey) as string;

            if (!String.IsNullOrEmpty(text))
            {
                ShowWindowAlertText(text, msgBoxType);
            }
        }

        #endregion


        #region Task Tray Icon Support

        #region Private Static Data

        /// <summary>
        /// Makes the one-argument GetIcon probe the screen DPI only on its first call; the size
        /// chosen then is reused for the rest of the process.
        /// </summary>
        private static bool __getSize = true;
        /// <summary>
        /// The 32×32 default stays in effect for any DPI other than 96, 120 and 144.
        /// </summary>
        private static System.Drawing.Size __trayIconSize = new System.Drawing.Size(32, 32);
        /// <summary>
        /// The single WinForms tray icon; while it is null, SetTaskTrayIcon, the tooltip setter and
        /// ShowTaskTrayAlertText return early.
        /// </summary>
        private static System.Windows.Forms.NotifyIcon __taskTrayIcon = null;
        private static TaskTrayIcons __currentTrayIcon = TaskTrayIcons.None;
        private static EventHandler<TaskTrayEventArgs> __trayEventHandler = null;
        /// <summary>
        /// Read in a loop by the animation threads; SetTaskTrayIcon clears it to stop the running
        /// animation before changing the icon.
        /// </summary>
        private static bool __keepAnimating = false;
        private static Thread __animationWorker = null;
        /// <summary>
        /// Repeats the current alert popup while reminders are on; TaskTrayAlertReminderOff stops
        /// it and sets it back to null.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer __alertRemindTimer = null;
        #endregion

        #region Private Methods [Icon Access]

        private static System.IO.Stream GetResource(string name)
        {
            // Checking the manifest name list first makes an unknown name return null instead of a
            // missing stream.
            List<string> allResourceNames = new List<string>(Assembly.GetExecutingAssembly().GetManifestResourceNames());
            if (allResourceNames.Contains(name))
                return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);

            return null;
        }

        private static int GetPpiSetting()
        {
            // A graphics object for a zero window handle covers the whole screen; DpiX is 96 at
            // 100% scaling.
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                return (int)graphics.DpiX;
            }
        }

        /// <summary>
        /// Example: on a 144-DPI screen the first call sets 24×24, and every later call keeps that
        /// size even if the DPI changes; at 168 DPI the 32×32 default is kept.
        /// </summary>
        public static System.Drawing.Icon GetIcon(string name)
        {
            if (__getSize)
            {
                switch (GetPpiSetting())
                {
                    case 96:
                        __trayIconSize = new System.Drawing.Size(16, 16);
                        break;
                    case 120:
                    case 144:
                        __trayIconSize = new System.Drawing.Size(24, 24);
                        break;
                    default:
                        break;
                }
            }

            __getSize = false;

            return GetIcon(name, __trayIconSize);
        }

        public static System.Drawing.Icon GetIcon(string name, System.Drawing.Size size)
        {
            System.Drawing.Icon icon = null;
            // "normal" maps to the embedded resource
            // "Torritix.CommandUpdate.GUI.Resources.Icons.normal.ico". The method returns null
            // when no such resource exists.
            string resName = @"Torritix.CommandUpdate.GUI.Resources.Icons." + name + ".ico";
            using (System.IO.Stream iconStream = GetResource(resName))
            {
                if (iconStream != null)
                {
                    // The icon constructor picks the image in the .ico file closest to the
                    // requested size.
                    icon = new System.Drawing.Icon(iconStream, size);
                }
            }

            return icon;
        }
        #endregion

        #region Public Methods [Icon Access]

        /// <summary>
        /// A second call while an icon exists does nothing. Setting Normal first gives the icon its
        /// image and the title tooltip before it becomes visible.
        /// </summary>
        public static void CreateTaskTrayIcon()
        {
            if (__taskTrayIcon != null)
                return;

            __taskTrayIcon = new System.Windows.Forms.NotifyIcon();
            SetTaskTrayIcon(TaskTrayIcons.Normal);
            __taskTrayIcon.Click += new EventHandler(TaskTrayIconEventHandler);

            // Note: Threading - WinForms Controls must be created on a thread that has a message loop processing for correct operation
            __taskTrayIcon.Visible = true;
        }

        /// <summary>
        /// Hides the icon before disposing it so it leaves the notification area at once, then
        /// nulls the field so CreateTaskTrayIcon can build a new one.
        /// </summary>
        public static void DestroyTaskTrayIcon()
        {
            if (__taskTrayIcon != null)
            {
                __taskTrayIcon.Visible = false;
                __taskTrayIcon.Dispose();
                __taskTrayIcon = null;
            }
        }
        #endregion

        #region Internal Methods [Icon Access]
        /// <summary>
        /// Replaces any earlier handler rather than adding one; the single handler receives icon
        /// clicks and replayed activation signals, and is handed to each TrayAlert.
        /// </summary>
        public static void SetTaskTrayEventHandler(EventHandler<TaskTrayEventArgs> handler)
        {
            __trayEventHandler = handler;
        }

        static void TaskTrayIconEventHandler(Object sender, EventArgs e)
        {
            // Copying to a local first means a concurrent SetTaskTrayEventHandler(null) cannot
            // clear the handler between the null check and the call.
            EventHandler<TaskTrayEventArgs> localHandler = __trayEventHandler;
            if (localHandler != null)
            {
                localHandler.Invoke(sender, new TaskTrayEventArgs(TaskTrayEventType.IconClicked));
            }
        }

        /// <summary>
        /// Does nothing when the requested state is already current or no icon exists. A running
        /// animation is stopped first: the flag is cleared and the thread has 2.5 seconds to leave
        /// its loop before Abort is called. Scan and Install start a new animation thread; the
        /// other states set one fixed image, and only the Normal states reset the tooltip to the
        /// title.
        /// </summary>
        public static void SetTaskTrayIcon(TaskTrayIcons icon)
        {
            if (__currentTrayIcon == icon || __taskTrayIcon == null)
                return;

            if (__animationWorker != null)
            {
                __keepAnimating = false;
                if (!__animationWorker.Join(2500))
                {
                    __animationWorker.Abort();
                }
                __animationWorker = null;
            }

            switch (icon)
            {
                case TaskTrayIcons.Normal:
                    __taskTrayIcon.Icon = GetIcon("normal");
                    __taskTrayIcon.Text = (string)Application.Current.FindResource("localApplicationTitle");
                    break;
                case TaskTrayIcons.Scan:
                    __animationWorker = new Thread(ScanIconAnimationWorker);
                    __keepAnimating = true;
                    __animationWorker.Start();
                    break;
                case TaskTrayIcons.Download:
                    __taskTrayIcon.Icon = GetIcon("downloading");
                    break;
                case TaskTrayIcons.Install:
                    __animationWorker = new Thread(InstallIconAnimationWorker);
                    __keepAnimating = true;
                    __animationWorker.Start();
                    break;
                case TaskTrayIcons.Normal_Alert:
                    __taskTrayIcon.Icon = GetIcon("normal_alert");
                    __taskTrayIcon.Text = (string)Application.Current.FindResource("localApplicationTitle");
                    break;
                case TaskTrayIcons.Scan_Alert:
                    __taskTrayIcon.Icon = GetIcon("checking_alert");
                    break;
                case TaskTrayIcons.Download_Alert:
                    __taskTrayIcon.Icon = GetIcon("downloading_alert");
                    break;
                case TaskTrayIcons.Install_Alert:
                    __taskTrayIcon.Icon = GetIcon("installing_alert");
                    break;
                default:
                    __taskTrayIcon.Icon = GetIcon("normal");
                    __taskTrayIcon.Text = (string)Application.Current.FindResource("localApplicationTitle");
                    break;
            }

            // Recorded only after the switch, so the equality check above compares against the
            // state that was actually applied.
            __currentTrayIcon = icon;
        }
        #endregion

        #region Animation Worker

        /// <summary>
        /// Cycles eight frames at 200 ms each, 1.6 s per loop; frame++ % 8 wraps the index from 7
        /// back to 0. Any exception ends the animation quietly, leaving the last frame shown.
        /// </summary>
        private static void InstallIconAnimationWorker()
        {
            try
            {
                List<System.Drawing.Icon> icons = new List<System.Drawing.Icon>();
                icons.Add(GetIcon("installing_01"));
                icons.Add(GetIcon("installing_02"));
                icons.Add(GetIcon("installing_03"));
                icons.Add(GetIcon("installing_04"));
                icons.Add(GetIcon("installing_05"));
                icons.Add(GetIcon("installing_06"));
                icons.Add(GetIcon("installing_07"));
                icons.Add(GetIcon("installing_08"));

                int frame = 0;
                while (__keepAnimating)
                {
                    __taskTrayIcon.Icon = icons[frame++ % 8];
                    Thread.Sleep(200);
                }
            }
            catch
            {
                // Do nothing, animation of icons is only cosmetic
            }
        }

        /// <summary>
        /// Eight slots at 333 ms, about 2.7 s per loop; checking_04 fills two adjacent slots, and
        /// checking_01 ends and starts the cycle, so those images stay up twice as long.
        /// </summary>
        static void ScanIconAnimationWorker()
        {
            try
            {
                List<System.Drawing.Icon> icons = new List<System.Drawing.Icon>();
                icons.Add(GetIcon("checking_01"));
                icons.Add(GetIcon("checking_02"));
                icons.Add(GetIcon("checking_03"));
                icons.Add(GetIcon("checking_04"));
                icons.Add(GetIcon("checking_04"));
                icons.Add(GetIcon("checking_05"));
                icons.Add(GetIcon("checking_06"));
                icons.Add(GetIcon("checking_01"));

                int frame = 0;
                while (__keepAnimating)
                {
                    __taskTrayIcon.Icon = icons[frame++ % 8];
                    Thread.Sleep(333);
                }
            }
            catch
            {
                // Do nothing, animation of icons is only cosmetic
            }
        }
        #endregion
        #region Tool Tip
        /// <summary>
        /// Prefers "title - text", then the text alone, then its first 63 characters, so the
        /// tooltip stays under the 64-character limit that NotifyIcon.Text enforces. Example: with
        /// a 30-character title and 40-character text the combined 73 characters are too long and
        /// the text alone is used; a 100-character text is cut to 63.
        /// </summary>
        public static void SetTaskTrayIconToolTipMessageText(string text)
        {
            if (__taskTrayIcon == null)
                return;

            string combinedText = (string)Application.Current.FindResource("localApplicationTitle");
            combinedText = combinedText + " - " + text;

            if (combinedText.Length < 64)
            {
                __taskTrayIcon.Text = combinedText;
                return;
            }

            if (text.Length < 64)
            {
                __taskTrayIcon.Text = text;
                return;
            }

            __taskTrayIcon.Text = text.Remove(63);
        }

        /// <summary>
        /// Leaves the tooltip unchanged when the key is missing or maps to an empty or non-string
        /// resource.
        /// </summary>
        public static void SetTaskTrayIconToolTipMessage(string resourceKey)
        {
            string resourceText = Application.Current.TryFindResource(resourceKey) as string;

            if (!String.IsNullOrEmpty(resourceText))
            {
                SetTaskTrayIconToolTipMessageText(resourceText);
            }
        }
        #endregion
        #region Task Tray Alert

        /// <summary>
        /// When called from another thread, it re-posts itself to the application dispatcher and
        /// returns, so the alert work always runs on the UI thread.
        /// </summary>
        public static void ShowTaskTrayAlertText(string text, bool autoReminders = true)
        {
            if (Dispatcher.CurrentDispatcher != Application.Current.Dispatcher)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(()=>ShowTaskTrayAlertText(text, autoReminders)));
                return;
            }

            if (__taskTrayIcon != null)
            {
                SetTaskTrayIcon(TaskTrayIcons.Normal_Alert);
                SetTaskTrayIconToolTipMessageText(text);

                // Each new alert replaces earlier reminders: the old timer is stopped before this
                // alert pops, and with autoReminders the same text pops again every three minutes
                // until TaskTrayAlertReminderOff is called.
                TaskTrayAlertReminderOff();

                TrayAlert alert = new TrayAlert(__trayEventHandler);

                alert.AlertText = text;
                alert.Popup();

                if (autoReminders)
                {
                    if (__alertRemindTimer == null)
                    {
                        __alertRemindTimer = new System.Windows.Threading.DispatcherTimer();
                        __alertRemindTimer.Interval = new TimeSpan(0, 3, 0);

                        __alertRemindTimer.Tick += delegate(object sender, EventArgs e)
                        {
                            alert = new TrayAlert(__trayEventHandler);
                            alert.AlertText = text;
                            alert.Popup();
                        };
                        __alertRemindTimer.Start();
                    }
                    __alertRemindTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stops and discards the timer, so the next alert with reminders creates a new timer bound
        /// to its own text.
        /// </summary>
        public static void TaskTrayAlertReminderOff()
        {
            if (__alertRemindTimer != null)
            {
                __alertRemindTimer.Stop();
                __alertRemindTimer = null;
            }
        }

        /// <summary>
        /// Shows nothing when the key is missing or maps to an empty or non-string resource; when
        /// found, reminders are always on.
        /// </summary>
        public static void ShowTaskTrayAlert(string resourceKey)
        {
            string text = Application.Current.TryFindResource(resourceKey) as string;

            if (!String.IsNullOrEmpty(text))
            {
                ShowTaskTrayAlertText(text, true);
            }
        }
        #endregion
        #endregion // Task Tray Support

        #region Resource Access
        /// <summary>
        /// Returns null for a missing key or a resource of another type, whereas LoadResource
        /// throws, from FindResource for a missing key and from the cast for a wrong type.
        /// </summary>
        public static T TryLoadResource<T>(string resourceId)
            where T : class
        {
            T resource = Application.Current.TryFindResource(resourceId) as T;

            return resource;
        }

        public static T LoadResource<T>(string resourceId)
        {
            return (T)Application.Current.FindResource(resourceId);
        }
        #endregion
    }
}
