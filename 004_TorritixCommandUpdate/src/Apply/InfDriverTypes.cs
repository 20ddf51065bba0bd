/*
 * Declares the shared types for applying driver updates: a path and MD5 string pair, a byte flag
 * enum for install outcome, enums for update state, update type and progress stage, and callback
 * delegates that carry InfDriver objects or an exception.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Forms;

using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Apply
{
    struct DpInstExeInfo
    {
        public string Path;
        public string MD5;
    }

    public enum FailedOrRestart : Byte
    {
        /// <summary>
        /// 0x80 and 0x40 act as separate bits, and SystemRestartRequired2 is 0xC0, the two bits
        /// combined.
        /// </summary>
        DriverPkgSucceeded = 0x00,
        DriverPkgFailedToInstall = 0x80,
        SystemRestartRequired1 = 0x40,
        SystemRestartRequired2 = 0xC0
    }

    public enum DriverUpdateState
    {
        Pending = -1,
        Succeeded,
        Running,
        ExitedWithErrors,
        Failed,
        RebootingSystem,
        RequiresReboot,
        FileNotFound,
        InvalidDigitalSignature,
        InvalidMD5Checksum,
        PowerAdapterRequired,
        BitLockerAndTpmInUse,
        ErrorRebootRequired,
        PreCheck,

        // Names the CLI and Commands use for the states above.
        Success = Succeeded,
        Installing = Running,
        /// <summary>
        /// NeedReboot and SuccessRebootRequired both equal RequiresReboot (5), while RebootRequired
        /// equals RebootingSystem (4). Because names share values, ToString may return either name,
        /// and a switch cannot have case labels for two names of one value.
        /// </summary>
        NeedReboot = RequiresReboot,
        SuccessRebootRequired = RequiresReboot,
        RebootRequired = RebootingSystem,
        Error = ExitedWithErrors
    }

    public enum DriverUpdateType
    {
        Dup,
        ZipPack,
        InfFile,
    }

    public enum InfDriversInstallProgress
    {
        CreatingRestorePoint,
        ApplyingDrivers,
        RestorePoint = CreatingRestorePoint,
        Installation = ApplyingDrivers,
    }

    public delegate void InfDriversCompleteCallback(List<InfDriver> driversList);
    public delegate void InfDriversFatalErrorCallback(Exception error);
    public delegate void DriverCompletedCallback(InfDriver driver);
    public delegate void DriverStateChangedCallback(InfDriver driver);
}
