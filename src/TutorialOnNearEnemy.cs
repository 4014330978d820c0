/*
 * Prompts the first skill use when an enemy hero comes into range, starting once
 * TutorialOnAfterConquesting finishes. From then on, each per-second update checks for a visible,
 * targetable enemy hero within range, and every skill activation resets the cooldown of skill 0.
 * When such an enemy is found, the popup opens with the skill icon highlighted and added as an
 * allowed control, plus a shadow and a particle indicator. Setting a skill target, activating a
 * skill, using a consumable or the hero's death then finishes the tutorial. OnTutorialFinish
 * removes every handler and destroys the selections.
 */
using Assets;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets.game;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using _GUI._Daikon.HUD.Item;
using _GUI._Daikon.Popup;

public class TutorialOnNearEnemy : Tutorial
{
    public override bool Init()
    {
        messageType = TutorialMessageType.Auto;

        if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
        {
            Tutorial afterconquesting = TutorialManager.instance.GetTutorial(typeof(TutorialOnAfterConquesting));
            afterconquesting.onTutorialFinish += OnAfterConquestingTutFinish;

            return true;
        }
        return false;
    }

    private void OnAfterConquestingTutFinish(Tutorial tut, bool dontShowAgain)
    {
        GameManager.instance.onPerSecondUpdate += CheckHero;
        InputManager.Controller.onSkillActivate += OnSkillPreActivate;
    }

    void OnSkillPreActivate(int obj)
    {
        ResetSkillCooldown();
    }

