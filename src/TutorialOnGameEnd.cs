/*
 * Shows the tutorial win popup when the game-end event fires, and starts TweenOpacity as a
 * coroutine on GameManager once that message is closed. The game-end handler is added in Init and
 * removed both on the first event and at finish.
 */
using Assets._Manager;
using Assets.game;
using System;
using UnityEngine;

public class TutorialOnGameEnd : Tutorial
{
    public override bool Init()
    {
        messageType = TutorialMessageType.PermHide;

        if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
        {
            GameManager.instance.onGameEndEvent += OnGameEnd;
            return true;
        }
        return false;
    }

    private void OnGameEnd(Assets._Client.Team arg1, float score)
    {
        // Removed before the popup is shown, so a repeated end event opens no second popup.
        ClearConnections();

        ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_TUTORIAL_WIN_GAME), _GUI._Daikon.Popup.DialogSize.Medium);

        AddDrawnings(TutorialSteps.TutorialStepEnum.GameEnd);
    }

    void ClearConnections()
    {
        try
        {
            GameManager.instance.onGameEndEvent -= OnGameEnd;
        }
        catch (NullReferenceException ex)
        {
            Debug.LogError(ex);
        }
    }

    protected override void PostOnTutMsgClose(bool dontShowAgain)
    {
        base.PostOnTutMsgClose(dontShowAgain);

        GameManager.instance.StartCoroutine(TweenOpacity());
    }

    protected override void OnTutorialFinish()
    {
        base.OnTutorialFinish();

        ClearConnections();
    }
}
