/*
 * Callback types for update package installation: one for a single package completing, one for a
 * state change, one for the whole batch and one for fatal errors.
 */
namespace Torritix.CommandUpdate.Apply
{
    public delegate void UpdatesCompleteCallback(System.Collections.Generic.List<TorritixUpdatePackage> packages);

    public delegate void PackageCompletedCallback(TorritixUpdatePackage package);

    public delegate void PackageStateChangedCallback(TorritixUpdatePackage package);

    public delegate void UpdatesFatalErrorCallback(System.Exception error);
}
