// Stand-in for the Google Play Games plug-in, beside its files in src/GooglePlayGames/, as
// src/SocialManager.cs uses it. Sign-in is not available: the local user is never signed in, so
// Authenticate answers false, as do score reports, and no achievements or leaderboards are shown.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        private readonly LocalUser user = new LocalUser();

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

        public ILocalUser localUser
        {
            get { return user; }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Google Play Games: not signed in, no achievements to show.");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Google Play Games: not signed in, no leaderboards to show.");
        }

        /// <summary>
        /// Nothing to do: the local user is never signed in.
        /// </summary>
        public void SignOut()
        {
        }
    }
}
