/*
 * Internal value type grouping a registry hive, root, key and value name.
 */
using Microsoft.Win32;

namespace Torritix.CommandUpdate.Utilities
{
    internal struct RegistryLocation
    {
        public RegistryHive Hive;
        public string Root;
        public string Key;
        public string Value;
    }
}
