/*
 * Chassis type codes with explicit, non-contiguous values; unlisted numbers such as 5 or 12 still
 * cast to this type without error.
 */
namespace Torritix.CommandUpdate.Utilities
{
    public enum SystemChassisType
    {
        None=0,
        Desktop=3,
        LowProfileDesktop=4,
        MiniTower=6,
        Tower=7,
        Portable=8,
        Laptop=9,
        Notebook=10,
        HandHeld=11,
        AllInOne=13,
        SpaceSaving=15
    }
}
