/*
 * Scripts a kill of the local hero. It picks the nearest non-null enemy hero and sets the chosen
 * skill to level 1. It hooks the skill's bullet explosion to deal a 10000-point hit to the local
 * hero, with that enemy as the source, and then makes the enemy cast the skill at the hero. The
 * quest completes right after the cast, without waiting for the hit.
 */
using UnityEngine;
using Assets._Manager;
using Assets._Client;
using Assets._Controller;
using Assets._Controllable;
using Dispatcher = Assets._Controller.Dispatcher;

public class KillPlayerBySkillTutQuest : Quest
{
	public int skillId;
	#region implemented abstract members of Quest

	public override QuestType QuestType
	{
		get
		{
			return QuestType.KillPlayerBySkillTut;
		}
	}

	protected override void OnStartQuest ()
	{
		IHeroControllable localHero = PlayerManager.instance.LocalHero;
		IHeroControllable enemyHero = null;
		// The starting threshold is a squared distance, so only enemies closer than 1000 units can
		// be picked.
		float sqrMagnitude = 1000000f, sM;
		foreach (var enemy in PlayerManager.instance.LocalPlayerEnemyTeam)
		{
			if(enemy == null) continue;

			sM = (enemy.Position - localHero.Position).sqrMagnitude;
			if(sM < sqrMagnitude)
			{
				enemyHero = enemy;
				sqrMagnitude = sM;
			}
		}

		// With no enemy picked, the quest still completes so the sequence moves on.
		if(enemyHero == null)
		{
			Debug.LogError("No Enemy hero");
			CompleteQuest();
			return;
		}

		Skill skill = enemyHero.GetSkill(skillId);
		skill.Level = 1;
		// The damage comes from this explosion callback, not from the skill's own effect.
		skill.onCurrentBulletExplode += (pos) => { localHero.Controller.HandleHit(10000,enemyHero,skill); };

		Dispatcher.SkillParams skillParams = new Dispatcher.SkillParams();
		skillParams.targetEntity = localHero;
		skillParams.endPosition = localHero.Position;
		skillParams.startPosition = enemyHero.Position;
		enemyHero.UseSkill(skill,skillParams,true);

		CompleteQuest();
	}
	#endregion
}
