using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when an update package install has succeeded.
    /// </summary>
    /// <param name="update">UpdatePackage that was installed.</param>
    public delegate void UpdatePackageComplete(TorritixUpdatePackage update);
}
