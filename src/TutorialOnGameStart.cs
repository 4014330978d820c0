/*
 * Runs the welcome step when tutorial mode is on and a local hero exists. Init disables bots,
 * hides the HUD counter, turns off the camera toggle, blocks all clicks and sets a long players'
 * start lock, then listens for the dialog's don't-show click. OnTutorialFinish lifts the click
 * block and moves the start lock time to the current game time. The don't-show handler is removed
 * both in OnClickDontShow and at finish, since either may run.
 */
using Assets;
using Assets._Controllable.BasicEntity;
using Assets._Tutorial;
using UnityEngine;
using Assets._Manager;
using Assets.maps;
using Assets.terrain;
using Assets.game;
using _GUI._Daikon.HUD;
using Assets._Controllable._EntityPreferences;
using _GUI._Daikon.Popup;

public class TutorialOnGameStart : SimpleTutorial
{


    public TutorialOnGameStart()
    {
    }

    public override bool Init()
    {
        messageType = TutorialMessageType.PermHide;
        allowSlowAction = false;

        if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
        {

            string welcomeText = InputManager.InputType != InputType.Pad ? LanguageManager.GetLocalizedString(LocalizationKey.POPUP_WELCOME) : LanguageManager.GetLocalizedString(LocalizationKey.POPUP_WELCOME_PAD);
            BotManager.Commands.DisableBots();

            ShowMessageProportional(welcomeText, new Vector2(0.5f, 0.55f), DialogSize.Medium);

            AddDrawnings(TutorialSteps.TutorialStepEnum.Welcome);

            GameObject hudCounter = GameObject.Find("HUDCounter");
            if (hudCounter != null)
            {
                dfControl hudControl = hudCounter.GetComponent<dfControl>();
                hudControl.Opacity = 0f;
            }


         

            HUDToggleCamera.instance.enabled = false;
            HUDToggleCamera.instance.CheckBox.enabled = false;


			ClickableObject.BlockAllClicks = true;

            // 10000 stays as the lock time until OnTutorialFinish replaces it with the current
            // game time.
            InGameSettings.currentInstance.playersStartLockTime = 10000f;
            UITutorialDialog.instance.onClickDontShow += OnClickDontShow;
			return true;
        }

        return false;
    }

    /// <summary>
    /// Only detaches itself and removes the drawings; it does not call OnTutorialFinish, so the
    /// click block and start lock remain until the finish runs.
    /// </summary>
    void OnClickDontShow()
    {
        if (UITutorialDialog.instance != null)
        {
			UITutorialDialog.instance.onClickDontShow -= OnClickDontShow;
		}
        RemoveDrawnings(this, true);
    }

    void CloseWindow()
    {
        OnTutorialFinish();
    }

    protected override void OnTutorialFinish()
    {
        
        if (UITutorialDialog.instance != null)
        {
			UITutorialDialog.instance.onClickDontShow -= OnClickDontShow;
		}

		ClickableObject.BlockAllClicks = false;
        
		// If either singleton is missing, the reset is skipped and the 10000 lock value stays.
		if (InGameSettings.currentInstance != null && GameManager.instance != null)
		{
            InGameSettings.currentInstance.playersStartLockTime = GameManager.instance.GameCurrentTime;
		}

		base.OnTutorialFinish();
    }
}
