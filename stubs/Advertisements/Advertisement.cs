// Stand-in for the Unity Ads plug-in (UnityEngine.Advertisements), as src/AdManager.cs and
// src/UIWatchAdDialog.cs use it. No ad is ever shown or rewarded: ads are not supported here, none is
// ever ready, and showing one answers Failed.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Finished,
    }

    public class ShowOptions
    {
        public bool pause { get; set; }

        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>
        /// False: no ad service is here.
        /// </summary>
        public static bool isSupported
        {
            get { return false; }
        }

        public static bool allowPrecache { get; set; }

        public static void Initialize(string appId, bool testMode)
        {
        }

        public static bool isReady(string zoneId)
        {
            return false;
        }

        /// <summary>
        /// Shows no ad: none is ever ready, so the callback gets Failed.
        /// </summary>
        public static void Show(string zoneId, ShowOptions options)
        {
            if (options != null && options.resultCallback != null)
            {
                options.resultCallback(ShowResult.Failed);
            }
        }
    }
}
