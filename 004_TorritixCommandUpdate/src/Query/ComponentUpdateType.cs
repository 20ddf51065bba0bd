/*
 * Component categories; Application is 0 and so the default, not Unknown.
 */
namespace Torritix.CommandUpdate.Query
{
    public enum ComponentUpdateType
    {
        Application,
        BIOS,
        Driver,
        Firmware,
        Patch,
        Utility,
        Unknown
    }
}
