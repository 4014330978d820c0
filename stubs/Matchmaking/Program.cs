// Stand-in for the game's matchmaking server (not the real one): starts MatchmakingServer on
// loopback. Settings (each also from an environment variable): --port N (MATCHMAKING_PORT; 5005),
// --photon ADDRESS, the Photon master the rooms are on (MATCHMAKING_PHOTON; localhost:5055),
// --players N, players a match against players waits for (MATCHMAKING_PLAYERS; 2), --team-size N
// (MATCHMAKING_TEAM_SIZE; 3), --bot-tags LIST, room tags whose rooms fill up with bots
// (MATCHMAKING_BOT_TAGS; 3,4,5, the co-op tags) and --extend-after SECONDS, the wait after which a
// player is offered another mode (MATCHMAKING_EXTEND_AFTER; 30). The game is pointed here by
// NetworkManager.InjectedMatchmakingAdress or the PlayerPrefs "Servers" entry.
using System;
using System.Linq;
using System.Threading;

namespace Matchmaking
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = new MatchmakingSettings
            {
                Port = int.Parse(Setting(args, "--port", "MATCHMAKING_PORT", "5005")),
                PhotonAddress = Setting(args, "--photon", "MATCHMAKING_PHOTON", "localhost:5055"),
                PlayersToStart = int.Parse(Setting(args, "--players", "MATCHMAKING_PLAYERS", "2")),
                TeamSize = int.Parse(Setting(args, "--team-size", "MATCHMAKING_TEAM_SIZE", "3")),
                BotTags = Setting(args, "--bot-tags", "MATCHMAKING_BOT_TAGS", "3,4,5").Split(',').Select(byte.Parse).ToArray(),
                ExtendWaitSeconds = int.Parse(Setting(args, "--extend-after", "MATCHMAKING_EXTEND_AFTER", "30"))
            };

            using (var server = new MatchmakingServer(settings))
            {
                server.Start();
                Console.WriteLine("Matchmaking stand-in listening on " + server.Address + ", rooms on " + settings.PhotonAddress);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        private static string Setting(string[] args, string name, string variable, string fallback)
        {
            int index = Array.IndexOf(args, name);
            if (index >= 0 && index + 1 < args.Length)
            {
                return args[index + 1];
            }
            return Environment.GetEnvironmentVariable(variable) ?? fallback;
        }
    }
}
