/*
 * Read-only schedule description: days, hour, minute, and weekly or monthly occurrence.
 */
using Torritix.CommandUpdate.Core;

namespace Torritix.CommandUpdate.Scheduling
{
    public interface IScheduleInfo
    {
        int[] Days { get; }
        int Hour { get; }
        int Minute { get; }
        Frequency Occurrence { get; }
    }
}
