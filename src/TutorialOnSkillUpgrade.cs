/*
 * Waits for the first level-up of any of the hero's first three skills, then two seconds later
 * shows a hold-skill hint with only that skill's icon usable. While the hint is up, minions
 * present at that moment get a large negative move-speed boost, and experience per second is set
 * to zero. The first tooltip show removes the icon highlight; hiding the tooltip ends the step.
 * OnTutorialFinish restores experience, frees clicks, removes the minion boost and destroys the
 * selection objects. All three level handlers are removed on the first level change, so a second
 * level-up cannot schedule the hint again.
 */
using System;
using Assets;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Tutorial;
using UnityEngine;
using Assets.game;
using Assets._Manager;
using Assets.maps;
using Assets.terrain;
using _GUI._Daikon.HUD;
using _GUI._Daikon.HUD.Item;
using _GUI._Daikon.Popup;
using System.Collections.Generic;

public class TutorialOnSkillUpgrade : Tutorial
{
	GUIShaderBasedSelection guiSelection;
	GUISelectiveShadowRenderer guiShadowSelection;


	/// <summary>
	/// Carries the skill from the level-change event to ShowMessage across the two-second delay.
	/// </summary>
	Skill selectedSkill;

	EntityBoost uberSlow;
	/// <summary>
	/// Experience rate saved by ShowMessage and written back by OnTutorialFinish.
	/// </summary>
	int expPerSecTmp;

	public TutorialOnSkillUpgrade()
	{
	}

	public override bool Init()
	{
		allowSlowAction = false;
		messageType = TutorialMessageType.Auto;

		if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
		{
			// One handler serves skills 0, 1 and 2, so whichever levels first becomes
			// selectedSkill.
			Hero hero = (Hero)PlayerManager.instance.LocalHero.LocalEntity;
			hero.GetSkill(0).onSkillLevelChanged += OnSkillLvlChange;
			hero.GetSkill(1).onSkillLevelChanged += OnSkillLvlChange;
			hero.GetSkill(2).onSkillLevelChanged += OnSkillLvlChange;

			// A -1000 move-speed boost applied to minions while this step is shown.
			uberSlow = new EntityBoost(-1000f, true, BoostType.MSpeed, 10000f, hero);

			return true;
		}

		return false;
	}

	void ClearConnections()
	{
		if (PlayerManager.instance.LocalHero != null)
		{
			Hero hero = (Hero)PlayerManager.instance.LocalHero.LocalEntity;
			hero.GetSkill(0).onSkillLevelChanged -= OnSkillLvlChange;
			hero.GetSkill(1).onSkillLevelChanged -= OnSkillLvlChange;
			hero.GetSkill(2).onSkillLevelChanged -= OnSkillLvlChange;
		}
	}

	void OnSkillLvlChange(int before, int after, Skill skill)
	{
		ClearConnections();
		selectedSkill = skill;
        GameManager.instance.StartFunctionAfterTime(ShowMessage, 2f);
	}

#pragma warning disable 219
    void ShowMessage()
	{
		string skillText = InputManager.InputType != InputType.Pad ? LanguageManager.GetLocalizedString(LocalizationKey.POPUP_HOLD_SKILL) : LanguageManager.GetLocalizedString(LocalizationKey.POPUP_HOLD_SKILL_PAD);

		HUDSkillTooltip.instance.onHide += OnTooltipHide;
		HUDSkillTooltip.instance.onShow += OnTooltipShow;

		foreach (Entity entity in EntityManager.instance.GetEntitiesOfType(EType.Minion))
		{
			entity.Controller.HandleEntityBoost(uberSlow);
		}
		// Saved before zeroing so the finish can put it back; if finish runs before ShowMessage,
		// this is still 0 and nothing is written.
		expPerSecTmp = InGameSettings.currentInstance.levelSettings.expPerSecond;
        InGameSettings.currentInstance.levelSettings.expPerSecond = 0;

        SelectIcons(selectedSkill);
		AddDrawnings(TutorialSteps.TutorialStepEnum.AfterSkillUpgrade);

	}

#pragma warning restore 219
	void SelectIcons(Skill skill)
	{
		// bcg gets at most one icon, the first SkillHUDItem whose Skill matches; the code after
		// the loop reads bcg[0], so a matching HUD item must exist.
		SkillHUDItem[] items = UnityEngine.Object.FindObjectsOfType<SkillHUDItem>();
		List<dfTextureSprite> bcg = new List<dfTextureSprite>();

		foreach (SkillHUDItem item in items)
		{
			if (item.Skill == skill)
			{
				bcg.Add(item.icon);
                UITutorialDialog.AddAllowedControl(item.iconButton);
                TutorialParticlesContainer.instance.skillIndicator.gameObject.SetActive(true);
                // The indicator sits at the icon's position plus its BoxCollider center, so the
                // icon's collider must be a BoxCollider.
                TutorialParticlesContainer.instance.skillIndicator.position = item.icon.transform.position + (item.icon.collider as BoxCollider).center;
				break;
			}
		}

		HUDSkillTooltip.instance.tutorialBcgSupport.gameObject.SetActive(true);
		// Both overlays use the icon's render camera. The shader-based highlight holds the icon
		// and is destroyed on the first tooltip show; the shadow has no selection and stays until
		// finish.
		guiSelection = GUIShaderBasedSelection.CreateGUISelection(bcg, bcg[0].GUIManager.RenderCamera);
		guiShadowSelection = GUISelectiveShadowRenderer.CreateGUISelection(null, bcg[0].GUIManager.RenderCamera);
		ShowTexturedShadow(guiShadowSelection.RenderTex);


		ClickableObject.BlockAllClicks = true;
	}

	void OnTooltipHide(HUDSkillTooltip obj)
	{
		OnTutorialFinish();
	}

	void OnTooltipShow(HUDSkillTooltip obj)
	{
		// Unhooks itself so only the first tooltip show removes the highlight.
		HUDSkillTooltip.instance.onShow -= OnTooltipShow;
		if (guiSelection)
			UnityEngine.Object.Destroy(guiSelection.gameObject);
	}

	protected override void OnTutorialFinish()
	{
		InputManager.Controller.CurrentTargetSkill = null;
		dfInputManager.AllowedForEventControls.Clear();
		// Restores experience per second only when ShowMessage saved a non-zero value.
		if (expPerSecTmp != 0)
			InGameSettings.currentInstance.levelSettings.expPerSecond = expPerSecTmp;
		ClickableObject.BlockAllClicks = false;

		HUDSkillTooltip.instance.onHide -= OnTooltipHide;
		HUDSkillTooltip.instance.onShow -= OnTooltipShow;

		HidePopup();

		if (guiSelection)
			UnityEngine.Object.Destroy(guiSelection.gameObject);
		if (guiShadowSelection)
			UnityEngine.Object.Destroy(guiShadowSelection.gameObject);

		HideTexturedShadow();

		HUDSkillTooltip.instance.tutorialBcgSupport.gameObject.SetActive(false);
        TutorialParticlesContainer.instance.skillIndicator.gameObject.SetActive(false);

		// Removes the boost from the minions present now, which can differ from those boosted in
		// ShowMessage.
		foreach (Entity entity in EntityManager.instance.GetEntitiesOfType(EType.Minion))
		{
			entity.Controller.HandleRemoveEntityBoost(uberSlow);
		}

		base.OnTutorialFinish();

		// Detaches the three skill handlers again; removing a handler that is not attached leaves
		// the event unchanged.
		ClearConnections();
	}

}
