using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when package installation progress has changed.
    /// </summary>
    /// <param name="progress">Amount of packages installed.</param>
    public delegate void InstallUpdatesProgress(UpdatesProgress progress);
}
