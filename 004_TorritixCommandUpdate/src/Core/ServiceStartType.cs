/*
 * Service start types numbered 0 to 4 in declaration order, with Boot first.
 */
namespace Torritix.CommandUpdate.Core
{
    public enum ServiceStartType
    {
        Boot = 0,
        System,
        AutoLoad,
        LoadOnDemmand,
        Disabled
    }
}
