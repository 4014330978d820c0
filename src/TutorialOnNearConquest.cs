/*
 * Walks the player to the nearest conquest point once TutorialOnTooltipSkillHide finishes. All
 * conquest points are disabled when players unlock. The hero is stopped, action is slowed, and the
 * point gets an effect disc and a popup; the tutorial then waits for a terrain click close enough
 * to that point. After a valid click, action resumes, clicks are blocked, and the hero is steered
 * back to the point whenever it stops outside range. A per-second check finishes the tutorial when
 * the hero is in range, and OnTutorialFinish undoes every hook and re-enables the points.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets.game;
using Assets.terrain;
using System;
using UnityEngine;
using _GUI._Daikon.Popup;

public class TutorialOnNearConquest : Tutorial
{
    private ConquestPoint selectedCP;
    private Transform cpSelectEffect;

    public override bool Init()
    {
        messageType = TutorialMessageType.Auto;

        if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null && ConquestPoint.instances != null && ConquestPoint.instances.Count > 0)
        {
            Tutorial skillIntro = TutorialManager.instance.GetTutorial(typeof(TutorialOnTooltipSkillHide));
            skillIntro.onTutorialFinish += GroundTooltipHide;
            GameManager.instance.onPlayersUnlockedEvent += GameManager_onPlayersUnlockedEvent;
            return true;
        }
        return false;
    }

    void GameManager_onPlayersUnlockedEvent()
    {
        // Removes itself so that conquest points are disabled only at the first unlock.
        GameManager.instance.onPlayersUnlockedEvent -= GameManager_onPlayersUnlockedEvent;
        ConquestPoint.DisableAll();
    }

    private void GroundTooltipHide(Tutorial tut, bool dontShowAgain)
    {
        TriggerPopup();
    }

    private void TriggerPopup()
    {
        ConquestPoint closestCp = null;
        // Distances are squared, so the start value 10000 limits the search to points closer than
        // 100 units: a point 80 away gives 6400 and qualifies, while one 120 away gives 14400 and
        // does not.
        float closestDistance = 10000f;
        foreach (ConquestPoint cp in ConquestPoint.instances)
        {
            float curDistance = (cp.Position - PlayerManager.instance.LocalHero.Position).sqrMagnitude;
            if (curDistance < closestDistance)
            {
                closestDistance = curDistance;
                closestCp = cp;
            }
        }

        // With no point that close, the tutorial ends at once with none of the later setup done.
        if (closestCp == null)
        {
            OnTutorialFinish();
            return;
        }

        PlayerManager.instance.LocalHero.State = EntityState.Stay;
        SlowAction();
        DisableGUIControls();
        // Clicks are unblocked while waiting for the terrain click and blocked again once a valid
        // one arrives.
        ClickableObject.BlockAllClicks = false;
        

        selectedCP = closestCp;

        CreateFxDiscOnConquestPoint(closestCp);
        AddDrawnings(TutorialSteps.TutorialStepEnum.NearConquest);
        ShowPopupText();

        TerrainMap.onTerrainClick += CheckForClickInConquestPointRange;
    }

    private void CheckForClickInConquestPointRange(Vector3 targetPosition)
    {
        if (selectedCP == null)
        {
            Debug.LogError("[TutorialOnNearConquest] Selected CP is null");
            return;
        }

        // The click test uses VisibilityRange minus 0.3, which is tighter than the full range the
        // per-second check uses; with a range of 5, the click must fall within 4.7.
        if (!selectedCP.HasInRange(targetPosition, selectedCP.VisibilityRange - 0.3f))
            return;

        HidePopup();

        UnSlowAction();

        TerrainMap.onTerrainClick -= CheckForClickInConquestPointRange;

        GameManager.instance.onPerSecondUpdate += CheckForHeroInConquestPointRange;

        PlayerManager.instance.LocalHero.LocalEntity.onStateChanged += OnStateChange;

        ClickableObject.BlockAllClicks = true;
    }

    void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
    {
        // Without braces, the range test runs only for states other than Run: whenever the hero
        // stops or does anything else outside the point's range, its move target is set back to
        // the point.
        if (after != EntityState.Run)
        if (selectedCP == null || (!selectedCP.HasInRange(entity.Position, selectedCP.VisibilityRange)))
        {
            ((IMoverControllable)entity).MoveTargetPosition = selectedCP.Position;
        }
    }



    private void CheckForHeroInConquestPointRange()
    {
        if (selectedCP == null)
        {
            Debug.LogError("[TutorialOnNearConquest] Selected CP is null");
            return;
        }

        // Finishes as soon as a per-second check finds the hero within the full VisibilityRange.
        if (!selectedCP.HasInRange(PlayerManager.instance.LocalHero.Position, selectedCP.VisibilityRange))
            return;

        OnTutorialFinish();
    }

    private void CreateFxDiscOnConquestPoint(ConquestPoint closestCp)
    {
        cpSelectEffect = EffectManager.CreateFxEffect<Transform>(TutorialManager.instance.tutorialCpSelect,
                                                                 EffectManager.Transform,
                                                                 closestCp.Position,
                                                                 Quaternion.identity,
                                                                 -1);
    }

    private static void DisableGUIControls()
    {
        UITutorialDialog.AddAllowedControl(null);
    }

    private void ShowPopupText()
    {
        string str = string.Empty;
        if (InputManager.InputType != InputType.Pad)
            str = LanguageManager.GetLocalizedString(LocalizationKey.POPUP_CP);
        else
            str = LanguageManager.GetLocalizedString(LocalizationKey.POPUP_CP_PAD);

        ShowMessageProportional(str, new Vector2(0.5f, 0.7f), _GUI._Daikon.Popup.DialogSize.Small);
    }

    /// <summary>
    /// Also reached from TriggerPopup when no point was found; in that case cpSelectEffect is
    /// unset, and removing handlers that were never added does nothing.
    /// </summary>
    protected override void OnTutorialFinish()
    {
        EnableGUIControls();

        if (cpSelectEffect)
            UnityEngine.Object.Destroy(cpSelectEffect.gameObject);

        GameManager.instance.onPerSecondUpdate -= CheckForHeroInConquestPointRange;
        // Undoes the DisableAll done at players unlock.
        ConquestPoint.EnableAll();

        HidePopup();

        GameManager.instance.onPlayersUnlockedEvent -= GameManager_onPlayersUnlockedEvent;


        Tutorial skillIntro = TutorialManager.instance.GetTutorial(typeof(TutorialOnTooltipSkillHide));
        if (skillIntro != null)
        {
            skillIntro.onTutorialFinish -= GroundTooltipHide;
        }


        TerrainMap.onTerrainClick -= CheckForClickInConquestPointRange;

        dfInputManager.AllowedForEventControls.Clear();

        BotManager.Commands.EnableBots();
        ClickableObject.BlockAllClicks = false;

        if (Singleton<PlayerManager>.instance != null && Singleton<PlayerManager>.instance.LocalHero != null)
        {
            Singleton<PlayerManager>.instance.LocalHero.LocalEntity.onStateChanged -= OnStateChange;
        }


        base.OnTutorialFinish();
    }
}
