/*
 * Runs a command-line tool in fixed stages. Main checks for administrator rights and calls Init to
 * create shared objects. Setup then parses the arguments into the static _options dictionary,
 * rejects bad combinations using an incompatibility table, and applies switches and an optional
 * policy file to the user settings. Main picks one action by the first matching option; most
 * actions create an IConsoleProcess and run it on a worker thread while ShowWorking draws a
 * spinner. The run ends through Exit, which cleans the sandbox directory before ending the
 * process. After Init, console output goes to a null stream and only reaches the real console
 * inside locked writes that share a lock on the Console type with the spinner.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Preferences;
using Torritix.CommandUpdate.Utilities;
using Settings = Torritix.CommandUpdate.Core.UserSettings;

namespace Torritix.CommandUpdate.CLI
{
    /// <summary>
    /// All members are static and shared by Main, the setup helpers, the worker's process object
    /// and the spinner thread. Setup finishes applying settings before Main starts any worker
    /// thread.
    /// </summary>
    public class Program
    {
        #region Constants
        /// <summary>
        /// These messages are reused by several parse and dispatch paths. INVALID_FILE_NAME is
        /// shown whenever EvaluateReportPath returns null for a report target.
        /// </summary>
        private const string COMBINATION_OF_OPTIONS_IS_INVALID = "Combination of options is invalid. Refer to help for more information.";
        private const string INVALID_FILE_NAME = "Invalid file name.";
        private const string VALUE_IS_REQUIRED_FOR_OPTION = "A value is required for this option";
        #endregion

        /// <summary>
        /// Each option pairs a public key with a private pattern. The key is used in _options, in
        /// the incompatibility table and in policy lookups. The pattern is tested by MatchOption,
        /// ignoring case. Every pattern takes exactly one leading '/' or '-' and the whole switch
        /// name: '/LOG' and '-log' match REGEX_LOGFILE_PATH, while '/logs' and '//log' do not.
        /// REGEX_HELP also accepts '/?' and '-?'.
        /// </summary>
        public const string OPTION_HELP = "Help";
        private const string REGEX_HELP = @"^(?:/|-){1}(?:help$|\?$)";

        public const string OPTION_LOGFILE_PATH = "LogPath";
        private const string REGEX_LOGFILE_PATH = @"^(?:/|-){1}log$";

        public const string OPTION_SILENT = "InterfaceMode";
        private const string REGEX_SILENT = @"^(?:/|-){1}silent$";

        public const string OPTION_POLICY = "PolicyPath";
        private const string REGEX_POLICY = @"^(?:/|-){1}policy$";

        public const string OPTION_CATALOG = "Catalog";
        private const string REGEX_CATALOG = @"^(?:/|-){1}catalog$";

        public const string OPTION_REBOOT = "RequiredRebootPending";
        private const string REGEX_REBOOT = @"^(?:/|-){1}reboot$";
        private static List<string> _osInstallSwitches = new List<string>() { OPTION_LOGFILE_PATH, OPTION_SILENT, OPTION_REBOOT};

        public const string OPTION_IMPORT = "ImportPolicy";
        private const string REGEX_IMPORT = @"^(?:/|-){1}import$";

        public const string OPTION_UPDATES_REPORT = "Report";
        private const string REGEX_UPDATES_REPORT = @"^(?:/|-){1}report$";

        public const string OPTION_REPORTALL = "ReportAll";
        private const string REGEX_REPORTALL = @"^(?:/|-){1}reportAll$";

        public const string OPTION_REPORTISV = "ReportISV";
        private const string REGEX_REPORTISV = @"^(?:/|-){1}reportISV$";

        public const string OPTION_INVENTORY = "InventoryPath";
        private const string REGEX_INVENTORY = @"^(?:/|-){1}inventory$";

        public const string OPTION_HIDDEN_REPORT = "Hidden";
        private const string REGEX_HIDDEN_REPORT = @"^(?:/|-){1}hidden$";

        public const string OPTION_ADVANCED_DRIVER_RESTORE = "AdvancedDriverRestore";
        private const string REGEX_ADVANCED_DRIVER_RESTORE = @"^(?:/|-){1}driverRestore$";

        /// <summary>
        /// This key has no command-line pattern. It appears only as a setting name passed to
        /// IsEnforcedViaPolicy and inside the incompatibility lists.
        /// </summary>
        public const string OPTION_DRIVERCAB_PATH = "DriverCabPath";

        public const string OPTION_ADDTOIGNORELIST = "AddToIgnoreList";
        private const string REGEX_ADDTOIGNORELIST = @"^(?:/|-){1}addToIgnoreList$";

        public const string OPTION_REMOVEFROMIGNORELIST = "RemoveFromIgnoreList";
        private const string REGEX_REMOVEFROMIGNORELIST = @"^(?:/|-){1}removeFromIgnoreList$";

        public const string OPTION_DELETEIGNORELIST = "DeleteIgnoreList";
        private const string REGEX_DELETEIGNORELIST = @"^(?:/|-){1}deleteIgnoreList$";

        public const string OPTION_REPORTIGNORELIST = "ReportIgnoreList";
        private const string REGEX_REPORTIGNORELIST = @"^(?:/|-){1}reportIgnoreList$";

        public const string OPTION_FORCEUPDATE = "ForceUpdate";
        private const string REGEX_FORCEUPDATE = @"^(?:/|-){1}forceUpdate$";

        public const string OPTION_VERSION = "Version";
        private const string REGEX_VERSION = @"^(?:/|-){1}version$";

        /// <summary>
        /// Holds the parsed switches, keyed by the OPTION_ names. The value is the token that
        /// followed the switch, or an empty string for flags. It is created in Init. Because
        /// entries are added with Dictionary.Add, adding the same key twice throws.
        /// </summary>
        private static Dictionary<string, string> _options;
        /// <summary>
        /// Collects unrecognized tokens that begin with '-' or '/'. Setup names them in the message
        /// shown before the usage text.
        /// </summary>
        private static List<string> _invalidOptionsList;

        /// <summary>
        /// Maps each option key to the keys it may not be combined with. CheckSwitchCompatability
        /// tests every ordered pair of present keys, so a pair is rejected if either side lists the
        /// other. For example, Catalog with InterfaceMode passes because neither list names the
        /// other, but Report with ReportISV fails because Report's list contains ReportISV. Keys
        /// that have no entry of their own, such as ReportAll and InventoryPath, are rejected only
        /// through other options' lists. No list contains its own key, which matters because each
        /// key is also paired with itself.
        /// </summary>
        private static Dictionary<string, List<string>> _dictNonCompatibleSwitches = new Dictionary<string, List<string>>
        {
            {OPTION_ADDTOIGNORELIST, new List<string>{OPTION_ADVANCED_DRIVER_RESTORE, OPTION_DELETEIGNORELIST, OPTION_DRIVERCAB_PATH, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_INVENTORY, OPTION_LOGFILE_PATH, OPTION_POLICY, OPTION_REBOOT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_UPDATES_REPORT, OPTION_VERSION}},
            {OPTION_CATALOG, new List<string>{OPTION_ADVANCED_DRIVER_RESTORE, OPTION_DELETEIGNORELIST, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_VERSION}},
            {OPTION_DELETEIGNORELIST, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_CATALOG, OPTION_DRIVERCAB_PATH, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_INVENTORY, OPTION_LOGFILE_PATH, OPTION_POLICY, OPTION_REBOOT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_UPDATES_REPORT, OPTION_VERSION}},
            {OPTION_ADVANCED_DRIVER_RESTORE, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_CATALOG, OPTION_DELETEIGNORELIST, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_POLICY, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_UPDATES_REPORT, OPTION_VERSION}},
            {OPTION_FORCEUPDATE, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_DELETEIGNORELIST, OPTION_DRIVERCAB_PATH, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_INVENTORY, OPTION_LOGFILE_PATH, OPTION_POLICY, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_UPDATES_REPORT, OPTION_VERSION}},
            {OPTION_HELP, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_CATALOG, OPTION_DELETEIGNORELIST, OPTION_DRIVERCAB_PATH, OPTION_FORCEUPDATE, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_INVENTORY, OPTION_LOGFILE_PATH, OPTION_POLICY, OPTION_REBOOT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_SILENT, OPTION_UPDATES_REPORT, OPTION_VERSION}},
            {OPTION_HIDDEN_REPORT, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_CATALOG, OPTION_DELETEIGNORELIST, OPTION_DRIVERCAB_PATH, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_IMPORT, OPTION_LOGFILE_PATH, OPTION_INVENTORY, OPTION_POLICY, OPTION_REBOOT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_SILENT, OPTION_UPDATES_REPORT, OPTION_VERSION}},
            {OPTION_POLICY, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_DELETEIGNORELIST, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_VERSION}},
            {OPTION_REBOOT, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_DELETEIGNORELIST, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_VERSION}},
            {OPTION_REMOVEFROMIGNORELIST, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_CATALOG, OPTION_DELETEIGNORELIST, OPTION_DRIVERCAB_PATH, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_INVENTORY, OPTION_LOGFILE_PATH, OPTION_POLICY, OPTION_REBOOT, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_UPDATES_REPORT, OPTION_VERSION }},
            {OPTION_UPDATES_REPORT, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_DELETEIGNORELIST, OPTION_DRIVERCAB_PATH, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_VERSION}},
            {OPTION_REPORTIGNORELIST, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_CATALOG, OPTION_DELETEIGNORELIST, OPTION_DRIVERCAB_PATH, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_INVENTORY, OPTION_LOGFILE_PATH, OPTION_POLICY, OPTION_REBOOT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTISV, OPTION_UPDATES_REPORT, OPTION_VERSION}},
            {OPTION_REPORTISV, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_CATALOG, OPTION_DELETEIGNORELIST, OPTION_DRIVERCAB_PATH, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_INVENTORY, OPTION_LOGFILE_PATH, OPTION_POLICY, OPTION_REBOOT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_UPDATES_REPORT, OPTION_VERSION}},
            {OPTION_SILENT, new List<string>{OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_VERSION}},
            {OPTION_VERSION, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_ADVANCED_DRIVER_RESTORE, OPTION_CATALOG, OPTION_DELETEIGNORELIST, OPTION_DRIVERCAB_PATH, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT, OPTION_IMPORT, OPTION_INVENTORY, OPTION_LOGFILE_PATH, OPTION_POLICY, OPTION_REBOOT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_SILENT, OPTION_UPDATES_REPORT}},
            {OPTION_LOGFILE_PATH, new List<string>{OPTION_ADDTOIGNORELIST, OPTION_DELETEIGNORELIST, OPTION_FORCEUPDATE, OPTION_HELP, OPTION_HIDDEN_REPORT,  OPTION_IMPORT, OPTION_REMOVEFROMIGNORELIST, OPTION_REPORTIGNORELIST, OPTION_REPORTISV, OPTION_VERSION}}
        };

        #region Members
        /// <summary>
        /// Created in Init. It handles the system checks, sandbox directory, policy lookups, text
        /// wrapping and reboot. It is null before Init runs.
        /// </summary>
        public static Commands ApiCommand = null;
        /// <summary>
        /// Created first in Init and null before that. This is why Main's first catch checks it
        /// before writing.
        /// </summary>
        public static Logger Log = null;
        /// <summary>
        /// Carries the exit code through the run. Parsing and validation may set it to Error. Main
        /// passes whatever value it holds after the worker thread ends to Exit, so any assignment
        /// during the run decides the process exit code.
        /// </summary>
        public static ReturnCodes ReturnCode = ReturnCodes.Normal;
        /// <summary>
        /// The action object chosen in Main. ShowWorking reads its IsRunning property, so it must
        /// be assigned before __appIsWorkingThread starts.
        /// </summary>
        private static IConsoleProcess __process = null;
        /// <summary>
        /// True while ShowWorking's loop is active. SendMessageToConsole toggles
        /// __appIsWorkingHidden only while this is set.
        /// </summary>
        private static bool __showAppIsWorking = false;
        /// <summary>
        /// Starts true, so the spinner draws nothing until Main clears it after starting both
        /// threads. SendMessageToConsole sets it around each message so the spinner pauses while
        /// text is printed.
        /// </summary>
        private static bool __appIsWorkingHidden = true;
        /// <summary>
        /// Created when the type initializes, with ShowWorking as its body. It is named in Init and
        /// started once in Main.
        /// </summary>
        private static Thread __appIsWorkingThread = new Thread(ShowWorking);
        /// <summary>
        /// Captured from Console.Out when the type initializes, before Init redirects Console to
        /// __nullStream, so it keeps the real console writer. Wrapping it with
        /// TextWriter.Synchronized serializes writes from different threads.
        /// </summary>
        private static TextWriter __consoleOutput = TextWriter.Synchronized(Console.Out);
        /// <summary>
        /// Discards everything written to it. Console.Out points here except during the brief
        /// locked writes, so any code that writes to Console directly produces no visible output.
        /// </summary>
        private static StreamWriter __nullStream = new StreamWriter(Stream.Null);
        #endregion

        #region Methods

        /// <summary>
        /// Startup runs in a fixed order: privilege check and Init, Setup, single-instance check,
        /// system check, then dispatch to one action. Exit ends the process through
        /// Environment.Exit, so code after any Exit call in these branches does not run.
        /// </summary>
        public static void Main( string[] args )
        {
            bool isFirstInstance;
            Thread workerThread = null;

            try {
                var currentSystem = new CurrentSystem();
                var isAdmin = currentSystem.IsUserAdministrator();
                if (!isAdmin) {
                    DisplayMessage("This application requires Administrator privileges.");
                    Exit(ReturnCodes.Error);
                    return;
                }
                // Init must come before Setup because it creates Log, ApiCommand and the option
                // collections that everything after it depends on.
                Init();
            }
            catch ( Exception ex ) {
                // Exceptions from the privilege check or Init are tagged with an error code, the
                // settings locations and the installation flag before logging. Log can still be
                // null here if the Logger constructor failed, hence the null check.
                ex.Data.Add("Error", "CLI-4");
                ex.Data.Add("SettingsRegistryPath", PreferencesSettingsProvider.SettingsRegistryPath);
                ex.Data.Add("SettingsFilePath", PreferencesSettingsProvider.SettingsFilePath);
                ex.Data.Add("IsAppRunningFromInstallation", InternalSettings.Default.IsAppRunningFromInstallation.ToString());
                if (Log != null)
                {
                    Log.WriteToLog(ex);
                }
                DisplayMessage( "An unexpected fatal error occurred." );
                Exit( ReturnCodes.FatalError );
                return;
            }

            // Setup parses and applies the switches. It can end the process itself for help,
            // policy import, an invalid combination, an unrecoverable download location or a
            // rejected driver library path.
            try {
                Setup(args);
            }
            catch ( Exception ex ) {
                ex.Data.Add("Error", "CLI-7");
                Log.WriteToLog(ex);
                DisplayMessage( "An unexpected fatal error occurred." );
                Exit( ReturnCodes.FatalError );
                return;
            }

            // Only the first instance continues. The instance is released only after the worker
            // thread has joined.
            var instanceManager = new CliInstanceManager();
            isFirstInstance = instanceManager.IsFirstInstance();

            // Important to ensure that multiple agents are not started in quick succession which
            // would cause problems with catalog downloads etc.
            if (!isFirstInstance) {
                DisplayMessage("An instance of the application is already running on this system.");
                ReturnCode = ReturnCodes.Error;
                Exit(ReturnCodes.Error);
                return;
            }

            // Ensure that DCU is run only on Torritix systems
            try {
                // The run is refused with InvalidSystem when the system check returns false,
                // unless DemoMode holds any text. If the check throws, the exception is logged
                // under its own code and the run continues as if the check had passed.
                if (!ApiCommand.IsTorritixSystem() && InternalSettings.Default.DemoMode.Length == 0) {
                    if (Program.IsOEM)
                        DisplayMessage("This application is designed to only operate on supported systems.\r\n\r\nPlease contact your system administrator if you believe you have received this message in error.");
                    else
                        DisplayMessage("This application is designed to only operate on supported Torritix systems.\r\n\r\nPlease contact your system administrator if you believe you have received this message in error.");
                    Exit(ReturnCodes.InvalidSystem);
                    return;
                }
            }
            catch ( Exception ex ) {
                ex.Data.Add("Error", "CLI-5");
                Log.WriteToLog(ex);
            }

            //CLI-Action
            if (_options.ContainsKey(OPTION_VERSION))
            {
                // Branches are tried in this order and only the first matching option acts.
                // /version prints the display version to the console only, without logging, and
                // exits Normal. Most pairs of action options were already refused by the
                // incompatibility table, so the order mainly decides which branch handles
                // permitted extras such as /catalog or /silent.
                DisplayMessage(InternalSettings.Default.AppDisplayProductVersion, true, true);
                Exit(ReturnCodes.Normal);
            }
            else if (_options.ContainsKey(OPTION_ADDTOIGNORELIST))
            {
                // Adding to the ignore list forces the internal catalog type. The component ID is
                // passed to IgnoreListConsole, which then runs on a worker thread like the scan
                // actions do.
                InternalSettings.Default.CatalogType = ClientCatalogType.Internal;
                __process = new IgnoreListConsole(_options[OPTION_ADDTOIGNORELIST]);
                workerThread = new Thread(__process.Run);
                workerThread.Name = "IgnoreListWorker";
            } 
            else if (_options.ContainsKey(OPTION_REMOVEFROMIGNORELIST))
            {
                // Removing, reporting and deleting ignore-list entries run synchronously on this
                // thread through static IgnoreListConsole calls and then exit. No worker thread or
                // spinner is started for them.
                IgnoreListConsole.RemoveFromIgnoreList(_options[OPTION_REMOVEFROMIGNORELIST]);
                Log.WriteToLog(string.Format("Exit code is - {0}", ReturnCode.ToString()), LogLevel.Debug);
                Exit(ReturnCode);
            }            
            else if (_options.ContainsKey(OPTION_REPORTIGNORELIST))
            {
                // EvaluateReportPath returns null for a blank path or one that Path.GetFullPath
                // rejects. In that case INVALID_FILE_NAME is shown and the process exits before
                // the report is attempted.
                var reportPath = EvaluateReportPath(_options[OPTION_REPORTIGNORELIST]);
                if (reportPath == null)
                {
                    DisplayMessage(INVALID_FILE_NAME);
                    Log.WriteToLog(string.Format("Exit code is - {0}", ReturnCode.ToString()), LogLevel.Debug);
                    Exit(ReturnCode);
                }
                IgnoreListConsole.ReportIgnoreList(reportPath);
                Log.WriteToLog(string.Format("Exit code is - {0}", ReturnCode.ToString()), LogLevel.Debug);
                Exit(ReturnCode);
            }
            else if (_options.ContainsKey(OPTION_DELETEIGNORELIST))
            {
                IgnoreListConsole.DeleteIgnoreList();
                Log.WriteToLog(string.Format("Exit code is - {0}", ReturnCode.ToString()), LogLevel.Debug);
                Exit(ReturnCode);
            }            
            else if (_options.ContainsKey(OPTION_UPDATES_REPORT))
            {
                // /reportAll only clears ExcludeIgnoredDevices. CheckSwitchCompatability has
                // already rejected /reportAll when /report is absent.
                if (_options.ContainsKey(OPTION_REPORTALL))
                {
                    Commands.ExcludeIgnoredDevices = false;
                }
                // The resolved absolute path is stored in the shared user settings before
                // ReportConsole is created, which takes no arguments.
                Settings.Default.ReportPath = EvaluateReportPath(_options[OPTION_UPDATES_REPORT]);
                if (Settings.Default.ReportPath == null)
                {
                    DisplayMessage(INVALID_FILE_NAME);
                    Log.WriteToLog(string.Format("Exit code is - {0}", ReturnCode.ToString()), LogLevel.Debug);
                    Exit(ReturnCode);
                }
                __process = new ReportConsole();
                workerThread = new Thread(__process.Run);
                workerThread.Name = "ReportWorker";
            }
            else if (_options.ContainsKey(OPTION_REPORTISV))
            {
                // /reportISV reuses ReportConsole but first switches the catalog type to ISV. The
                // same null-path check and exit apply.
                InternalSettings.Default.CatalogType = ClientCatalogType.ISV;
                Commands.ExcludeIgnoredDevices = false; //show ISV Updates regardless of whether they're excluded
                Settings.Default.ReportPath = EvaluateReportPath(_options[OPTION_REPORTISV]);
                if (Settings.Default.ReportPath == null)
                {
                    DisplayMessage(INVALID_FILE_NAME);
                    Log.WriteToLog(string.Format("Exit code is - {0}", ReturnCode.ToString()), LogLevel.Debug);
                    Exit(ReturnCode);
                }
                __process = new ReportConsole();
                workerThread = new Thread(__process.Run);
                workerThread.Name = "ReportWorker";
            }            
            else if (_options.ContainsKey(OPTION_HIDDEN_REPORT))
            {
                // /hidden and /driverRestore only choose the worker here. Any driver library path
                // was already applied to DriverCabPath by EvaluateAdvancedDriverRestore during
                // Setup.
                __process = new HiddenReportConsole();
                workerThread = new Thread(__process.Run);
                workerThread.Name = "HiddenReportWorker";
            }
            else if (_options.ContainsKey(OPTION_ADVANCED_DRIVER_RESTORE))
            {
                __process = new DriverInstallationConsole();
                workerThread = new Thread(__process.Run);
                workerThread.Name = "AdvanceDriverRestoreWorker";
            }
            else if (_options.ContainsKey(OPTION_FORCEUPDATE))
            {
                // The release ID must be non-blank and made only of letters or digits. For
                // example, 'A1B2C' passes, while 'A1-B2' fails. On failure, the message is logged
                // as well as shown, and the process exits with the current ReturnCode.
                if (string.IsNullOrWhiteSpace(_options[OPTION_FORCEUPDATE]) || !_options[OPTION_FORCEUPDATE].All(char.IsLetterOrDigit))
                {
                    DisplayMessage("Invalid release ID.", consoleOnly: false);
                    Log.WriteToLog(string.Format("Exit code is - {0}", ReturnCode.ToString()), LogLevel.Debug);
                    Exit(ReturnCode);
                }

                Commands.ExcludeIgnoredDevices = false; // show forced update regardless of whether they're excluded
                InternalSettings.Default.CatalogType = ClientCatalogType.Internal;
                InternalSettings.Default.ApplyDupForceOption = true; // always force, even if apply not selected
                // The release ID reaches the update run through a static on Commands.
                // UpdateConsole is the same worker class the default flow uses.
                Commands.ForceSingleUpdate_ReleaseID = _options[OPTION_FORCEUPDATE];
                __process = new UpdateConsole();
                workerThread = new Thread(__process.Run);
                workerThread.Name = "UpdateWorker";
            }

            // Update Flow
            else
            {
                // With no action option, the default UpdateConsole runs. It uses the same worker
                // name as /forceUpdate but none of that option's setting changes.
                __process = new UpdateConsole();
                workerThread = new Thread(__process.Run);
                workerThread.Name = "UpdateWorker";
            }

            // Every branch that reaches this point has assigned __process, which ShowWorking needs
            // because it reads __process.IsRunning. If IsRunning is already false when the spinner
            // thread first checks it, the spinner draws nothing.
            workerThread.Start();
            __appIsWorkingThread.Start();

            // Unhide the "we are working" if we are going silent
            __appIsWorkingHidden = false;

            // Don't continue until the worker thread is done...
            workerThread.Join();

            // Releases the single-instance hold before the optional reboot and the exit.
            if (isFirstInstance)
                instanceManager.ReleaseInstance();

            // The conditions are checked left to right. ReturnCode must be RebootRequired after
            // the worker ends, AutoReboot must be set by EvaluateReboot, and RebootSystem must
            // return true. Only then is the reboot logged. The exit still follows in every case.
            if (ReturnCode == ReturnCodes.RebootRequired && Settings.Default.AutoReboot == true && ApiCommand.RebootSystem())
                Log.WriteToLog("System rebooting...", LogLevel.Info);

            Log.WriteToLog(string.Format("Exit code is - {0}", ReturnCode.ToString()), LogLevel.Debug);
            Exit(ReturnCode);
        }

        /// <summary>
        /// Creates the shared objects in dependency order. The Logger comes first so later failures
        /// can be logged. Console output is then sent to the null stream, followed by Commands, the
        /// option collections and the spinner thread's name.
        /// </summary>
        private static void Init()
        {
            Log = new Logger();
            Console.SetOut(__nullStream);
            ApiCommand = new Commands();

            _options = new Dictionary<string, string>();
            __appIsWorkingThread.Name = "ShowProgress";
            _invalidOptionsList = new List<string>();
        }

        /// <summary>
        /// Order matters here. Options are parsed and validated before help is handled. Silent mode
        /// is applied before the log path so later messages respect it. The sandbox and logging
        /// directories are prepared before any policy import or load. Catalog, policy, reboot,
        /// inventory and driver-restore settings are applied last.
        /// </summary>
        private static void Setup(string[] args)
        {
            try {
                ParseCommandLine(args);
                // The combination check is skipped once parsing has set an error. In that case
                // ShowHelp has already run, and the help block below reports the problem and
                // exits.
                if (ReturnCode == ReturnCodes.Normal && !CheckSwitchCompatability())
                {
                    DisplayMessage(COMBINATION_OF_OPTIONS_IS_INVALID, consoleOnly: false);
                    ShowHelp();
                    ReturnCode = ReturnCodes.Error;
                }
            }
            catch ( Exception ex ) {
                // Any exception while parsing is logged with the raw command line and ends the
                // process as FatalError. This includes Dictionary.Add on a key already present, as
                // with '/silent -silent', which the exact-text duplicate check does not catch.
                ex.Data.Add("Error", "CLI-3");
                ex.Data.Add("Commandline", Environment.CommandLine);
                Log.WriteToLog(ex);
                DisplayMessage("An unexpected fatal error occurred.");
                Exit(ReturnCodes.FatalError);
            }

            if (_options.ContainsKey(OPTION_HELP))
            {
                // Help is shown when it was requested or when parsing or validation called
                // ShowHelp. One bad switch is named on its own, and several are listed together.
                // Tokens that do not start with '-' or '/' were not collected, so they produce
                // only the usage text.
                if (_invalidOptionsList.Count == 1)
                {
                    var invalidOption = string.Join(" ", _invalidOptionsList);
                    DisplayMessage($"{invalidOption.Trim()} is invalid. Refer to help for more information.", consoleOnly: true);
                }
                else if (_invalidOptionsList.Count > 1)
                {
                    var invalidOptions = string.Join(" ", _invalidOptionsList);
                    DisplayMessage($"The following are invalid: {invalidOptions.Trim()}. Refer to help for more information.", consoleOnly: true);
                }

                String output = Usage();
                // Usage is built first, because it reads the console width, and then written
                // straight to the real console writer. Out is not switched back because Exit
                // follows. The process exits with ReturnCode, which stays Normal for a plain /?
                // and is Error wherever a parse or combination check set it.
                Console.SetOut(__consoleOutput);
                Console.CursorLeft = 0;
                Console.WriteLine(output);
                Log.WriteToLog(string.Format("Exit code is - {0}", ReturnCode.ToString()), LogLevel.Debug);
                Exit(ReturnCode);
            }

            // Silent mode must be settled before anything else is displayed, because
            // SendMessageToConsole writes only in GUI mode.
            EvaluateSilentMode();
            EvaluateLogPath();

            // CreateSandboxDirectory either succeeds, falls back to the default download location
            // (which only shows a message), or fails outright, which ends the run with Error.
            switch ( ApiCommand.CreateSandboxDirectory() )
            {
                case CreateSandboxDirectoryResult.ValueReverted:
                    DisplayMessage("The current Download File Location setting is unreachable or not accessible. The value of this setting has been reverted back to the default.");
                    break;
                case CreateSandboxDirectoryResult.UnrecoverableError:
                    DisplayMessage("The default Download File Location setting is unreachable or not accessible. ");
                    Exit(ReturnCodes.Error);
                    break;
                case CreateSandboxDirectoryResult.Success:
                    break;
            }

            // Creates the logging directory if needed. A failure here is tagged with the paths but
            // not logged or rethrown, and startup continues.
            try {
                if (!Directory.Exists(Settings.Default.LoggingPath))
                    Directory.CreateDirectory(Settings.Default.LoggingPath);
            }
            catch (Exception ex) {
                ex.Data.Add("Error", "CLI-9");
                ex.Data.Add("TempDirPath", InternalSettings.Default.DefaultTempDataDirectory);
                ex.Data.Add("LoggingPath", Settings.Default.LoggingPath);
            }

            // CheckSwitchCompatability allowed /import with /policy only when they are the only
            // two options. The process ends here with Normal or Error, so no catalog, scan or
            // later setting is evaluated. /import without /policy skips this block and the run
            // continues.
            if (_options.ContainsKey(OPTION_IMPORT) && _options.ContainsKey(OPTION_POLICY))
            {                
                if (EvaluatePolicyImport())
                {
                    Exit(ReturnCodes.Normal);
                }
                else
                {
                    Exit(ReturnCodes.Error);
                }
            }

            // Catalog is applied before the policy file is read. EvaluatePolicy runs
            // EvaluateCatalog again afterwards, so the command-line catalog is re-checked against
            // the loaded values. Reboot, inventory and driver restore come after the policy load
            // and see its values.
            EvaluateCatalog();
            EvaluatePolicy();
            EvaluateReboot();
            EvaluateInventoryPath();
            EvaluateAdvancedDriverRestore();

            if (InternalSettings.Default.DebugMode == DebugModes.On)
                Log.WriteToLog("Debug Mode Enabled", LogLevel.Debug);    
        }

        /// <summary>
        /// Returns whether the present option keys may be combined. A caller can pass its own
        /// dictionary; otherwise the parsed _options are used. A null or empty set is valid. Import
        /// with policy is valid only as an exact pair: {ImportPolicy, PolicyPath} passes, but
        /// adding InterfaceMode makes three keys and fails. ReportAll requires Report.
        /// </summary>
        public static bool CheckSwitchCompatability(Dictionary<string, string> switchOptions = null)
        {
            if (switchOptions == null)
                switchOptions = _options;

            if (switchOptions == null || !switchOptions.Any())
                return true;
            if (switchOptions.ContainsKey(Program.OPTION_IMPORT) && switchOptions.ContainsKey(Program.OPTION_POLICY))
            {
                return switchOptions.Keys.Count() == 2;
            }
            if (switchOptions.ContainsKey(Program.OPTION_REPORTALL) && !switchOptions.ContainsKey(Program.OPTION_UPDATES_REPORT))
            {
                return false;
            }

            // The nested loops test n×n ordered pairs, including each key with itself; three
            // options give nine lookups. The first conflict found returns false.
            foreach (var key in switchOptions.Keys)
            {
                foreach (var otherKey in switchOptions.Keys)
                {
                    if (_dictNonCompatibleSwitches.ContainsKey(key) && _dictNonCompatibleSwitches[key].Any(switchOption => switchOption == otherKey))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the sandbox directory. Errors are logged and do not block the exit that follows.
        /// </summary>
        private static void CleanUp() {
            try {
                ApiCommand.CleanupSandboxDirectory();
            }
            catch ( Exception ex ) {
                ex.Data.Add("Error", "CLI-6");
                Log.WriteToLog( ex );
            }
        }

        /// <summary>
        /// This is the single exit path. It cleans up, then ends the whole process with the numeric
        /// code, even when called from a helper or worker thread.
        /// </summary>
        public static void Exit( ReturnCodes code ) {
            CleanUp();
            Environment.Exit((int)code);
        }
        
        /// <summary>
        /// Only marks that help should be shown, by adding the Help key; Setup prints the usage
        /// text later. The ContainsKey test lets repeated calls avoid throwing on Dictionary.Add.
        /// </summary>
        private static void ShowHelp()
        {
            if (!_options.ContainsKey(OPTION_HELP))
            {
                _options.Add(OPTION_HELP, string.Empty);
            }
        }

        /// <summary>
        /// Picks the product title according to IsOEM and fills in the display version.
        /// </summary>
        private static string GetVersion() {
            string versionTemplate = (!IsOEM)
                ? "Torritix Command | Update v{0}"
                : "Client Command | Update v{0}";

            return string.Format( versionTemplate, InternalSettings.Default.AppDisplayProductVersion );
        }

        /// <summary>
        /// Builds the help text as a list in which empty strings become blank lines. Option lines
        /// start with four spaces, and the wrapping loop below uses that prefix to indent
        /// continuation lines.
        /// </summary>
        private static string Usage() {
            var usage = new List<string>();
            usage.Add(string.Empty);
            usage.Add(GetVersion());
            usage.Add("Usage:");
            usage.Add(string.Empty);
            // FriendlyName of the current application domain is the running executable's name, so
            // the usage line shows how the program was launched.
            usage.Add(string.Format("{0} <option1> [<value1>] [<option2> [<value2>]]...", AppDomain.CurrentDomain.FriendlyName));
            usage.Add("<option>: One of the options listed below.");
            usage.Add("options: ");

            usage.Add(@"    /? - Display usage (this information).");
            usage.Add(string.Empty);

            usage.Add("    /catalog - Set the repository/catalog file location, <value> is the path for the catalog file. (e.g. C:\\catalog.xml)");
            usage.Add(string.Empty);

            usage.Add(@"    /help - Same as /?.");
            usage.Add(string.Empty);

            usage.Add(@"    /log - Set the log(s) directory, <value> is the path for the directory. (e.g. C:\Temp\Logs)");
            usage.Add(string.Empty);

            usage.Add(@"    /policy - Specify a policy file to determine settings for the duration of a single execution, <value> is the path for the policy file. (e.g. C:\Temp\policy.xml)");
            usage.Add(string.Empty);

            usage.Add(@"    /import - Import policy file values. NOTE: Requires /policy option to specify the file, cannot be used in combination with any other option. No system scan or update performed.");
            usage.Add(string.Empty);

            usage.Add(@"    /reboot - Reboot the system automatically (if required). If no updates signal a reboot is required, no reboot shall be performed.");
            usage.Add(string.Empty);

            usage.Add(@"    /silent - Run silently (no status output displayed)");
            usage.Add(string.Empty);

            usage.Add(@"    /hidden - Display the list of current hidden updates (no update performed). NOTE: Cannot be used in combination with other options.");
            usage.Add(string.Empty);

            usage.Add(@"    /addToIgnoreList - Add a component ID to the ignore list. The <value> needs to be passed in as the option.");
            usage.Add(string.Empty);

            usage.Add(@"    /removeFromIgnoreList - Remove a component ID from the ignore list. The <value> needs to be passed in as the option.");
            usage.Add(string.Empty);

            usage.Add(@"    /deleteIgnoreList - Delete the ignore list.");
            usage.Add(string.Empty);

            usage.Add(@"    /report - Create an XML report of the updates. Components in the ignore list shall not be shown in the report. [value] is the report file path (e.g.  C:\Temp\DCUReport.xml).");
            usage.Add(string.Empty);

            usage.Add(@"    /reportAll- Must be used with /report.  Components in the ignore list will be shown in the report.");
            usage.Add(string.Empty);

            usage.Add(@"    /reportISV - Create an XML report of the available ISV updates. [value] is the report file path (e.g. C:\Temp\ISVReport.xml).");
            usage.Add(string.Empty);

            usage.Add(@"    /reportIgnoreList - Create an XML report of the components in the ignore list. [value] is the report file path (e.g. C:\Temp\IgnoreListReport.xml).");
            usage.Add(string.Empty);

            usage.Add(@"    /forceUpdate - Update a single component using the release ID. <value> is the release ID.");
            usage.Add(string.Empty);

            usage.Add(@"    /version - Displays the application version installed.");
            usage.Add(string.Empty);

            // The two /driverRestore texts differ only in the site named as the download source.
            if (IsOEM)
            {
                usage.Add(@"    /driverRestore - Run Advance Driver Restore feature, optional <value> is the path for the driver library file (e.g. C:\Temp\DriverLibrary.cab). If optional <value> not specified, the driver library shall be downloaded from the Client Command | Update support site. NOTE: Requires functional networking components.");
            }
            else
            {
                usage.Add(@"    /driverRestore - Run Advance Driver Restore feature, optional <value> is the path for the driver library file (e.g. C:\Temp\DriverLibrary.cab). If optional <value> not specified, the driver library shall be downloaded from the Torritix Update/Support site. NOTE: Requires functional networking components.");
            }

            var output = new StringBuilder();
            foreach (var line in usage)
            {
                if (string.IsNullOrEmpty(line))
                {
                    output.AppendLine();
                }
                else
                {
                    // Word Wrapping
                    var lines = Program.ApiCommand.ReWrapText(line, (Console.IsOutputRedirected ? 80 : Console.BufferWidth) - 15);
                    // The wrap width is 80 when output is redirected, otherwise the console buffer
                    // width, minus 15; a 120-column buffer gives 105. Lines that fit are kept as
                    // written. A wrapped option line gets four spaces before its first piece and
                    // eight before each further piece. Other wrapped lines are added as ReWrapText
                    // returns them.
                    if (lines.Count > 1)
                    {
                        if (line.StartsWith("    "))
                        {
                            //Options are added with 4 extra spaces
                            output.AppendLine("    " + lines[0]);
                            for (int i = 1; i < lines.Count; i++)
                            {
                                //All subsequent wrapped lines of that option are added with 8 extra spaces
                                output.AppendLine("        " + lines[i]);
                            }
                        }
                        else
                        {
                            lines.ForEach(wrappedLine => output.AppendLine(wrappedLine));
                        }
                    }
                    else
                    {
                        output.AppendLine(line);
                    }
                }
            }

            return output.ToString();
        }

        /// <summary>
        /// With consoleOnly set to true, the text goes only to the console, still subject to
        /// interface mode, and newline chooses between WriteLine and Write. With consoleOnly set to
        /// false, the call goes to the logging overload, which always ends the line and ignores
        /// newline.
        /// </summary>
        public static void DisplayMessage(string message, bool consoleOnly, bool newline = true)
        {
            if (consoleOnly)
            {
                SendMessageToConsole(message, newline);
                return;
            }

            DisplayMessage(message);
        }

        /// <summary>
        /// Displays the message on console and writes to logfile
        /// </summary>
        public static void DisplayMessage(string msg, Dictionary<string, string> dataForLog = null, string msgForLog = null)
        {
            // Non-empty text is logged at Info with a 'CLI: ' prefix. msgForLog replaces the
            // logged text but still gets the prefix. dataForLog turns the entry into a LogEntry
            // that carries that data. Empty or null text is not logged.
            if (!string.IsNullOrEmpty(msg))
            {
                if (string.IsNullOrEmpty(msgForLog))
                {
                    msgForLog = "CLI: " + msg;
                }
                else
                {
                    msgForLog = "CLI: " + msgForLog;
                }

                if (dataForLog == null)
                {
                    Log.WriteToLog(msgForLog, LogLevel.Info);
                }
                else
                {
                    var logEntry = new LogEntry()
                    {
                        Level = LogLevel.Info,
                        Message = msgForLog,
                        Data = dataForLog
                    };
                    Log.WriteToLog(logEntry);
                }
            }
            // The console write happens even for empty text, which prints a blank line in GUI
            // mode.
            SendMessageToConsole(msg, true);
        }

        /// <summary>
        /// Works only in GUI mode. The padding is the cursor column plus five. SendMessageToConsole
        /// moves to column 0 before writing, so the spaces blank the line from its start: a cursor
        /// at column 20 gives 25 spaces over columns 0–24, and the cursor then returns to 0. Cursor
        /// reads and moves use the same Console-type lock as the spinner.
        /// </summary>
        public static void ClearConsoleLine()
        {
            if (Settings.Default.InterfaceMode == InterfaceModes.GUI)
            {
                int padding;
                lock (typeof(Console))
                {
                    padding = Console.CursorLeft + 5;
                }

                SendMessageToConsole(new string(' ', padding), false);
                // Move the cursor to the start of the line again
                lock (typeof(Console))
                {
                    Console.CursorLeft = 0;
                }
            }
        }

        /// <summary>
        /// Sends message to the console if allowed to
        /// </summary>
        private static void SendMessageToConsole(string message, bool newline)
        {
            if (Settings.Default.InterfaceMode == InterfaceModes.GUI)
            {
                // Messages are written only in GUI mode; silent mode drops them. While the spinner
                // loop is active, it is paused before the write and resumed afterwards so it does
                // not draw in the middle of the text.
                if (__showAppIsWorking)
                    __appIsWorkingHidden = true;
                lock (typeof(Console))
                {
                    // Inside the shared lock, output is switched to the real console writer. The
                    // cursor moves to column 0 so the text overwrites the spinner position. Output
                    // is then switched back to the null stream so direct Console writes elsewhere
                    // stay hidden.
                    Console.SetOut(__consoleOutput);
                    Console.CursorLeft = 0;
                    if (newline)
                        Console.WriteLine(message);
                    else
                        Console.Write(message);
                    Console.SetOut(__nullStream);
                }
                if (__showAppIsWorking)
                    __appIsWorkingHidden = false;
            }
        }

        /// <summary>
        /// Rotates a symbol across the screen to indicate activity
        /// </summary>
        private static void ShowWorking()
        {
            // Animates a spinner for as long as the worker reports IsRunning, in GUI mode only.
            // Every 125 ms it advances through | / - \ and, unless hidden, draws the next
            // character.
            if (Settings.Default.InterfaceMode == InterfaceModes.GUI)
            {
                char[] characters = { '|', '/', '-', '\\' };
                var currentChar = 0;

                __showAppIsWorking = true;
                while (__process.IsRunning)
                {
                    // The index wraps from 4 back to 0. It advances even while hidden, so the
                    // rotation keeps pace with time.
                    if (currentChar == characters.Length)
                        currentChar = 0;

                    if (!__appIsWorkingHidden)
                    {
                        lock (typeof(Console))
                        {
                            // The cursor steps back one column before each draw so the new
                            // character replaces the last one, but never below column 1. On a
                            // fresh line the cursor at 0 is set to 1, the character lands in
                            // column 1 and the cursor moves to 2. Every later frame steps back to
                            // 1 and redraws there.
                            Console.SetOut(__consoleOutput);
                            // This is to ensure that it only "erases" white space and not other output
                            if (Console.CursorLeft > 1)
                                Console.CursorLeft--;
                            else
                                Console.CursorLeft = 1;
                            Console.Write(characters[currentChar]);
                            Console.SetOut(__nullStream);
                        }
                    }

                    currentChar++;
                    Thread.Sleep(125);
                }
                __showAppIsWorking = false;
            }
        }

        /// <summary>
        /// Turns args into _options entries and error state. Errors call ShowHelp so Setup prints
        /// the usage text, and most also set ReturnCode to Error. Apart from a duplicate token,
        /// which stops immediately, parsing continues after an error, so several problems can be
        /// recorded in one pass.
        /// </summary>
        private static void ParseCommandLine(string[] args) {
            var options = new List<string>();
            var foundDuplicateOption = false;

            // The duplicate check compares whole tokens, including values, and is case-sensitive.
            // '/log C:\L /catalog C:\L' counts as a duplicate because 'C:\L' appears twice, while
            // '/silent /SILENT' does not. A duplicate stops parsing before any option is stored.
            foreach ( var option in args ) {
                if ( options.Contains( option ) ) {
                    foundDuplicateOption = true;
                    break;
                }
                options.Add( option );
            }

            if ( foundDuplicateOption ) {
                ShowHelp();
                ReturnCode = ReturnCodes.Error;
                DisplayMessage(COMBINATION_OF_OPTIONS_IS_INVALID, consoleOnly: true);
                return;
            }

            for ( var i = 0; i < args.Length; i++ ) {
                var option = args[i];
                string value = null;

                // Reads the following token as a candidate value. On the last argument the index
                // is out of range and value stays null. Branches that use the value advance i so
                // the value is not parsed again as an option.
                try {
                    value = args[i + 1];
                }
                catch ( Exception ) {}

                if ( MatchOption( option, REGEX_HELP ) ) {
                    ShowHelp();
                }

                else if ( MatchOption( option, REGEX_SILENT ) ) {
                    _options.Add( OPTION_SILENT, string.Empty );
                }

                else if ( MatchOption( option, REGEX_REBOOT ) ) {
                    _options.Add( OPTION_REBOOT, string.Empty );
                }

                else if ( MatchOption( option, REGEX_LOGFILE_PATH ) ) {
                    // /log, /policy, /catalog and /inventory accept any non-empty next token, even
                    // one starting with '/'. The check after the loop catches such values: '/log
                    // /silent' stores '/silent' as the log path, skips it, and then fails that
                    // check.
                    if ( !string.IsNullOrEmpty( value ) ) {
                        _options.Add( OPTION_LOGFILE_PATH, value );
                        i++;
                    }
                    else {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                        ReturnCode = ReturnCodes.Error;
                    }
                }

                else if ( MatchOption( option, REGEX_POLICY ) ) {
                    if ( !string.IsNullOrEmpty( value ) ) {
                        _options.Add( OPTION_POLICY, value );
                        i++;
                    }
                    else {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                        ReturnCode = ReturnCodes.Error;
                    }
                }

                else if ( MatchOption( option, REGEX_IMPORT ) ) {
                    _options.Add( OPTION_IMPORT, string.Empty );
                }

                else if ( MatchOption( option, REGEX_CATALOG ) ) {
                    if ( !string.IsNullOrEmpty( value ) ) {
                        _options.Add( OPTION_CATALOG, value );
                        i++;
                    }
                    else {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                        ReturnCode = ReturnCodes.Error;
                    }
                }

                else if (MatchOption(option, REGEX_UPDATES_REPORT))
                {
                    // /report, /reportISV and /reportIgnoreList refuse a next token that begins
                    // with '/'. So '/report /silent' reports a missing value and leaves /silent to
                    // be parsed as its own option.
                    if (!string.IsNullOrEmpty(value) && value[0] != '/')
                    {
                        _options.Add(OPTION_UPDATES_REPORT, value);                        
                        i++;
                    }
                    else
                    {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                        ReturnCode = ReturnCodes.Error;
                    }
                }

                else if (MatchOption(option, REGEX_REPORTALL))
                {
                    _options.Add(OPTION_REPORTALL, string.Empty);
                }
                   
                else if (MatchOption(option, REGEX_REPORTISV)) {
                    if (!string.IsNullOrEmpty(value) && value[0] != '/')
                    {
                        _options.Add(OPTION_REPORTISV, value);
                        i++;
                    }
                    else {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                    }
                }
                else if ( MatchOption( option, REGEX_INVENTORY ) ) {
                    if ( !string.IsNullOrEmpty( value ) ) {
                        _options.Add( OPTION_INVENTORY, value );
                        i++;
                    }
                    else {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                        ReturnCode = ReturnCodes.Error;
                    }
                }

                else if ( MatchOption( option, REGEX_HIDDEN_REPORT ) ) {
                    _options.Add( OPTION_HIDDEN_REPORT, string.Empty );
                }

                else if ( MatchOption( option, REGEX_ADVANCED_DRIVER_RESTORE ) ) {
                    // /driverRestore takes an optional value. A following token that is not blank
                    // and does not start with '/' becomes the driver library path. Otherwise the
                    // option is stored with an empty value and the next token is parsed on its
                    // own.
                    if ( !string.IsNullOrWhiteSpace( value ) && (value[0] != '/') ) {
                        _options.Add( OPTION_ADVANCED_DRIVER_RESTORE, value );
                        i++;
                    }
                    else {
                        _options.Add( OPTION_ADVANCED_DRIVER_RESTORE, string.Empty );
                    }
                }

                else if (MatchOption(option, REGEX_ADDTOIGNORELIST))
                {
                    // /addToIgnoreList and /removeFromIgnoreList both require a non-blank value
                    // that does not start with '/'. The value is consumed by pre-incrementing i
                    // before it is stored.
                    if (!string.IsNullOrWhiteSpace(value) && (value[0] != '/'))
                    {
                        ++i;
                        _options.Add(OPTION_ADDTOIGNORELIST, value);
                    }
                    else
                    {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                    }
                }

                else if (MatchOption(option, REGEX_REMOVEFROMIGNORELIST))
                {
                    if (!string.IsNullOrWhiteSpace(value) && (value[0] != '/'))
                    {
                        ++i;
                        _options.Add(OPTION_REMOVEFROMIGNORELIST, value);
                    }
                    else
                    {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                    }
                }

                else if (MatchOption(option, REGEX_REPORTIGNORELIST))
                {
                    if (!string.IsNullOrEmpty(value) && value[0] != '/')
                    {
                        _options.Add(OPTION_REPORTIGNORELIST, value);
                        i++;
                    }
                    else
                    {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                    }
                }
                else if (MatchOption(option, REGEX_DELETEIGNORELIST))
                {
                    _options.Add(OPTION_DELETEIGNORELIST, string.Empty);
                }

                else if (MatchOption(option, REGEX_FORCEUPDATE))
                {
                    // /forceUpdate accepts any non-blank next token here. A leading '/' or '-' is
                    // caught by the check after this loop, and the letters-and-digits rule is
                    // applied later in Main.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        ++i;
                        _options.Add(OPTION_FORCEUPDATE, value);
                    }
                    else
                    {
                        DisplayMessage(VALUE_IS_REQUIRED_FOR_OPTION, consoleOnly: true);
                        ShowHelp();
                    }
                }

                else if (MatchOption(option, REGEX_VERSION))
                {
                    _options.Add(OPTION_VERSION, string.Empty);
                }

                else {
                    // Tokens shaped like switches are collected for the help message. Anything
                    // else, such as a stray value, only forces help. Both cases set Error.
                    if (option.StartsWith("-") || option.StartsWith("/"))
                        _invalidOptionsList.Add(option);
                    ShowHelp();
                    ReturnCode = ReturnCodes.Error;
                }
            }

            // A stored value that begins with '-' or '/' marks the command line invalid, and the
            // first such value ends the scan. For example, '-x' given to /log reaches this check
            // because the /log branch does not test the first character.
            foreach ( var option in _options.Keys )
            {
                string optionValue = _options[option];

                if (!string.IsNullOrEmpty(optionValue))
                {
                    //Can't have options with value starting with "-" or "/"
                    bool valueStartsWithInvalidCharacter = optionValue.StartsWith("-") || optionValue.StartsWith("/");
                    if (valueStartsWithInvalidCharacter)
                    {
                        ShowHelp();
                        ReturnCode = ReturnCodes.Error;
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// /silent sets InterfaceMode to Silent, which stops all output through
        /// SendMessageToConsole and the spinner. If policy enforces InterfaceMode, the switch is
        /// ignored with a message. The policy methods run this again so the check uses the newly
        /// loaded settings.
        /// </summary>
        private static void EvaluateSilentMode() {
            if ( _options.ContainsKey( OPTION_SILENT ) ) {
                if ( ApiCommand.IsEnforcedViaPolicy( OPTION_SILENT ) ) {
                    DisplayMessage(string.Format("{0} already set via policy, option ignored", OPTION_SILENT));
                    return;
                }
                Settings.Default.InterfaceMode = InterfaceModes.Silent;
            }
        }

        /// <summary>
        /// Unlike the other evaluators, this always assigns unless policy enforces the setting.
        /// AutoReboot becomes true with /reboot and false without it. Main reads AutoReboot after
        /// the worker ends.
        /// </summary>
        private static void EvaluateReboot() {
            if ( ApiCommand.IsEnforcedViaPolicy( OPTION_REBOOT ) ) {
                DisplayMessage(string.Format("{0} already set via policy, option ignored", OPTION_REBOOT));
                return;
            }
            Settings.Default.AutoReboot = _options.ContainsKey( OPTION_REBOOT );
        }

        /// <summary>
        /// The command-line path is first written to Catalog. The first CatalogsPaths entry is then
        /// read back, made absolute with Path.GetFullPath and stored as Catalog. If no file exists
        /// there, the earlier value is restored and a message is shown.
        /// </summary>
        private static void EvaluateCatalog() {
            if ( _options.ContainsKey( OPTION_CATALOG ) ) {
                if ( ApiCommand.IsEnforcedViaPolicy( OPTION_CATALOG ) ) {
                    DisplayMessage(string.Format("{0} already set via policy, option ignored", OPTION_CATALOG));
                    return;
                }
                string oldPath = Settings.Default.Catalog;
                Settings.Default.Catalog = _options[OPTION_CATALOG];
                Settings.Default.Catalog = Path.GetFullPath(Settings.Default.CatalogsPaths[0]);

                if (!File.Exists(Settings.Default.Catalog))
                {
                    DisplayMessage(string.Format("Catalog file at specifed path ({0}) not found, reverting to previous setting.", Settings.Default.Catalog));
                    Settings.Default.Catalog = oldPath;
                }
            }
        }

        /// <summary>
        /// /inventory takes effect only together with /report. The path is made absolute and stored
        /// as InventoryPath when the file exists; otherwise a message is shown and the setting is
        /// left unchanged.
        /// </summary>
        private static void EvaluateInventoryPath()
        {
            if (!_options.ContainsKey(OPTION_UPDATES_REPORT))
            {
                return;
            }

            if (_options.ContainsKey(OPTION_INVENTORY))
            {
                string inventoryPath = Path.GetFullPath(_options[OPTION_INVENTORY]);
                if (File.Exists(inventoryPath))
                {
                    Settings.Default.InventoryPath = inventoryPath;
                }
                else
                {

                    DisplayMessage(string.Format("Inventory file at specifed path ({0}) not found, option ignored.", inventoryPath));
                }
            }
        }

        ///<summary>
        ///Parses the user provided report file path 
        ///Returns null filePath
        ///</summary>
        public static string EvaluateReportPath(string filePath)
        {
            // Returns an absolute, trimmed path, or null for blank input. For example, 'out.xml'
            // with working directory C:\Work becomes 'C:\Work\out.xml'. If Path.GetFullPath
            // throws, its message is logged at Info and null is returned, which Main turns into
            // INVALID_FILE_NAME and an exit. The file itself is neither checked nor created.
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return null;
                }
                filePath = Path.GetFullPath(filePath).Trim();
            }
            catch (Exception e)
            {
                var logEntry = new LogEntry()
                {
                    Level = LogLevel.Info,
                    Message = e.Message
                };
                Log.WriteToLog(logEntry);
                return null;
            }
            return filePath;
        }
        
        

        /// <summary>
        /// /log is ignored with a message when policy enforces LogPath. Otherwise the value is made
        /// absolute and assigned, a test entry is logged and success is shown. An exception from
        /// any of these steps restores the previous LoggingPath and logs the failure.
        /// </summary>
        private static void EvaluateLogPath() {
            if ( _options.ContainsKey( OPTION_LOGFILE_PATH ) ) {
                if ( ApiCommand.IsEnforcedViaPolicy( OPTION_LOGFILE_PATH ) ) {
                    DisplayMessage(string.Format("{0} already set via policy, option ignored", OPTION_LOGFILE_PATH));
                    return;
                }
                string oldValue = Settings.Default.LoggingPath;
                string path = _options[OPTION_LOGFILE_PATH];
                try {
                    Settings.Default.LoggingPath = Path.GetFullPath(path);
                    Log.WriteToLog("Testing new logging location...", LogLevel.Info);
                    DisplayMessage(string.Format("Log path successfully changed to {0}", Settings.Default.LoggingPath));
                }
                catch ( Exception ex ) {
                    Settings.Default.LoggingPath = oldValue;
                    ex.Data.Add("Error", "CLI-1");
                    ex.Data.Add("path", path);
                    Log.WriteToLog(ex);
                    DisplayMessage(string.Format("An unexpected error occurred while setting the log path to {0}, reverting to previous setting.", path));
                }
            }
        }

        /// <summary>
        /// Returns false when import or policy is missing, when the policy file does not exist, or
        /// when the import throws. Setup maps the result to the exit code. After the file is
        /// imported, silent mode and log path are evaluated again so the command-line switches are
        /// checked against the imported settings.
        /// </summary>
        private static bool EvaluatePolicyImport()
        {
            bool wasPolicyImported = false;
            if (!_options.ContainsKey(OPTION_IMPORT))
            {
                return wasPolicyImported;
            }

            if (!_options.ContainsKey(OPTION_POLICY))
            {
                return wasPolicyImported;
            }

            // GetFullPath resolves a relative policy path against the current directory, so
            // 'policy.xml' names the file in the directory the tool was started from.
            string policyPath = Path.GetFullPath(_options[OPTION_POLICY]);
            if (File.Exists(policyPath))
            {
                try
                {
                    ApiCommand.ImportPolicyFile(policyPath, false);  
                    EvaluateSilentMode();
                    EvaluateLogPath();

                    DisplayMessage(string.Format("Policy file {0} imported successfully.", Path.GetFileName(policyPath)));
                    wasPolicyImported = true;
                }
                catch (Exception ex)
                {
                    ex.Data.Add("Error", "CLI-8");
                    ex.Data.Add("path", policyPath);
                    Log.WriteToLog(ex);
                    DisplayMessage(string.Format("An unexpected error occurred while importing {0}", Path.GetFileName(policyPath)));
                }
            }
            else
            {
                DisplayMessage(string.Format("Policy file at specifed path ({0}) not found, action aborted.", policyPath));
            }
            return wasPolicyImported;
        }



        /// <summary>
        /// Loads a policy file for this run only, without /import. After ReadFromPolicyFile
        /// overrides setting values, silent mode, log path and catalog are evaluated again against
        /// them. Errors are logged with the path and shown, and the run continues with whatever
        /// values were applied before the failure.
        /// </summary>
        private static bool EvaluatePolicy() {
            if ( !_options.ContainsKey( OPTION_POLICY ) ) {
                return false;
            }

            string policyPath = Path.GetFullPath(_options[OPTION_POLICY]);
            if (File.Exists(policyPath))
            {
                try
                {
                    ReadFromPolicyFile(policyPath);
                    EvaluateSilentMode();
                    EvaluateLogPath();
                    EvaluateCatalog();

                    DisplayMessage(string.Format("Policy file {0} loaded successfully.", Path.GetFileName(policyPath)));
                    return true;
                }
                catch (Exception ex)
                {
                    ex.Data.Add("Error", "CLI-2");
                    ex.Data.Add("path", policyPath);
                    Log.WriteToLog(ex);
                    DisplayMessage(string.Format("An unexpected error occurred while loading {0}", Path.GetFileName(policyPath)));
                }
            }
            else
                DisplayMessage(string.Format("Policy file at specifed path ({0}) not found, option ignored", policyPath));

            return true;
        }

        /// <summary>
        /// Decrypts an imported value with a Cryptor. If decryption throws for any reason, the
        /// input is returned unchanged, so both encrypted and plain values pass through.
        /// </summary>
        private static string TryDecrypt(string data)
        {
            var cryptor = new Cryptor("SETTINGS_KEY_PLACEHOLDER", true);
            try
            {
                return cryptor.DecryptText(data);
            }
            catch
            {
                return data;
            }
        }

        /// <summary>
        /// Reads settings from the provided config file and overrides values currently in effect for this session.
        /// </summary>
        /// <param name="path">The path to the provided config file.</param>
        private static void ReadFromPolicyFile(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            // The whole file is read as XML text into a SettingsCollection. Exceptions from
            // reading or importing propagate to EvaluatePolicy's catch.
            String strXml = File.ReadAllText(path);
            var importSettings = new SettingsCollection();
            importSettings.ImportFromXml(strXml);

            // Remove Parameters from policy import.
            var propertiesList = new List<string>(InternalSettings.Default.ExportImportRemoveSettings.Split(' '));
            // ExportImportRemoveSettings is a space-separated list of names. Each listed name
            // present in the file is logged at Debug and dropped before any value is applied.
            foreach (var name in propertiesList)
            {
                if (importSettings.Contains(name))
                {
                    Log.WriteToLog(string.Format("Skip Policy Import of {0} ", name), LogLevel.Debug);
                    importSettings.Remove(name);
                }
            }

            // Only names that match an existing property in Settings.Default are applied; unknown
            // names are skipped. Values are set as serialized text, so the settings system
            // deserializes them the next time they are read.
            SettingsPropertyValueCollection propertyValues = Settings.Default.PropertyValues;

            foreach (string name in importSettings.Keys)
            {
                SettingsPropertyValue propertyValue = propertyValues[name];
                if (propertyValue != null)
                {
                    // Names containing 'password' in any letter case are read with ValueAs<String>
                    // and passed through TryDecrypt. All other values are assigned as stored.
                    if (name.ToLower().Contains("password"))
                        propertyValue.SerializedValue = TryDecrypt(importSettings.ValueAs<String>(name));
                    else
                        propertyValue.SerializedValue = importSettings[name];
                    // Clearing IsDirty makes the overridden value count as unchanged rather than
                    // as an edit.
                    propertyValue.IsDirty = false;
                }
            }
        }

        /// <summary>
        /// If policy enforces either driver-restore setting, a disabled feature ends the run with
        /// Error, and a policy-set DriverCabPath takes precedence over any path given here. Without
        /// such policy, a given path replaces DriverCabPath and must name an existing file;
        /// otherwise the previous value is restored and the run ends with Error. An empty value
        /// leaves DriverCabPath unchanged.
        /// </summary>
        private static void EvaluateAdvancedDriverRestore() {
            if ( _options.ContainsKey( OPTION_ADVANCED_DRIVER_RESTORE ) ) {

                if ( ApiCommand.IsEnforcedViaPolicy( OPTION_ADVANCED_DRIVER_RESTORE ) ||
                    ApiCommand.IsEnforcedViaPolicy( OPTION_DRIVERCAB_PATH ) ) {
                    if (!Settings.Default.IsAdvancedDriverRestoreEnabled)
                    {
                        DisplayMessage(string.Format("{0} is disabled via policy, option ignored", OPTION_ADVANCED_DRIVER_RESTORE));
                        Exit(ReturnCodes.Error);
                        return;
                    }
                    if (!string.IsNullOrEmpty(Settings.Default.DriverCabPath))
                    {
                        DisplayMessage(string.Format("{0} already set via policy, option ignored", OPTION_DRIVERCAB_PATH));
                        return;
                    }
                }
                else {
                    string oldPath = Settings.Default.DriverCabPath;
                    if ( !string.IsNullOrEmpty( _options[OPTION_ADVANCED_DRIVER_RESTORE] ) ) {
                        Settings.Default.DriverCabPath = _options[OPTION_ADVANCED_DRIVER_RESTORE];
                        if ( !File.Exists( Settings.Default.DriverCabPath ) ) {
                            if ( !Uri.IsWellFormedUriString( Settings.Default.DriverCabPath, UriKind.Absolute ) ) {
                                DisplayMessage(string.Format("Invalid path specified: ({0})", Settings.Default.DriverCabPath));
                            }
                            else {
                                DisplayMessage(string.Format("File not found: ({0})", Settings.Default.DriverCabPath));
                            }
                            Settings.Default.DriverCabPath = oldPath;
                            Exit(ReturnCodes.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests one token against one pattern, ignoring case. The ^ and $ anchors require the
        /// whole argument to be the switch, so '/silentX' does not match.
        /// </summary>
        private static bool MatchOption( string argText, string regexOption ) {
            return Regex.IsMatch(argText, regexOption, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
        }

        /// <summary>
        /// Zero or negative sizes give '0 bytes'. Otherwise the first of kB, MB and GB whose value
        /// is at most 999.9 is used, with one decimal in the current culture's format. Sizes under
        /// 1 kB are still shown in kB: 512 gives '0.5 kB' and 1536 gives '1.5 kB'. 1,048,576 is
        /// 1024 kB, which is above 999.9, so it becomes '1.0 MB'. GB is the last unit, so 2 TB
        /// shows as '2048.0 GB'.
        /// </summary>
        public static string FormatBytes( long value ) {
            var result = string.Empty;
            double doubleValue = value;

            if ( doubleValue > 0 ) {
                // Convert to kilobytes
                doubleValue = doubleValue / 1024;
                if ( doubleValue <= 999.9 ) {
                    result = string.Format( "{0:F1} kB", doubleValue );
                }
                else {
                    // Convert to megabytes
                    doubleValue = doubleValue / 1024;
                    if ( doubleValue <= 999.9 ) {
                        result = string.Format( "{0:F1} MB", doubleValue );
                    }
                    else {
                        // Convert to gigabytes
                        doubleValue = doubleValue / 1024;
                        result = string.Format( "{0:F1} GB", doubleValue );
                    }
                }
            }
            else {
                result = "0 bytes";
            }

            return result;
        }

        /// <summary>
        /// Returns true, so GetVersion, Usage and the unsupported-system message in Main take their
        /// IsOEM wording.
        /// </summary>
        public static bool IsOEM
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
