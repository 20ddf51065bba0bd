namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// The first mode shows more packages, because it skips the system configuration check.
    /// </summary>
    public enum FilterApplicableModes
    {
        ShowAllForPlatform,      // In this mode, filter out packages by only system device model and OS
        ShowOnlyForSystemConfig  // In this mode, filter out packages by system device model and config as well
    }
}
