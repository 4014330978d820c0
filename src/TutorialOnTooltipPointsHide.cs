/*
 * Waits for TutorialOnNearConquest to finish, then after 2.5 seconds shows a popup pointing at the
 * minimap. ShowPopup places a particle indicator near the minimap and allows the dialog's own
 * controls. It re-enables the camera toggle that TutorialOnGameStart disabled, and shows a shadow
 * with the minimap as its selected sprite. Closing the message runs the base close handler and
 * then OnTutorialFinish. That finish hides the indicator, clears allowed controls, lifts the click
 * block and destroys the shadow.
 */
using Assets._Manager;
using Assets._Tutorial;
using _GUI._Daikon.Popup;
using Assets.game;
using UnityEngine;
using _GUI._Daikon.HUD;
using Assets.terrain;

public class TutorialOnTooltipPointsHide : Tutorial
{

    GUISelectiveShadowRenderer guiShadowSelection;

	public TutorialOnTooltipPointsHide() { }


	public override bool Init()
	{
		if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
		{
			hideBlock = true;
			messageType = TutorialMessageType.PermHide;
			Tutorial tut = TutorialManager.instance.GetTutorial(typeof(TutorialOnNearConquest));
			tut.onTutorialFinish += OnPointsTooltipHide;
			return true;
		}

		return false;
	}

	void OnPointsTooltipHide(Tutorial tut, bool dontShowAgain)
	{
		GameManager.instance.StartFunctionAfterTime(ShowPopup, 2.5f);
	}

	void ShowPopup()
	{
		string mapText = InputManager.InputType != InputType.Pad ? LanguageManager.GetLocalizedString(LocalizationKey.POPUP_LOOK_AT_MAP) : LanguageManager.GetLocalizedString(LocalizationKey.POPUP_LOOK_AT_MAP_PAD);
		ShowMessageProportional(mapText, DialogSize.Small);
        
        TutorialParticlesContainer.instance.mapIndicator.gameObject.SetActive(true);

        HUDMiniMap miniMap = GameObject.FindObjectOfType<HUDMiniMap>();
        // The indicator is placed at a fixed offset from the minimap's transform position,
        // computed once when the popup shows.
        TutorialParticlesContainer.instance.mapIndicator.position = miniMap.transform.position + new Vector3(-0.228f, -0.133f, 0f);

		UITutorialDialog.AddAllowedRange(UITutorialDialog.instance.GetComponentsInChildren<dfControl>());
		ClickableObject.BlockAllClicks = true;

		HUDToggleCamera.instance.enabled = true;
		HUDToggleCamera.instance.CheckBox.enabled = true;

		SelectMinimap(miniMap);

		AddDrawnings(TutorialSteps.TutorialStepEnum.LookAtMap);
	}

	void SelectMinimap(HUDMiniMap minimap)
	{
		System.Collections.Generic.List<dfTextureSprite> bcg = new System.Collections.Generic.List<dfTextureSprite>();
		bcg.Add(minimap.map);
		// Here the minimap sprite is passed as the shadow's selection list, where the other steps
		// pass null.
		guiShadowSelection = GUISelectiveShadowRenderer.CreateGUISelection(bcg, bcg[0].GUIManager.RenderCamera);
        ShowTexturedShadow(guiShadowSelection.RenderTex);
		ClickableObject.BlockAllClicks = true;
	}

	protected override void OnTutMsgClose(bool dontShowAgain)
	{
		base.OnTutMsgClose(dontShowAgain);
		// Base close runs first, then the step's own cleanup.
		OnTutorialFinish();
	}

	protected override void OnTutorialFinish()
	{
        TutorialParticlesContainer.instance.mapIndicator.gameObject.SetActive(false);
		dfInputManager.AllowedForEventControls.Clear();
		ClickableObject.BlockAllClicks = false;

        if (guiShadowSelection)
			UnityEngine.Object.Destroy(guiShadowSelection.gameObject);

		HideTexturedShadow();

		base.OnTutorialFinish();
	}
}
