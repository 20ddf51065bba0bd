/*
 * Version comparison outcomes: lesser 0, equal 1, greater 2.
 */
namespace Torritix.CommandUpdate.Utilities
{
    public enum VersionCompareResult
    {
        VersionLesser = 0,
        VersionEqual = 1,
        VersionGreater = 2
    }
}
