namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// BitLocker state as the registry status value tells it.
    /// </summary>
    public enum CoreBitLockerState
    {
        STATUS_NOT_ENABLED,
        STATUS_ENABLED_ENCRYPTION_COMPLETE,
        STATUS_ENABLED_ENCRYPTION_INPROGRESS,
    }
}
