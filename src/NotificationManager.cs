/*
 * Persistent singleton wrapping Android local notifications and cloud-messaging push. Start hooks
 * the plugin's received event and checks for fired notifications that need handling, and resuming
 * from pause checks again. The daily reward menu cancels every pending local notification, then
 * schedules one daily and one weekly reminder, each given as a delay in seconds from now. A
 * registration callback stores the push token that DeviceToken exposes.
 */
using Assets._GUI._Daikon.Menu;
using Assets._Manager;
using System;
using UnityEngine;

public class NotificationManager : PersistentSingleton<NotificationManager>
{
	#region Members
	const string GCMSenderID = "YOUR_GCM_SENDER_ID";
	string deviceToken;
    bool tokenSent;
	string url = string.Empty;
	bool deviceTokenDisplayed;
	#endregion

	public string DeviceToken
	{
		get { return deviceToken;}
	}

    #region Unity
    void Start()
    {
		EtceteraAndroidManager.notificationReceivedEvent += OnNotificationReceivedEvent;
		CheckForLocalNotifications();
		ClearLocalNotifications();
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            CheckForLocalNotifications();
        }
    }

    void OnNotificationReceivedEvent(string s)
    {
        Debug.Log("Received notification: " + s);
    }
    #endregion

	#region Event Handlers
	/// <summary>
	/// The plugin events are static and outlive this object, so both handlers are removed after the
	/// base cleanup.
	/// </summary>
	protected override void OnDestroy()
	{	
		base.OnDestroy();	
		GoogleCloudMessagingManager.registrationSucceededEvent -= onRegistrationSucceeded;
		EtceteraAndroidManager.notificationReceivedEvent -= OnNotificationReceivedEvent;
	}

	void onRegistrationSucceeded(string regId)
	{
	    deviceToken = regId;
	}
    #endregion

	#region Methods

    /// <summary>
    /// Cancel all scheduled notifications that haven't fired yet
    /// </summary>
    public void CancelLocalNotifications()
    {
        EtceteraAndroid.cancelAllNotifications();
    }

    public void ClearLocalNotifications()
    {
    }

    public void ClearRemoteNotifications()
    {
        GoogleCloudMessaging.cancelAll();
    }

    /// <summary>
    /// Checks for local notifications that have been fired that require handling
    /// </summary>
    private void CheckForLocalNotifications()
    {
        EtceteraAndroid.checkForNotifications();
    }

    public void ScheduleTestNotification(int seconds)
    {
        // Test helper that fires after the given number of seconds, with that number in the title
        // and text.
        EtceteraAndroid.scheduleNotification(seconds,
            "Notification " + seconds,
            "Notification subtitle",
            "Notification " + seconds,
            string.Empty,
            "ic_notification",
            "ic_notification",
            -1);
    }

    public void ScheduleTestNotification(string text)
    {
        // Fires five seconds after scheduling, showing the given text.
        EtceteraAndroid.scheduleNotification(5,
            text,
            "Notification subtitle",
            text,
            string.Empty,
            "ic_notification",
            "ic_notification",
            -1);
    }

    public void ScheduleTestDailyNotification(int hour, bool nextDay = true)
    {
        if (nextDay) hour += 24;
        // Seconds until the given hour, counted from today's midnight. Hour 9 with nextDay at
        // 15:00 gives 33 h − 15 h = 18 h, or 64800 s, which lands at 9:00 tomorrow.
        EtceteraAndroid.scheduleNotification((long)(TimeSpan.FromHours(hour) - (DateTime.Now - DateTime.Today)).TotalSeconds,
            "Daily notification",
            "Notification subtitle",
            "Daily notification",
            string.Empty,
            "ic_notification",
            "ic_notification",
            -1);
    }

    public void ScheduleDailyNotification(string crowns, string rewards)
    {
        // Fires 24 hours (86400 s) later. The same localized template, filled with the two reward
        // strings, is used for both text fields.
        EtceteraAndroid.scheduleNotification((long)TimeSpan.FromHours(24).TotalSeconds,
            "The Witcher Battle Arena",
            string.Format(LanguageManager.GetLocalizedString(LocalizationKey.NOTIFICATION_DAILY), crowns, rewards),
            string.Format(LanguageManager.GetLocalizedString(LocalizationKey.NOTIFICATION_DAILY), crowns, rewards),
            string.Empty,
            "ic_notification",
            "ic_notification",
            -1);
    }

    public void ScheduleWeeklyNotification()
    {
        // Fires after 7 days, or 604800 seconds.
        EtceteraAndroid.scheduleNotification((long)TimeSpan.FromDays(7).TotalSeconds,
            "The Witcher Battle Arena",
            LanguageManager.GetLocalizedString(LocalizationKey.NOTIFICATION_WEEKLY),
            LanguageManager.GetLocalizedString(LocalizationKey.NOTIFICATION_WEEKLY),
            string.Empty,
            "ic_notification",
            "ic_notification",
            -1);
    }
	#endregion
}
