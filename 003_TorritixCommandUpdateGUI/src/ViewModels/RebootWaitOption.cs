namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// How long an automatic run waits before it restarts the system when an update needs a
    /// restart. Each value is its number of minutes; Never does not restart.
    /// </summary>
    public enum RebootWaitOption
    {
        Never = 0,
        FiveMinutes = 5,
        FifteenMinutes = 15,
        OneHour = 60
    }
}
