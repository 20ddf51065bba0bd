using Torritix.CommandUpdate.Apply;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when an INF driver starts installation.
    /// </summary>
    /// <param name="driver">InfDriver that executing for install.</param>
    public delegate void InfDriverStateChange(InfDriver driver);
}
