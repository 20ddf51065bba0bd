using System;
using System.Diagnostics;
using System.Windows;
using Torritix.Clarity.Controls;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the main window, and the home of what every screen shares: the one core
    /// Commands object (ApiCommand), the view models of the screens (one each, made on first use
    /// and kept, so a window opened twice shows the same state), error reporting and help.
    /// </summary>
    public class MainViewModel
    {
        private static UpdateViewModel __update;
        private static SideBarViewModel __sideBar;
        private static SettingsViewModel __settings;
        private static SetupViewModel __setup;
        private static SystemDetailsViewModel __systemDetails;
        private static UpdateHistoryViewModel __updateHistory;
        private static ActivityLogViewModel __activityLog;

        /// <summary>
        /// Building Commands sets up where the preferences live (registry or settings file) and
        /// loads them. App() forces this constructor first, so that a failure is logged with the
        /// settings locations.
        /// </summary>
        static MainViewModel()
        {
            ApiCommand = new Commands();
        }

        /// <summary>
        /// The main window's data context. From now on tray clicks, tray alert clicks and later
        /// launches of the program bring the main window forward (the update view may set its own
        /// handler while it runs).
        /// </summary>
        public MainViewModel()
        {
            App.SetTaskTrayEventHandler(TaskTrayEventHandler);
        }

        public static Commands ApiCommand { get; private set; }

        public static UpdateViewModel Update
        {
            get { return __update ?? (__update = new UpdateViewModel()); }
        }

        public static SideBarViewModel SideBar
        {
            get { return __sideBar ?? (__sideBar = new SideBarViewModel()); }
        }

        public static SettingsViewModel Settings
        {
            get { return __settings ?? (__settings = new SettingsViewModel()); }
        }

        public static SetupViewModel Setup
        {
            get { return __setup ?? (__setup = new SetupViewModel()); }
        }

        public static SystemDetailsViewModel SystemDetails
        {
            get { return __systemDetails ?? (__systemDetails = new SystemDetailsViewModel()); }
        }

        public static UpdateHistoryViewModel UpdateHistory
        {
            get { return __updateHistory ?? (__updateHistory = new UpdateHistoryViewModel()); }
        }

        public static ActivityLogViewModel ActivityLog
        {
            get { return __activityLog ?? (__activityLog = new ActivityLogViewModel()); }
        }

        /// <summary>
        /// Reports an error caught anywhere in the GUI. The exception goes to the log with the
        /// error code (as the CLI logs its "CLI-n" codes), and an Error entry carrying the code
        /// goes to the activity log. With showMessage, an attended run also tells the user in a
        /// message box. A FatalError then ends the program with ReturnCodes.FatalError.
        /// </summary>
        public static void ApplicationError(Exception ex, string errorCode, ApplicationErrorType errorType, bool showMessage)
        {
            try
            {
                ex.Data["Error"] = errorCode;
                Logger logger = new Logger();
                logger.WriteToLog(ex);
                logger.WriteToLog(new LogEntry()
                {
                    Level = LogLevel.Normal,
                    Message = ex.Message,
                    Data = ApiCommand.GetLogDataForError(errorCode, ex)
                });
            }
            catch
            {
                // Reporting must not raise a second error.
            }

            if (showMessage && !App.IsRunningUnattended)
            {
                string format = App.TryLoadResource<string>("localApplicationErrorFormat");
                if (!string.IsNullOrEmpty(format))
                {
                    App.ShowWindowAlertText(string.Format(format, errorCode, ex.Message), MessageBoxImage.Error);
                }
            }

            if (errorType == ApplicationErrorType.FatalError)
            {
                Application.Current.Shutdown((int)App.ReturnCodes.FatalError);
            }
        }

        /// <summary>
        /// Opens the help topic of a page (PageKeys) in the default browser: the topic id from
        /// PageKeys.GetHelp goes into the help address of the string tables (localHelpUrlFormat).
        /// </summary>
        public static void ShowHelp(string pageKey)
        {
            try
            {
                string url = string.Format(App.LoadResource<string>("localHelpUrlFormat"), PageKeys.GetHelp(pageKey));
                Process.Start(url);
            }
            catch (Exception ex)
            {
                ex.Data["PageKey"] = pageKey;
                ApplicationError(ex, "GUI-MVM1", ApplicationErrorType.Error, true);
            }
        }

        /// <summary>
        /// Brings the main window forward: shown if it was never shown (an unattended run),
        /// restored if minimised, then activated. A click on an alert also stops its reminders.
        /// (Internal: the update page hands the tray back to it after an unattended run.)
        /// </summary>
        internal void TaskTrayEventHandler(object sender, TaskTrayEventArgs e)
        {
            if (e.EventType == TaskTrayEventType.AlertClose)
            {
                return;
            }

            if (e.EventType == TaskTrayEventType.AlertClicked)
            {
                App.TaskTrayAlertReminderOff();
            }

            MainWindow window = MainWindow.Instance;
            if (!window.IsVisible)
            {
                window.Show();
            }
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        }
    }
}
