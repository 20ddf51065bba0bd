/*
 * Debug switch; Info and KeepTempFiles are aliases equal to On (1).
 */
namespace Torritix.CommandUpdate.Core
{
    public enum DebugModes
    {
        Off = 0,
        On = 1,
        Info = On,
        KeepTempFiles = On,
    }
}
