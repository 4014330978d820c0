/*
 * Chains after TutorialOnTooltipPointsHide. When that tutorial finishes, a camera-unlocked popup
 * appears one second later. ShowPopup unchecks the camera toggle, listens for its CheckChanged
 * event, shows a textured shadow and a particle indicator on the toggle, and limits allowed
 * controls to the toggle's child controls. The first check change finishes the step. The finish
 * lifts the click block, clears the allowed controls, and hides the support sprite, popup,
 * indicator and shadow.
 */
using Assets._Manager;
using Assets._Tutorial;
using _GUI._Daikon.Popup;
using Assets.game;
using UnityEngine;
using _GUI._Daikon.HUD;
using Assets.terrain;

public class TutorialOnTooltipMapHide : Tutorial
{

    GUISelectiveShadowRenderer guiShadowSelection;

	public TutorialOnTooltipMapHide() { }



	public override bool Init()
	{
		if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
		{
			messageType = TutorialMessageType.Auto;
			Tutorial tut = TutorialManager.instance.GetTutorial(typeof(TutorialOnTooltipPointsHide));
			tut.onTutorialFinish += OnMapTooltipHide;
			// The UnlockCamera drawings are added here in Init, before the popup's delay.
			AddDrawnings(TutorialSteps.TutorialStepEnum.UnlockCamera);
			return true;
		}

		return false;
	}

	void OnMapTooltipHide(Tutorial tut, bool dontShowAgain)
	{
		GameManager.instance.StartFunctionAfterTime(ShowPopup, 1f);
	}

	void ShowPopup()
	{
		string cameraText = InputManager.InputType != InputType.Pad ? LanguageManager.GetLocalizedString(LocalizationKey.POPUP_UNLOCKED_CAMERA) : LanguageManager.GetLocalizedString(LocalizationKey.POPUP_UNLOCKED_CAMERA_PAD);

		ShowMessageProportional(cameraText, DialogSize.Small);

		// The toggle is unchecked before CheckChanged is hooked, so this change does not finish
		// the step.
		if (HUDToggleCamera.instance.Checked)
			HUDToggleCamera.instance.Checked = false;

		HUDToggleCamera.instance.CheckChanged += OnCameraChecked;

		SelectIcons(HUDToggleCamera.instance);
	}

	void SelectIcons(HUDToggleCamera camToggle)
	{
		
		System.Collections.Generic.List<dfTextureSprite> bcg = new System.Collections.Generic.List<dfTextureSprite>();
        camToggle.tutorialSupportSprite.IsVisible = true;
        bcg.Add(camToggle.tutorialSupportSprite);
		guiShadowSelection = GUISelectiveShadowRenderer.CreateGUISelection(null, bcg[0].GUIManager.RenderCamera);
		ShowTexturedShadow(guiShadowSelection.RenderTex);

        // zobraz indikator
        TutorialParticlesContainer.instance.camIndicator.gameObject.SetActive(true);
        TutorialParticlesContainer.instance.camIndicator.position = camToggle.transform.position;
		
		ClickableObject.BlockAllClicks = true;
		// The list is emptied before the toggle's controls are added, so only those remain.
		dfInputManager.AllowedForEventControls.Clear();
		UITutorialDialog.AddAllowedRange(camToggle.GetComponentsInChildren<dfControl>());
	}

	void OnCameraChecked()
	{
		OnTutorialFinish();
	}

	protected override void OnTutorialFinish()
	{
		ClickableObject.BlockAllClicks = false;
		dfInputManager.AllowedForEventControls.Clear();

		HUDToggleCamera.instance.CheckChanged -= OnCameraChecked;
        HUDToggleCamera.instance.tutorialSupportSprite.IsVisible = false;

		HidePopup();

		if (guiShadowSelection)
			UnityEngine.Object.Destroy(guiShadowSelection.gameObject);

        TutorialParticlesContainer.instance.camIndicator.gameObject.SetActive(false);

        HideTexturedShadow();
		base.OnTutorialFinish();
	}
}
