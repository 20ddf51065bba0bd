namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Immutable snapshot of one volume's BitLocker state; the status defaults to Unavailable when
    /// not supplied.
    /// </summary>
    public class BitLockerInformation
    {
        /// <summary>
        /// The drive letter of the encrypted volume
        /// </summary>
        public string DriveLetter { get; private set; }

        /// <summary>
        /// The status of the Bitlocker Volume.
        /// </summary>
        public BitLockerStatus Status { get; private set; }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="driveLetter">Drive letter of encrypted volume</param>
        /// <param name="status">The status of Bitlocker on the volume.</param>
        public BitLockerInformation(string driveLetter, BitLockerStatus status = BitLockerStatus.Unavailable)
        {
            DriveLetter = driveLetter;
            Status = status;
        }
    }
}
