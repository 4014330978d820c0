/*
 * Gates entry to the next scene on a device check against a remote service. Update waits for a
 * device UUID, reads the build stage from a BuildInfo prefab and starts Check, which signs a
 * request with SHA-256. OnlineLogin verifies a reply; a network error falls back to OfflineLogin,
 * which compares against a hash stored in PlayerPrefs. Outcomes go through secureDict either to
 * AuthOk, which stores the hash and loads the next scene, or to popups offering exit or retry.
 * After either path, GetUserProfile fetches the user's email.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using System.Collections.Generic;
using _GUI._Daikon.Popup;

public class LegalityCheck : MonoBehaviour {
	
	private Stage stage;
	private bool checkInited = false;
	
	public static string PROJECT_ANDROID_ID = "2";
	public static string PROJECT_ANDROID_SECRET_KEY = "YOUR_ANDROID_SECRET_KEY";
		
	public static string PROJECT_IOS_ID = "3";
	public static string PROJECT_IOS_SECRET_KEY = "YOUR_IOS_SECRET_KEY";
		
	public static string PROJECT_WP8_ID = "26";
	public static string PROJECT_WP8_SECRET_KEY = "YOUR_WP8_SECRET_KEY";
		
	public static string PROJECT_PC_ID = "4";
	public static string PROJECT_PC_SECRET_KEY = "YOUR_PC_SECRET_KEY";
	
	public static string PROJECT_IOS_STABLE_ID = "22";
	public static string PROJECT_ANDROID_STABLE_ID = "23";
	public static string PROJECT_IOS_BETA_ID = "30";
	public static string PROJECT_ANDROID_BETA_ID = "29";
	
	public static string UserEmail = "n/a";

	/// <summary>
	/// Maps signature strings to outcome handlers. A locally computed signature reaches AuthOk only
	/// if it equals a key that a server reply registered.
	/// </summary>
	private Dictionary<string, System.Action<string>> secureDict;
	
	private void Awake() {
		secureDict = new Dictionary<string, System.Action<string>>();
		
		for(int i = 0; i < 10; i++) {
			// Keys look like "0.4821Sig"; up to ten entries lead to AuthNotAuthorized.
			secureDict[UnityEngine.Random.value + "Sig"] = AuthNotAuthorized;
		}
	}
	
	public static bool IsDeveloper {
		// False until GetUserProfile replaces the "n/a" default with an email ending in the fixed
		// domain.
		get { return UserEmail.EndsWith("@fuerogames.example"); }
	}
	
	void Start() {
		Authorize();
	}
	
	/// <summary>
	/// Sets checkInited so that Update starts no check, then loads the scene after this one in
	/// build order.
	/// </summary>
	private void Authorize() {
		checkInited = true;
		
		Application.LoadLevel(Application.loadedLevel + 1);
	}
	
	void Update() {
		// Returns each frame until a device UUID exists, then runs the block once.
		if(string.IsNullOrEmpty(DeviceUUID.UUID)) { return; }
		if(checkInited) { return; }
		
		checkInited = true;

		GameObject buildInfo = (GameObject)Instantiate(Resources.Load("BuildInfo"));
		stage = buildInfo.GetComponent<BuildInfo>().stage;
		
		// Every case uses the Android secret. DEV, STABLE and PRODUCTION use the Android, stable
		// and beta project ids; any other stage starts no check.
		switch(stage) {
			case Stage.DEV :
				StartCoroutine(Check(PROJECT_ANDROID_ID, PROJECT_ANDROID_SECRET_KEY, DeviceUUID.UUID));
				break;
			case Stage.STABLE :
				StartCoroutine(Check(PROJECT_ANDROID_STABLE_ID, PROJECT_ANDROID_SECRET_KEY, DeviceUUID.UUID));
				break;
			case Stage.PRODUCTION :
				StartCoroutine(Check(PROJECT_ANDROID_BETA_ID, PROJECT_ANDROID_SECRET_KEY, DeviceUUID.UUID));
				break;
		}
	}
	
	IEnumerator Check(string projectId, string projectSecret, string uuid) {
		string timestamp = GenerateTimeStamp();
		// The online signature includes the timestamp. The offline hash omits it, so it stays the
		// same across launches for one device and project.
		string signature = GenerateHash(uuid + projectSecret + timestamp + projectId);
		string offlineHash = GenerateHash(uuid + projectSecret + projectId);
		
		string url = "http://ata.cabal.galmetec.example/api/is_allowed?uuid=" + uuid + "&ts=" + timestamp + "&proj_id=" + projectId + "&sig=" + signature;
		WWW www = new WWW(url);
		
		yield return www;
		
		if(www.error != null) {
			// Logs only the first character of the error text.
			string test = www.error[0]+ " ";
			Debug.Log("Offline... " + test[0]);
			
			OfflineLogin(www, offlineHash);
		}
		else {
			string test = www.text[0]+ " ";
			Debug.Log("Online... " + test[0]);
			
			OnlineLogin(projectId, projectSecret, uuid, www, offlineHash, timestamp);
		}
		
		// Runs after either login path, whatever the outcome.
		StartCoroutine(this.GetUserProfile(uuid));
	}
	
	IEnumerator GetUserProfile(string uuid) {
		string url = "http://ata.cabal.galmetec.example/api/device/" + uuid + "/profile-info";
		WWW www = new WWW(url);
		
		yield return www;
		
		if(www.error == null) {
			try {
				// A body that doesn't decode to a table, or a non-string email, lands in the catch
				// and leaves UserEmail unchanged.
				Hashtable result = (Hashtable)JsonSerializer.Decode(www.text);
				
				UserEmail = (string)result["email"];
				Debug.Log("Fuerocket user: " + UserEmail);
			}
			catch(Exception) {
				Debug.Log("Can't retrieve Fuerocket user!");
			}
		}
		
	}
	
	private static string GenerateHash(string signatureBase) {
		SHA256Managed hasher = new SHA256Managed();
		string hash = string.Empty;		
		// Hashes the UTF-8 bytes, then builds a lowercase hex string of 64 characters.
		byte[] hashData = hasher.ComputeHash(Encoding.UTF8.GetBytes(signatureBase), 0, Encoding.UTF8.GetByteCount(signatureBase));

		foreach (var x in hashData) {
			hash += x.ToString("x2");
		}
		
		return hash;
	}
	
	private static string GenerateTimeStamp() {
		// Whole seconds since the Unix epoch in UTC, with the fraction rounded.
		return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds, CultureInfo.CurrentCulture).ToString(CultureInfo.CurrentCulture);
	}
	
	private void OnlineLogin(string projectId, string projectSecret, string uuid, WWW www, string offlineHash, string timestamp) {
		Hashtable result = (Hashtable)JsonSerializer.Decode(www.text);
		bool allowed = (bool)result["allowed"];
		string timestamp2 = (string)result["ts"];
		string signature2 = (string)result["sig"];
				
		// Expected reply signature: the request inputs plus the server timestamp and "true" or
		// "false".
		string signature3 = GenerateHash(uuid + projectSecret + timestamp + projectId + timestamp2 + allowed.ToString().ToLower());				

		// Registers the server's signature as an AuthOk key. The lookup below reaches AuthOk only
		// when signature3 equals it; if it matches a random key, it reaches AuthNotAuthorized.
		secureDict[signature2] = AuthOk;

		if(allowed && secureDict.ContainsKey(signature3)) {			
			secureDict[signature3](offlineHash);
		}
		else {
			AuthNotAuthorized(offlineHash);
		}
	}
	
	private void OfflineLogin(WWW www, string offlineHash) {
		secureDict["OfflineHash"] = AuthOk;
		
		// Matches only if an earlier AuthOk stored this same hash, which requires the same UUID,
		// secret and project.
		if(PlayerPrefs.GetString("OfflineHash", string.Empty) == offlineHash) {
			// Sets ServiceManager.ServiceCrash before the offline path authorizes.
			CheckServiceState();
			
			secureDict["OfflineHash"](offlineHash);
		}
		else {
			AuthFailed(offlineHash);
		}
	}
	
	private void AuthOk(string offlineHash) {
		Debug.Log("Your device has been authorized!");
						
		// Kept so that a later OfflineLogin can compare against it.
		PlayerPrefs.SetString("OfflineHash", offlineHash);
		
		Authorize();
	}
	
	private void AuthFailed(string offlineHash) {
        UIDialog.OnButtonClick[] buttons = new UIDialog.OnButtonClick[]{
            new UIDialog.OnButtonClick(OnExit),
            new UIDialog.OnButtonClick(OnRetry),
        };
		UIPopup.instance.Show(UIPopup.PopupType.AUTH_FAILED, buttons, false, false);
	}
	
	private void AuthNotAuthorized(string offlineHash) {

        UIDialog.OnButtonClick[] buttons = new UIDialog.OnButtonClick[]{
            new UIDialog.OnButtonClick(OnExit),
            new UIDialog.OnButtonClick(OnRetry),
        };

        // Appends the device UUID under the localized message.
        UIPopup.instance.ShowCustom(_GUI._Daikon.Popup.UIDialog.DialogType.CANCEL_RETRY, buttons, Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.POPUP_AUTH_NOTAUTH) + "\n" + DeviceUUID.UUID, false);
    }
	
	public void OnExit() {
		Application.Quit();
	}
	
	public void OnRetry() {
        // Reloads the current scene, which runs this component's Awake and Start again.
        Application.LoadLevel(Application.loadedLevel);
	}
	
	public void CheckServiceState() {
		StartCoroutine(CheckService());
	}
	
	IEnumerator CheckService() {
		ServiceManager.ServiceCrash = true;
		Debug.Log("Service crashed");
		
		yield break;
	}
}