    void ResetSkillCooldown()
    {
        try
        {
            IHeroControllable heroControllable = PlayerManager.instance.LocalHero;
            Skill skillTemp = heroControllable.GetSkill(0);
            // Only a learned skill 0 is reset, and its LocallyLocked flag is cleared too; any
            // exception is logged rather than thrown.
            if (skillTemp != null && skillTemp.Level > 0)
            {
                skillTemp.ResetCooldown();
                skillTemp.LocallyLocked = false;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    void ClearConnections()
    {
        try
        {
            GameManager.instance.onPerSecondUpdate -= CheckHero;

            if (PlayerManager.instance.LocalHero != null)
            PlayerManager.instance.LocalHero.onDeath -= OnHeroDeath;
            InputManager.Controller.onSkillActivate -= OnSkillPreActivate;
           UITutorialDialog.onFadeIn -= OnFadeInUIDialog;
        }
        catch (NullReferenceException ex)
        {
            Debug.LogError(ex);
        }
    }

    private void CheckHero()
    {
        if (GameManager.instance.ArePlayersLocked)
            return;

        IHeroControllable heroControllable = PlayerManager.instance.LocalHero;

        // The range is the attack range, or, for a learned skill 0, the larger of its explosion
        // range and range minus 0.1; with range 6 and explosion range 3, the search radius is 5.9.
        // Each check also resets skill 0's cooldown.
        float rng = heroControllable.AttackRange;
        Skill skill0 = heroControllable.GetSkill(0);

        if (skill0 != null && skill0.Level > 0)
        {
            rng = Mathf.Max(skill0.ExplosionRange, skill0.Range) - 0.1f;
            skill0.ResetCooldown();
        }

        List<Entity> entArr = QTree.QuadTreeFinder.FindCircle(heroControllable.QuadTreePosition, rng);
        foreach (Entity ent in entArr)
        {
            // The enemy must be a targetable hero of another team whose main renderer is visible
            // to some camera.
            if (ent.IsTargetable && ent.EntityType ==  EType.Hero && ent.EntityTeam != heroControllable.EntityTeam)
            {
                if (ent.MainRenderer.isVisible)
            {
                // Unhooked before anything else so the popup opens only once.
                GameManager.instance.onPerSecondUpdate -= CheckHero;

                string str = InputManager.InputType != InputType.Pad ? LanguageManager.GetLocalizedString(LocalizationKey.POPUP_ENEMY_NEAR) : LanguageManager.GetLocalizedString(LocalizationKey.POPUP_ENEMY_NEAR_PAD);



              

                InputManager.Controller.onCurrentTargetSkillSet += OnTargetSkillSet;
                
                // OnSkillPreActivate stays subscribed to the same event, so an activation now both
                // resets the cooldown and finishes the tutorial.
                InputManager.Controller.onSkillActivate += OnSkillActivate;

                InputController ic = InputManager.Controller as InputController;
                if (ic != null)
                {
                    // Consumable use finishes the tutorial only when the controller is an
                    // InputController.
                    ic.onConsumableUse += OnSkillActivate;
                }

                PlayerManager.instance.LocalHero.onDeath += OnHeroDeath;

                // Resets the cooldown when the dialog fades in, so it is cleared as the prompt
                // appears.
                UITutorialDialog.onFadeIn += OnFadeInUIDialog;
                ShowMessageProportional(str, _GUI._Daikon.Popup.DialogSize.Medium);
                // Highlights skill 0 if it has been learned, otherwise skill 1.
                SelectIcons(heroControllable.GetSkill(0).Level > 0 ? heroControllable.GetSkill(0) : heroControllable.GetSkill(1));

                AddDrawnings(TutorialSteps.TutorialStepEnum.NearEnemy);

                // Only the first qualifying enemy is handled.
                break;
           }
         }
        }
    }

    void OnFadeInUIDialog(UITutorialDialog obj)
    {
        ResetSkillCooldown();
    }

    /// <summary>
    /// Both selections are created in SelectIcons; a non-null guiSelection tells OnTutorialFinish
    /// that the popup stage was reached and both must be destroyed.
    /// </summary>
    GUIShaderBasedSelection guiSelection;
    GUISelectiveShadowRenderer guiShadowSelection;
    private void SelectIcons(Skill skill)
    {
        _GUI._Daikon.HUD.Item.SkillHUDItem[] skills = UnityEngine.Object.FindObjectsOfType<_GUI._Daikon.HUD.Item.SkillHUDItem>();

        List<dfTextureSprite> sprites = new List<dfTextureSprite>();
        foreach (var item in skills)
        {
            // Only the first HUD item holding this skill is used: its button becomes an allowed
            // control, its icon is highlighted, and the fast indicator is moved to the icon
            // position plus its box collider's center.
            if (item.Skill == skill)
            {
                UITutorialDialog.AddAllowedControl(item.iconButton);

                sprites.Add(item.icon);

                TutorialParticlesContainer.instance.skillIndicatorFast.gameObject.SetActive(true);
                TutorialParticlesContainer.instance.skillIndicatorFast.position = item.icon.transform.position + (item.icon.collider as BoxCollider).center;

                break;
            }
        }

        guiSelection = GUIShaderBasedSelection.CreateGUISelection(sprites, sprites[0].GUIManager.RenderCamera);
        guiShadowSelection = GUISelectiveShadowRenderer.CreateGUISelection(null, sprites[0].GUIManager.RenderCamera);

        ShowTexturedShadow(guiShadowSelection.RenderTex);

        // Stays blocked until OnTutorialFinish sets it back to false.
        ClickableObject.BlockAllClicks = true;

        if (_GUI._Daikon.HUD.HUDToggleCamera.instance.Checked)
        {
            _GUI._Daikon.HUD.HUDToggleCamera.instance.Checked = false;
        }
    }
    

    

    void OnSkillActivate(int obj)
    {
        OnTutorialFinish();
    }
    void OnTargetSkillSet(Skill obj)
    {
        OnTutorialFinish();
    }

    void OnHeroDeath(IEntityControllable obj)
   {
       OnTutorialFinish();
   }

   /// <summary>
   /// Reached from the skill-target, skill-activation, consumable and death handlers; if it runs
   /// before an enemy was found, guiSelection is null and the selection teardown is skipped.
   /// </summary>
   protected override void OnTutorialFinish()
   {
       InputManager.Controller.onSkillActivate -= OnSkillPreActivate;

       HidePopup();

       ClearConnections();

       InputManager.Controller.onCurrentTargetSkillSet -= OnTargetSkillSet;

       InputManager.Controller.onSkillActivate -= OnSkillActivate;
       InputController ic = InputManager.Controller as InputController;
       if (ic != null)
       {
           ic.onConsumableUse -= OnSkillActivate;
       }

       ClickableObject.BlockAllClicks = false;

       dfInputManager.AllowedForEventControls.Clear();

       if (this.guiSelection != null)
       {
           UnityEngine.Object.Destroy(this.guiSelection.gameObject);
           UnityEngine.Object.Destroy(this.guiShadowSelection.gameObject);

           HideTexturedShadow();

        TutorialParticlesContainer.instance.eq1Indicator.gameObject.SetActive(false);
        TutorialParticlesContainer.instance.eq2Indicator.gameObject.SetActive(false);
        TutorialParticlesContainer.instance.skillIndicatorFast.gameObject.SetActive(false);

       }

       base.OnTutorialFinish();
   }
}
