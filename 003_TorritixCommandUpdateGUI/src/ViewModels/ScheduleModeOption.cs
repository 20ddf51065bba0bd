namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// The schedule choice on the settings screen: no scheduled run (manual only), weekly or
    /// monthly (Core.Frequency).
    /// </summary>
    public enum ScheduleModeOption
    {
        Off,
        Weekly,
        Monthly
    }
}
