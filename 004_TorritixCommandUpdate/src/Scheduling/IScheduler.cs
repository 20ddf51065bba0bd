/*
 * Reads, sets or clears a schedule described by IScheduleInfo.
 */
namespace Torritix.CommandUpdate.Scheduling
{
    public interface IScheduler
    {
        IScheduleInfo GetSchedule();
        void SetSchedule(IScheduleInfo schedule);
        void ClearSchedule();
    }
}
