using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when the portion of update installation dealing with 
    /// INF drivers which needs to get installed using cscript /baseDriver.
    /// </summary>
    /// <param name="progress">Progress of install.</param>
    public delegate void InstallInfDriversProgress(InfDriversInstallProgress progress);
}
