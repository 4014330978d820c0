/*
 * Runs a dash-and-slam skill. Activate records a flat direction and the damage. After the bullet's
 * send wait it starts DashToEnd, which slides the hero to the target over dashTime and drags any
 * movers the bullet touches. StartHitTheGround silences and turns the hero. HitTheGround, 0.2 s
 * later, stuns and damages nearby units, may raise a ring of walls, and ends the bullet. That
 * ending also stops the channel bar.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using QTree;

namespace ScriptableSkills
{
	public class Rupture : ScriptableSkill
	{
		private Vector3 end, beg;
		private Vector3 dir;
		private float dmg;
		private float lenOfWall;
		
		private float dashStartTime;
		private float dashTime = 1;
		
		private string dmgStr;
		private string lenOfWallStr;
		
		private EntityBoost stun;
		private EntityBoost selfSilence;

		private float customDmg;
		private float customWallLen;
		private float customRange;
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			dmgStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Damage);
			lenOfWallStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.WallLength);
			
			stun = new EntityBoost(1, false, BoostType.Stunned, 0.5f, hero, skillParent);
			selfSilence = new EntityBoost(1, true, BoostType.Silenced, 1f, hero, skillParent);
		}
		
		public override void PostInitialize()
		{
			customDmg = CustomizationValue(0) + 1;
			customWallLen = CustomizationValue(1);
			customRange = CustomizationValue(2);
			
			skillParent.Range += customRange;
		}
		
		public override bool Activate(Vector3 beg, Vector3 end)
		{
			// Snaps the target point to terrain height so the slide ends on the ground.
			end.y = HeightMap.GetHeight(end);
			
			this.end = end;
			this.beg = beg;
			
			dir = end - beg;
			// y is cleared before normalizing so the hero turns only on the ground plane.
			dir.y = 0;
			dir.Normalize();
			
			dmg = CalcStr(dmgStr);
			dmg = ScaleToAP(dmg) * customDmg;
			lenOfWall = CalcStr(lenOfWallStr) + customWallLen;
			
			// Each step checks IsCastingBlockedByBoostsOrDeath. If it is blocked, the bullet is
			// exploded instead of going on.
			skillParent.RunFunAfterTime(DashToEnd, skillParent.Bullet.sendWaitTime);
			
			if(SkillHeroIsLocal) 
				GUIManager.instance.GameLayout.ChannelingHUDItem.StartChanneling(skillParent.Bullet.sendWaitTime, skillParent.Icon, 0, false);
		
			return true;
		}
		
		public override void OnBulletExplode(Vector3 pos)
		{
			base.OnBulletExplode(pos);
			
			if (SkillHeroIsLocal)
				GUIManager.instance.GameLayout.ChannelingHUDItem.StopChanneling();
		}
		
		private void DashToEnd()
		{	
			if(!hero.IsCastingBlockedByBoostsOrDeath)
			{
				hero.SetTemporaryAnimationState((int)UsedHeroAnimations.Run, 1, dashTime);
				
				dashStartTime = Time.time;
				hero.Controller.SlideToPosition(end, dashTime);
				skillParent.RunFunAfterTime(StartHitTheGround, dashTime);
			}
			else
			{
				if(lastBullet != null)
					lastBullet.ForceExplode();
			}
		}
		
		public override void OnBulletHit(IEntityControllable target)
		{
			if(!target.IsMover || !target.IsTargetable || target.Id == hero.Id)
				return;
			
			// Carries the mover along the line from itself through the end point, 2 radii past it,
			// over the rest of the dash. Example: hit 0.3 s into a 1 s dash means it slides for
			// 0.7 s.
			target.Controller.SlideToPosition(end + (end - target.Position).normalized * target.Radius * 2, dashTime - (Time.time - dashStartTime));
		}
		
		private void StartHitTheGround()
		{	
			if(hero.IsCastingBlockedByBoostsOrDeath)
			{
				if(lastBullet != null && !lastBullet.IsExploded)
					lastBullet.ForceExplode();
				return;
			}
			
			hero.SetTemporaryAnimationState((int)UsedHeroAnimations.Silence, 1, 0.5f);
			hero.ChangeOnlyTargetPosition(hero.Position);
			hero.Trans.forward = dir;
			hero.Controller.HandleEntityBoost(selfSilence);
			skillParent.RunFunAfterTime(HitTheGround, 0.2f);
		}
		
		private void HitTheGround()
		{
			hero.Trans.forward = dir;
			hero.ChangeOnlyTargetPosition(hero.Position);
			
			List<Entity> find = QuadTreeFinder.FindCircle(hero.QuadTreePosition, skillParent.SecondaryRange);
			
			foreach(Entity e in find)
			{
				if(!e.IsTargetable) continue;
				
				// Every targetable unit but the hero is stunned, including allies. Only enemies
				// take damage.
				if(e.Id != hero.Id)
				{
					e.Controller.HandleEntityBoost(stun);
				}
				if(e.EntityTeam != hero.EntityTeam)
				{
					e.Controller.HandleHit(dmg, hero, skillParent);
				}
			}
			
			if(lenOfWall > 0)
			{
				int spawnCount = 6;
				float a = 0;
				// Six walls 60 degrees apart, at 0, 60 and so on up to 300 degrees, placed on the
				// SecondaryRange circle. Their first scale axis is lenOfWall.
				float aStep = 360/spawnCount;
				for(int i = 0; i < spawnCount; i++)
				{
					float x = hero.Position.x + Mathf.Sin(a * (3.14f / 180f)) * skillParent.SecondaryRange;
					float z = hero.Position.z + Mathf.Cos(a * (3.14f / 180f)) * skillParent.SecondaryRange;
					float y = HeightMap.GetHeight(x, z);
					SpawnManager.instance.CreateSpawn(skillParent, new Vector3(x, y, z), hero.Position, 
						new Vector3(lenOfWall, 1, 1), skillParent.UsedSpawns[0], null);
					a += aStep;
				}
			}
			
			// Exploding here triggers OnBulletExplode, which closes the local channel bar.
			if(lastBullet != null && !lastBullet.IsExploded)
				lastBullet.ForceExplode();
		}
		
	}
}
