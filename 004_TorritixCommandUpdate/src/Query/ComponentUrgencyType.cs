/*
 * Urgency levels 1 to 3; no member is 0, the default.
 */
namespace Torritix.CommandUpdate.Query
{
    public enum ComponentUrgencyType
    {
        Recommended = 1,
        Urgent = 2,
        Optional = 3,
    }
}
