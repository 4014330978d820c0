// Part of the stand-in servers (not a real server): an HTTP listener on loopback that answers each
// request on its own task. BackendServer, the bug tracker and the start program's content server
// derive from it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Backend
{
    public abstract class LoopbackHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Port 0: a port no listener on this machine holds now.
        /// </summary>
        protected LoopbackHttpServer(int port)
        {
            Url = "http://127.0.0.1:" + (port == 0 ? FreePort() : port) + "/";
            listener.Prefixes.Add(Url);
        }

        public string Url { get; private set; }

        public void Start()
        {
            listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        protected abstract void Answer(HttpListenerContext context);

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Hands on each part of a multipart form (read with ASP.NET Core's MultipartReader): its name,
        // its file name (null for a field) and its bytes.
        protected static void ReadForm(HttpListenerRequest request, Action<string, string, byte[]> part)
        {
            MultipartReader form = new MultipartReader(HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value, request.InputStream);
            for (MultipartSection section; (section = form.ReadNextSectionAsync().Result) != null; )
            {
                ContentDispositionHeaderValue disposition = section.GetContentDispositionHeader();
                MemoryStream body = new MemoryStream();
                section.Body.CopyTo(body);
                part(disposition.Name.Value, disposition.FileName.Value, body.ToArray());
            }
        }

        private async Task AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }
    }
}
