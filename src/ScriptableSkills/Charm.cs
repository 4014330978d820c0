/*
 * Teleports the hero and triggers a nova, and also shares damage and healing as a passive.
 * Activate snaps the target point to the nearest pathfinding node and the terrain height, plays
 * teleport effects at both ends and a nova at the destination, and moves the hero there. FirstHit
 * then damages and slows enemies in ExplosionRange. PostInitialize subscribes to the hero's hit
 * and support events. Qualifying damage to the hero is echoed at 15% to nearby allied heroes, and
 * support is capped or scaled before being relayed to them. Both handlers share one 0.01 s
 * throttle timestamp.
 */
using Assets._Common;
using System;
using System.Collections.Generic;
using Assets._Effects.Skills.ScriptableSkills;
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
	public class Charm : ScriptableSkill, IMakesDamage 
	{
		string dmgStr;
		string slowFactorStr;

		enum UsedFX { Teleport = 0, Nova = 1 }

		float dmg;
		float slowFactor;
		/// <summary>
		/// One boost object is reused for every slowed target. Its val is overwritten before each
		/// HandleEntityBoost call.
		/// </summary>
		EntityBoost slow;

		Vector2 targetPos2D;

		float lastHandleEffectTime;

		float customDmg;
		float customRange;
		float customRadius;

		Vector3 moveV;

		float IMakesDamage.Damage
		{
			get { return CalcFullDmg(); }
		}

		public override void Initialize (string[] commands, Skill skillParent)
		{
			base.Initialize (commands, skillParent);

			dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
			slowFactorStr = GetScriptableVal(SkillDescriptionStatisticType.Slow);

			// Created with value 0. FirstHit sets the real slow per target.
			slow = new EntityBoost(0f, false, BoostType.MSpeed, 3, hero, skillParent);
		}

		void InitCustomization()
		{
			// This is a multiplier: a customization value of 0 leaves the damage unchanged.
			customDmg = CustomizationValue (0) + 1f;
			customRange = CustomizationValue (1);
			customRadius = CustomizationValue (2);

			skillParent.Range += customRange;
			skillParent.ExplosionRange += customRadius;
		}

		public override bool Activate(Vector3 pos)
		{
			pos = AstarPath.active.GetNearest (pos).clampedPosition;
			pos.y = HeightMap.GetHeight (pos);

			// FirstHit uses this displacement to push the hero back from an enemy it lands on.
			moveV = pos - hero.Position;

			EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Teleport], 
			                  Singleton<EffectManager>.instance.trans,
			                  hero.Position,
			                  Quaternion.identity,
			                  -1);

			EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Teleport], 
			                  Singleton<EffectManager>.instance.trans,
			                  pos,
			                  Quaternion.identity,
			                  -1);

			Transform t = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Nova], 
			                  Singleton<EffectManager>.instance.trans,
			                  pos,
			                  Quaternion.identity,
			                  -1);

			FindAndSetCustomizationForVFX (t);

			hero.FixedPosition = pos;

			dmg = CalcFullDmg();
			slowFactor = CalcStr(slowFactorStr);

			targetPos2D = new Vector2(pos.x, pos.z);

			FirstHit();

			return true;
		}

		void FirstHit()
		{
			// Starts at 1000 and is compared against squared distances measured from the hero's
			// new position.
			float nearestDist = 1000f;
			Entity nearest = null;

			List<Entity> lst = QTree.QuadTreeFinder.FindCircle(targetPos2D, skillParent.ExplosionRange);
			foreach (Entity entity in lst)
			{
				if (entity.IsTargetable && entity.EntityTeam != hero.EntityTeam)
				{
					entity.Controller.HandleHit (dmg, hero, skillParent);
					if(entity.IsMover)
					{
						// The slow scales with the target's base speed. A slowFactor of 0.3 on a
						// base speed of 5 gives -1.5.
						slow.val = -slowFactor * ((Mover)entity).MoveSpeedBaseValue;
						entity.Controller.HandleEntityBoost(slow); 
					}

					float dist = (hero.Position - entity.Position).sqrMagnitude;
					if (dist < nearestDist)
					{
						nearestDist = dist;
						nearest = entity;
					}
				}
			}

			// A squared distance under 1 means an enemy is within 1 unit. The hero then steps back
			// one unit along the teleport direction and faces that enemy. A zero moveV normalizes
			// to zero, so the hero does not move.
			if (nearestDist < 1f)
			{
				hero.FixedPosition -= moveV.normalized;
				hero.Trans.LookAt(nearest.Position);
			}
		}

		public override void PostInitialize ()
		{
			hero.Controller.onHandleHit += OnHandleHit;
			hero.Controller.onHandleSupport += OnHandleSupport;

			InitCustomization();
		}

		void OnHandleHit (float dmg, IAttackerControllable attacker, Skill skill)
		{
			// Ignores hits under 8 or over 1000, and any hit within 0.01 s of the last handled hit
			// or support.
			if (dmg < 8f || lastHandleEffectTime + 0.01f > Time.time || dmg > 1000f)
				return;

			lastHandleEffectTime = Time.time;

			List<Entity> lst = QTree.QuadTreeFinder.FindRect(hero.QuadTreePosition, 10f);
			foreach(Entity entity in lst)
			{
                if (entity.IsTargetable && entity.Id != hero.Id && entity.EntityType == EType.Hero && entity.EntityTeam == hero.EntityTeam)
				{
					// For example, 100 damage taken echoes 15 damage to each allied hero within
					// the 10-unit rectangle. The hero itself is excluded.
					entity.Controller.HandleHit(dmg * 0.15f, 
					                            attacker,
					                            skill, false);
				}
			}
		}

		void OnHandleSupport (float heal, IAttackerControllable supporter, Skill skill)
		{
            // Skips support from healing towers, support during the shared throttle window, and
            // values below -1000.
            if (supporter.EntityType == EType.HealingTower || lastHandleEffectTime + 0.01f > Time.time || heal < -1000f)
				return;

			lastHandleEffectTime = Time.time;

			// Positive support is capped at 5% of max life, so MaxLife 2000 caps it at 100.
			// Negative support is scaled to 15%, so -40 becomes -6.
			if (heal > hero.MaxLife * 0.05f) 
			{
				heal = hero.MaxLife * 0.05f;
			}

			if (heal < 0f) 
			{
				heal *= 0.15f;
			}

			List<Entity> lst = QTree.QuadTreeFinder.FindRect(hero.QuadTreePosition, 10f);
			foreach(Entity entity in lst)
			{
                if (entity.IsTargetable && entity.Id != hero.Id && entity.EntityType == EType.Hero && entity.EntityTeam == hero.EntityTeam)
				{
					entity.Controller.HandleSupport(heal, 
					                            supporter,
					                            skill);
				}
			}
		}

		/// <summary>
		/// Evaluates the damage formula, scales it by AP and applies the customization multiplier.
		/// Activate and IMakesDamage.Damage both use it.
		/// </summary>
		float CalcFullDmg()
		{
			return ScaleToAP(CalcStr(dmgStr)) * customDmg; 
		}
	}
}
