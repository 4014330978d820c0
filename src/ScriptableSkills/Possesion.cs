/*
 * Skill for a hero whose Sisters stacks, held as AbilityPower boosts, decide whether the hero's
 * skill 0 can be used. Each cast spends a stack and cuts the target's armor and magic resist. When
 * the bullet spawns, a sister is spawned and damage plus mana drain land every second until the
 * victim dies, leaves maxRange or the work time ends. The stack then returns after a delay. Each
 * hero's active possessions sit in the static SkillManager.BansheePossesions table keyed by hero
 * id. OnEnableSkill must run before Activate, which reads that table. While fewer than two stacks
 * are held, a passive loop grants life and mana regen divided by stacks plus one.
 */
namespace ScriptableSkills
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using Assets._Controllable.BasicEntity;
	
	public class PossesionData
	{
		public IEntityControllable victim;
		public ISpawnControllable sister;
		public float finishTime;
	}
	
	public class Possesion : ScriptableSkill
	{
		/// <summary>
		/// Formula strings from commands 0 to 6, evaluated with CalcStr at the time of use rather
		/// than here; commands 7 is the sister spawn name.
		/// </summary>
		string hpRegenStr;
		string manaRegenStr;
		string dmgStr;
		string manaLossStr;
		string armResistLossStr;
		string maxRangeStr;
		string regainStackTimeStr;
		string sisterSpawnName;
		
		/// <summary>
		/// Regen boosts applied by UpdatePassiveBoost, kept so they can be removed once stacks
		/// reach two.
		/// </summary>
		List<Assets._Controllable._EntityPreferences.EntityBoost> regenBoosts;
		
		float dmg;
		float manaLoss;
		float maxRange;
		
		/// <summary>
		/// Target of the latest Activate, read when the bullet spawns.
		/// </summary>
		IEntityControllable lastTarget;
		
		public Possesion()
		{
		}
		
		/// <summary>
		/// Inherited from Skill
		/// </summary>
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			// initialize variables
			hpRegenStr = commands[0];
			manaRegenStr = commands[1];
			dmgStr = commands[2];
			manaLossStr = commands[3];
			armResistLossStr = commands[4];
			maxRangeStr = commands[5];
			regainStackTimeStr = commands[6];
			sisterSpawnName = commands[7];
			
			// Grants the starting two stacks a second after initialization.
			skillParent.RunFunAfterTime(InitSisters, 1f);
		}
		
		public override void OnEnableSkill (Skill skill)
		{
			UpdatePassiveBoost();
			if(SkillManager.BansheePossesions == null)
				SkillManager.BansheePossesions = new Hashtable();
		}
		
		void InitSisters()
		{
			ChangeSistersStacks(hero, 2);
		}
		
		void UpdatePassiveBoost()
		{
			// Until the skill has a level, polls every 3 seconds.
			if(skillParent.Level == 0)
			{
				skillParent.RunFunAfterTime(UpdatePassiveBoost, 3f);
				return;
			}
			
			int stackCount = ScriptableSkill.GetStackCount("Sisters", hero.AbilityPowerBoosts);
			// At two stacks the regen is removed. Otherwise a new list replaces the field on each
			// pass: stackCount 1 with hpRegen 10 gives 10 / 2 = 5.
			if(stackCount == 2)
			{
				if(regenBoosts != null) hero.Controller.HandleRemoveEntityBoosts(regenBoosts);
				skillParent.RunFunAfterTime(UpdatePassiveBoost, 2f);
				return;
			}
			
			//new list
			regenBoosts = new List<Assets._Controllable._EntityPreferences.EntityBoost>
			{
				new Assets._Controllable._EntityPreferences.EntityBoost(CalcStr(hpRegenStr)/(stackCount+1f), true, Assets._Controllable._EntityPreferences.BoostType.LifeRegen, 10000f, hero, skillParent, "Possesion", skillParent.NameHashCode + 10, 1),
				new Assets._Controllable._EntityPreferences.EntityBoost(CalcStr(manaRegenStr)/(stackCount+1f), true, Assets._Controllable._EntityPreferences.BoostType.ManaRegen, 10000f, hero, skillParent, "Possesion", skillParent.NameHashCode + 10, 1)
			};
			
			hero.Controller.HandleEntityBoosts(regenBoosts);
			skillParent.RunFunAfterTime(UpdatePassiveBoost, 2f);
		}
		
		/// <summary>
		/// Activate skill targetting on certain target
		/// </summary>
		public override bool Activate(IEntityControllable target)
		{
			if(!target.IsMover)
			{
				ShowSkillMessage(Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.CAN_TARGET_ONLY_LIVING));
				return false;
			}
			// A hero can't possess the same victim twice at once; the as-cast yields null when the
			// hero has no entry.
			List<PossesionData> playerData = SkillManager.BansheePossesions[hero.Id] as List<PossesionData>;
			if(playerData != null)
			{
				foreach(PossesionData data in playerData)
					if(data.victim.Id == target.Id)
					{
						ShowSkillMessage(Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.CANNOT_SEND_NEXT_BANSHEE));
						return false;
					}
			}
			lastTarget = target;
			
			// Spends one stack; when none remain, the hero's skill 0 becomes unactivable.
			ChangeSistersStacks(hero, -1);
			
			dmg = CalcStr(dmgStr);
			dmg = ScaleToAP(dmg);
			manaLoss = CalcStr(manaLossStr);
			
			// Both debuffs subtract the same amount, CalcStr(armResistLossStr), for WorkTime.
			Assets._Controllable._EntityPreferences.EntityBoost magRes = new Assets._Controllable._EntityPreferences.EntityBoost(-CalcStr(armResistLossStr), false, Assets._Controllable._EntityPreferences.BoostType.MagicResist, skillParent.WorkTime, hero, skillParent, string.Empty, -1, 1);
			Assets._Controllable._EntityPreferences.EntityBoost arm  = new Assets._Controllable._EntityPreferences.EntityBoost(magRes.val, false, Assets._Controllable._EntityPreferences.BoostType.Armor, skillParent.WorkTime, hero, skillParent, string.Empty, -1, 1);
			target.Controller.HandleEntityBoost(magRes);
			target.Controller.HandleEntityBoost(arm);
			
			// dmg, manaLoss and maxRange are fields, so a new cast changes them for every running
			// possession of this skill instance.
			maxRange = CalcStr(maxRangeStr);
			
			return true;
		}
		
		public override void OnBulletSpawn(BulletEffect bullet)
		{
			base.OnBulletSpawn(bullet);
			
			// The possession record and the damage loop begin here, using lastTarget from
			// Activate.
			PossesionData data = CreatePossesionData();
			
			UpdateDamage(data);
		}
		
		PossesionData CreatePossesionData()
		{
			List<PossesionData> playerData = null;
			if(!SkillManager.BansheePossesions.ContainsKey(hero.Id))
			{
				playerData = new List<PossesionData>();
				SkillManager.BansheePossesions[hero.Id] = playerData;
			}
			else playerData = (List<PossesionData>)SkillManager.BansheePossesions[hero.Id];
			
			PossesionData data = new PossesionData();
			
			data.victim = lastTarget;
			data.finishTime = Time.time + skillParent.WorkTime;
			
			// The sister spawns at the hero, aimed at the victim, with the victim id as its only
			// command, and lives for WorkTime. The record is added even if no spawn is made.
			ISpawnControllable spawn = Singleton<SpawnManager>.instance.CreateSpawn(skillParent, hero.Position, lastTarget.Position, Vector3.one, sisterSpawnName, null);
			if(spawn != null)
			{
				string[] cmds = {lastTarget.Id.ToString()};
				spawn.Commands = cmds;
				spawn.LifeTime = skillParent.WorkTime;
			}
			
			playerData.Add(data);
			return data;
		}
		
		void CheckPossesionList()
		{
			List<PossesionData> playerData = SkillManager.BansheePossesions[hero.Id] as List<PossesionData>;
			if(playerData != null)
			{
				// Removes finished entries in place; --i rechecks the entry that moved into slot
				// i.
				for(int i = 0; i < playerData.Count; ++i)
				{
					PossesionData data = playerData[i];
					if((data.victim.Position - hero.Position).sqrMagnitude > maxRange*maxRange || data.victim.State == EntityState.Dead || data.finishTime < Time.time)
					{
						playerData.RemoveAt(i);
						--i;
					}
				}
			}
		}
		
		void UpdateDamage(object possesionData)
		{
			PossesionData data = (PossesionData)possesionData;
			// Ends on the same three conditions as CheckPossesionList, comparing squared
			// distances. The stack returns after CalcStr(regainStackTimeStr) seconds.
			if((data.victim.Position - hero.Position).sqrMagnitude > maxRange*maxRange || data.victim.State == EntityState.Dead || data.finishTime < Time.time)
			{
				skillParent.RunFunAfterTime(RegainStack, CalcStr(regainStackTimeStr));
				CheckPossesionList();
				return;
			}
			// The first tick lands at once when the bullet spawns, then every second; heroes also
			// lose manaLoss mana per tick.
			data.victim.Controller.HandleHit(dmg, hero, skillParent, false);
			
			if(data.victim.EntityType == EType.Hero)
				((IHeroControllable)data.victim).LostMana += manaLoss;
			
			skillParent.RunFunAfterTime(UpdateDamage, 1f, possesionData);
		}
		
		void RegainStack()
		{
			ChangeSistersStacks(hero, 1);
		}
		
		public static void ChangeSistersStacks(IHeroControllable hero, int change)
		{
			int stackCount = ScriptableSkill.GetStackCount("Sisters", hero.AbilityPowerBoosts);
			// One stack is an AbilityPower boost of 20 tied to the hero's skill 3, with id
			// NameHashCode + 10.
			Assets._Controllable._EntityPreferences.EntityBoost undInc = new Assets._Controllable._EntityPreferences.EntityBoost(
				20f, true, Assets._Controllable._EntityPreferences.BoostType.AbilityPower, 10000f,
			    hero, hero.GetSkill(3), "Sisters", hero.GetSkill(3).NameHashCode + 10, 2);
			// A decrease removes the boost through HandleRemoveEntityBoost, then adds back
			// stackCount + change copies: 2 stacks with change -1 re-add 1. An increase just adds
			// change copies.
			if(change < 0)
			{
				hero.Controller.HandleRemoveEntityBoost(undInc);
				for(int i = 0; i < (stackCount + change); ++i) hero.Controller.HandleEntityBoost(undInc);
			}
			else
			{
				for(int i = 0; i < change; ++i) hero.Controller.HandleEntityBoost(undInc);
			}
			
			// Skill 0 is usable only while a stack remains; the stack display is created when
			// rising from zero.
			if(stackCount + change > 0)
			{
				hero.GetSkill(0).IsActivable = true;
				if(stackCount == 0) EffectManager.CreateStack("Sisters", hero);
			}
			else hero.GetSkill(0).IsActivable = false;
		}
		
		/// <summary>
		/// Returns null when the hero has no entry.
		/// </summary>
		public static List<PossesionData> GetPossesionList(int heroId)
		{
			return SkillManager.BansheePossesions[heroId] as List<PossesionData>;
		}
	}
}
