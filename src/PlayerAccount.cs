using System;
using UnityEngine;

/// <summary>
/// The account this device plays with. The player's name, the device UUID, the linked social ID,
/// the social-login choice and the one-time popups still due are kept in PlayerPrefs; being logged
/// in, offline or recovering lasts for the session. Logging in again goes through the ConnectingDB
/// state, which reads these values.
/// </summary>
public static class PlayerAccount
{
    /// <summary>
    /// Raised with the new name whenever a non-empty name is set.
    /// </summary>
    public static event Action<string> OnPlayerNameSet;

    public static bool IsLoggedIn { get; private set; }

    public static bool IsInOfflineMode { get; private set; }

    /// <summary>
    /// Set while another account (found by the social ID) replaces this one; ConnectingDB then logs
    /// in by social ID and clears it once the data is loaded.
    /// </summary>
    public static bool IsRecovering { get; set; }

    public static string PlayerName
    {
        get { return Get(PrefsKeys.PlayerName); }
        set
        {
            Set(PrefsKeys.PlayerName, value);
            if (!value.IsEmptyOrNull() && OnPlayerNameSet != null)
            {
                OnPlayerNameSet(value);
            }
        }
    }

    /// <summary>
    /// The device's identifier until a login sets the one the account knows; null once cleared for
    /// an account created on a new device.
    /// </summary>
    public static string PlayerUUID
    {
        get { return PlayerPrefs.HasKey(PrefsKeys.UUID) ? Get(PrefsKeys.UUID) : SystemInfo.deviceUniqueIdentifier; }
        set { Set(PrefsKeys.UUID, value); }
    }

    public static string PlayerSocialID
    {
        get { return Get(PrefsKeys.SocialID); }
        set { Set(PrefsKeys.SocialID, value); }
    }

    public static bool UseSocial
    {
        get { return PlayerPrefs.GetInt(PrefsKeys.UseSocial, 0) == 1; }
        set { PlayerPrefs.SetInt(PrefsKeys.UseSocial, value ? 1 : 0); }
    }

    public static bool ShowPopupLevelUp
    {
        get { return PlayerPrefs.GetInt(PrefsKeys.ShowPopupLevelUp, 1) == 1; }
        set { PlayerPrefs.SetInt(PrefsKeys.ShowPopupLevelUp, value ? 1 : 0); }
    }

    public static bool ShowPopupOffline
    {
        get { return PlayerPrefs.GetInt(PrefsKeys.ShowPopupOffline, 1) == 1; }
        set { PlayerPrefs.SetInt(PrefsKeys.ShowPopupOffline, value ? 1 : 0); }
    }

    public static void Login()
    {
        IsLoggedIn = true;
        IsInOfflineMode = false;
        PlayerPrefs.Save();
    }

    public static void Logout()
    {
        IsLoggedIn = false;
    }

    public static void SetOffline()
    {
        IsInOfflineMode = true;
    }

    /// <summary>
    /// Replaces the logged-in account with the one the social ID belongs to.
    /// </summary>
    public static void RecoverAccount()
    {
        IsRecovering = true;
        ReconnectAccount();
    }

    /// <summary>
    /// Forgets the account stored on this device and logs in again as the social user.
    /// </summary>
    public static void ResetAccount()
    {
        PlayerPrefs.DeleteKey(PrefsKeys.PlayerName);
        PlayerPrefs.DeleteKey(PrefsKeys.UUID);
        PlayerPrefs.DeleteKey(PrefsKeys.SocialID);
        RecoverAccount();
    }

    /// <summary>
    /// Logs in again, e.g. after the session expired.
    /// </summary>
    public static void ReconnectAccount()
    {
        Logout();
        GameStateManager.GoToState(GameStateType.ConnectingDB, true);
    }

    private static string Get(string key)
    {
        string value = PlayerPrefs.GetString(key, null);
        return value == string.Empty ? null : value;
    }

    private static void Set(string key, string value)
    {
        PlayerPrefs.SetString(key, value ?? string.Empty);
        PlayerPrefs.Save();
    }
}
