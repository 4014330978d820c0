// Stand-in for the Google Play Games plug-in, beside its files in src/GooglePlayGames/, as
// src/SocialManager.cs uses it. Sign-in is not available: like the engine's Local platform it derives
// from, the local user is never signed in, so Authenticate answers false, as do score reports, and no
// achievements or leaderboards are shown.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        private static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayGamesPlatform();
                }
                return instance;
            }
        }

        /// <summary>
        /// Makes this platform the one behind UnityEngine.Social.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>
        /// Nothing to do: the local user is never signed in.
        /// </summary>
        public void SignOut()
        {
        }
    }
}
