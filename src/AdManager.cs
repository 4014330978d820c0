/*
 * Wraps Unity Ads in a singleton. Awake initializes ads only on supported platforms. ShowAd pauses
 * the game and reports the result to the caller. IsAdReady and AdsEnabled combine ad availability
 * with a saved player preference, and both always return false on devices whose model contains
 * "SHIELD Console".
 */
using System;

using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : Singleton<AdManager>
{
	protected override void Awake()
	{
		base.Awake();

		// Initialize the Advertisement system
		if (Advertisement.isSupported)
		{
			Advertisement.allowPrecache = true;
			Advertisement.Initialize( "YOUR_UNITY_ADS_GAME_ID", false );
		}
		else
		{
			Debug.Log( "Platform not supported" );
		}
	}

	public void ShowAd( Action<ShowResult> callback )
	{
		ShowOptions options = new ShowOptions();
		options.pause = true;
		options.resultCallback = callback;
		Advertisement.Show( null, options );
	}

	public bool IsAdReady
	{
		get { return Advertisement.isReady( null ) && AdsEnabled; }
	}

	public bool AdsEnabled
	{
		get
		{
			// A missing key counts as enabled. The saved string is combined with the SHIELD check
			// again on read, so an earlier "True" still gives false on that device.
			if( PlayerPrefs.HasKey( "DisplayAds" ) )
			{
				return Convert.ToBoolean( PlayerPrefs.GetString( "DisplayAds" ) ) && !IsShieldConsole;
			}
			else
			{
				return !IsShieldConsole;
			}
		}
		set
		{
			PlayerPrefs.SetString( "DisplayAds", (value && !IsShieldConsole).ToString() );
			PlayerPrefs.Save();
		}
	}

	public bool IsShieldConsole
	{
		get
		{
			return SystemInfo.deviceModel.Contains( "SHIELD Console" );
		}
	}
}
