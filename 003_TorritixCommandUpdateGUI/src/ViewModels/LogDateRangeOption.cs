namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// How far back the activity log reaches. Each value is its number of days.
    /// </summary>
    public enum LogDateRangeOption
    {
        SevenDays = 7,
        FifteenDays = 15,
        ThirtyDays = 30,
        NinetyDays = 90,
        OneYear = 365
    }
}
