/*
 * Teaches tap-to-move once players are unlocked and the skill tooltip has been hidden once. A
 * second after that, ShowInfo stops the hero, finds the conquest point nearest to it, and puts a
 * ground circle offset from that point. It then waits for a terrain click inside the circle. A
 * valid click starts a per-second check that moves a standing hero toward the circle and finishes
 * the step when the hero is inside. targetPos, range and sqrRange are the state shared by these
 * steps.
 */
using System;
using Assets;
using Assets._Tutorial;
using UnityEngine;
using Assets._Manager;
using Assets.maps;
using Assets.terrain;
using _GUI._Daikon.Popup;
using Assets.game;
using Assets._Controllable.BasicEntity;
using _GUI._Daikon.HUD;

public class TutorialOnTooltipSkillHide : Tutorial
{
	Vector3 targetPos;
	/// <summary>
	/// Square of range, so distance tests can use sqrMagnitude without a square root.
	/// </summary>
	float sqrRange;
	float range;
	Transform circle;

	public TutorialOnTooltipSkillHide()
	{
	}

	public override bool Init()
	{
		messageType = TutorialMessageType.Auto;
		if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
		{
            GameManager.instance.onPlayersUnlockedEvent += OnPlayersUnlockedEvent;
			return true;
		}
		return false;
	}


	void OnPlayersUnlockedEvent()
	{
        GameManager.instance.onPlayersUnlockedEvent -= OnPlayersUnlockedEvent;
        HUDSkillTooltip.instance.onHide += OnTooltipHide;
	}

	void OnTooltipHide(HUDSkillTooltip obj)
	{
		HUDSkillTooltip.instance.onHide -= OnTooltipHide;
		InputManager.Controller.CurrentTargetSkill = null;
		GameManager.instance.StartFunctionAfterTime(ShowInfo, 1f);
	}

	void ShowInfo()
	{
		InputManager.Controller.CurrentTargetSkill = null;
		string moveText = InputManager.InputType != InputType.Pad ? LanguageManager.GetLocalizedString(LocalizationKey.POPUP_TAP_SCREEN) : LanguageManager.GetLocalizedString(LocalizationKey.POPUP_TAP_SCREEN_PAD);

		TerrainMap.onTerrainClick += OnTerrainClick;
        PlayerManager.instance.LocalHero.State = EntityState.Stay;

        ConquestPoint nearestConquest = null;
        // Compared against squared distances; starts at the largest float so the nearest point is
        // found at any distance.
        float shortestRange = float.MaxValue;

        foreach (ConquestPoint conquest in ConquestPoint.instances)
        {
            float newRangeSqr = (conquest.Position - PlayerManager.instance.LocalHero.Position).sqrMagnitude;
            if (newRangeSqr < shortestRange)
            {
                shortestRange = newRangeSqr;
                nearestConquest = conquest;
            }
        }

        // Radius is twice the point's visibility range, and the centre is shifted by that radius
        // along negative z. For example, visibility 5 gives range 10, a centre 10 units back on z,
        // and sqrRange 100.
        range = nearestConquest.VisibilityRange*2;
        targetPos = (nearestConquest).Position - new Vector3(0f, 0f, range);
		sqrRange = range*range;

		UITutorialDialog.AddAllowedControl(null);

		circle = EffectManager.CreateFxEffect<Transform>(TutorialManager.instance.tutorialGroundCircle, EffectManager.instance.trans, targetPos, Quaternion.identity, -1);
		// Scaling by range on every axis keeps the circle's size tied to the radius used in the
		// hit tests.
		circle.localScale = new Vector3(range, range, range);

		ClickableObject.BlockAllClicks = false;
		SlowAction();
		
		AddDrawnings(TutorialSteps.TutorialStepEnum.TapGroundToMove);
	}

	void OnTerrainClick(Vector3 pos)
	{
		// A click counts only within 70% of the radius: with range 10 the test is squared distance
		// < 100 × 0.49 = 49, so closer than 7 units.
		if ((targetPos - pos).sqrMagnitude < sqrRange*0.7f*0.7f)
		{
			TerrainMap.onTerrainClick -= OnTerrainClick;
			GameManager.instance.onPerSecondUpdate += CheckForHeroInConquestPointRange;
			HidePopup();
			UnSlowAction();
			// Clicks are blocked again once the target is picked, leaving the per-second check to
			// move the hero.
			ClickableObject.BlockAllClicks = true;
		}
	}

	/// <summary>
	/// Runs the base hide, then starts TweenOpacity on the game manager; this happens after a valid
	/// click and again at finish.
	/// </summary>
	protected override void HidePopup()
	{
		base.HidePopup();
		GameManager.instance.StartCoroutine(TweenOpacity());
	}

	void CheckForHeroInConquestPointRange()
	{
		if (circle == null)
		{
			Debug.LogError("[TutorialOnTooltipSkillHide] CircleFx is null");
			return;
		}

		// Uses the same 70% radius from the circle's position. A hero in Stay state outside it is
		// sent to the circle; a hero already moving is left alone.
		if ((circle.position - PlayerManager.instance.LocalHero.Position).sqrMagnitude > sqrRange*0.7f*0.7f)
		{
			if (PlayerManager.instance.LocalHero.State == EntityState.Stay)
				PlayerManager.instance.LocalHero.MoveTargetPosition = circle.position;
		}
		else
		{
			OnTutorialFinish();
		}
	}

	protected override void OnTutorialFinish()
	{
		TerrainMap.onTerrainClick -= OnTerrainClick;
		HidePopup();

		if (circle)
			UnityEngine.Object.Destroy(circle.gameObject);

		GameManager.instance.onPerSecondUpdate -= CheckForHeroInConquestPointRange;

		base.OnTutorialFinish();
	}
    
}
