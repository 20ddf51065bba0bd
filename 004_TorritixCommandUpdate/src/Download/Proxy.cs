/*
 * Holds one process-wide web proxy for downloads in a static field. Reading it falls back to the
 * system default proxy, with the current user's default credentials, until a proxy is assigned.
 * Setup replaces it with the configured proxy when the user settings enable one, and logs the
 * settings it used. Failures in Setup are recorded in the log entry instead of being thrown.
 */
using System;
using System.Configuration;
using System.Net;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.Download
{
    public class Proxy
    {
        #region Private Variables

        /// <summary>
        /// Shared by all callers. Assigning null makes the next read fall back to the system
        /// default again.
        /// </summary>
        private static IWebProxy __webProxy;

        #endregion

        #region Public Properties

        /// <summary>
        /// WebProxy property. Gets or sets the download proxy
        /// </summary>
        public static IWebProxy WebProxy
        {
            get
            {
                if (__webProxy == null)
                {
                    try
                    {
                        // A null default proxy is returned but not cached, so the next read asks
                        // WebRequest again.
                        __webProxy = WebRequest.DefaultWebProxy;
                        if (__webProxy != null)
                            __webProxy.Credentials = CredentialCache.DefaultCredentials;

                        return __webProxy;
                    }
                    catch (ConfigurationException ex)
                    {

                        // Nothing is cached on failure, so a later read retries; the original
                        // error is kept as the inner exception.
                        throw new ConfigurationException("You don’t have sufficient privileges to access internet either directly or through a proxy server.", ex);
                    }
                }
                else
                {
                    return __webProxy;
                }

            }
            set
            {
                __webProxy = value;
            }
        }

        #endregion 
        #region Public Methods

        /// <summary>
        /// Setup download proxy
        /// </summary>
        public static void Setup()
        {
            // When the proxy is disabled, nothing is changed or logged, and the cached or default
            // proxy stays in use.
            if (UserSettings.Default.ProxyEnabled)
            {
                Logging.Logger log = new Logging.Logger();
                Logging.LogEntry entry = new LogEntry { Level = LogLevel.Debug, Message = "Setup download proxy" };
                entry.Data.Add("ProxyServer", UserSettings.Default.ProxyServer);
                entry.Data.Add("ProxyPort", UserSettings.Default.ProxyPort);
                entry.Data.Add("ProxyBypassForLocal", UserSettings.Default.ProxyBypassForLocal.ToString());
                entry.Data.Add("ProxyAuthenticationEnabled", UserSettings.Default.ProxyAuthenticationEnabled.ToString());
                entry.Data.Add("ProxyUserName", UserSettings.Default.ProxyUserName);
                // Only whether a password is set is logged, never its value.
                entry.Data.Add("ProxyPasswordIsSet", (UserSettings.Default.ProxyPassword.Length > 0).ToString());
                try
                {
                    // If building the configured proxy throws, the assignment never happens and
                    // the previous proxy stays in place.
                    WebProxy = UserSettings.Default.Proxy;
                    entry.Data.Add("Status", "Ok");
                }
                catch(Exception ex)
                {
                    entry.Data.Add("Status", "Error");
                    entry.Data.Add("Message", ex.Message);
                }
                log.WriteToLog(entry);
            }
        } 
        #endregion
    }
}
