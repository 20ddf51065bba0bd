using System.Net;
using Logging = Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.Download
{
    //Use the Akamai "Pragma" diagnostic headers specified in this link: 
    // https://control.akamai.com/dl/kb/live/youruse/diagnostic-query-headers-suc.html
    //We do the following headers:
    //akamai-x-cache-on,akamai-x-cache-remote-on,akamai-x-check-cacheable,akamai-x-get-cache-key,akamai-x-get-extracted-values,akamai-x-get-nonces,akamai-x-get-ssl-client-session-id,akamai-x-get-true-cache-key,akamai-x-serial-no, akamai-x-get-request-id

    public class AkamaiHeaderInjector
    {
        private const string _akamaiHeader = "Pragma: akamai-x-cache-on, akamai-x-cache-remote-on, akamai-x-check-cacheable, akamai-x-get-cache-key, akamai-x-get-extracted-values, akamai-x-get-nonces, akamai-x-get-ssl-client-session-id, akamai-x-get-true-cache-key, akamai-x-serial-no akamai-x-get-request-id";

        /// <summary>
        /// Include the Akamai diagnostic headers in the request to our delivery server
        /// </summary>
        /// <param name="httpWebRequest">The HttpWebrequest object we've created to get the file</param>
        public void AddPragmaHeaderToRequest(HttpWebRequest httpWebRequest)
        {
            // WebHeaderCollection.Add(string) splits on the first colon, and it throws if the
            // string has no colon or the name is a restricted header.
            httpWebRequest.Headers.Add(_akamaiHeader);
        }
    }
}
