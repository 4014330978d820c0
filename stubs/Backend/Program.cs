// Stand-in for the game's backend server (not the real one): starts BackendServer on loopback.
// Settings: --port N (or BACKEND_PORT; default 8082) and --data FILE (or BACKEND_DATA; default
// seed.json beside the program). The game is pointed here by ServiceSettings.InjectedUrl.
using System;
using System.IO;
using System.Threading;

namespace Backend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string port = Environment.GetEnvironmentVariable("BACKEND_PORT") ?? "8082";
            string data = Environment.GetEnvironmentVariable("BACKEND_DATA") ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = args[i + 1];
                if (args[i] == "--data") data = args[i + 1];
            }

            using (BackendServer server = new BackendServer(BackendStore.Load(data), int.Parse(port)))
            {
                server.Start();
                Console.WriteLine("Backend stand-in listening on " + server.Url);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
