using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when an update package has started install.
    /// </summary>
    /// <param name="update">UpdatePackage that was started.</param>
    public delegate void UpdatePackageStateChange(TorritixUpdatePackage update);
}
