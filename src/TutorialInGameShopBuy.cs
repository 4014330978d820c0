/*
 * A tutorial step that waits for the in-game shop to open, then highlights the shop's support
 * button. It shows a localized message chosen by input type and restricts GUI input to the
 * button's group. It also blocks world clicks, renders a selective shadow, shows a price indicator
 * and tops up the hero's cash. Clicking the button finishes the tutorial, which undoes these
 * changes and unhooks the shop and button events.
 */
using UnityEngine;
using _GUI._Daikon.Layout;
using Assets._Manager;
using _GUI._Daikon.HUD;
using _GUI._Daikon.Popup;
using Assets.game;

public class TutorialInGameShopBuy : Tutorial
{
	GUISelectiveShadowRenderer guiShadowSelection;
	private dfButton button;
	private dfTextureSprite spriteSupport;
	/// <summary>
	/// Sets the message to Auto with no slow-down. It returns true only when tutorial mode is on
	/// and a local hero exists, after subscribing to the shop opening.
	/// </summary>
	public override bool Init()
	{
		messageType = TutorialMessageType.Auto;
		allowSlowAction = false;
		if (TutorialManager.IsTutorialModeOn && LocalHero != null)
		{
			HUDShop.onShowShop += OnShopShow;
			return true;
		}
		return false;
	}

	private void ClearConnections()
	{
		if (UIGameLayout.instance != null)
		{
			HUDShop.onShowShop -= OnShopShow;
		}

		// Unity's object bool check skips the unhook when the button was never found or has been
		// destroyed.
		if (button)
		{
			button.onClick -= OnButtonClick;
		}
	}

	private void OnShopShow()
	{
		ClearConnections();
		dfInputManager.AllowedForEventControls.Add(null);
		// Defers ShowPopup by 0.001 s instead of running it inside the shop-open callback.
		GameManager.instance.StartFunctionAfterTime(ShowPopup, 0.001f);
	}

	private void ShowPopup()
	{
		HUDShop.onShowShop -= OnShopShow;
		if (InputManager.InputType != InputType.Pad)
		{
			ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_PURCHASE_INGAME), new Vector2(0.3f, 0.5f),DialogSize.Small);
		}
		else
		{
			ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_PURCHASE_INGAME_PAD), new Vector2(0.3f, 0.5f), DialogSize.Small);
		}
		
		spriteSupport = UIGameLayout.instance.HUDShop.tutorialShopSupport;
		spriteSupport.gameObject.SetActive(true);
		button = spriteSupport.transform.parent.GetComponent<dfButton>();
		button.onClick += OnButtonClick;
		UITutorialDialog.AddAllowedRange(button.transform.parent.GetComponentsInChildren<dfControl>());
		ClickableObject.BlockAllClicks = true;
		guiShadowSelection = GUISelectiveShadowRenderer.CreateGUISelection(null, spriteSupport.GUIManager.RenderCamera);
		ShowTexturedShadow(guiShadowSelection.RenderTex);

		TutorialParticlesContainer.instance.shopPriceIndicator.gameObject.SetActive(true);
		TutorialParticlesContainer.instance.shopPriceIndicator.position = button.GetCenter();
		// If either balance is below 350, both are set to 350; for example, Cash 500 and TotalCash
		// 200 both become 350.
		if(LocalHero.Wallet.Cash < 350 || LocalHero.Wallet.TotalCash < 350)
		{
			LocalHero.Wallet.Cash = 350;
			LocalHero.Wallet.TotalCash = 350;
		}
		AddDrawnings(TutorialSteps.TutorialStepEnum.ShopBuy);
	}

	private void OnButtonClick(dfButton obj)
	{
		OnTutorialFinish();
	}

	protected override void OnTutorialFinish()
	{
		// This teardown runs on every call, before base.OnTutorialFinish, whose own guard raises
		// the finish event only once.
		HidePopup();
		ClickableObject.BlockAllClicks = false;
		if (spriteSupport != null)
		{
			spriteSupport.gameObject.SetActive(false);
		}
		dfInputManager.AllowedForEventControls.Clear();
		TutorialParticlesContainer.instance.shopPriceIndicator.gameObject.SetActive(false);
		HideTexturedShadow();
		if (guiShadowSelection)
		{
			Object.Destroy(guiShadowSelection.gameObject);
		}
		ClearConnections();
		base.OnTutorialFinish();
	}
}
