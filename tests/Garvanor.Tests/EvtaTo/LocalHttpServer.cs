/*
 * Runs an HTTP server for tests on a loopback port. The constructor finds a free port by briefly
 * binding a TcpListener to port 0, registers that port as the HttpListener prefix, and starts a
 * background thread. Serve takes one request at a time, records its method, raw URL and body in
 * Requests, and writes the handler's status, content type and UTF-8 body back. Dispose closes the
 * listener, which ends the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Garvanor.Tests.EvtaTo
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 at a free port: it records each request and answers it with
    /// what the test's handler returns (status, content type, body).
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string PathAndQuery;
            public string Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Func<Request, Tuple<int, string, string>> handler;
        private readonly Thread thread;

        public List<Request> Requests { get; } = new List<Request>();

        public string BaseUrl { get; }

        public LocalHttpServer(Func<Request, Tuple<int, string, string>> handler)
        {
            this.handler = handler;
            // Port 0 makes the system choose a free port. The probe is stopped again so that
            // HttpListener can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            // HttpListener prefixes must end in "/", and this one covers every path on the port.
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose has closed the listener, and that is the
                    // loop's usual way out.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = new Request {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.RawUrl,
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                };
                // The request is recorded before the handler runs and the response is sent, so
                // when a client call returns, its request is already in Requests. The lock guards
                // the list against the test thread reading it.
                lock (Requests)
                    Requests.Add(request);
                var answer = handler(request);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = answer.Item2;
                var bytes = Encoding.UTF8.GetBytes(answer.Item3);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Close ends the response, so the waiting client receives it.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
