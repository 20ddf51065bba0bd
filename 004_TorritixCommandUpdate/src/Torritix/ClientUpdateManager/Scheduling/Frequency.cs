/*
 * Defines three interval choices for scheduling: daily, weekly or monthly.
 */
namespace Torritix.ClientUpdateManager.Scheduling
{
    public enum Frequency
    {
        Daily,
        Weekly,
        Monthly
    }
}
