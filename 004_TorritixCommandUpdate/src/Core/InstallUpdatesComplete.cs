using System.Collections.Generic;
using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when package installation is complete.
    /// </summary>
    /// <param name="updates">Packages sent to be installed along with results.</param>
    public delegate void InstallUpdatesComplete(List<TorritixUpdatePackage> updates);
}
