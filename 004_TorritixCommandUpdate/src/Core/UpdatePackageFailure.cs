using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when an update package install has failed.
    /// </summary>
    /// <param name="update">UpdatePackage that failed.</param>
    /// <param name="message">Failure Message.</param>
    public delegate void UpdatePackageFailure(TorritixUpdatePackage update, string message);
}
