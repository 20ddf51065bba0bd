using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Torritix.CommandUpdate.Compare;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Apply
{
    /// <summary>
    /// Installs downloaded update packages one after another on a worker thread and reports each
    /// step through the callbacks given to the constructor.
    /// </summary>
    public class PackageManager
    {
        private UpdatesCompleteCallback _completeCallback;
        private UpdatesFatalErrorCallback _fatalErrorCallback;
        private UpdatesProgressChangedCallback _progressCallback;
        private PackageCompletedCallback _packageCompletedCallback;
        private PackageStateChangedCallback _packageStateChangedCallback;
        private bool _supressAttendedModeInstalls;
        private List<ComponentInfo> _components;
        private Thread _worker;
        private volatile bool _cancelRequested;

        public PackageManager(UpdatesCompleteCallback completeCallback, UpdatesFatalErrorCallback fatalErrorCallback,
                              UpdatesProgressChangedCallback progressCallback, PackageCompletedCallback packageCompletedCallback,
                              PackageStateChangedCallback packageStateChangedCallback, bool supressAttendedModeInstalls)
        {
            _completeCallback = completeCallback;
            _fatalErrorCallback = fatalErrorCallback;
            _progressCallback = progressCallback;
            _packageCompletedCallback = packageCompletedCallback;
            _packageStateChangedCallback = packageStateChangedCallback;
            _supressAttendedModeInstalls = supressAttendedModeInstalls;
        }

        /// <summary>
        /// Starts installing the components and returns at once; the callbacks report the rest.
        /// </summary>
        public void ApplyUpdates(List<ComponentInfo> components)
        {
            Logger logger = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("Components", components == null ? "Null" : components.Count.ToString());
            logger.WriteToLog(entry);

            _components = components;
            // The flag is cleared before the worker starts, so an earlier cancel does not stop
            // this run.
            _cancelRequested = false;
            _worker = new Thread(new ThreadStart(ApplyUpdatesWorker));
            _worker.Name = "PackageManagerWorker";
            _worker.Start();

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Stops the run before the next package; a package already running is left to finish.
        /// The completion callback then reports the packages as they are.
        /// </summary>
        public void CancelUpdates()
        {
            new Logger().WriteToLog("Cancel requested", LogLevel.Debug);
            _cancelRequested = true;
        }

        private void ApplyUpdatesWorker()
        {
            Logger logger = new Logger();
            logger.WriteToLog("Enter function", LogLevel.Debug);
            List<TorritixUpdatePackage> packages = new List<TorritixUpdatePackage>();
            try
            {
                ReportProgress(UpdatesProgress.PreparingUpdates);
                // Null components are dropped before the install order is built. A null list
                // throws and is reported through the fatal error callback.
                packages = GetInstallOrder(_components.Where(component => component != null).Select(CreatePackage).ToList());

                List<TorritixUpdatePackage> installable = new List<TorritixUpdatePackage>();
                foreach (TorritixUpdatePackage package in packages)
                {
                    if (PreCheck(package))
                    {
                        installable.Add(package);
                    }
                    else
                    {
                        // This announces again the state PreCheck set, and the package is reported
                        // as completed at once, without running.
                        ChangeState(package, package.State);
                        PackageCompleted(package);
                    }
                }

                // Cancel is also checked before the restore point is started. The completion
                // callback still receives every package.
                if (installable.Count > 0 && !_cancelRequested)
                {
                    InstallPackages(installable);
                }
            }
            catch (Exception exception)
            {
                logger.WriteToLog(exception);
                if (_fatalErrorCallback != null)
                {
                    _fatalErrorCallback(exception);
                }
                logger.WriteToLog("Exit function", LogLevel.Debug);
                return;
            }

            if (_completeCallback != null)
            {
                _completeCallback(packages);
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Installs the packages that passed the pre-check, in order, within one system restore
        /// point.
        /// </summary>
        internal void InstallPackages(List<TorritixUpdatePackage> installable)
        {
            Logger logger = new Logger();
            ReportProgress(UpdatesProgress.CreatingRestorePoint);
            CurrentSystem system = new CurrentSystem();
            // The restore point is ended only if it was started. It spans every package installed
            // in this call.
            bool restorePointStarted = InstallerRun.StartRestorePoint(system);

            ReportProgress(UpdatesProgress.ApplyingUpdates);
            // Packages that wait on a prerequisite which must reboot first are left
            // Pending; the run after the reboot installs them.
            HashSet<string> waitForReboot = new HashSet<string>();
            foreach (TorritixUpdatePackage package in installable)
            {
                if (_cancelRequested)
                {
                    logger.WriteToLog("Install cancelled", LogLevel.Diagnostic);
                    break;
                }
                // The waiting package adds itself to the set, so packages that depend on it also
                // wait. A prerequisite that failed or was rejected by PreCheck does not hold its
                // dependents back.
                if (GetPrerequisites(package).Any(waitForReboot.Contains))
                {
                    waitForReboot.Add(package.ReleaseID);
                    continue;
                }

                ChangeState(package, DriverUpdateState.Running);
                Install(package);
                ChangeState(package, package.State);
                PackageCompleted(package);

                // Only a successful install marks a package as blocking later ones until the
                // reboot.
                if (package.RequiresRebootToContinue && package.IsResultSuccess)
                {
                    waitForReboot.Add(package.ReleaseID);
                }
            }

            if (restorePointStarted)
            {
                system.EndRestorePoint(UserSettings.Default.SystemRestorePointName);
            }
        }

        internal static TorritixUpdatePackage CreatePackage(ComponentInfo component)
        {
            return new TorritixUpdatePackage()
            {
                ReleaseID = component.ReleaseID,
                Name = component.Name,
                Version = component.Version,
                FilePath = component.FilePath,
                UpdateType = component.UpdateType.ToString(),
                MD5Checksum = component.SoftwareComponent.Md5HashValue ?? string.Empty,
                RequiresRebootToContinue = component.RequiresRebootToContinue,
                HasDependency = component.HasDependency,
                IsDependency = component.IsDependency,
                Dependency = component.Dependency
            };
        }

        /// <summary>
        /// Release IDs of the updates the package needs installed before it (its dependency
        /// children, at every depth).
        /// </summary>
        private static IEnumerable<string> GetPrerequisites(TorritixUpdatePackage package)
        {
            if (!package.HasDependency || package.Dependency == null)
            {
                return Enumerable.Empty<string>();
            }
            // The package's own release ID is excluded so that it is never its own prerequisite.
            // Nodes without a component are skipped.
            return package.Dependency.GetFlattenedTreeNodes()
                          .Where(node => node.Component != null && node.Component.ReleaseID != package.ReleaseID)
                          .Select(node => node.Component.ReleaseID);
        }

        /// <summary>
        /// Orders the packages by SortOrder, except that every package comes after the packages it
        /// depends on.
        /// </summary>
        internal static List<TorritixUpdatePackage> GetInstallOrder(List<TorritixUpdatePackage> packages)
        {
            List<TorritixUpdatePackage> ordered = new List<TorritixUpdatePackage>();
            HashSet<TorritixUpdatePackage> visited = new HashSet<TorritixUpdatePackage>();
            List<TorritixUpdatePackage> bySortOrder = packages.OrderBy(package => package.SortOrder).ToList();

            Action<TorritixUpdatePackage> visit = null;
            visit = package =>
            {
                // Adding to visited before recursing makes a cycle end. For example, if A needs B
                // and B needs A, visiting A reaches B, B skips A, and the order comes out B, A.
                if (!visited.Add(package))
                {
                    return;
                }
                foreach (string prerequisite in GetPrerequisites(package))
                {
                    // Only prerequisites that are in the list affect the order. Any others are
                    // ignored. If several packages share a release ID, the one with the lowest
                    // SortOrder is used.
                    TorritixUpdatePackage first = bySortOrder.FirstOrDefault(x => x.ReleaseID == prerequisite);
                    if (first != null)
                    {
                        visit(first);
                    }
                }
                ordered.Add(package);
            };
            // Example: C (SortOrder 1, needs A), A (2) and B (3) are ordered A, C, B.
            bySortOrder.ForEach(visit);
            return ordered;
        }

        /// <summary>
        /// Checks what must hold before a package may run; a failed check sets the package state
        /// and message and returns false.
        /// </summary>
        private bool PreCheck(TorritixUpdatePackage package)
        {
            CurrentSystem system = new CurrentSystem();
            // The checks run in this order, and the first one that fails decides the state. The
            // MD5 check is skipped when no checksum is known; CreatePackage turns a null checksum
            // into an empty string.
            if (string.IsNullOrEmpty(package.FilePath) || !File.Exists(package.FilePath))
            {
                package.State = DriverUpdateState.FileNotFound;
                package.Message = "Update package file not found";
            }
            else if (!new Secure(true).Verify(package.FilePath))
            {
                package.State = DriverUpdateState.InvalidDigitalSignature;
                package.Message = "Update package digital signature is not valid";
            }
            else if (!string.IsNullOrEmpty(package.MD5Checksum) &&
                     !string.Equals(GetMD5(package.FilePath), package.MD5Checksum, StringComparison.OrdinalIgnoreCase))
            {
                package.State = DriverUpdateState.InvalidMD5Checksum;
                package.Message = "Update package checksum does not match";
            }
            else if (package.RequiresPowerAdapter && !system.IsPowerAdapterConnected())
            {
                package.State = DriverUpdateState.PowerAdapterRequired;
                package.Message = "Power adapter required";
            }
            else if (package.AffectsTpmMeasurements && system.IsBitLockerEnabled() && system.IsTrustedPlatformModuleUtilized())
            {
                package.State = DriverUpdateState.BitLockerAndTpmInUse;
                package.Message = "BitLocker and TPM in use";
            }
            else
            {
                return true;
            }

            LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = package.Message };
            entry.Data.Add("ReleaseID", package.ReleaseID);
            entry.Data.Add("Location", package.FilePath);
            entry.Data.Add("State", package.State.ToString());
            new Logger().WriteToLog(entry);
            return false;
        }

        private static string GetMD5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                // BitConverter gives dash-separated uppercase pairs, so bytes {0xAB, 0x01} become
                // "AB-01" and then "AB01". The comparison ignores case.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Runs the package silently with its log file (and the force option when set); a package
        /// that rejects those arguments is run once more with the silent switch alone.
        /// </summary>
        private void Install(TorritixUpdatePackage package)
        {
            string arguments = string.Format("/s /l=\"{0}\"", package.LogFile);
            if (InternalSettings.Default.ApplyDupForceOption)
            {
                arguments += " /f";
            }
            // GetFullPath makes sure a log file name given without a folder still yields a
            // directory. GetDirectoryName on a bare file name would return an empty string, which
            // CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(package.LogFile)));
            Run(package, arguments, package.LogFile);

            // The retry happens only after an argument error. It uses the silent switch alone, and
            // its output is read from the package's default log path.
            if (!package.IsResultSuccess && package.IsResultIsArgError)
            {
                Run(package, "/s", package.DefaultLogPath);
            }

            if (package.IsResultSuccess)
            {
                package.State = package.Results.ExitCode == 0 ? DriverUpdateState.Succeeded : DriverUpdateState.RequiresReboot;
            }
            else
            {
                package.State = DriverUpdateState.ExitedWithErrors;
                package.Message = string.Format("Update package exited with code {0}", package.Results.ExitCode);
            }

            LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Update package installed" };
            entry.Data.Add("ReleaseID", package.ReleaseID);
            entry.Data.Add("Name", package.Name);
            entry.Data.Add("Version", package.Version);
            entry.Data.Add("Location", package.FilePath);
            entry.Data.Add("Framework", package.DupFrameworkVersion);
            entry.Data.Add("ExitCode", package.Results.ExitCode.ToString());
            entry.Data.Add("State", package.State.ToString());
            entry.Data.Add("Data", package.Results.LogOutput);
            new Logger().WriteToLog(entry);
        }

        private void Run(TorritixUpdatePackage package, string arguments, string logPath)
        {
            // Only what this run appends to the package log is kept as its output.
            long logStart = File.Exists(logPath) ? new FileInfo(logPath).Length : 0;

            DriverUpdateResults results = InstallerRun.Run(package.ReleaseID, package.FilePath, arguments);

            // If there is no log file, LogOutput keeps whatever InstallerRun set.
            if (File.Exists(logPath))
            {
                // FileShare.ReadWrite lets the log be opened while another handle may still hold
                // it open for writing.
                using (FileStream stream = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // If the log is now shorter than its length before the run, reading starts at
                    // the end and the output is empty.
                    stream.Seek(Math.Min(logStart, stream.Length), SeekOrigin.Begin);
                    results.LogOutput = new StreamReader(stream).ReadToEnd();
                }
            }
            package.Results = results;
        }

        private void ReportProgress(UpdatesProgress progress)
        {
            if (_progressCallback != null)
            {
                _progressCallback(progress);
            }
        }

        private void ChangeState(TorritixUpdatePackage package, DriverUpdateState state)
        {
            package.State = state;
            if (_packageStateChangedCallback != null)
            {
                _packageStateChangedCallback(package);
            }
        }

        private void PackageCompleted(TorritixUpdatePackage package)
        {
            if (_packageCompletedCallback != null)
            {
                _packageCompletedCallback(package);
            }
        }
    }
}
