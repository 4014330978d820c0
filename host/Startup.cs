// What the start program sets up around the game before the first frame: the stand-in servers on
// loopback (content, backend, matchmaking), the outside host names the code downloads from pointed at
// the content server, the start scenes registered and the first one loading.
using System;
using System.IO;
using Backend;
using Matchmaking;
using UnityEngine;

namespace Host
{
    public sealed class Startup : IDisposable
    {
        public ContentServer Content { get; private set; }
        public BackendServer Backend { get; private set; }
        public MatchmakingServer Matchmaking { get; private set; }

        public static Startup Begin(Settings settings, bool headless)
        {
            Startup startup = new Startup();
            string folder = AppContext.BaseDirectory;

            startup.Backend = new BackendServer(BackendStore.Load(Path.Combine(folder, (string)settings.Server("backend")["data"])), (int)settings.Server("backend")["port"]);
            startup.Backend.Start();

            string photon = (string)settings.Server("photon")["master"];
            startup.Matchmaking = new MatchmakingServer(new MatchmakingSettings { Port = (int)settings.Server("matchmaking")["port"], PhotonAddress = photon });
            startup.Matchmaking.Start();

            var content = settings.Server("content");
            startup.Content = new ContentServer(Path.Combine(folder, (string)content["folder"]), (int)content["port"]);
            startup.Content.Addresses["backend"] = startup.Backend.Url;
            startup.Content.Addresses["matchmaking"] = startup.Matchmaking.Address;
            startup.Content.Addresses["chat"] = (string)settings.Server("chat")["address"];
            foreach (var published in content["publish"].AsObject())
                startup.Content.Publish(published.Key, Path.Combine(folder, (string)published.Value));
            startup.Content.Start();
            foreach (var host in content["hosts"].AsArray())
                PlayerLoop.hosts[(string)host] = startup.Content.Url;

            Scenes.Register(settings, headless);
            Application.LoadLevel(0);
            return startup;
        }

        public void Dispose()
        {
            Content.Dispose();
            Matchmaking.Dispose();
            Backend.Dispose();
        }
    }
}
