/*
 * Turns the hero into a spinning attacker. Activate fixes damage and disarms the hero. The bullet
 * spawn starts a loop that hits every targetable enemy within ExplosionRange each half second. The
 * bullet's explosion undoes the disarm, stance, item lock and sound. The loop forces the bullet to
 * explode when the hero is stunned or dead.
 */
using QTree;
using UnityEngine;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
	public class SpinningStrike : ScriptableSkill
	{
		string dmgStr;
		EntityBoost confusion, selfDisarm;
		float dmg;
		AudioEvent audioEvent;

		public SpinningStrike() {}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);

			dmgStr 	    	= GetScriptableVal(0);
			confusion 		= new EntityBoost(1f, false, BoostType.Confusion, 2f, hero, skillParent);
			// The huge duration keeps the disarm in place until OnBulletExplode removes it
			// explicitly.
			selfDisarm		= new EntityBoost(1f, false, BoostType.Disarm, 1e+5f, hero, skillParent, "Spinning Strike");
			((Hero)hero.LocalEntity).onStanceChange 	+= OnStanceChange;
		}

		float customDmgScale;
		float customWorktime;
		float customRadius;
		AudioEmitterManaged audioEmitter;
		public override void PostInitialize()
		{
			base.PostInitialize();
			customDmgScale = CustomizationValue(0) + 1f;
			customWorktime = CustomizationValue(1);
			customRadius = CustomizationValue(2);
			skillParent.ExplosionRange += customRadius;
			skillParent.WorkTime += customWorktime;
		}

		void OnStanceChange(IEntityControllable entity, int before, int after)
		{
			// Activate switches stance from 0 to 1 before OnBulletSpawn stores the new emitter, so
			// this stops a sound still referenced from an earlier spin.
			if (before == 0 && after == 1 && audioEvent != null && audioEmitter != null) {
				audioEmitter.StopPlaying(audioEvent);
			}
		}

		public override bool Activate()
		{
			dmg = CalcStr(dmgStr);
			dmg = ScaleToAP(dmg) * customDmgScale;
			hero.Controller.HandleEntityBoost(selfDisarm);
			hero.Stance = 1;
			return true;
		}

		public override void OnBulletSpawn(BulletEffect bullet)
		{
			base.OnBulletSpawn(bullet);
			SpinningStrikeSupport.StartSpinning(hero.Id, bullet);
			// Items stay locked until OnBulletExplode unlocks them.
			hero.ConsumableInventory.ItemsLocked = true;
			hero.SetTemporaryAnimationState(600000, 1, 1000);
			audioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.ZoltanSpinning);
			audioEmitter = Singleton<AudioManager>.instance.PlaySpecialEvent(hero, audioEvent, hero.Trans, skillParent.WorkTime);
			HitUpdate();
		}

		void HitUpdate()
		{
			// A null lastBullet stops the loop without forcing any explosion.
			if (hero.IsStunned || lastBullet == null || hero.State == EntityState.Dead) {
				if (lastBullet) {
					lastBullet.ForceExplode();
				} 
				return;
			}

			System.Collections.Generic.List<Entity> victims = QuadTreeFinder.FindCircle(new Vector2(hero.Position.x, hero.Position.z), skillParent.ExplosionRange);
			foreach (Entity entity in victims) {
				if (entity.IsTargetable && entity.EntityTeam != hero.EntityTeam) {
					entity.Controller.HandleHit(dmg, hero, skillParent, false);
				}
			}

			// Reschedules itself every 0.5 seconds. Damage uses the value fixed at activation.
			skillParent.RunFunAfterTime(HitUpdate, 0.5f);
		}

		public override void OnBulletExplode(Vector3 pos)
		{
			base.OnBulletExplode(pos);
			hero.Controller.HandleRemoveEntityBoost(selfDisarm);
			hero.Stance = 0;
			hero.ConsumableInventory.ItemsLocked = false;
			// The skill's activation time is reset to the moment the spin ends.
			skillParent.ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
			hero.SetTemporaryAnimationState(600000, 1, 0);

			if (audioEvent != null) {
				if (audioEmitter != null) {
					audioEmitter.StopPlaying(audioEvent);
				}
				AudioEvent spinningStopSound = skillParent.GetAudioEvent(SkillAudioEventCode.ZoltanSpinningStop);
				Singleton<AudioManager>.instance.PlaySpecialEvent(hero, spinningStopSound, hero.Position, float.PositiveInfinity);
			}
		}
	}
}
