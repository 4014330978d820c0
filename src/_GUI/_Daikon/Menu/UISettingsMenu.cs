/*
 * Runs the settings screen. Start and Show load music, sound, screen-density and quality values
 * into the sliders, and Show rebuilds one flag item per available language. Slider callbacks apply
 * audio and vibration changes at once. Language, DPI and quality are applied only through OnApply:
 * it loads the chosen language first and stops if that is refused, then writes the DPI and may
 * confirm a quality switch that quits the app. Hide destroys the flags, so each Show builds them
 * anew.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets;
using Assets._Manager;
using _GUI._Daikon.Core;
using _GUI._Daikon.Popup;
using Assets._Debug;
using Assets._Others.Tools;
using Assets.game;

namespace _GUI._Daikon.Menu
{
	public class UISettingsMenu : UIMenu
	{
		public const int qualityFast = 0;
		public const int qualityOptimal = 1;
		public const int qualityBest = 2;

		public static UISettingsMenu instance;

		public dfPanel qualityPanel;
		public dfPanel screenPanel;
		public List<dfSlider> settingSliders;
		public List<dfControl> settingHighlights;
		
		public GameObject FlagItemPrefab;
		public dfPanel FlagsParentPanel;
    	public dfPanelFlowLayout FlagsParentLayout;
		public dfPanelFlowLayout SettingsFlowLayout;
		
		
		public dfSlider qualitySlider;
		public dfSlider vibeSlider;
		public dfSlider screenSlider;
		public dfSlider musicSlider;
		public dfSlider soundsSlider;
		
		private Quality defaultQuality;
		/// <summary>
		/// Added to the slider value to get a Quality and set to defaultQuality minus one, so
		/// slider position 1 is the default, 0 is one level below and 2 is one level above.
		/// </summary>
		private int qualityOffset;

		private dfControl qualitySliderThumb;

		public bool AdsCheckboxValue;
		public bool AdsCheckboxValueInversed;

		[HideInInspector]
		public SettingsFlagItem selectedFlagItem;
		
		public List<SettingsFlagItem> flagItems = new List<SettingsFlagItem>();
		
		public dfControl AdsPanel;
		public event System.Action AdsCheckboxClicked;

		UISettingsMenuSectionNavigation settingsSectionNavigation;

		public UISettingsMenuSectionNavigation SettingsSectionNavigation
		{
			get
			{
				settingsSectionNavigation = settingsSectionNavigation ?? this.GetComponent<UISettingsMenuSectionNavigation>();
				return settingsSectionNavigation;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			instance = this;
		}

		void Destroy()
		{
			instance = null;
		}
		
		protected override void Start ()
		{
			base.Start ();
			// On iPhone the quality and screen panels are hidden, and the pad navigation links
			// between the screen and sounds sliders are rewired before the layout is redone.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				qualityPanel.Hide();
				screenPanel.Hide();

				screenSlider.GetComponent<ControlNavigation>().SelectOnUp = soundsSlider;
				soundsSlider.GetComponent<ControlNavigation>().SelectOnDown = screenSlider;
				SettingsFlowLayout.PerformLayout();
			}
		
			if (PlayerPrefs.HasKey("VolumeMusic"))
			{
				float val = PlayerPrefs.GetFloat("VolumeMusic");
				// Stored values are raw slider positions and the audio volume is scaled from them,
				// e.g. a saved 0.8 gives VolumeMusic 0.4.
				AudioManager.instance.VolumeMusic = 0.5f * val;
				musicSlider.Value = val;
			}
			if (PlayerPrefs.HasKey("VolumeSounds"))
			{
				float val = PlayerPrefs.GetFloat("VolumeSounds");

				AudioManager.instance.VolumeSounds = 0.9f * val;
				AudioManager.instance.VolumeAnnouncer = 0.9f * val;
				AudioManager.instance.VolumeGUI = 1f * val;
				AudioManager.instance.VolumeVoiceovers = 1f * val;
				soundsSlider.Value = val;
			}
			
			if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
				if (PlayerPrefs.HasKey("lastDpi"))
				{
					int last = PlayerPrefs.GetInt("lastDpi");
					// The screen slider is the ratio of a stored DPI to the screen's DPI, e.g. 240
					// on a 320 DPI screen gives 0.75; OnApply multiplies it back to 240.
					screenSlider.Value = (float)last / (float)UnityEngine.Screen.dpi;
				}
				else
				{
					float calDpi = QualityManager.instance.GetCalculatedDpi();
					screenSlider.Value = calDpi / (float)UnityEngine.Screen.dpi;
				}
				
				// Uses the last quality QualityManager reports, or a device calculation when none
				// is available; RetrievePreviousQuality depends on this value.
				if (!QualityManager.instance.GetLastQuality(out defaultQuality))
				{
					defaultQuality = QualityCalculator.CalcQualityForCurrentDevice();
				}
				
				RetrievePreviousQuality();
			}
			
			StartCoroutine(DelayedAdsAvailabilityCheck());

		}

		/// <summary>
		/// Waits for the end of frame before checking if ads are available and updating UI layout accordingly.
		/// We have to wait for a while since AdManager instance IsShieldConsole might not be initialized yet when loading this screen
		/// </summary>
		/// <returns>The ads availability check.</returns>
		private IEnumerator DelayedAdsAvailabilityCheck()
		{
			yield return new WaitForEndOfFrame(); 

			if (AdManager.instance.IsShieldConsole)
			{
				AdsPanel.enabled = false;
				AdsPanel.IsVisible = false;
			}
		}
		
		public override void Hide ()
		{
			base.Hide ();
			
			// Flags are removed from both the panel and the list on every hide, so Show can
			// rebuild them without duplicates.
			FlagsParentPanel.Clear();
			flagItems.Clear();
		}
		
		
		public override void Show ()
		{
			base.Show ();
			SettingsFlowLayout.PerformLayout();
			
			SettingsSectionNavigation.selectedPanel = UISettingsMenuSectionNavigation.SelectedPanel.LEFT;
			

			string curLanguageCode = "EN";
			curLanguageCode = LanguageManager.instance.LanguageCode.ToString ();

			
			List<string> languages = LanguageManager.instance.availableLanguages;
			
			int i = 0;
			foreach (string language in languages)
			{
				GameObject flagItemObj = (GameObject) Instantiate(FlagItemPrefab);
				
				SettingsFlagItem flagItem = flagItemObj.GetComponent<SettingsFlagItem>();
				dfControl flagControl = flagItemObj.GetComponent<dfControl>();
				
				flagItem.Init(this, language);
				
				FlagsParentPanel.AddControl(flagControl);
				
				// Select calls SelectFlag, which deselects only items already in flagItems; this
				// item joins the list afterwards.
				if (language == curLanguageCode)
				{
					flagItem.Select();
				}

				flagItems.Add(flagItem);
				
				flagControl.ZOrder = i++;
			}
			
			FlagsParentLayout.PerformLayout();

			// Called once all flags are added and laid out.
			gameObject.GetComponent<UISettingsMenuSectionNavigation>().SetUpFlagConnections();
			
			if (PlayerPrefs.HasKey("VolumeMusic"))
			{
				float val = PlayerPrefs.GetFloat("VolumeMusic");
				musicSlider.Value = val;
			}
			if (PlayerPrefs.HasKey("VolumeSounds"))
			{
				float val = PlayerPrefs.GetFloat("VolumeSounds");
				soundsSlider.Value = val;
			}

			
			if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
				// Unlike Start, Show reads QualityManager.LastDpi and falls back to 1, the
				// screen's own DPI, when it is not positive.
				int prevDpi = QualityManager.LastDpi;
				if (prevDpi > 0)
				{
					screenSlider.Value = (float)prevDpi / UnityEngine.Screen.dpi;
				}
				else
				{
					screenSlider.Value = 1f;
				}
				
				RetrievePreviousQuality();
			}
			
			vibeSlider.Value = (int)VibrationManager.instance.VibratingMode;

			RefreshAdsCheckboxes();
		}

		private void RefreshAdsCheckboxes()
		{
			// Keeps an inverted copy alongside the value, then fires AdsCheckboxClicked if it has
			// subscribers.
			AdsCheckboxValue = AdManager.instance.AdsEnabled;
			AdsCheckboxValueInversed = !AdsCheckboxValue;
			if (AdsCheckboxClicked != null)
			{
				AdsCheckboxClicked();
			}
		}
		
		void RetrievePreviousQuality()
		{
			// Example: defaultQuality 2 with a saved ForceQuality of 1 gives offset 1 and slider 1
			// - (2 - 1) = 0, which maps back to quality 0 + 1 = 1. Without a saved value, the
			// slider stays at 1, the default.
			qualityOffset = ((int)defaultQuality) - 1;
			qualitySlider.Value = 1f;
			
			if (PlayerPrefs.HasKey("ForceQuality"))
			{
				int value = PlayerPrefs.GetInt("ForceQuality");
				qualitySlider.Value -= ((int)defaultQuality) - value;
			}
		}
		
		public void OnQualityValueChanged(dfControl control, float value)
		{
			// Moves the slider back to 1 when it reaches 0 while the default is at the qualityFast
			// level, or 2 while the default is VeryHi or Best.
			if(
			((int)defaultQuality == UISettingsMenu.qualityFast && value == 0f) ||
			(defaultQuality == Quality.VeryHi && value == 2f) ||
			(defaultQuality == Quality.Best && value == 2f))
			{
				qualitySlider.SetValue(1f);
				return;
			}
		}
		

		
		public void OnVibeValueChanged(dfControl control, float value)
		{
			VibrationManager.instance.VibratingMode = (VibrationMode) (int)value;
		}
		
		void OnSwitchQuality()
		{
        	UIPopup.instance.Show(UIPopup.PopupType.LOADING);
			StartCoroutine(SwitchQuality());
		}
		
		IEnumerator SwitchQuality()
		{
			yield return new WaitForSeconds(1f);
			int qualityValue = (int)qualitySlider.Value;
			Quality quality = (Quality)(qualityValue + qualityOffset);
			PlayerPrefs.SetInt("ForceQuality", (int)quality);
			
			PlayerPrefs.Save();
			
			// If the asset quality tier changes, the caches are cleared and the application quits;
			// otherwise the quality is recomputed and the loading popup is hidden.
			if(QualityManager.CalcAssetQuality(quality) != QualityManager.CalcAssetQuality(Singleton<QualityManager>.instance.GameQuality))
			{
				Caching.CleanCache();
				SharedAndroidAssets.ClearCache();
				Application.Quit();
			}
			
			Singleton<QualityManager>.instance.ReComputeQuality();
			UIPopup.instance.Hide();
		}
		
		private void OnCancelQuality()
		{
			RetrievePreviousQuality();
		}
		
		public void OnScreenValueChanged(dfControl control, float value)
		{
			
		}
		
		public void OnMusicValueChanged(dfControl control, float value)
		{
			AudioManager.instance.VolumeMusic = 0.5f * value;
			// Each change is written and saved to PlayerPrefs at once, so it persists without
			// pressing Apply.
			PlayerPrefs.SetFloat("VolumeMusic", value);
			PlayerPrefs.Save();
		}
		
		public void OnSoundValueChanged(dfControl control, float value)
		{
			AudioManager.instance.VolumeSounds = 0.9f * value;
			AudioManager.instance.VolumeAnnouncer = 0.9f * value;
			AudioManager.instance.VolumeGUI = 1f * value;
			AudioManager.instance.VolumeVoiceovers = 1f * value;
			
			PlayerPrefs.SetFloat("VolumeSounds", value);
			PlayerPrefs.Save();
		}

		public void ApplySettings()
		{
			OnApply(null, null);
		}
		
		public void OnApply(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if (!ApplyLocalization())
			{
				return;
			}
			
			try 
			{
				if (Application.platform != RuntimePlatform.IPhonePlayer)
				{
					// Example: a 320 DPI screen with slider 0.75 gives newDpi 240, which is
					// applied and saved for the next visit.
					int newDpi = (int)(UnityEngine.Screen.dpi * screenSlider.Value);
					QualityManager.instance.SetDpi(newDpi);
					QualityManager.instance.SaveLastDpi(newDpi);
					
					int qualityValue = (int)qualitySlider.Value;
					Quality quality = (Quality)(qualityValue + qualityOffset);
					
					// Only a change in asset quality asks the user first, with OnSwitchQuality as
					// confirm and OnCancelQuality as cancel; any other change switches directly.
					if(QualityManager.CalcAssetQuality(quality) != QualityManager.CalcAssetQuality(Singleton<QualityManager>.instance.GameQuality))
					{
						UIDialog.OnButtonClick[] actions =  {new UIDialog.OnButtonClick(OnSwitchQuality),
			            new UIDialog.OnButtonClick(OnCancelQuality)};
        		
						UIPopup.instance.Show(UIPopup.PopupType.ASSETS_REDOWNLOAD, actions, false, false);
					}
					else
					{
						OnSwitchQuality();
					}
				}
			} 
			catch (System.Exception e)
			{
				UnityEngine.Debug.LogError(e);
			}
			
			
		}

		public bool ApplyLocalization()
		{
			// now do LanguageManager stuff
			string flagItemlanguage = selectedFlagItem.language;
			
			dfLanguageCode languageCode = (dfLanguageCode)System.Enum.Parse(typeof(dfLanguageCode), flagItemlanguage);
			
			// check if file exists offline
			
			string fileName = languageCode.ToString() + ".csv";
			
			// When offline, a language with no stored entry named after its CSV file is refused: a
			// popup shows, the current language's flag is selected again, and false is returned.
			if (!GalmetecPrefs.HasKey(fileName, false) && NetworkManager.isOfflineMode)
			{
				UIPopup.instance.Show(UIPopup.PopupType.CANT_CHANGE_LANGUAGE_OFFLINE);
				
				foreach(SettingsFlagItem fI in flagItems)
				{
					if (fI.language == LanguageManager.instance.LanguageCode.ToString())
					{
						fI.Select();
					}	
				}
				
				return false;
			}
			
			if (languageCode == dfLanguageCode.None)
			{
				languageCode = dfLanguageManager.SystemLanguageToLanguageCode(UnityEngine.Application.systemLanguage);
			}
			
			if(languageCode != LanguageManager.instance.LanguageCode)
			{
				// The handler is attached before loading starts and removes itself in
				// OnLanguageLoad, which also hides the loading popup.
				LanguageManager.LanguageLoaded += OnLanguageLoad;
				UIPopup.instance.Show(UIPopup.PopupType.LOADING);
				
				LanguageManager.instance.LoadLangauge(true, languageCode);
			}

			return true;
		}
		
		public void OnAdsClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			AdManager.instance.AdsEnabled = !AdManager.instance.AdsEnabled;
			AdsCheckboxValue = AdManager.instance.AdsEnabled;
			AdsCheckboxValueInversed = !AdsCheckboxValue;
			
			if (AdsCheckboxClicked != null)
			{
				AdsCheckboxClicked();
			}
		}
		
		private void OnLanguageLoad()
		{
			UIPopup.instance.Hide();
			LanguageManager.LanguageLoaded -= OnLanguageLoad;
		}
		
		public void SelectFlag(SettingsFlagItem flagItem)
		{
			// Choosing the already selected PL flag again increments
			// DebugManager.NetstatClickCount; any other selection resets it to zero.
			if (selectedFlagItem == flagItem && selectedFlagItem.language == "PL")
			{
				DebugManager.NetstatClickCount++;
			}
			else
			{
				DebugManager.NetstatClickCount = 0;
			}
			selectedFlagItem = flagItem;
			
			// Hides the ribbon and circle on every other flag; the new selection's own visuals are
			// left to the caller.
			foreach(SettingsFlagItem item in flagItems)
			{
				if (item != selectedFlagItem)
				{
					item.Deselect();
				}
			}
		}
		
		public void OnEULAClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			Application.OpenURL("http://legal.example/eula/android");
		}
		
		public void OnPrivacyPolicyClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			Application.OpenURL("http://legal.example/privacy-policy/");
		}

		public void OnGameCenterClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			// When not logged in, UseSocial is set and Game Center is opened; otherwise the
			// achievements UI is shown.
			if (!SocialManager.instance.IsLoggedIn)
			{
				PlayerAccount.UseSocial = true;
				Application.OpenURL("gamecenter:");
			}
			else
			{
				SocialManager.instance.ShowAchievementsUI();
			}
		}
		
		public void OnGameServicesClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if (!SocialManager.instance.IsLoggedIn)
			{
				PlayerAccount.UseSocial = true;
				SocialManager.instance.Login();
			}
			else
			{
				SocialManager.instance.ShowAchievementsUI();
			}
		}
	}
}
