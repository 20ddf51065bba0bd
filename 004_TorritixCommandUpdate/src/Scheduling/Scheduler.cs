/*
 * Chooses a scheduling back end once, at construction, from the operating system's major version,
 * and forwards every get, set and clear call to it unchanged. Major version 6 or higher picks
 * TaskScheduler and anything lower picks AtScheduler.
 */
using System;
using System.Security.Permissions;

using Logger = Torritix.CommandUpdate.Logging.Logger;

namespace Torritix.CommandUpdate.Scheduling
{
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.ControlThread)]
    public class Scheduler : IScheduler
    {
        private IScheduler _scheduler;
        private Logger _logger = new Logger();

        public Scheduler()
        {
            try
            {
                var os = Environment.OSVersion;
                // Major version 6 is Windows Vista and Server 2008, so later Windows releases also
                // take this branch; building a TaskScheduler can already delete tasks when
                // scheduled execution is off.
                if (os.Version.Major >= 6)
                {
                    _scheduler = new TaskScheduler();
                }
                else
                {
                    _scheduler = new AtScheduler();
                }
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
