/*
 * Holds one result as public mutable fields with no behaviour of its own; every string field
 * starts as an empty string rather than null, and the three bool flags start false.
 */
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Query;

namespace Torritix.CommandUpdate.Compare
{
    class ComponentDeviceUpdateResult
    {
        public bool IsUpdate;
        public string CatalogComponentDeviceId = string.Empty;
        public string ICDevName = string.Empty;
        public string ICVersion = string.Empty;
        public string CatalogName = string.Empty;
        public string CatalogVersion = string.Empty;
        public string ComponentID = string.Empty;
        public bool IsComponentIdMatch;
        public bool IsPciInfoMatch;
    };

}
