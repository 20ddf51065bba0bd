using System;

using Logger = Torritix.CommandUpdate.Logging.Logger;

namespace Torritix.CommandUpdate.Scheduling
{
    /// <summary>
    /// The scheduler that Scheduler picks when the reported system version is below 6. It keeps
    /// the one named schedule task through schtasks.exe like TaskScheduler does, so the schedule,
    /// the settings written back and the tasks removed are the same on every version.
    /// </summary>
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.ControlThread)]
    public class AtScheduler : IScheduler
    {
        private IScheduler _scheduler;
        private Logger _logger = new Logger();

        public AtScheduler()
        {
            try
            {
                _scheduler = new TaskScheduler();
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        public IScheduleInfo GetSchedule()
        {
            return _scheduler.GetSchedule();
        }

        public void SetSchedule(IScheduleInfo schedule)
        {
            _scheduler.SetSchedule(schedule);
        }

        public void ClearSchedule()
        {
            _scheduler.ClearSchedule();
        }
    }
}
