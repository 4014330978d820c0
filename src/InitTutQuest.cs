/*
 * One-shot setup step that clears the local hero's life-regeneration stats and completes
 * immediately.
 */
using UnityEngine;
using Assets._Manager;
using Assets._Controllable;

public class InitTutQuest : Quest
{
	#region implemented abstract members of Quest

	public override QuestType QuestType
	{
		get
		{
			return QuestType.InitTut;
		}
	}

	protected override void OnStartQuest ()
	{
		IHeroControllable hero = PlayerManager.instance.LocalHero;
		hero.LocalEntity.ClearLifeRegenStats();
		CompleteQuest();
	}
	#endregion
}
