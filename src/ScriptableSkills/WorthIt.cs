/*
 * Leaps the hero to a clicked point over 0.3 seconds, then damages enemies along the leap path.
 * Visible movers are knocked back toward the start and stunned. AfterJump does the hits and
 * schedules two follow-ups. One is a poll that swaps the flight effect for a landing effect once
 * the hero stops flying. The other, 0.3 seconds later, spawns landing effects under pushed enemies
 * that ended near the navmesh. entityToHit and landPosition carry state between these steps.
 */
using System.Collections.Generic;
using System.Linq;
using ScriptableSkills;
using UnityEngine;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using QTree;

namespace ScriptableSkills
{
	public class WorthIt : ScriptableSkill
	{
		string 			dmgStr;
		string 			pushBackRangeStr;
		
		EntityBoost 	stun;
		
		float 			pushBackRange;
		Vector3			startPos;
		Transform		flyEffect;
		Vector3			jumpEnemyPos;
		List<Entity>	entityToHit;

		public WorthIt() {}

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			dmgStr 		= GetScriptableVal(0);
			pushBackRangeStr = GetScriptableVal(1);
			stun = new EntityBoost(1f, false, BoostType.Stunned, 2f, hero, skillParent);
		}

		float customDmgScale;
		float customStun;
		float customRadius;
		Vector3 landPosition;
		public override void PostInitialize()
		{
			pushBackRange = CalcStr(pushBackRangeStr);
			customDmgScale = CustomizationValue(0) + 1f;
			customStun = CustomizationValue(1);
			customRadius = CustomizationValue(2);
			skillParent.ExplosionRange += customRadius;
			// The customized stun is added once, here, to the base 2 seconds.
			stun.activeTime += customStun;
		}

		public override bool Activate(Vector3 begin, Vector3 pos)
		{
			float airTime = 0.3f;
			Vector3 correctPos = AstarPath.active.GetNearest(pos).clampedPosition;
			if ((correctPos - pos).SqrMagnitudeXZ() > 2f) {			// smaller - dash fails, but we could land near spot player clicked, bigger - landing in nearest navmesh point may be weird.  
				pos = correctPos;
			}
			// Landing height comes from the height map whether or not the point was snapped.
			pos.y = HeightMap.GetHeight(pos);
			landPosition = pos;
			hero.Controller.SlideToPosition(pos, airTime);
			hero.Controller.FlyOverGround(1, airTime);
			skillParent.RunFunAfterTime(AfterJump, airTime);
			startPos = hero.Position;
			SpinningStrikeSupport.StopSpinning(hero.Id);	

			flyEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Fly], hero.Trans, hero.Position, hero.Trans.rotation, -1);
			return true;
		}

		private void AfterJump()
		{	
			float dmg = CalcStr(dmgStr);
			dmg = ScaleToAP(dmg) * customDmgScale;
			Vector3 dashDir = (hero.Position - startPos).normalized;
			// The line runs from just ahead of the landing point, hero radius plus ExplosionRange
			// along the leap, back to the start.
			List<Entity> victims = QuadTreeFinder.FindInLine(hero.QuadTreePosition+ new Vector2(dashDir.x, dashDir.z)*(hero.Radius + skillParent.ExplosionRange), 
			                                          new Vector2(startPos.x, startPos.z), skillParent.ExplosionRange);
			entityToHit = new List<Entity>();

			foreach (Entity entity in victims) {
				if (entity.IsTargetable && entity.EntityTeam != hero.EntityTeam) {
					entity.Controller.HandleHit(dmg, hero, skillParent, false);
					if (entity.IsVisible && entity.IsMover) {
						entityToHit.Add(entity);
						float jumpEnemyDist = (startPos - entity.Position).magnitude;
						jumpEnemyDist = Mathf.Min(pushBackRange, jumpEnemyDist);
						// Enemies near the start are pushed farther but fly lower. With
						// pushBackRange 7, an enemy 3.5 from the start gets scale 0.5, a push of
						// 5.25 and height 0.5 for 0.15 seconds. At a distance of 7 or more it
						// moves 3.5 with full height.
						float jumpEnemyTimeScale = jumpEnemyDist / pushBackRange;
						// The push goes against the leap direction, toward the start point.
						jumpEnemyPos = entity.Position - dashDir * Mathf.Lerp(pushBackRange, 3.5f, jumpEnemyTimeScale);
						entity.Controller.SlideToPosition(jumpEnemyPos, 0.3f);
						entity.Controller.FlyOverGround(1f * jumpEnemyTimeScale, 0.3f * jumpEnemyTimeScale);
						entity.Controller.HandleEntityBoost(stun);
					}
				}
			}
				
			skillParent.RunFunAfterTime(CheckStopFlyingEffect, 0.01f);

			if (entityToHit != null) {
				skillParent.RunFunAfterTime(EnemyLandEffect, 0.3f);
			}
		}

		void CheckStopFlyingEffect()
		{
			// Polls every 0.01 seconds, because the landing effect must wait until the flight
			// actually ends.
			if (hero.IsFlying) {
				skillParent.RunFunAfterTime(CheckStopFlyingEffect, 0.01f);
				return;
			}
			if (flyEffect) {
				GameObject.Destroy(flyEffect.gameObject);
			}
			EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Land], Singleton<EffectManager>.instance.trans, 
			landPosition, hero.Trans.rotation, -1);			
		}

		private void EnemyLandEffect()
		{
			foreach (Entity entity in entityToHit) {
				Vector3 pos = entity.Position;
				Vector3 correctPos = AstarPath.active.GetNearest(pos).clampedPosition;
				// Effects appear only for enemies within 1 unit of the navmesh horizontally,
				// meaning a squared distance under 1.
				if ((correctPos - pos).SqrMagnitudeXZ() < 1f) {
					pos.y = HeightMap.GetHeight(pos);
					EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.EnemyLand], Singleton<EffectManager>.instance.trans, 
				                                                         pos, Quaternion.identity, -1);
				}
			}
		}
		
		private enum UsedFX
		{
			Fly = 0,
			Land,
			EnemyLand
		}
	}
}
