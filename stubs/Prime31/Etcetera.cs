// Stand-in for the Prime31 Android device plug-ins (Etcetera: local notifications and the review
// prompt; Google Cloud Messaging: push), as src/NotificationManager.cs and src/SocialManager.cs use
// them. No device is here: nothing is shown, and no notification or push message ever arrives.
#pragma warning disable CS0067 // no notification or push registration ever arrives
using System;

public static class EtceteraAndroid
{
    /// <summary>
    /// Schedules a local notification; returns its request code. No device shows it.
    /// </summary>
    public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode)
    {
        return requestCode;
    }

    public static void cancelAllNotifications()
    {
    }

    /// <summary>
    /// Reports the notifications the player opened the game from through notificationReceivedEvent:
    /// none, as no device shows them.
    /// </summary>
    public static void checkForNotifications()
    {
    }

    public static void resetAskForReview()
    {
    }

    /// <summary>
    /// Would prompt the player to rate the game in the store; no device shows the prompt.
    /// </summary>
    public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
    {
    }
}

public static class EtceteraAndroidManager
{
    public static event Action<string> notificationReceivedEvent;
}

public static class GoogleCloudMessaging
{
    /// <summary>
    /// Clears the push notifications shown: none are.
    /// </summary>
    public static void cancelAll()
    {
    }
}

public static class GoogleCloudMessagingManager
{
    public static event Action<string> registrationSucceededEvent;
}
