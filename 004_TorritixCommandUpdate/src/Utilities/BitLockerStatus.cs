/*
 * BitLocker states as uint values 0 to 3, with Off as 0.
 */
namespace Torritix.CommandUpdate.Utilities
{
    public enum BitLockerStatus : uint
    {
        Off = 0,
        On = 1,
        Unknown = 2,
        Unavailable = 3,
    }
}
