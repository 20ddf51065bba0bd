namespace Torritix.CommandUpdate.CLI
{
  /// <summary>
  /// The numeric values are the process exit codes, so their order must stay fixed.
  /// </summary>
  public enum ReturnCodes
  {
    // Basic return codes
    Normal = 0,
    RebootRequired,   // Updates were found and installed, but reboot is required.
    FatalError,       // An unrecoverable exception occurred while checking for updates or installing updates.
    Error,            // A non-fatal work operation failed.

    // Command Line specific return codes.
    InvalidSystem,    // Command Line version cannot perform updates on this system. 

    RebootAndScanRequired // Updates were installed, but reboot required and system must rescan for additional updates after reboot.
  }
}
