// Stand-in for the Google Play Games plug-in, beside its files in src/GooglePlayGames/, as
// src/SocialManager.cs uses it. Sign-in is not available: the local user is never signed in.
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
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
