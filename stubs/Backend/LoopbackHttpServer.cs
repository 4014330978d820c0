// Part of the stand-in servers (not a real server): an HTTP listener on loopback that answers each
// request on its own task. BackendServer and the start program's content server derive from it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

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
