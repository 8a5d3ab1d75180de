/*
 * Each test gets its own listener, on a port found by binding a throwaway TcpListener to port 0.
 * The background Serve loop pairs each incoming request with the next queued reply, so a test must
 * queue its replies before it makes calls, one reply per request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MyAdminApiLib.Tests {
    /// <summary>
    /// Test helper: an HttpListener on 127.0.0.1 with a free port. It records each request and
    /// answers with the replies the test queued, in order.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Queue<Action<HttpListenerResponse>> replies = new Queue<Action<HttpListenerResponse>>();

        public TestServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the operating system pick a free port. The probe is stopped before
            // HttpListener binds the same port.
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.Url = "http://127.0.0.1:" + port + "/api/";
            listener.Prefixes.Add(this.Url);
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public List<(string Path, NameValueCollection Headers, string Body)> Requests { get; } = new List<(string, NameValueCollection, string)>();

        public void Reply(string body, int status = 200, string header = null, string value = null)
        {
            Reply(Encoding.UTF8.GetBytes(body), status, header, value);
        }

        public void Reply(byte[] body, int status = 200, string header = null, string value = null)
        {
            replies.Enqueue(response =>
            {
                response.StatusCode = status;
                if (header != null)
                {
                    // The optional header (Set-Cookie, Location or Content-Encoding in the tests)
                    // is how a test simulates cookies, redirects and compressed replies.
                    response.Headers[header] = value;
                }
                response.OutputStream.Write(body, 0, body.Length);
            });
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    // The body is read fully before any reply is written, so tests can later
                    // assert on the exact bytes the invoker sent.
                    Requests.Add((context.Request.Url.AbsolutePath, context.Request.Headers, reader.ReadToEnd()));
                }
                // The queued action sets the status, the optional header and the body, and closing
                // the response sends it.
                replies.Dequeue()(context.Response);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
