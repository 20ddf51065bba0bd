using System;
using System.Diagnostics;
using System.IO;
using Torritix.CommandUpdate.Core;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// The local inventory collector: the scan tool that lives beside the program, named by
    /// InternalSettings.InvColTempName.
    /// </summary>
    public class InventoryCollector
    {
        /// <summary>
        /// Where the collector executable is expected, whether or not it is there or signed. The
        /// program's own folder is the application base directory (on Mono the process image is
        /// the runtime, not the program).
        /// </summary>
        public string GetUnverifiedLocation()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InternalSettings.Default.InvColTempName);
        }

        /// <summary>
        /// The file version of the installed collector; throws FileNotFoundException when it is missing.
        /// </summary>
        public string GetCurrentInstalledVersion()
        {
            string location = GetUnverifiedLocation();
            if (!File.Exists(location))
            {
                throw new FileNotFoundException("Inventory collector not found", location);
            }
            return FileVersionInfo.GetVersionInfo(location).FileVersion;
        }
    }
}
