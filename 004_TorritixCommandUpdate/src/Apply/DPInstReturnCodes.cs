/*
 * Names the byte positions used when splitting a 32-bit installer exit code into four single
 * bytes.
 */
namespace Torritix.CommandUpdate.Apply
{
    public static class DPInstReturnCodes
    {
        public static readonly int DataSize = 4;

        public static readonly int DriverPkgInstalled = 0x00;
        public static readonly int DriverPkgsCopied = 0x01;
        public static readonly int DriverPkgFailed = 0x02;
        /// <summary>
        /// Index 3 is the top byte, taken by shifting 24 bits.
        /// </summary>
        public static readonly int DriverPkgFailedInstallOrRestart = 0x03;
    }
}
