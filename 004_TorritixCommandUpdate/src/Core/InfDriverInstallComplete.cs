using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when an Inf Driver install at the Base Driver selective install level succeeds.
    /// </summary>
    /// <param name="driver">Driver object that completed the installation.</param>
    public delegate void InfDriverInstallComplete(InfDriver driver);
}
