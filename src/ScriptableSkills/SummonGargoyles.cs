/*
 * Drops a meteor that slows and damages enemies, then summons a gargoyle that blasts nearby
 * enemies when it dies. It also keeps a passive Debris armor and magic-resist stack growing on the
 * hero. Activate fixes damage and slow and plays the meteor effect. OnBulletExplode stores the
 * spot and, after a short delay, asks SpawnManager for the gargoyle, whose death handler runs the
 * blast. The debris boosts are built in DebrisInit one second after PostInitialize, and a
 * 10-second loop started by OnEnableSkill adds stacks to the hero.
 */
using System;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
	public class SummonGargoyles : ScriptableSkill
	{
		private string gargoyleCountStr;

		private string skyDamageStr;

		private string slowFactorStr;

		private string spawnName;

		private enum UsedFx
		{
			Meteor,
			Blast
		}

		private float dmg;

		private float slowFactor;

		private EntityBoost golemStackA;

		private EntityBoost golemStackR;

		private EntityBoost slow;

		private ISpawnControllable lastGargoyle;

		private Vector3 lastBulletExplodePos;

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			gargoyleCountStr = GetScriptableVal(0);
			skyDamageStr = GetScriptableVal(1);
			slowFactorStr = GetScriptableVal(2);
			spawnName = GetScriptableVal(3);
			// Begins with value 0; OnBulletHit sets the value for each target, and PostInitialize
			// lengthens the 2-second duration.
			slow = new EntityBoost(0, false, BoostType.MSpeed, 2, hero, skillParent);
		}

		private float customDmgScale;

		private float customSlow;

		private float customRadius;

		public override void PostInitialize()
		{
			base.PostInitialize();
			// Debris setup is delayed by a second, so the debris boosts stay null until then.
			skillParent.RunFunAfterTime(DebrisInit, 1);

			var i0 = CustomizationValue(0); //damage
			var i1 = CustomizationValue(1); //slow
			var i2 = CustomizationValue(2); //Range

			customDmgScale = i0 + 1;

			customSlow = i1;
			customRadius = i2;

			skillParent.ExplosionRange += customRadius;
			slow.activeTime += customSlow;
		}

		void DebrisInit()
		{
			// Both boosts share the name "Debris" and a single id and are tied to skill index 3,
			// with a very long duration.
			golemStackR = new EntityBoost(0.01f, true, BoostType.Armor, 10000, hero, hero.GetSkill(3), "Debris", skillParent.NameHashCode + 11, 20);
			golemStackA = new EntityBoost(0.01f, true, BoostType.MagicResist, 10000, hero, hero.GetSkill(3), "Debris", skillParent.NameHashCode + 11, 20);

			hero.LocalEntity.onStateChanged += delegate (EntityState before, EntityState after, IEntityControllable entity)
			{
				if (after == EntityState.Dead)
				{
					// On death all debris is removed, and half of the counted stacks are added
					// back: for example, 10 counted stacks lead to 5 re-added pairs.
					var c = GetStackCount("Debris", hero.ArmorBoosts)/2;
					hero.Controller.HandleRemoveEntityBoost(golemStackA);
					hero.Controller.HandleRemoveEntityBoost(golemStackR);
					for (var i = 0; i < c; i++)
					{
						hero.Controller.HandleEntityBoost(golemStackA);
						hero.Controller.HandleEntityBoost(golemStackR);
					}
				}
			};
		}

		public override void OnEnableSkill(Skill skill)
		{
			base.OnEnableSkill(skill);
			// Starts the loop that adds a pair of debris stacks every 10 seconds.
			skillParent.RunFunAfterTime(UpdateDebrisGrab, 10);
		}

		void UpdateDebrisGrab()
		{
			// The check skips loop ticks that come before DebrisInit has built the boosts, and the
			// loop keeps rescheduling itself either way.
			if (golemStackA != null)
			{
				hero.Controller.HandleEntityBoost(golemStackA);
				hero.Controller.HandleEntityBoost(golemStackR);
			}
			skillParent.RunFunAfterTime(UpdateDebrisGrab, 10);
		}

		public override bool Activate(Vector3 pos)
		{
			dmg = CalcStr(skyDamageStr);
			dmg = ScaleToAP(dmg) * customDmgScale;
			slowFactor = CalcStr(slowFactorStr);
			// Puts the effect on the ground height at the target point.
			pos.y = HeightMap.GetHeight(pos);
			var fx = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Meteor], Singleton<EffectManager>.instance.trans, pos, Quaternion.identity);
			FindAndSetCustomizationForVFX(fx);
			return true;
		}

		public override void OnBulletHit(IEntityControllable target)
		{
			base.OnBulletHit(target);
			if (target.EntityTeam != hero.EntityTeam && !target.IsBuilding)
			{
				if (target.IsMover)
				{
					var mover = (IMoverControllable) target;
					// The slow is a share of base move speed: a factor of 0.3 on a base of 4 gives
					// -1.2. The single shared boost object is updated for each target.
					slow.val = -mover.MoveSpeedBaseValue*slowFactor;
					target.Controller.HandleEntityBoost(slow);
				}
				target.Controller.HandleHit(dmg, hero, skillParent);
			}
		}

		public override void OnBulletExplode(Vector3 pos)
		{
			base.OnBulletExplode(pos);
			
			// The position is kept in a field because SpawnGargoyle runs 0.05 seconds later
			// without arguments, so a newer explosion in that gap overwrites it.
			lastBulletExplodePos = pos;
			skillParent.RunFunAfterTime(SpawnGargoyle, 0.05f);
		}

		void SpawnGargoyle()
		{
			Singleton<SpawnManager>.instance.CreateSpawn(skillParent, lastBulletExplodePos, spawnName, OnGargoyleSpawn);
		}
		
		

		public void OnGargoyleSpawn(ISpawnControllable spawn)
		{
			lastGargoyle = spawn;
			// The handler is removed before it is added, so each gargoyle has at most one death
			// subscription from this skill.
			lastGargoyle.onDeath -= OnGargoyleDeath;
			lastGargoyle.onDeath += OnGargoyleDeath;
		}

		public void OnGargoyleDeath(IEntityControllable gargoyle)
		{
			// Unsubscribes first, then runs the blast with the dmg from the latest Activate.
			gargoyle.onDeath -= OnGargoyleDeath;
			OnGargoyleDeathExplode(gargoyle);
		}
		
		void OnGargoyleDeathExplode(IEntityControllable gargoyle)
		{
			var enList = QuadTreeFinder.FindCircle(new Vector2(gargoyle.Position.x, gargoyle.Position.z), skillParent.ExplosionRange);
			foreach (Entity e in enList)
			{
				// Buildings, allies, untargetable entities and entities already dead are skipped.
				if (e.IsTargetable && e.EntityTeam != hero.EntityTeam && !e.IsBuilding && e.State != EntityState.Dead)
				{
					e.Controller.HandleHit(dmg, hero, skillParent);
				}
			}
			EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int) UsedFx.Blast], Singleton<EffectManager>.instance.trans, gargoyle.Position, Quaternion.identity);
		}
	}
}
