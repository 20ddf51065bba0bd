/*
 * Serves an in-memory map of files over HttpListener on a free loopback port. The constructor
 * finds the port by briefly binding a TcpListener to port 0, then starts the listener and a
 * background thread. Serve answers one request at a time until Dispose closes the listener, which
 * makes GetContext throw and the loop return.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Torritix.CommandUpdate.Tests.Catalog
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 serving the given files by path; anything else is 404.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Keys are paths with no leading slash, such as "drivers/x.exe".
        /// </summary>
        private readonly Dictionary<string, byte[]> _files;
        private readonly Thread _thread;

        public LoopbackServer(Dictionary<string, byte[]> files)
        {
            _files = files;
            // Binding to port 0 makes the OS pick an unused port. The probe is stopped at once so
            // HttpListener can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with "/", so BaseUrl keeps its trailing slash.
            BaseUrl = string.Format("http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // As a background thread, it does not keep the test process alive.
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public string BaseUrl { get; private set; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives. It throws once the listener is
                    // closed, and that ends the thread.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] content;
                // For example, "/drivers/x.exe" becomes "drivers/x.exe", which matches the
                // dictionary key.
                if (_files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out content))
                {
                    // The length is set for HEAD requests too, so a HEAD request reports the size
                    // without a body.
                    context.Response.ContentLength64 = content.Length;
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                }
                else
                {
                    // Any path not in the map gets 404.
                    context.Response.StatusCode = 404;
                }
                // Closing the response sends it and frees the context before the next request.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing stops listening, which makes Serve's GetContext throw and its loop exit.
            _listener.Close();
        }
    }
}
