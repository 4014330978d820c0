// What the start program sets up around the game before the first frame: the stand-in servers on
// loopback (content, backend, matchmaking, bug tracker), the outside host names the code downloads
// from pointed at the content server (through WWW, and as the proxy of the game's other HTTP
// requests), the bug trackers' at the tracker, the fixed matchmaking and Photon addresses the code
// names pointed at their stand-ins, the start scenes registered and the first one loading.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Backend;
using Matchmaking;
using Tracker;
using UnityEngine;

namespace Host
{
    public sealed class Startup : IDisposable
    {
        public ContentServer Content { get; private set; }
        public TrackerServer Tracker { get; private set; }
        BackendServer backend;
        MatchmakingServer matchmaking;

        public static Startup Begin(Settings settings, bool headless)
        {
            Startup startup = new Startup();
            string folder = AppContext.BaseDirectory;

            startup.backend = new BackendServer(BackendStore.Load(Path.Combine(folder, (string)settings.Server("backend")["data"])), (int)settings.Server("backend")["port"]);
            startup.backend.Start();

            string photon = (string)settings.Server("photon")["master"];
            startup.matchmaking = new MatchmakingServer(new MatchmakingSettings { Port = (int)settings.Server("matchmaking")["port"], PhotonAddress = photon });
            startup.matchmaking.Start();

            var content = settings.Server("content");
            startup.Content = new ContentServer(Path.Combine(folder, (string)content["folder"]), (int)content["port"]);
            startup.Content.Addresses["backend"] = startup.backend.Url;
            startup.Content.Addresses["matchmaking"] = startup.matchmaking.Address;
            foreach (var published in content["publish"].AsObject())
                startup.Content.Publish(published.Key, Path.Combine(folder, (string)published.Value));
            startup.Content.Start();
            PointHosts(settings, "content", startup.Content.Url);
            var tracker = settings.Server("tracker");
            startup.Tracker = new TrackerServer(Path.Combine(folder, (string)tracker["folder"]), (int)tracker["port"]);
            startup.Tracker.Start();
            PointHosts(settings, "tracker", startup.Tracker.Url);
            PointHosts(settings, "matchmaking", startup.matchmaking.Address);
            PointHosts(settings, "photon", photon);
            // The game's own HTTP requests (the backend client's, a replay's download) for a host that is
            // neither this machine nor listed go to the content server as their proxy, which answers them
            // not found.
            HttpClient.DefaultProxy = new WebProxy(startup.Content.Url) { BypassProxyOnLocal = true };

            Scenes.Register(settings, headless);
            Application.LoadLevel(0);
            return startup;
        }

        // The outside host names (and addresses) the settings list for the server are answered by the
        // server's stand-in on this machine, at its local address.
        static void PointHosts(Settings settings, string server, string local)
        {
            foreach (var host in settings.Server(server)["hosts"].AsArray())
                PlayerLoop.hosts[(string)host] = local;
        }

        public void Dispose()
        {
            Content.Dispose();
            Tracker.Dispose();
            matchmaking.Dispose();
            backend.Dispose();
        }
    }
}
