/*
 * Runs a three-wave ground slam. Activate computes damage, stops the hero in place, starts the
 * sound and the visual effect, and fires the first wave. EmitWaves then calls itself every 0.65 s.
 * Each wave has a larger radius and more damage, and the later waves also slow enemies. The waves
 * end early if the hero is stunned, banned, forced to move or dead.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets._Manager;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;

namespace ScriptableSkills
{
	public class Earthquake : ScriptableSkill
	{
	
		private float dmg;
		private string dmgStr;
		private int waveCounter;
		/// <summary>
		/// This one boost is shared by every slowed enemy. Its val is rewritten just before each
		/// HandleEntityBoost call.
		/// </summary>
		private EntityBoost slow;
		AudioEvent audioEvent;
		
		private float customDmg;
		private float customRadius;
		private float customSlowTime;
		
		private Autodestroy effectAutodestroy;
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			dmgStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Damage);
			slow = new EntityBoost(0, false, BoostType.MSpeed, 1f, hero, skillParent);
		}
		
		/// <summary>
		/// Relies on Initialize having created slow. Damage and radius customizations become
		/// multipliers, for example 0.2 gives 1.2x.
		/// </summary>
		public override void PostInitialize()
		{
			customDmg = CustomizationValue(0) + 1;
			customRadius = CustomizationValue(1) + 1;
			customSlowTime = CustomizationValue(2);
			
			slow.activeTime += customSlowTime;
			skillParent.ExplosionRange *= customRadius;
		}
		
		public override bool Activate()
		{
			dmg = CalcStr(dmgStr);
			dmg = ScaleToAP(dmg) * customDmg;
			
			waveCounter = 0;
			EmitWaves();
			// Setting the move target to the current position holds the hero still while it
			// channels.
			hero.MoveTargetPositionNonSync = hero.Position;
			
			audioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.TrollEarthquke);
			Singleton<AudioManager>.instance.PlaySpecialEvent(hero, audioEvent, hero.Trans, skillParent.WorkTime);
			
			effectAutodestroy = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], EffectManager.Transform, hero.Position, Quaternion.identity).GetOrAddComponent<Autodestroy>();
			effectAutodestroy.liveTime = 1.98f;
			FindAndSetCustomizationForVFX(effectAutodestroy.transform);
			effectAutodestroy.onAutoDestroy += onEffectAutodestroy;
			
			if(SkillHeroIsLocal) 
				GUIManager.instance.GameLayout.ChannelingHUDItem.StartChanneling(effectAutodestroy.liveTime, skillParent.Icon);
			return true;
		}
		
		private void onEffectAutodestroy(GameObject arg1, Autodestroy arg2)
		{
			GUIManager.instance.GameLayout.ChannelingHUDItem.StopChanneling();
		}
		
		private void EmitWaves()
		{
			// Wave three, or any interruption, ends the bullet and releases the effect early.
			if(waveCounter >= 3 || hero.IsStunned || hero.IsWorldBaned || hero.IsForcedToMove || hero.State == EntityState.Dead)
			{
				if(lastBullet != null && !lastBullet.IsExploded)
					lastBullet.ForceExplode();
				if(effectAutodestroy != null)
					effectAutodestroy.Release();
				return;
			}
				
			waveCounter++;
			
			// The radius grows by half a unit per wave. With ExplosionRange 4 the waves reach 4,
			// 4.5 and 5.
			List<Entity> find = QuadTreeFinder.FindCircle(hero.QuadTreePosition, skillParent.ExplosionRange + ((1f/2f) * (waveCounter - 1)));
			
			foreach(Entity e in find)
			{
				if(!e.IsTargetable || e.EntityTeam == hero.EntityTeam) continue;
				
				e.Controller.HandleHit(dmg + 10 * (waveCounter - 1) * customDmg, hero, skillParent);
				
				if(e.IsMover == true && waveCounter > 1)
				{
					Mover enemy = (Mover)e;
					// Wave 1 does not slow. Wave 2 removes 33% of base move speed and wave 3
					// removes 66%. Example: base speed 6 gives -1.98 on wave 2.
					slow.val = -enemy.MoveSpeedBaseValue * ((waveCounter == 2)? 0.33f : 0.66f);
					enemy.Controller.HandleEntityBoost(slow);
				}
			}
			
			
			if(waveCounter < 3) skillParent.RunFunAfterTime(EmitWaves, 0.65f);				
		}
		
	}
}
