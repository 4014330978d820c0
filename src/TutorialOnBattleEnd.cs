/*
 * Shows a first-experience popup once the local hero leaves a fight with no enemy close by. After
 * TutorialOnNearEnemy finishes, the hero's state changes are watched. An attack or cast while the
 * hero has lost more than 1 life marks a fight. A later switch to Stay or Run with no targetable
 * enemy found around the hero shows the message and stops the watching. Closing the message
 * finishes the tutorial through SimpleTutorial.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Tutorial;
using QTree;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialOnBattleEnd : SimpleTutorial
{
    private bool wasAttacking = false;

    public override bool Init()
    {
        messageType = TutorialMessageType.PermHide;

        if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
        {
            Tutorial enemyNear = TutorialManager.instance.GetTutorial(typeof(TutorialOnNearEnemy));
            enemyNear.onTutorialFinish += OnNearEnemyEnd;

            return true;
        }
        return false;
    }

    void OnNearEnemyEnd(Tutorial tut, bool dontShowAgain)
    {
        PlayerManager.instance.LocalHero.LocalEntity.onStateChanged += OnStateChange;
    }

    void OnStateChange(EntityState before, EntityState after, IEntityControllable e)
    {
        // Entering or leaving Dead clears the fight flag, so a fight that ends in death does not
        // trigger the popup.
        if (after == EntityState.Dead || before == EntityState.Dead)
        {
            wasAttacking = false;
            return;
        }

        if (!wasAttacking)
        if (before == EntityState.Cast || before == EntityState.Attack)
        {
            // For example, casting after losing 0.5 life leaves the flag false, while casting
            // after losing 40 life sets it.
            wasAttacking = PlayerManager.instance.LocalHero.LostLife > 1f;
        }

        if (wasAttacking)
        if (after == EntityState.Stay || after == EntityState.Run)
        {
            // Any targetable entity of another team returned around the hero holds the message
            // back until a later state change.
            List<Entity> entArr = QuadTreeFinder.FindRect(PlayerManager.instance.LocalHero.QuadTreePosition, 5f);
            foreach (Entity ent in entArr)
            {
                if (ent.IsTargetable && ent.EntityTeam != PlayerManager.instance.LocalHero.EntityTeam)
                {
                    return;
                }
            }
            ShowMessage();
        }
    }

    private void ShowMessage()
    {
        string str = InputManager.InputType != InputType.Pad ? LanguageManager.GetLocalizedString(LocalizationKey.POPUP_FIRST_EXPERIENCE) : LanguageManager.GetLocalizedString(LocalizationKey.POPUP_FIRST_EXPERIENCE_PAD);
        ShowMessageProportional(str, _GUI._Daikon.Popup.DialogSize.Medium);
        AddDrawnings(TutorialSteps.TutorialStepEnum.BattleEnd);
        ClearConnections();
    }

    void ClearConnections()
    {
        try
        {
            PlayerManager.instance.LocalHero.LocalEntity.onStateChanged -= OnStateChange;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    protected override void OnTutorialFinish()
    {
        ClearConnections();

        base.OnTutorialFinish();
    }
}
