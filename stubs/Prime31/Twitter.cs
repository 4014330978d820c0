// Stand-in for the Prime31 Twitter plug-in for Android, as src/SocialManager.cs uses it. Sign-in is
// not available: the player is never logged in, the login dialog never succeeds, and a post fails.
#pragma warning disable CS0067 // no login or post ever succeeds
using System;

public static class TwitterAndroid
{
    public static void init(string consumerKey, string consumerSecret, string callbackUrlScheme)
    {
    }

    public static bool isLoggedIn()
    {
        return false;
    }

    /// <summary>
    /// Would show the sign-in dialog; sign-in is not available, so loginSucceededEvent never comes.
    /// </summary>
    public static void showLoginDialog(bool useExternalBrowserForAuthentication)
    {
    }

    public static void postStatusUpdate(string status, byte[] image)
    {
        TwitterManager.OnRequestFailed("Twitter sign-in is not available: not logged in");
    }
}

public static class TwitterManager
{
    public static event Action<string> loginSucceededEvent;
    public static event Action<object> requestDidFinishEvent;
    public static event Action<string> requestDidFailEvent;

    internal static void OnRequestFailed(string error)
    {
        if (requestDidFailEvent != null)
        {
            requestDidFailEvent(error);
        }
    }
}
