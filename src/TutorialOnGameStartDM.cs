/*
 * Shows the deathmatch welcome dialog when a local hero exists and the last loaded map is in
 * DeathMatch mode, whether or not tutorial mode is on. The dialog is also given the current
 * players' start lock time, forceClickBlock is set, and the Welcome drawings are added.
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


public class TutorialOnGameStartDM : SimpleTutorial
{


	public TutorialOnGameStartDM()
	{
	}

	public override bool Init()
	{
		messageType = TutorialMessageType.Auto;
		allowSlowAction = false;
		forceClickBlock = true;
        
		if (PlayerManager.instance.LocalHero != null && MapManager.instance.LastLoadedMap.gameMode == GameMode.DeathMatch)
		{

            string welcomeText = LanguageManager.GetLocalizedString(LocalizationKey.POPUP_WELCOME_DEATHMATCH);

            ShowMessageProportional(welcomeText, new Vector2(0.5f, 0.55f), DialogSize.Medium, InGameSettings.currentInstance.playersStartLockTime);

            AddDrawnings(TutorialSteps.TutorialStepEnum.Welcome);

            return true;
		}

		return false;
	}
}
