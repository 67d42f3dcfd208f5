// Stands in for the platform's web site (the pages the warm-up requests) and for outside image hosts: an HttpListener
// on 127.0.0.1 that serves the files it is given and answers 404 for any other path; it records the requests it got.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.WebSite
{
    public class WebSiteStandIn : IDisposable
    {
        /// <summary>Files served by path (e.g. "/images/a.png").</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        /// <summary>The requests received, as "METHOD /path?query".</summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>The base URL, without a trailing slash (e.g. http://127.0.0.1:40123).</summary>
        public string Url { get; }

        readonly HttpListener listener = new HttpListener();

        public WebSiteStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                lock (Requests)
                {
                    Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                }
                byte[] bytes;
                if (Files.TryGetValue(context.Request.Url.AbsolutePath, out var file))
                {
                    bytes = file;
                    context.Response.ContentType = "application/octet-stream";
                }
                else
                {
                    bytes = Encoding.UTF8.GetBytes("<html><body>" + WebUtility.HtmlEncode(context.Request.Url.AbsolutePath) + "</body></html>");
                    context.Response.ContentType = "text/html; charset=utf-8";
                }
                context.Response.StatusCode = file != null ? 200 : 404;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
