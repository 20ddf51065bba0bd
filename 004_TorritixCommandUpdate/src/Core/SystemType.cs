/*
 * System form factors; Unknown aliases Auto at 0, and the others count from 1 to 5.
 */
namespace Torritix.CommandUpdate.Core
{
    public enum SystemType
    {
        Auto = 0,
        Desktop,
        Laptop,
        Tablet,
        Tower,
        AllInOne,
        Unknown = Auto
    }
}
