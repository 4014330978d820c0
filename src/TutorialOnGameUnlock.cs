/*
 * Teaches leveling the first skill once the start tutorial ends. Init hooks the finish event of
 * the TutorialOnGameStart instance. When it fires, OnPlayersUnlocked blocks clicks, gives the hero
 * armor and magic-resist boosts, and schedules AfterTime two seconds later. AfterTime either
 * finishes at once when skill 0 or 1 already has a level, or highlights the first skill's plus
 * button and waits. A level change of skill 0 or any plus-button click ends the step.
 * OnTutorialFinish then unhooks those handlers and hides the indicator, support sprite, popup and
 * shadows.
 */
using System;
using Assets;
using Assets._Controllable.BasicEntity;
using Assets._Tutorial;
using UnityEngine;
using Assets._Manager;
using Assets.maps;
using Assets.terrain;
using Assets.game;
using _GUI._Daikon.HUD;
using _GUI._Daikon.HUD.Item;
using Assets._Controllable._EntityPreferences;
using _GUI._Daikon.Popup;
using Assets._Controllable;

public class TutorialOnGameUnlock : Tutorial
{
	GUISelectiveShadowRenderer guiShadowSelection;


	public TutorialOnGameUnlock()
	{ }

	public override bool Init()
	{
		messageType = TutorialMessageType.Auto;
		if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
		{
			// GetTutorial's result is used without a null check, so TutorialOnGameStart must be
			// registered with the manager before this Init runs.
			Tutorial tut = TutorialManager.instance.GetTutorial(typeof(TutorialOnGameStart));
			tut.onTutorialFinish += OnStartFinish;
			return true;
		}
	 
		return false;
	}

	void OnStartFinish(Tutorial tut, bool dontShowAgain)
	{
        OnPlayersUnlocked();
	}

	void OnPlayersUnlocked()
    {
		// Detaches OnPlayersUnlocked from the game manager's unlock event; a
		// NullReferenceException there is logged rather than thrown.
		ClearConnections();
        GameManager.instance.StartFunctionAfterTime(AfterTime, 2f);

		// vyplnovacka
		UITutorialDialog.AddAllowedControl(null);
		ClickableObject.BlockAllClicks = true;

        // Armor and magic resist get identical boost values; the finish code of this step leaves
        // both boosts on the hero.
        EntityBoost armBoost = new EntityBoost(0.2f, true, BoostType.Armor, 10000f, PlayerManager.instance.LocalHero);
        EntityBoost magBoost = new EntityBoost(0.2f, true, BoostType.MagicResist, 10000f, PlayerManager.instance.LocalHero);

        PlayerManager.instance.LocalHero.Controller.HandleEntityBoost(armBoost);
        PlayerManager.instance.LocalHero.Controller.HandleEntityBoost(magBoost);
	}

	void AfterTime()
	{
		// Empties the allowed-control list before the plus button is added below, dropping
		// whatever the unlock step put there.
		dfInputManager.AllowedForEventControls.Clear();

		// pokud je sekunda odemcena jiz drive, tak prekocime obsah a rovnou hide
		IHeroControllable hero = PlayerManager.instance.LocalHero;
		// If either of the first two skills already has a level, the step is skipped: the clicks
		// blocked at unlock are freed and the tutorial finishes straight away.
		if ((hero.GetSkill(0) != null && hero.GetSkill(0).Level > 0) || (hero.GetSkill(1) != null && hero.GetSkill(1).Level > 0))
		{
			ClickableObject.BlockAllClicks = false;
			OnTutorialFinish();
			return;
		}

		// Only skill 0 is watched, matching the plus button of skill item 0 that is highlighted
		// below.
		hero.GetSkill(0).onSkillLevelChange += OnSkillLevelChange;

		// pridani povoleneho plusu
		UITutorialDialog.AddAllowedControl(HUDSkills.instance.skillItems[0].plus);

		// vytvorit message
		string skillText = InputManager.InputType != InputType.Pad ? LanguageManager.GetLocalizedString(LocalizationKey.POPUP_LEVELUP_SKILL) : LanguageManager.GetLocalizedString(LocalizationKey.POPUP_LEVELUP_SKILL_PAD);

		ShowMessageProportional(skillText, DialogSize.Small);

		// The handler ignores which item was clicked, so a click on any skill's plus button
		// finishes the step.
		HUDSkills.instance.onPlusButtonClick += OnSkillLvlChange;


        // zobraz indikator a premisti
        TutorialParticlesContainer.instance.skillPlusIndicator.gameObject.SetActive(true);
        TutorialParticlesContainer.instance.skillPlusIndicator.position = HUDSkills.instance.skillItems[0].plusParticles.transform.position;

        ClickableObject.BlockAllClicks = true;

		if (HUDToggleCamera.instance.Checked)
			HUDToggleCamera.instance.Checked = false;

		HUDSkills.instance.skillItems[0].plusTutorialSupport.gameObject.SetActive(true);
		// The shadow is created with no selected controls, only the plus button's GUI render
		// camera; its render texture then drives the textured shadow.
		guiShadowSelection = GUISelectiveShadowRenderer.CreateGUISelection(null, HUDSkills.instance.skillItems[0].plus.GUIManager.RenderCamera);
		ShowTexturedShadow(guiShadowSelection.RenderTex);

		AddDrawnings(TutorialSteps.TutorialStepEnum.LevelUpSkill);
	}

	void OnSkillLevelChange(int before, int after, Skill skill)
	{
		OnTutorialFinish();
	}

#pragma warning disable 219
    void OnSkillLvlChange(dfControl control, SkillHUDItem skillItem)
	{
		OnTutorialFinish();
	}
#pragma warning restore 219

	void ClearConnections()
	{
		try
		{
            GameManager.instance.onPlayersUnlockedEvent -= OnPlayersUnlocked;
		}
		catch (NullReferenceException e)
		{
			Debug.LogError(e);
		}
	}

	protected override void OnTutorialFinish()
	{
		ClearConnections();
		HUDSkills.instance.onPlusButtonClick -= OnSkillLvlChange;
        TutorialParticlesContainer.instance.skillPlusIndicator.gameObject.SetActive(false);
		HidePopup();
		dfInputManager.AllowedForEventControls.Clear();
		HUDSkills.instance.skillItems[0].plusTutorialSupport.gameObject.SetActive(false);
		// guiShadowSelection is still null when AfterTime took the early finish, so the destroy is
		// guarded.
		if (guiShadowSelection)
			UnityEngine.Object.Destroy(guiShadowSelection.gameObject);

		HideTexturedShadow();

		IHeroControllable hero = PlayerManager.instance.LocalHero;
		if (hero != null)
		{
			hero.GetSkill(0).onSkillLevelChange -= OnSkillLevelChange;
		}

		base.OnTutorialFinish();
	}
}
