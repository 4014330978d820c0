// Stand-in for the game's matchmaking server (not the real one): starts MatchmakingServer on
// loopback. Settings (each also from an environment variable; what neither gives keeps the default
// of MatchmakingSettings): --port N (MATCHMAKING_PORT), --photon ADDRESS, the Photon master the
// rooms are on (MATCHMAKING_PHOTON), --players N, players a match against players waits for
// (MATCHMAKING_PLAYERS), --team-size N (MATCHMAKING_TEAM_SIZE), --bot-tags LIST, room tags whose
// rooms fill up with bots (MATCHMAKING_BOT_TAGS) and --extend-after SECONDS, the wait after which a
// player is offered another mode (MATCHMAKING_EXTEND_AFTER). The game is pointed here by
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
            var settings = new MatchmakingSettings();
            string value;
            if ((value = Setting(args, "--port", "MATCHMAKING_PORT")) != null) settings.Port = int.Parse(value);
            if ((value = Setting(args, "--photon", "MATCHMAKING_PHOTON")) != null) settings.PhotonAddress = value;
            if ((value = Setting(args, "--players", "MATCHMAKING_PLAYERS")) != null) settings.PlayersToStart = int.Parse(value);
            if ((value = Setting(args, "--team-size", "MATCHMAKING_TEAM_SIZE")) != null) settings.TeamSize = int.Parse(value);
            if ((value = Setting(args, "--bot-tags", "MATCHMAKING_BOT_TAGS")) != null) settings.BotTags = value.Split(',').Select(byte.Parse).ToArray();
            if ((value = Setting(args, "--extend-after", "MATCHMAKING_EXTEND_AFTER")) != null) settings.ExtendWaitSeconds = int.Parse(value);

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

        /// <summary>
        /// The argument after the name, else the environment variable; null when neither is given.
        /// </summary>
        private static string Setting(string[] args, string name, string variable)
        {
            int index = Array.IndexOf(args, name);
            if (index >= 0 && index + 1 < args.Length)
            {
                return args[index + 1];
            }
            return Environment.GetEnvironmentVariable(variable);
        }
    }
}
