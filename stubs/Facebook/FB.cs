// Stand-in for the Facebook SDK for Unity, as src/SocialManager.cs uses it. Sign-in is not
// available: the SDK initialises, the player is never logged in, and a login, a graph request or an
// app request is answered with an error.
using System.Collections.Generic;
using Facebook;
using UnityEngine;

namespace Facebook
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod
    {
        POST,
    }
}

public class FBResult
{
    public FBResult(string text, string error)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }

    public string Error { get; private set; }
}

public static class FB
{
    private const string NotAvailable = "Facebook sign-in is not available";

    public static bool IsInitialized { get; private set; }

    public static bool IsLoggedIn
    {
        get { return false; }
    }

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
    {
        IsInitialized = true;
        if (onInitComplete != null)
        {
            onInitComplete();
        }
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        Answer(callback, NotAvailable);
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData)
    {
        Answer(callback, NotAvailable + ": not logged in");
    }

    public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
    {
        Answer(callback, NotAvailable + ": not logged in");
    }

    private static void Answer(FacebookDelegate callback, string error)
    {
        if (callback != null)
        {
            callback(new FBResult(null, error));
        }
    }
}
