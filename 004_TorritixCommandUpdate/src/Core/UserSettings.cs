using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// The user's settings. Values derived from settings are plain properties; a stored policy
    /// overrides the saved values each time the settings are loaded.
    /// </summary>
    public sealed partial class UserSettings
    {
        /// <summary>
        /// The catalog locations of <see cref="Catalog"/>, separated by ',' or ';'.
        /// </summary>
        public string[] CatalogsPaths
        {
            get { return Catalog.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        /// <summary>
        /// The folder chosen for downloads (<see cref="DownloadPath"/>), or the default temporary
        /// folder while DownloadPath is the default symbol. Null restores the default.
        /// </summary>
        public string TempBaseDownloadDirectory
        {
            get
            {
                return string.Equals(DownloadPath, InternalSettings.Default.DefaultPathSymbol, StringComparison.OrdinalIgnoreCase)
                    ? InternalSettings.Default.DefaultTempDataDirectory
                    : DownloadPath;
            }
            set { DownloadPath = value ?? InternalSettings.Default.DefaultPathSymbol; }
        }

        /// <summary>
        /// The folder the downloads are written to; it is removed when the program ends.
        /// </summary>
        public string TempDownloadDirectory
        {
            get { return Path.Combine(TempBaseDownloadDirectory, "CommandUpdate"); }
        }

        /// <summary>
        /// The download proxy described by the Proxy settings.
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                WebProxy proxy = string.IsNullOrEmpty(ProxyPort) ? new WebProxy(ProxyServer) : new WebProxy(ProxyServer, int.Parse(ProxyPort));
                proxy.BypassProxyOnLocal = ProxyBypassForLocal;
                if (ProxyAuthenticationEnabled)
                {
                    proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword);
                }
                return proxy;
            }
        }

        /// <summary>
        /// Names of the settings matching <paramref name="regexPattern"/>, compared without regard to case.
        /// </summary>
        public List<string> SearchSettingNames(string regexPattern)
        {
            List<string> names = new List<string>();
            Regex regex = new Regex(regexPattern, RegexOptions.IgnoreCase);
            foreach (SettingsProperty property in Properties)
            {
                if (regex.IsMatch(property.Name))
                {
                    names.Add(property.Name);
                }
            }
            names.Sort(StringComparer.Ordinal);
            return names;
        }
    }
}
