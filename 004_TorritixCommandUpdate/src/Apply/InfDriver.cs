using System;
using Torritix.CommandUpdate.Core;

namespace Torritix.CommandUpdate.Apply
{
    /// <summary>
    /// This class represents a Driver Update Package found in the catalog.
    /// </summary>
    public class InfDriver : DriverUpdate
    {
        public InfDriver()
        {
            DriverCategory = string.Empty;
            State = DriverUpdateState.Pending;
            Results = null;
            Name = string.Empty;
            FilePath = string.Empty;
            ReleaseType = string.Empty;
            Type = DriverUpdateType.InfFile;
            PackageInfsCount = 0;
        }

        public int SortOrder
        {
            get
            {
                // Chipset drivers sort as 0, before every other category. ToLower throws if
                // DriverCategory is null.
                string driverCategory = DriverCategory.ToLower();
                switch(driverCategory)
                {
                    case "chipset":
                        return 0;
                    default:
                        return 1;
                }
            }
        }

        public string DriverCategory { get; set; }
       
        public string ReleaseType { get; set; }

        public int PackageInfsCount { get; set; }

        public override bool IsResultSuccess
        {
            get
            {
                bool isSuccess = false;
                if(Results == null)
                    throw new Exception("Cannot calculate value, results never assigned.");

                isSuccess = GetDriverInstallResult(Results.ExitCode);
                return isSuccess;
            }
        }

        public override bool IsResultIsArgError
        {
            get
            {
                return false;
            }
        }

        private bool GetDriverInstallResult(int exitCode)
        {
            bool status = true;
            byte[] individualExitCode = new byte[DPInstReturnCodes.DataSize];
            int counter;
            for (counter = 0; counter < DPInstReturnCodes.DataSize; counter++)
            {
                // Splits the exit code into bytes, low byte first; for example 0x80000102 gives
                // bytes 02, 01, 00, 80.
                individualExitCode[counter] = Convert.ToByte((exitCode >> (8 * counter)) & 0xFF);
            }
            // Only the top byte decides failure: its DriverPkgFailedToInstall bit, alone or with the
            // restart bit (0xC0). The installed and failed counts in the lower bytes are ignored,
            // so a nonzero failed count alone does not fail the result.
            if ((individualExitCode[DPInstReturnCodes.DriverPkgFailedInstallOrRestart] & (byte)FailedOrRestart.DriverPkgFailedToInstall) != 0)
            {
                status = false;
            }
            return status;
        }
    }
}
