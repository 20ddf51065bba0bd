namespace Torritix.CommandUpdate.Scheduling
{
    /// <summary>
    /// The scheduler that Scheduler picks when the reported system version is below 6. It keeps
    /// the one named schedule task through schtasks.exe like TaskScheduler does, so the schedule,
    /// the settings written back and the tasks removed are the same on every version.
    /// </summary>
    public class AtScheduler : TaskScheduler
    {
    }
}
