/*
 * Runs a passive resource loop that restores mana from nearby bleeding enemies and from kills. It
 * also uses mana to control Stance2. Activate returns true on each call. The bleeding count and
 * the one-mana tick are refreshed at most every half second, while the count-based restore and the
 * stance checks run on every call.
 */
using UnityEngine;
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using QTree;

namespace ScriptableSkills
{
	public class Bloodlust : ScriptableSkill
	{
		
		private float lastSearchTime;
		private int countOfBleedingUnits;
		private float lastRegenTime;
		
		IEntityControllable lastVictim;
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			hero.Controller.onHandleKill += OnHandleKill;
		}
		
		public override bool Activate()
		{
			// Searches an 8 by 8 square centred on the hero. The regen tick sits inside this
			// block, so it can run at most once per search.
			if(lastSearchTime + 0.5f < Time.time)
			{
				countOfBleedingUnits = 0;
				var find = QuadTreeFinder.FindRect(hero.Position.x - 4, hero.Position.z - 4, 8, 8);
				
				foreach(var entity in find)
				{
					if( entity.EntityTeam != hero.EntityTeam && entity.IsMover && ((IMoverControllable)entity).IsBleeding )
					{
						countOfBleedingUnits++;
					}
				}
				
				lastSearchTime = Time.time;
				
				if(lastRegenTime + 1 < Time.time)
				{
					lastRegenTime = Time.time;
					hero.LostMana -= 1;
				}
			}
			
			// This uses the last stored count, so the restore is applied once per call, not once
			// per search.
			if(countOfBleedingUnits > 0) hero.LostMana -= countOfBleedingUnits;
			
			// The skill at index 2 can be used only in Stance1 with full mana. Stance2 drains 2
			// mana per call and drops back to Stance1 once mana falls below 1.
			if(hero.Stance == (int)UsedStances.Stance1 && hero.Mana == hero.MaxMana)
			{
				hero.GetSkill(2).IsActivable = true;
			}
			else
			{
				if(hero.Stance == (int)UsedStances.Stance2)
				{
					hero.LostMana += 2;
					
					if(hero.Mana < 1) hero.Stance = (int)UsedStances.Stance1;
				}
				
				hero.GetSkill(2).IsActivable = false;
			}
			
			return true;
		}
		
		private void OnHandleKill(IEntityControllable victim, KillState killState)
		{
			// Assists restore 15 mana and kills restore 30.
			if(	killState == KillState.Assist || killState == KillState.MinionAssist || killState == KillState.Assist)
			{
				hero.LostMana -= 15;
			}
			else if(killState == KillState.Killer || killState == KillState.MinionKiller || killState == KillState.TowerKiller)
			{
				hero.LostMana -= 30;
			}
		}
		
	}
}
