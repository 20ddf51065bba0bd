/*
 * Parameterless change callback; handlers get no detail about what changed.
 */
namespace Torritix.CommandUpdate.Utilities
{
    public delegate void OnChangedEventHandler();
}
