/*
 * Schedule recurrence: Weekly is 0 and so the default, and Monthly is 1.
 */
namespace Torritix.CommandUpdate.Core
{
    public enum Frequency 
    {
        Weekly=0,
        Monthly=1
    }
}
