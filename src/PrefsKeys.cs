/*
 * Gathers PlayerPrefs key names and static helpers for reconnecting to a match and for read update
 * messages. When a match starts, SaveDataForReconnect and SaveMatchID store the hero, room,
 * server, player name, start time and match id. They skip this while reconnecting or spectating.
 * IsReplayAvailable later checks that this data belongs to the current player and is under 20
 * minutes old, then asks the server for the last match. Its callback either requests a reconnect
 * or clears the data. Read message IDs are kept as one semicolon-joined string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using UnityEngine;

public class PrefsKeys
{
	#region MANAGER KEYS

	public const string PlayerName = "PlayerName";
	public const string UUID = "UUID";
	public const string PlayerPassword = "PlayerPassword";
	public const string OfflineMode = "OfflineMode";
	public const string CenteringMode = "CenteringMode"; 
	public const string SocialID = "SocialID";
	public const string UseSocial = "UseSocial";
	public const string ShowPopupLevelUp = "ShowPopupLevelUp";
	public const string ShowPopupOffline = "ShowPopupOffline";
	public const string SetSlot = "SetSlot";
	public const string Servers = "Servers";
	public const string RoomName = "RoomName";
	public const string GameServer = "GameServer";
	public const string LastStartGameTime = "LastStartGameTime";
	public const string MatchID = "MatchID";
	public const string LastMatchPlayerName = "LastMatchPlayerName";
	public const string LastMatchHeroID = "LastHeroID";
	public const string OfflineHash = "OfflineHash";
	public const string UserProfile = "UserProfile";
	public const string Inventory = "Inventory";
	public const string CharacterRotation = "CharacterRotation";
	public const string UpdateMessages = "UpdateMessages";
	public const string GUIScale = "GUIScale";
	public const string VolumeMusic = "VolumeMusic";
	public const string VolumeSounds = "VolumeSounds";
	public const string ForcedLanguage = "ForcedLanguage";
	public const string TutorialShown = "TutorialShown";
	public const string LanguagesAvailable = "LanguagesAvailable";
	public const string InitData = "init_data";
	public const string FriendsCache = "FriendsCache";
	/// <summary>
	/// Flag written by the daily reward dialog when the player ticks "don't show again" on the
	/// salvage popup.
	/// </summary>
	public static string ArmorSalvagePopup = "SalvagePopup";
	public static string SalvageInRewardsPopup = "SalvagePopup123";

	public PrefsKeys()
	{ }

	#endregion
	#region CACHED PREFS ACCESS

	public static void SaveDataForReconnect()
	{
		// Not saving while reconnecting or spectating keeps the data from the original join
		// intact.
		if (!NetworkManager.instance.reconnecting && !NetworkManager.instance.Spectator)
		{
			PlayerPrefs.SetInt(LastMatchHeroID, NetworkManager.instance.LocalPlayer.HeroID);
			PlayerPrefs.SetString(RoomName, NetworkManager.instance.CurrentRoom.idName);
			PlayerPrefs.SetString(GameServer, NetworkManager.instance.photonInstance.GameServerAddress);
			// Copies the current name so IsReplayAvailable can tell whether the saved match
			// belongs to this account.
			PlayerPrefs.SetString(LastMatchPlayerName, PlayerPrefs.GetString(PlayerName));
			// Start time in seconds, compared against the 20-minute window in IsReplayAvailable.
			PlayerPrefs.SetInt(LastStartGameTime, Utilities.GetSeconds());
		}
	}

	public static void SaveMatchID(long matchID)
	{
		if (!NetworkManager.instance.reconnecting && !NetworkManager.instance.Spectator)
		{
			PlayerPrefs.SetString(MatchID, matchID.ToString());
		}
	}

	public static bool IsReplayAvailable()
	{
		if (PlayerPrefs.GetString(PlayerName) == PlayerPrefs.GetString(LastMatchPlayerName, String.Empty) && PlayerPrefs.HasKey(RoomName) && PlayerPrefs.HasKey(GameServer) && PlayerPrefs.HasKey(LastStartGameTime))
		{
			var time = PlayerPrefs.GetInt(LastStartGameTime);
			// For example, a start at 1000 s checked at 2100 s gives 1100 < 1200, so the request
			// goes out. Checked at 2300 s, it gives 1300 and returns false. A true result means
			// only that the request was sent; the actual decision is made in
			// OnGetLastMatchCallback.
			if (Utilities.GetSeconds() - time < 20 * 60) // 20 min
			{
				PersistentSingleton<ServiceManager>.instance.GetLastUserMatch(OnGetLastMatchCallback);
				return true;
			}
		}
		return false;
	}

	static void OnGetLastMatchCallback(object ob, AsyncTask task)
	{
		// A null result returns here without clearing the stored data.
		if (ob == null)
			return;
		var lastMatch = ob as Match;
		// Only a FinishedAt beyond the year 3000 leads to a reconnect. An earlier value, or a
		// result that is not a Match, clears the reconnect data.
		if (lastMatch != null && lastMatch.FinishedAt > new DateTime(3000, 1, 1)) 
		{
			MainMenuState.instance.RequestReconnect();			
		}
		else
		{
			RemoveReconnectData();	
		}
	}

	/// <summary>
	/// Hero, player name and start time are kept. HasReconnectData reads only room and server, so
	/// it becomes false.
	/// </summary>
	public static void RemoveReconnectData()
	{
		PlayerPrefs.DeleteKey(RoomName);
		PlayerPrefs.DeleteKey(MatchID);
		PlayerPrefs.DeleteKey(GameServer);
	}

	public static bool HasReconnectData
	{
		get
		{
			return PlayerPrefs.HasKey(RoomName) && PlayerPrefs.HasKey(GameServer);
		}
	}

	public static long GetLastmatchID()
	{
		try
		{
			// A missing or unparsable value makes Parse throw, and the method returns -1.
			return long.Parse(PlayerPrefs.GetString(MatchID));
		}
		catch (Exception)
		{
			return -1;
		}
	}

	public static HashSet<string> GetAllDisplayedMessages()
	{
		// RemoveEmptyEntries drops the empty piece after the trailing ';'. The HashSet drops
		// duplicates.
		var readedMessages = PlayerPrefs.GetString(UpdateMessages, String.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

		return new HashSet<string>(readedMessages);
	}

	public static  void MarkMessageRead(string ID)
	{
		var readedMessages = GetAllDisplayedMessages();
		// Adding an ID that is already present changes nothing, but the string is still rewritten.
		readedMessages.Add(ID);

		UpdateMasseges(readedMessages);
	}


	public static void UpdateMasseges(HashSet<string> msgs)
	{
		var stringBuilder = new StringBuilder();

		foreach (string s in msgs)
		{
			// Every ID gets its own trailing ';', so {"a","b"} is stored as "a;b;" in set
			// enumeration order.
			stringBuilder.Append(s).Append(";");
		}

		PlayerPrefs.SetString(UpdateMessages, stringBuilder.ToString());

	}

	#endregion
}
