using System.Collections.Generic;
using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when a Set of INF Drivers for Base Driver selective install is called.
    /// </summary>
    /// <param name="baseDriversList">List of BaseDriverUpdatePackage.</param>
    public delegate void InstallInfDriversComplete(List<InfDriver> baseDriversList);
}
