/*
 * Gives every non-null teammate except the local hero an attack boost, then completes at once.
 */
using UnityEngine;
using Assets._Manager;
using Assets._Client;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;

public class DecraseAlliesDmgTutQuest : Quest
{
	#region implemented abstract members of Quest
	public override QuestType QuestType
	{
		get
		{
			return QuestType.DecraseAlliesDmgTut;
		}
	}

	protected override void OnStartQuest ()
	{
		foreach (var hero in PlayerManager.instance.LocalPlayerTeam)
		{
			if(hero == null || hero.Id == PlayerManager.instance.LocalHero.Id)
				continue;
			// The boost amount is the hero's own damage negated, and the duration is 1000000.
			EntityBoost boost = new EntityBoost(-hero.Damage, true, BoostType.Attack, 1000000f, hero, null, "QuestDmgDecrase");
			hero.Controller.HandleEntityBoost(boost);
		}
		CompleteQuest();
	}
	#endregion
}
