/*
 * Guides a tutorial player to power-ups. After the TutorialOnAfterConquesting tutorial finishes,
 * Check runs every second until one hint is shown. It prefers an active activator within the
 * hero's visibility range; failing that, when west leads east by at least 200 tickets and the hero
 * is alive, it picks the nearest active one. ShowMessage points the camera there, shows the popup,
 * drops a ground circle scaled to the range and stops the checks. OnTutorialFinish unchecks the
 * camera toggle, destroys the circle and unsubscribes.
 */
using UnityEngine;
using Assets.game;
using _GUI._Daikon.Popup;
using Assets._Manager;

public class TutorialPowerUps : Assets._Tutorial.SimpleTutorial
{
	Transform selectEffect;
	public TutorialPowerUps()
			: base()
	{

	}

	public override bool Init()
	{
		messageType = TutorialMessageType.PermHide;
		if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero!=null)
		{
			TutorialManager.instance.GetTutorial(typeof(TutorialOnAfterConquesting)).onTutorialFinish += OnAfterConquesting;
			AddDrawnings(TutorialSteps.TutorialStepEnum.PowerUps);
			return true;
		}
		else
		{
			return false;
		}
	}
	void OnAfterConquesting(Tutorial tut, bool dontShowAgain)
	{
		GameManager.instance.onPerSecondUpdate += Check;
	}
	void Check()
	{
		// Checks are skipped while another tutorial popup is open.
		if (Tutorial.lastPopupTutorial != null)
			return;
		var player=PlayerManager.instance.LocalHero;
		PowerUpsQuest pwrUps=QuestManager.instance.GetQuest<PowerUpsQuest>();
		for (int i = 0; i < pwrUps.activatorsToRandomEnable.Length; i++)
		{
			var act=pwrUps.activatorsToRandomEnable[i];
			if (act.Active && act.HasInRange(player, player.VisibilityRange))
			{
				ShowMessage(act.Position, 5f);
				return;
			}

		}
		TicketCaptureQuest capture = QuestManager.instance.GetQuest<TicketCaptureQuest>();
		// For example, west 450 and east 240 give 210, which passes; a lead of 199 skips the
		// fallback.
		if (capture.WestTicketsCount - capture.EastTicketsCount >= 200 && player.State!=Assets._Controllable.BasicEntity.EntityState.Dead)
		{
			// dist starts at 1000 and is compared with squared distances, so only activators
			// closer than about 31.6 units can be chosen.
			float dist = 1000f;
			EntityActivator closest = null;
			for (int i = 0; i < pwrUps.activatorsToRandomEnable.Length; i++)
			{
				var act = pwrUps.activatorsToRandomEnable[i];
				if (act.Active)
				{
					var d = (act.Position - player.Position).sqrMagnitude;
					if (d < dist)
					{
						dist = d;
						closest = act;
					}
				}
			}
			if (closest != null)
			{
				ShowMessage(closest.Position, 5f);
				
			}

		}
	}

	void ShowMessage(Vector3 targetPos, float range)
	{
		string msg = string.Empty;
		dfInputManager.AllowedForEventControls.Clear();
		// The camera toggle is forced on here; OnTutorialFinish turns it back off.
		if (!_GUI._Daikon.HUD.HUDToggleCamera.instance.Checked)
		{
			_GUI._Daikon.HUD.HUDToggleCamera.instance.Checked = true;
		}

		CameraController.instance.SmoothLookAtPoint(targetPos);
		if (InputManager.InputType != InputType.Pad)
		{
			msg = LanguageManager.GetLocalizedString(LocalizationKey.POPUP_POWERUP);
		}
		else
		{
			msg = LanguageManager.GetLocalizedString(LocalizationKey.POPUP_POWERUP_PAD);
		}
		this.ShowMessageProportional(msg, new Vector2(0.2f, 0.2f), DialogSize.Small, 0f);

		selectEffect = EffectManager.CreateFxEffect<Transform>(TutorialManager.instance.tutorialGroundCircle, EffectManager.instance.trans, targetPos, Quaternion.identity);
		selectEffect.localScale = new Vector3(range, range, range);

		// Unsubscribing Check here means only one hint is shown per subscription.
		ClearConnections();
	}

	void ClearConnections()
	{
		try
		{
			// If GameManager.instance is gone, the resulting exception is logged instead of
			// thrown.
			GameManager.instance.onPerSecondUpdate -= Check;
		}
		catch (System.Exception e)
		{
			Debug.LogError(e);
		}
	}

	protected override void OnTutorialFinish()
	{
		if (_GUI._Daikon.HUD.HUDToggleCamera.instance.Checked)
		{
			_GUI._Daikon.HUD.HUDToggleCamera.instance.Checked = false;
		}
		if (selectEffect != null)
		{
			GameObject.Destroy(selectEffect.gameObject);
		}
		ClearConnections();
		base.OnTutorialFinish();
	}
}
