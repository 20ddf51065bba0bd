/*
 * Implementers expose a settable collection of policy settings.
 */
namespace Torritix.CommandUpdate.Preferences
{
    public interface IHasPolicySupport
    {
        SettingsCollection Policy { get; set; }
    }
}
