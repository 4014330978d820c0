/*
 * Shows a one-time rank-up dialog in the main menu scene, highlighting the header's player avatar.
 * Init subscribes to menu changes. On each change while out of game with a loaded profile,
 * DisplayDialog runs at once, or after the daily reward is claimed if that menu is visible. The
 * dialog appears only for a player at the minimum rank who arrives at the main menu from a match
 * summary, and only if the prefs key was never set. Once it is shown, the menu handler is swapped
 * for one that finishes the tutorial when the Account menu opens.
 */
using UnityEngine;
using Assets.game;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Popup;
using Assets._Manager;
using _GUI._Daikon.Core;
using Assets._Others.Tools;
using Assets._GUI._Daikon.Menu.DailyReward;

public class TutorialAvatarRankUp : Tutorial
{
	public TutorialAvatarRankUp()
			: base()
	{

	}

	static int lastRank = -2;
	static string _tutorialRankKey = "RankTutorialKey";

	public override bool Init()
	{
		messageType = TutorialMessageType.Auto;
		// Init reports failure outside scenes whose name contains main, and no handler is attached
		// there.
		if (Application.loadedLevelName.Contains("main"))
		{
			PersistentSingleton<UIMenuManager>.instance.onMenuChanged += OnMenuChanged;
			return true;
		}
		else
		{
			return false;
		}

	}

	void OnMenuChanged(UIMenuType menuType)
	{
		if (GameStateManager.Current.IsOutGame && PersistentSingleton<ServiceManager>.instance != null && ServiceManager.OutGameUserProfile != null)
		{
			if (UIMainMenu.instance != null)
			{
				// While the daily reward menu is up, DisplayDialog is deferred to its DailyClaimed
				// event.
				if (DailyRewardMenu.instance.IsVisible)
				{
					DailyRewardMenu.instance.DailyClaimed += DisplayDialog;
				}
				else
				{
					DisplayDialog();
				}
				
			}
		}
	}

	void DisplayDialog()
	{
		lastRank = ServiceManager.OutGameUserProfile.Rank;
		if (lastRank == Galmetec.ServerEngine.Client.Model.UserProfile.MinRank && !GalmetecPrefs.HasKey(_tutorialRankKey) && GameStateManager.Current.Type == GameStateType.MainMenu && GameStateManager.Previous.Type == GameStateType.MatchSummary)
		{
			// The key is written before the delayed popup, so the check above fails on every later
			// call even if the popup never appears.
			GalmetecPrefs.SetInt(_tutorialRankKey, 0);
			GalmetecPrefs.Save();
			GameManager.instance.StartFunctionAfterTime(ShowMessage, .25f);
		}
	}

	GUIShaderBasedSelection guiSelection;
	GUISelectiveShadowRenderer guiShadowSelection;
	void ShowMessage()
	{
		var header = UIMainMenu.instance.Header;
		UITutorialDialog.AddAllowedRange(header.GetComponentsInChildren<dfControl>());
		var avatRender = header.PlayerAvatar;
		// Both selections are built around the avatar sprite alone with its GUI render camera;
		// only the shadow selection's render texture is passed to ShowTexturedShadow.
		guiSelection = GUIShaderBasedSelection.CreateGUISelection(new System.Collections.Generic.List<dfTextureSprite>() { avatRender }, avatRender.GUIManager.RenderCamera);
		guiShadowSelection = GUISelectiveShadowRenderer.CreateGUISelection(new System.Collections.Generic.List<dfTextureSprite>() { avatRender }, avatRender.GUIManager.RenderCamera);
		ShowTexturedShadow(guiShadowSelection.RenderTex);

		this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.RANK_UP), DialogSize.Medium, 0f);
		// After this swap, later menu changes no longer rerun the rank check; they only watch for
		// the Account menu.
		PersistentSingleton<UIMenuManager>.instance.onMenuChanged += OnMenuChangedAfterPoup;
		PersistentSingleton<UIMenuManager>.instance.onMenuChanged -= OnMenuChanged;
	}


	void OnMenuChangedAfterPoup(UIMenuType menuType)
	{
		if (menuType == UIMenuType.Account)
		{
			this.OnTutorialFinish();
		}
	}

	void ClearConnections()
	{
		if (PersistentSingleton<UIMenuManager>.instance != null)
		{
			PersistentSingleton<UIMenuManager>.instance.onMenuChanged -= OnMenuChangedAfterPoup;
			PersistentSingleton<UIMenuManager>.instance.onMenuChanged -= OnMenuChanged;
		}
	}

	protected override void OnTutorialFinish()
	{
		HidePopup();
		dfInputManager.AllowedForEventControls.Clear();
		HideTexturedShadow();
		// Either selection may be unset when the tutorial finishes without the dialog having been
		// shown, so each is checked before it is destroyed.
		if (guiShadowSelection)
		{
			GameObject.Destroy(guiShadowSelection.gameObject);
		}
		if (guiSelection != null)
		{
			GameObject.Destroy(guiSelection.gameObject);
		}
		ClearConnections();
		base.OnTutorialFinish();
	}
}
