/*
 * Normal or Silent interface; GUI is an alias equal to Normal (0).
 */
namespace Torritix.CommandUpdate.Core
{
    public enum InterfaceModes
    {
        Normal = 0,
        Silent = 1,
        GUI = Normal
    }
}
