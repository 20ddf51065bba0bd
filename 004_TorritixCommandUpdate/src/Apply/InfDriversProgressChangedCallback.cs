/*
 * Declares the callback type that receives an INF driver install progress value.
 */
namespace Torritix.CommandUpdate.Apply
{
    public delegate void InfDriversProgressChangedCallback(InfDriversInstallProgress state);
}
