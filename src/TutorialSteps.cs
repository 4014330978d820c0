/*
 * Inspector-edited list that pairs each tutorial step name with the control it refers to, the
 * window used for it and whether that window sits above or below the control.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class TutorialSteps : MonoBehaviour {

    public enum TutorialStepEnum
    {
        Welcome,
        BattleEnd,
        Death,
        PowerUps,
        ShopBuy,
        AfterConquesting,
        LevelUpSkill,
        NearConquest,
        NearEnemy,
        AfterSkillUpgrade,
        UnlockCamera,
        LookAtMap,
        TapGroundToMove,
        GameEnd,
    }

	public enum TutorialStepPosition
	{
		UnderTutorial,
		AboveTutorial,
	}


	public List<TutorialStep> Steps;
	
}

[Serializable]
public class TutorialStep
{
	public TutorialSteps.TutorialStepEnum StepName;
	public dfControl StepControl;
	public TutorialSteps.TutorialStepPosition StepPosition;
	public UITutorialWindow TutorialWindow;
}
