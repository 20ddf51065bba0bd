using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when an INF driver install at the Base Driver selective install level fails.
    /// </summary>
    /// <param name="driver">InfDriver object that failed to install.</param>
    public delegate void InfDriverInstallFailure(InfDriver driver);
}
