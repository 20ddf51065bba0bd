using System;
using System.IO;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// The program's own settings. Values derived from settings are plain properties; a stored
    /// policy overrides the saved values each time the settings are loaded.
    /// </summary>
    public sealed partial class InternalSettings
    {
        /// <summary>
        /// Registry key of the ignore list: value name = component ID, value data = description.
        /// </summary>
        public const string RegistryIgnoreListPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\CommandUpdate\Preferences\IgnoreList";

        /// <summary>
        /// True when the running program is the one in <see cref="AppInstallationPath"/>.
        /// </summary>
        public bool IsAppRunningFromInstallation
        {
            get
            {
                char[] separators = { '\\', '/' };
                return string.Equals(Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(separators),
                    Path.GetFullPath(AppInstallationPath).TrimEnd(separators), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The ISV catalog locations of <see cref="IsvCatalog"/>, separated by ',' or ';'.
        /// </summary>
        public string[] ISVCatalogsPaths
        {
            get { return IsvCatalog.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries); }
        }
    }
}
