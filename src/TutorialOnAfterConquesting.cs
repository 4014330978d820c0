/*
 * Shows the game-goal popup the first time the local hero's team captures a conquest point, once
 * TutorialOnNearConquest has finished. Init hooks that tutorial's finish event. That handler then
 * subscribes to every conquest point's capture-team change. The first capture by the local team
 * removes those subscriptions and opens the popup together with the score indicator, the HUD
 * results tutorial sprite and a textured shadow. Closing the message finishes the tutorial, which
 * tears all of that down.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets.game;
using System;
using UnityEngine;

public class TutorialOnAfterConquesting : Tutorial
{
    private GUISelectiveShadowRenderer guiShadowSelection;

    public override bool Init()
    {
        // Needs tutorial mode, a local hero and at least one conquest point; otherwise Init
        // returns false and nothing is hooked.
        if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null && ConquestPoint.instances != null && ConquestPoint.instances.Count > 0)
        {
            messageType = TutorialMessageType.PermHide;
            Tutorial conquesting = TutorialManager.instance.GetTutorial(typeof(TutorialOnNearConquest));
            conquesting.onTutorialFinish += OnNearConquestFinish;
            return true;
        }

        return false;
    }

    private void OnNearConquestFinish(Tutorial tut, bool dontShowAgain)
    {
        Tutorial conquesting = TutorialManager.instance.GetTutorial(typeof(TutorialOnNearConquest));
        foreach (ConquestPoint point in ConquestPoint.instances)
        {
            point.onLastCaptureTeamChange += OnCaptureCp;
        }
    }

    private void OnCaptureCp(Assets._Client.Team before, Assets._Client.Team after)
    {
        // Captures by any other team are ignored, and the subscriptions stay in place for the next
        // change.
        if (after != PlayerManager.instance.LocalHero.EntityTeam)
            return;

        // Unhooking every point here means the popup opens only once, even if the team captures
        // more points.
        foreach (ConquestPoint point in ConquestPoint.instances)
        {
            point.onLastCaptureTeamChange -= OnCaptureCp;
        }

        OnConquestingPoint();
    }

    private void OnConquestingPoint()
    {
        string str = InputManager.InputType == InputType.Pad ? LanguageManager.GetLocalizedString(LocalizationKey.POPUP_GAME_GOAL_PAD) : LanguageManager.GetLocalizedString(LocalizationKey.POPUP_GAME_GOAL);
        ShowMessageProportional(str, _GUI._Daikon.Popup.DialogSize.Medium);

        TutorialParticlesContainer.instance.scoreIndicator.gameObject.SetActive(true);
        _GUI._Daikon.HUD.HUDResults res = UnityEngine.Object.FindObjectOfType<_GUI._Daikon.HUD.HUDResults>();
        TutorialParticlesContainer.instance.scoreIndicator.position = res.BackgroundSprite.GetCenter();

        res.TutorialBackgroundSprite.gameObject.SetActive(true);

        // Kept in a field so OnTutorialFinish can destroy it; it stays null when the finish comes
        // before any capture.
        this.guiShadowSelection = GUISelectiveShadowRenderer.CreateGUISelection(null, res.TutorialBackgroundSprite.GUIManager.RenderCamera);

        ShowTexturedShadow(this.guiShadowSelection.RenderTex);

        AddDrawnings(TutorialSteps.TutorialStepEnum.AfterConquesting);
    }

    protected override void OnTutMsgClose(bool dontShowAgain)
    {
        base.OnTutMsgClose(dontShowAgain);
        OnTutorialFinish();
    }

    protected override void OnTutorialFinish()
    {
        // Removing the handlers again covers a finish that happens before the capture; removing a
        // handler that was never added does nothing.
        if (ConquestPoint.instances != null)
        {
            foreach (ConquestPoint point in ConquestPoint.instances)
            {
                point.onLastCaptureTeamChange -= OnCaptureCp;
            }
        }

        _GUI._Daikon.HUD.HUDResults res = UnityEngine.Object.FindObjectOfType<_GUI._Daikon.HUD.HUDResults>();
        res.TutorialBackgroundSprite.gameObject.SetActive(false);

        if (this.guiShadowSelection != null)
            UnityEngine.Object.Destroy(this.guiShadowSelection.gameObject);

        HideTexturedShadow();


        TutorialParticlesContainer.instance.scoreIndicator.gameObject.SetActive(false);

        base.OnTutorialFinish();
    }
}
