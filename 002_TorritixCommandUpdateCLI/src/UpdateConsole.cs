/*
 * Runs a command-line update check as a chain of callbacks: a reboot-pending check, an update of
 * the application's own component, a device scan, selection of applicable updates, download, then
 * install. Each step calls an ApiCommand method and passes it completion and failure handlers, and
 * each completion handler starts the next step. Most failure paths log the exception with an error
 * tag, set Program.ReturnCode to FatalError and clear IsRunning. Run blocks by polling IsRunning,
 * so it returns only once some handler ends the chain. Counters filled during download and install
 * feed the progress and summary messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Apply;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Scan;
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.CLI
{
  public class UpdateConsole : IConsoleProcess
  {
    #region Constants

    /// <summary>
    /// Shared prefix shown when the inventory update or the scan fails; the later failure handlers
    /// print their own fuller text instead.
    /// </summary>
    private const string MSG_APP_ERROR = "Error: Check for updates ended. ";

    #endregion

    #region IConsoleProcess
    /// <summary>
    /// Set by Run and cleared by whichever handler ends the chain: a failure, an unsupported model,
    /// nothing to install, a pending reboot or a finished install. Run's wait loop ends on it.
    /// </summary>
    public bool IsRunning { get; private set; }
    #endregion

    #region Variables

    /// <summary>
    /// Filtered list handed to Download; Apply_UpdateStateChange looks up each installing package
    /// here by ReleaseID to get its display data.
    /// </summary>
    List<ComponentInfo> _availableUpdates;
    /// <summary>
    /// Number of downloaded updates kept for install, used as the total in "x of y" messages; reset
    /// and recounted in Download_Complete.
    /// </summary>
    int _numUpdates;
    /// <summary>
    /// One-based position of the update being installed. Apply sets it to 1 and
    /// Apply_UpdateCompleted raises it, so after two completions the next Running message reads "(3
    /// of N)".
    /// </summary>
    int _numProgress;
    /// <summary>
    /// Packages that reached a success or reboot-required state; this is the first number in the
    /// final summary.
    /// </summary>
    int _numSuccessfull;
    /// <summary>
    /// Packages that ended in any state other than Running or a success state.
    /// </summary>
    int _numFailed;
    /// <summary>
    /// Replaced in CheckForUpdates by the API's last boot time. Its string form is stored as the
    /// pending-reboot marker when an install needs a reboot.
    /// </summary>
    DateTime _lastSystemReboot = DateTime.Now.ToUniversalTime();
    /// <summary>
    /// Last install stage reported by Apply_UpdateProgress; it decides the wording of a failure
    /// message for a package.
    /// </summary>
    private UpdatesProgress _updateProgress;
    #endregion

    #region Constructors

    public UpdateConsole()
    {
      IsRunning = false;
    }

    #endregion

    #region Functions

    /// <summary>
    /// Starts the chain, then checks IsRunning every 1250 ms until a handler clears it. An
    /// exception thrown straight out of CheckForUpdates, for example from the reboot-time query, is
    /// tagged CLI-UC1, logged and turned into FatalError.
    /// </summary>
    public void Run()
    {
      IsRunning = true;

      try
      {
        CheckForUpdates();

        while (IsRunning)
          System.Threading.Thread.Sleep(1250);
      }
      catch (Exception ex)
      {
        ex.Data.Add("Error", "CLI-UC1");
        Program.Log.WriteToLog(ex);
        Program.ReturnCode = ReturnCodes.FatalError;
      }
    }

    void CheckForUpdates()
    {
      // If the stored marker equals the current boot time string, no reboot has happened since an
      // install that needed one, and the run stops without changing ReturnCode. Example: an
      // install during boot T stores T.ToString(); after a restart the API reports a newer time,
      // the strings differ, and the run goes on.
      _lastSystemReboot = Program.ApiCommand.LastSystemRebootTime();
      string lastPendingReboot = UserSettings.Default.RequiredRebootPending;
      if (lastPendingReboot == _lastSystemReboot.ToString())
      {
        Program.DisplayMessage("Previous updates require a reboot to complete. Once the system restarts you can continue checking for more updates.");
        IsRunning = false;
        return;
      }

      Program.DisplayMessage("Check for updates started...");

      LiveUpdate();
    }

    void LiveUpdate()
    {
      Program.DisplayMessage("Checking for application component updates...");

      try
      {
        // An exception thrown by the call itself is sent to the same handler as a reported
        // failure, so both paths end the run the same way.
        Program.ApiCommand.UpdateInventoryCollector(LiveUpdate_Complete, LiveUpdate_Failed);
      }
      catch (Exception ex)
      {
        LiveUpdate_Failed(ex);
      }
    }

    void LiveUpdate_Failed(Exception ex)
    {
      ex.Data.Add("Error", "CLI-UC2");
      Program.Log.WriteToLog(ex);
      Program.DisplayMessage(MSG_APP_ERROR);

      Program.ReturnCode = ReturnCodes.FatalError;
      IsRunning = false;
    }

    /// <summary>
    /// Handles three outcomes: an update found and done (shows the new version), found but not done
    /// (failure text, no version), or none found (shows the local version). The count in the
    /// messages is fixed at 1. Scan runs in every case, so a failed self-update does not stop
    /// device updates.
    /// </summary>
    void LiveUpdate_Complete(InternalUpdateResults result)
    {
      var data = new Dictionary<string, string>();
      data.Add("Name", result.InternalUpdateType.ToString());
      if (result.IsUpdateAvailable && result.IsUpdateCompleted)
      {
        data.Add("Version", result.UpdateVersion);
        Program.DisplayMessage(string.Format("{0} application component(s) updated.", 1), data);
      }
      else if (result.IsUpdateAvailable && !result.IsUpdateCompleted)
      {
        Program.DisplayMessage(string.Format("{0} application component update(s) failed.", 1));
      }
      else
      {
        data.Add("Version", result.LocalVersion);
        Program.DisplayMessage("No application component updates found.", data);
      }
      Scan();
    }

    void Scan()
    {
      Program.DisplayMessage("Scanning system devices...");

      try
      {
        // As with the inventory update, an exception thrown by the call is passed to the failure
        // handler.
        Program.ApiCommand.ScanSystem(Scan_Complete, Scan_Failed);
      }
      catch (Exception ex)
      {
        Scan_Failed(ex);
      }
    }

    void Scan_Failed(Exception ex)
    {
      ex.Data.Add("Error", "CLI-UC3");
      Program.Log.WriteToLog(ex);
      Program.DisplayMessage(MSG_APP_ERROR);

      Program.ReturnCode = ReturnCodes.FatalError;
      IsRunning = false;
    }

    void Scan_Complete(ScanResults result)
    {
      // A scan that did not exit, or exited with a nonzero code, ends the run with FatalError.
      if (result.Exited && result.ExitCode == 0)
      {
        Program.DisplayMessage("Determining available updates...");
        CompareFilter();
      }
      else
      {
        Program.DisplayMessage("Error: Check for updates ended.  (System Scan failed)");
        Program.ReturnCode = ReturnCodes.FatalError;
        IsRunning = false;
      }
    }

    /// <summary>
    /// The completion handler receives the candidate list, whether the model is supported, and a
    /// report string that is attached to the summary messages.
    /// </summary>
    void CompareFilter()
    {
      try
      {
        Program.ApiCommand.DetermineUpdates(CompareFilter_Complete, CompareFilter_Failed);
      }
      catch (Exception ex)
      {
        CompareFilter_Failed(ex);
      }
    }

    void CompareFilter_Failed(Exception ex)
    {
      ex.Data.Add("Error", "CLI-UC3");
      Program.Log.WriteToLog(ex);

      Program.DisplayMessage("Error: Check for updates ended.  (Determining updates failed)");
      Program.ReturnCode = ReturnCodes.FatalError;
      IsRunning = false;
    }

    /// <summary>
    /// Filters the candidates, shows a summary based on how many remain, and then starts Download,
    /// or ends the run when none remain. An unsupported model ends the run before any filtering and
    /// leaves ReturnCode unchanged.
    /// </summary>
    void CompareFilter_Complete(List<ComponentInfo> available, bool modelSupported, string report)
    {
      if (!modelSupported)
      {
        // The wording depends on whether the catalog in use is the vendor's own or some other
        // update source.
        if (Program.ApiCommand.CatalogIsTorritix)
        {
          Program.DisplayMessage("This application does not currently support your system model");
        }
        else
        {
          Program.DisplayMessage("The update source location does not support your system model");
        }
        IsRunning = false;
        return;
      }

      var updates = new List<ComponentInfo>();
      var skippedupdates = new List<ComponentInfo>();
      if (available != null)
      {
        // Only updates whose applicability is Config are kept. Others are dropped silently, so
        // they never count as skipped.
        updates = available.Where(update => update.SystemApplicability == SystemApplicabilityType.Config).ToList();

        // The hidden list is split on commas and spaces with empty entries removed, so "A1,
        // B2,,C3" gives A1, B2 and C3. Matching against ReleaseID is an exact, case-sensitive
        // comparison.
        string[] hiddenList =
          UserSettings.Default.HiddenUpdatesList.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

        updates.RemoveAll(update => hiddenList.Contains(update.ReleaseID));

        if (!Program.ApiCommand.IsSystemPowerAdapterConnected())
        {
          // BIOS and firmware are dropped first when running on battery. The BitLocker check below
          // then runs only if nothing was skipped here, so it never lists an update twice.
          skippedupdates = updates.Where(update => update.UpdateType == ComponentUpdateType.BIOS || update.UpdateType == ComponentUpdateType.Firmware).ToList();
          if (skippedupdates.Count > 0)
          {
            Program.DisplayMessage("Warning: One or more available updates will be skipped, because the system power adapter is not connected. (" +
                                   "Connect a power adapter to the system and run again to install these updates)");
            foreach (ComponentInfo update in skippedupdates)
            {
              Program.DisplayMessage(string.Format("Skipped {0}: {1} - {2}", update.ReleaseID, update.Name, update.DisplayUpdateType));
              // Removing from updates inside this loop works because the loop walks
              // skippedupdates, a separate list made by ToList.
              updates.Remove(update);
            }
          }
        }

        // Runs only when the power check skipped nothing: that check already took every BIOS and
        // firmware update, and its list must stay for the empty-result message below.
        if (skippedupdates.Count == 0 && Program.ApiCommand.IsBitLockerEnabledWithTPM())
        {
          skippedupdates = updates.Where(update => update.UpdateType == ComponentUpdateType.BIOS || update.UpdateType == ComponentUpdateType.Firmware).ToList();
          if (skippedupdates.Count > 0)
          {
            Program.DisplayMessage("Warning: One or more available updates will be skipped, because they could cause the system to become locked by BitLocker. (" +
                                   "Temporarily suspend BitLocker and run again to install these updates)");
            foreach (ComponentInfo update in skippedupdates)
            {
              Program.DisplayMessage(string.Format("Skipped {0}: {1} - {2}", update.ReleaseID, update.Name, update.DisplayUpdateType));
              updates.Remove(update);
            }
          }
        }
      }

      // The scan report goes with every summary message below as log data.
      var data = new Dictionary<string, string>() { { "Type", "Log" }, { "Data", report } };

      if (updates.Count == 0)
      {
        // When a single forced update ID was given and nothing is left, this message appears in
        // addition to one of the two that follow.
        if (!string.IsNullOrEmpty(Commands.ForceSingleUpdate_ReleaseID))
        {
          Program.DisplayMessage("The specified update was not found", data);
        }
        // Tells "everything was skipped for power or BitLocker" apart from "nothing was offered at
        // all".
        if (skippedupdates.Count > 0)
        {
          Program.DisplayMessage("No available updates can be installed.", data);
        }
        else
        {
          Program.DisplayMessage("No updates are available.", data);
        }
      }
      else if (updates.Count == 1)
      {
        var update = updates[0];
        // PrerequisiteFor points to the newer version that this update must precede; its
        // DisplayVersion is reported as the latest.
        if (update.PrerequisiteFor != null)
        {
          Program.DisplayMessage("Warning: One or more updates require a prerequisite version before the latest version can be installed. " +
                                 "It will take more than one update cycle for the system to be completely updated to the latest available version(s).", true, true);
        }
        if (update.DownloadSize > 0)
        {
          Program.DisplayMessage(string.Format("1 update selected. Download Size: {0}", Program.FormatBytes(update.DownloadSize)), data);
        }
        else
        {
          Program.DisplayMessage(string.Format("1 update selected."), data);
        }
        Program.DisplayMessage(string.Format("{0}: {1} - {2}", update.ReleaseID, update.Name, update.DisplayUpdateType), true, true);
        if (update.PrerequisiteFor != null)
        {
          Program.DisplayMessage(string.Format("Warning: Latest version is {0}, but requires an update to {1} first.", update.PrerequisiteFor.DisplayVersion, update.DisplayVersion), true, true);
        }
      }
      else // 2 or more updates
      {
        // double check for dependencies
        if (updates.Any(update => update.HasDependency || update.IsDependency))
        {
          Program.DisplayMessage("Warning: One or more updates may have a dependency " +
            "on other updates. Multiple reboots and re-scans may be required for the system " +
            "to be completely updated. Please check the return code to determine if " +
            "additional scans are required.", true, true);
          // When any update has or is a dependency, the list is replaced by the API's choice. The
          // prerequisite check, size total and listing below all use the replaced list.
          updates = Program.ApiCommand.DetermineUpdatesToInstall(updates);
        }

        if (updates.Any(update => update.PrerequisiteFor != null))
        {
          Program.DisplayMessage("Warning: One or more updates require a prerequisite version before the latest version can be installed. It will take more than one update cycle for the system to be completely updated to the latest available version(s).", true, true);
        }

        long downloadsize = 0;
        // Sums every DownloadSize. For example, 10 MB plus 0 shows 10 MB, and a total of 0 leaves
        // the size out of the message.
        updates.ForEach(update => downloadsize += update.DownloadSize);

        if (downloadsize > 0)
        {
          Program.DisplayMessage(string.Format("{0} updates were selected. Download Size: {1}", updates.Count(), Program.FormatBytes(downloadsize)), data);
        }
        else
        {
          Program.DisplayMessage(string.Format("{0} updates were selected.", updates.Count()), data);
        }

        foreach (var update in updates)
        {
          Program.DisplayMessage(string.Format("{0}: {1} - {2}", update.ReleaseID, update.Name, update.DisplayUpdateType), true, true);
          if (update.PrerequisiteFor != null)
          {
            Program.DisplayMessage(string.Format("Warning: Latest version is {0}, but requires an update to {1} first.", update.PrerequisiteFor.DisplayVersion, update.DisplayVersion), true, true);
          }
        }
      }

      if (updates.Count > 0)
      {
        // BIOS or firmware can be present here only when neither skip check above removed it.
        if (updates.Any(update => update.UpdateType == ComponentUpdateType.BIOS || update.UpdateType == ComponentUpdateType.Firmware))
        {
          Program.DisplayMessage("Warning: The power adapter and any peripheral devices such as Torritix type-C docks must not be disconnected from the system while installing BIOS and/or firmware updates. " +
                                 "Disconnecting such devices during installation may lead to system instability or unusable peripheral devices.");
        }

        // Kept so the install state handler can match packages back to their ComponentInfo.
        _availableUpdates = updates;
        Download(updates);
      }
      else
      {
        IsRunning = false;
      }
    }

    void Download(List<ComponentInfo> updates)
    {
      try
      {
        Program.ApiCommand.DownloadUpdates(updates, Download_Complete, Download_Progress, Download_Failed);
        Program.Log.WriteToLog(new LogEntry() { Level = LogLevel.Debug, Message = string.Format("CLI: Downloading {0} update(s)...", updates.Count) });
      }
      catch (Exception ex)
      {
        Download_Failed(ex);
      }
    }

    void Download_Failed(Exception ex)
    {
      ex.Data.Add("Error", "CLI-UC4");
      Program.Log.WriteToLog(ex);

      Program.DisplayMessage("Error: Check for updates ended.  (Downloading updates failed)");
      Program.ReturnCode = ReturnCodes.FatalError;
      IsRunning = false;
    }

    void Download_Progress(DownloadProgress progress)
    {
      // perform display to CLI
      double percent = ((double)progress.DownloadedBytes / (double)progress.TotalBytes) * 100;
      // Percent is downloaded over total times 100, truncated to an int: 1,500 of 4,000 bytes
      // gives 37.5, shown as "37%". Download_Complete clears the console line before its own
      // output.
      Program.DisplayMessage(string.Format("Downloading: {0}% complete ({1}) ...  ", (int)percent, Program.FormatBytes(progress.DownloadedBytes)), true, false);
    }

    void Download_Complete(DownloadStatus status, List<ComponentInfo> successful, Dictionary<ComponentInfo, DownloadStatus> failed)
    {

      Program.ClearConsoleLine();

      _numUpdates = 0;
      // The API can drop successful downloads whose dependencies failed. Example: three
      // downloaded, two returned; one "will not be installed" message is shown, successful becomes
      // the two-item list, and _numUpdates ends at 2.
      List<ComponentInfo> updatesToBeInstalled = Program.ApiCommand.GetUpdatesToInstall(successful);
      if (updatesToBeInstalled.Count < successful.Count)
      {
        foreach (var update in successful.Where(x => !updatesToBeInstalled.Contains(x)).ToList())
        {
          Program.DisplayMessage(string.Format("The update {0}: {1} will not be installed as one or more of its dependency updates failed to download",
                                               update.ReleaseID, update.Name));
        }
        successful = updatesToBeInstalled;
      }

      foreach (var update in successful)
      {
        var data = Program.ApiCommand.GetLogDataForDownloadSuccess(update);

        Program.DisplayMessage(string.Format("Download Success - {0}: {1}", update.ReleaseID, update.Name), data,
                               string.Format("Download Update: {0} ({1})", update.ReleaseID, update.DisplayUpdateType));
        _numUpdates++;
      }
      // Failed downloads are only reported; they don't count toward _numUpdates.
      foreach (var item in failed)
      {
        var failedUpdate = item.Key;
        var data = Program.ApiCommand.GetLogDataForDownloadFail(failedUpdate, item.Value);

        Program.DisplayMessage(string.Format("Download Failed - {0} ({1})", failedUpdate.ReleaseID, failedUpdate.Name), data,
          string.Format("Download Update: {0} ({1})", failedUpdate.ReleaseID, failedUpdate.DisplayUpdateType));
      }

      // If none are left to install, even when some downloaded, the run ends through
      // Download_Failed with tag CLI-UC4 and FatalError.
      if (_numUpdates == 0)
      {
        Download_Failed(new ApplicationException("No updates successfully downloaded"));
        return;
      }

      Apply();
    }

    void Apply()
    {
      // The "$DEFAULT$" placeholder is matched case-insensitively through ToUpper and replaced
      // with a fixed restore point name before installing.
      if (UserSettings.Default.SystemRestorePointName.ToUpper() == "$DEFAULT$")
        UserSettings.Default.SystemRestorePointName = "Client Command Updates";

      try
      {
        Program.ApiCommand.InstallUpdates(Apply_Complete, Apply_Failed, Apply_UpdateProgress, Apply_UpdateCompleted, Apply_UpdateStateChange, supressAttendedModeInstalls: true);
        // Counters are reset for the install pass: the position starts at 1, and the success and
        // failure counts at 0.
        _numProgress = 1;
        _numSuccessfull = 0;
        _numFailed = 0;
        Program.DisplayMessage("Preparing for installation...");
      }
      catch (Exception ex)
      {
        Apply_Failed(ex);
      }
    }

    private void Apply_UpdateProgress(UpdatesProgress progress)
    {
      _updateProgress = progress;
      // Only these two stages print a message; every stage is still recorded for the failure
      // wording in Apply_UpdateStateChange.
      switch (progress)
      {
        case UpdatesProgress.CreateRestorePoint:
          Program.DisplayMessage("Creating system restore point...");
          break;
        case UpdatesProgress.AuthenticodeValidate:
          Program.DisplayMessage("Validating digital signatures...");
          break;
      }
    }

    void Apply_Failed(Exception ex)
    {
      ex.Data.Add("Error", "CLI-UC5");
      Program.Log.WriteToLog(ex);

      Program.DisplayMessage("Error: Check for updates ended.  (Installing updates failed)");
      Program.ReturnCode = ReturnCodes.FatalError;
      IsRunning = false;
    }

    void Apply_UpdateCompleted(TorritixUpdatePackage update)
    {
      _numProgress++;
    }

    void Apply_UpdateStateChange(TorritixUpdatePackage update)
    {
      // Each package is cast to DriverUpdate and matched to its ComponentInfo in _availableUpdates
      // by ReleaseID; comp is used for the log data and display text below.
      var comp = _availableUpdates.Find(item => item.ReleaseID == ((DriverUpdate) update).ReleaseID);

      if (((DriverUpdate) update).State == DriverUpdateState.Running)
      {
        string msg = string.Format("Installing {0}: {1} ({2} of {3})...", ((DriverUpdate) update).ReleaseID, ((DriverUpdate) update).Name,
                                   _numProgress, _numUpdates);
        Program.DisplayMessage(msg, true, true);
      }
      else if (((DriverUpdate) update).State == DriverUpdateState.Success ||
               ((DriverUpdate) update).State == DriverUpdateState.SuccessRebootRequired ||
               ((DriverUpdate) update).State == DriverUpdateState.RebootRequired)
      {
        string reboot = "No";
        // Reboot-required states set RebootRequired and store the boot-time marker that
        // CheckForUpdates compares on the next run. Success with RequiresRebootToContinue sets
        // RebootAndScanRequired but stores no marker.
        if (((DriverUpdate) update).State == DriverUpdateState.SuccessRebootRequired ||
            ((DriverUpdate) update).State == DriverUpdateState.RebootRequired)
        {
          Program.ReturnCode = ReturnCodes.RebootRequired;
          UserSettings.Default.RequiredRebootPending = _lastSystemReboot.ToString();
          reboot = "Yes";
        }
        else if (((DriverUpdate) update).State == DriverUpdateState.Success && update.RequiresRebootToContinue)
        {
          Program.ReturnCode = ReturnCodes.RebootAndScanRequired;
          reboot = "Yes";
        }

        var data = Program.ApiCommand.GetLogDataForDupInstall(comp, update);
        Program.DisplayMessage(string.Format("Install Success - Requires Reboot? {0}", reboot), data,
                               string.Format("Install Update: {0} ({1})", comp.ReleaseID, comp.DisplayUpdateType));
        _numSuccessfull++;
      }
      else if (((DriverUpdate) update).State != DriverUpdateState.Running)
      {
        var data = Program.ApiCommand.GetLogDataForDupInstall(comp, update);
        switch (((DriverUpdate) update).State)
        {
          // Error states show the installer's exit code. Other failure states show the package
          // message, worded as "Install Failed" only if the last stage was Install; otherwise the
          // message leads, followed by the release ID and name.
          case DriverUpdateState.Error:
          case DriverUpdateState.ErrorRebootRequired:
            Program.DisplayMessage(string.Format("Install Failed - Return Code {0}", ((DriverUpdate) update).Results.ExitCode), data,
                                   string.Format("Install Update: {0} ({1})", comp.ReleaseID, comp.DisplayUpdateType));
            break;
          default:
            if (_updateProgress == UpdatesProgress.Install)
            {
              Program.DisplayMessage(string.Format("Install Failed - {0}", ((DriverUpdate) update).Message), data,
                                     string.Format("Install Update: {0} ({1})", comp.ReleaseID, comp.DisplayUpdateType));
            }
            else
            {
              Program.DisplayMessage(string.Format("{0} - {1}: {2}", ((DriverUpdate)update).Message, ((DriverUpdate)update).ReleaseID,
                                                   ((DriverUpdate)update).Name), data,
                                     string.Format("Install Update: {0} ({1})", comp.ReleaseID, comp.DisplayUpdateType));
            }
            break;
        }
        _numFailed++;
      }

      // Installer log details are written at Debug level for every state change, including
      // Running, whenever the API returns any.
      var installLogInfo = Program.ApiCommand.GetLogDataForInstallerLog(((DriverUpdate)update));
      if (installLogInfo != null)
      {
        string message = "CLI: Install Log Information: " + comp.ReleaseID + " (" + comp.DisplayUpdateType + ")";
        Program.Log.WriteToLog(new LogEntry() { Level = LogLevel.Debug, Message = message, Data = installLogInfo });
      }
    }

    void Apply_Complete(List<TorritixUpdatePackage> updates)
    {
      // Example: two of three kept downloads installed successfully gives "Updates: 2 of 3
      // successful". ReturnCode keeps whatever the state handler last set.
      var message = string.Format("Updates: {0} of {1} successful", _numSuccessfull, _numUpdates);

      // The last update to finish sets the code, so RebootAndScanRequired can stand in for an
      // earlier RebootRequired; both need a reboot.
      if (Program.ReturnCode == ReturnCodes.RebootRequired || Program.ReturnCode == ReturnCodes.RebootAndScanRequired)
      {
        message += " (Reboot Required)";
      }

      Program.DisplayMessage(message, msgForLog: "Installation Complete");
      // Clearing IsRunning lets Run's wait loop end and Run return.
      IsRunning = false;
    }

    #endregion
  }
}
