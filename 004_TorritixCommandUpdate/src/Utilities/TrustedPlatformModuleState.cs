using System;

namespace Torritix.CommandUpdate.Utilities
{
    /// <devdoc>
    ///     State of the TPM.
    /// </devdoc>
    [Flags]
    public enum TrustedPlatformModuleState : uint
    {
        /// <summary>
        /// Flags enum, so states combine; Activated | Enabled equals 3.
        /// </summary>
        None = 0,
        Activated = 1,
        Enabled = 2,
        Owned = 4,
    }
}
