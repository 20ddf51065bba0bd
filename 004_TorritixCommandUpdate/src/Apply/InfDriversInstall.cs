using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Apply
{
    /// <summary>
    /// Installs the INF drivers of an extracted driver library through DPInst, one driver folder
    /// after another on a worker thread, and reports each step through the callbacks.
    /// </summary>
    public class InfDriversInstall
    {
        private const string DpInstFileName = "DPInst.exe";

        private InfDriversCompleteCallback _completeCallback;
        private InfDriversFatalErrorCallback _fatalErrorCallback;
        private InfDriversProgressChangedCallback _progressCallback;
        private DriverCompletedCallback _driverCompletedCallback;
        private DriverStateChangedCallback _driverStateChangedCallback;
        private List<ReleaseDriverInfo> _drivers;
        private Thread _worker;
        private volatile bool _cancelRequested;

        public InfDriversInstall(InfDriversCompleteCallback completeCallback, InfDriversFatalErrorCallback fatalErrorCallback,
                                 InfDriversProgressChangedCallback progressCallback, DriverCompletedCallback driverCompletedCallback,
                                 DriverStateChangedCallback driverStateChangedCallback)
        {
            _completeCallback = completeCallback;
            _fatalErrorCallback = fatalErrorCallback;
            _progressCallback = progressCallback;
            _driverCompletedCallback = driverCompletedCallback;
            _driverStateChangedCallback = driverStateChangedCallback;
        }

        /// <summary>
        /// Starts installing the drivers and returns at once; the callbacks report the rest.
        /// </summary>
        public void InstallDrivers(List<ReleaseDriverInfo> drivers)
        {
            Logger logger = new Logger();
            LogEntry entry = new LogEntry() { Level = LogLevel.Debug, Message = "Enter function" };
            entry.Data.Add("Drivers", drivers == null ? "Null" : drivers.Count.ToString());
            logger.WriteToLog(entry);

            _drivers = drivers;
            // The flag is cleared before the worker starts, so a cancel sent before this call does
            // not stop the new run.
            _cancelRequested = false;
            _worker = new Thread(new ThreadStart(InstallDriversWorker));
            _worker.Name = "InfDriversInstallWorker";
            _worker.Start();

            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        /// <summary>
        /// Stops before the next driver; DPInst already running is left to finish.
        /// </summary>
        public void CancelDriversInstall()
        {
            new Logger().WriteToLog("Cancel requested", LogLevel.Debug);
            _cancelRequested = true;
        }

        private void InstallDriversWorker()
        {
            Logger logger = new Logger();
            logger.WriteToLog("Enter function", LogLevel.Debug);
            List<InfDriver> drivers = new List<InfDriver>();
            try
            {
                DpInstExeInfo dpInst = new DpInstExeInfo();
                dpInst.Path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DpInstFileName);
                // A missing DPInst is a fatal error raised before any driver changes state and
                // before any restore point is started.
                if (!File.Exists(dpInst.Path))
                {
                    throw new FileNotFoundException("Driver installer not found", dpInst.Path);
                }

                // Null entries are dropped. OrderBy is stable, so drivers with equal SortOrder
                // keep their input order. A null list throws here and is reported through the
                // fatal error callback.
                drivers = _drivers.Where(driver => driver != null).Select(CreateDriver).OrderBy(driver => driver.SortOrder).ToList();

                ReportProgress(InfDriversInstallProgress.CreatingRestorePoint);
                CurrentSystem system = new CurrentSystem();
                bool restorePointStarted = InstallerRun.StartRestorePoint(system);

                ReportProgress(InfDriversInstallProgress.ApplyingDrivers);
                foreach (InfDriver driver in drivers)
                {
                    // Cancel is only checked between drivers. Drivers after the break keep the
                    // state CreateDriver gave them and are still passed to the completion
                    // callback.
                    if (_cancelRequested)
                    {
                        logger.WriteToLog("Install cancelled", LogLevel.Diagnostic);
                        break;
                    }

                    // Listeners see Running first, then the final state that Install sets.
                    ChangeState(driver, DriverUpdateState.Running);
                    Install(dpInst, driver);
                    ChangeState(driver, driver.State);
                    if (_driverCompletedCallback != null)
                    {
                        _driverCompletedCallback(driver);
                    }
                }

                // A restore point is only ended if it was actually started.
                if (restorePointStarted)
                {
                    system.EndRestorePoint(UserSettings.Default.SystemRestorePointName);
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
                _completeCallback(drivers);
            }
            logger.WriteToLog("Exit function", LogLevel.Debug);
        }

        private InfDriver CreateDriver(ReleaseDriverInfo info)
        {
            InfDriver driver = new InfDriver()
            {
                ReleaseID = info.ReleaseID,
                Name = info.Category,
                Version = info.VendorVersion,
                FilePath = info.DriverFilePath,
                DriverCategory = info.Category ?? string.Empty,
                ReleaseType = "Driver"
            };
            // Only *.inf files directly in the folder are counted. The count stays unset when the
            // folder does not exist.
            if (Directory.Exists(driver.FilePath))
            {
                driver.PackageInfsCount = Directory.GetFiles(driver.FilePath, "*.inf").Length;
            }
            return driver;
        }

        /// <summary>
        /// Runs DPInst silently on the driver folder and sets the driver state from its packed
        /// result (see <see cref="DPInstReturnCodes"/>).
        /// </summary>
        private void Install(DpInstExeInfo dpInst, InfDriver driver)
        {
            // DPInst is run in silent mode on the whole driver folder. The /C switch makes it
            // write the console log that the packed code is read from below.
            string arguments = string.Format("/S /SE /SA /C /PATH \"{0}\"", driver.FilePath);
            DriverUpdateResults results = InstallerRun.Run(driver.ReleaseID, dpInst.Path, arguments);
            results.LogOutput = results.ConsoleOutput;

            // The console log (/C) ends with the packed code; it is read from there because a
            // process exit status holds only its low byte on some hosts.
            Match returned = Regex.Match(results.ConsoleOutput, @"Returning with code 0x([0-9A-Fa-f]{1,8})", RegexOptions.RightToLeft);
            if (returned.Success)
            {
                // The hex is parsed as uint and cast unchecked so that all 32 bits keep their
                // pattern. For example, 0x80000102 becomes -2147483390 rather than failing. The
                // byte shifts below then read the same bytes.
                results.ExitCode = unchecked((int)uint.Parse(returned.Groups[1].Value, NumberStyles.HexNumber));
            }
            driver.Results = results;

            // Byte n of the packed code is (code >> 8n) & 0xFF. With n = 3 and code 0x80000102,
            // that gives 0x80. The mask also removes the sign bits that >> brings in on a negative
            // int.
            byte flags = (byte)((results.ExitCode >> (8 * DPInstReturnCodes.DriverPkgFailedInstallOrRestart)) & 0xFF);
            // Failure is checked first. The restart flag is only looked at when the result counts
            // as a success.
            if (!driver.IsResultSuccess)
            {
                driver.State = DriverUpdateState.Failed;
                driver.Message = string.Format("Driver installer returned 0x{0:X8}", results.ExitCode);
            }
            else if ((flags & (byte)FailedOrRestart.SystemRestartRequired1) != 0)
            {
                driver.State = DriverUpdateState.RequiresReboot;
            }
            else
            {
                driver.State = DriverUpdateState.Succeeded;
            }

            LogEntry entry = new LogEntry() { Level = LogLevel.Diagnostic, Message = "Driver installed" };
            entry.Data.Add("ReleaseID", driver.ReleaseID);
            entry.Data.Add("Location", driver.FilePath);
            entry.Data.Add("ExitCode", string.Format("0x{0:X8}", results.ExitCode));
            entry.Data.Add("Installed", ((results.ExitCode >> (8 * DPInstReturnCodes.DriverPkgInstalled)) & 0xFF).ToString());
            entry.Data.Add("Copied", ((results.ExitCode >> (8 * DPInstReturnCodes.DriverPkgsCopied)) & 0xFF).ToString());
            entry.Data.Add("Failed", ((results.ExitCode >> (8 * DPInstReturnCodes.DriverPkgFailed)) & 0xFF).ToString());
            entry.Data.Add("State", driver.State.ToString());
            new Logger().WriteToLog(entry);
        }

        private void ReportProgress(InfDriversInstallProgress progress)
        {
            if (_progressCallback != null)
            {
                _progressCallback(progress);
            }
        }

        private void ChangeState(InfDriver driver, DriverUpdateState state)
        {
            driver.State = state;
            if (_driverStateChangedCallback != null)
            {
                _driverStateChangedCallback(driver);
            }
        }
    }
}
