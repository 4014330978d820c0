/*
 * Runs a timed transformation with a hidden companion bullet. Activate fixes the damage and the
 * end time and plays the start effect. When the bullet spawns it is hidden and Metamorph morphs
 * the hero, which applies the silence, disarm and speed boosts, hits nearby enemies once and shows
 * the bullet again. OnBulletHit deals damage only until metamorphEnd. OnBulletExplode removes the
 * speed boost, unmorphs the hero and stops the audio. If the hero is dead or world-banned, every
 * entry point force-explodes the bullet instead of carrying on.
 */
using System;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
	public class ProtectiveDome : ScriptableSkill
	{
		private string dmgStr;

		/// <summary>
		/// Damage for the current cast, computed in Activate and shared by HitInCircle and
		/// OnBulletHit.
		/// </summary>
		private float dmg;

		private float flyTime = 0.5f;


		/// <summary>
		/// Time.time at which the form ends; OnBulletHit ignores hits after this moment.
		/// </summary>
		private float metamorphEnd;

		private Vector3 targetPos;

		/// <summary>
		/// Kept in a field so OnBulletExplode can remove this exact boost. Silence and disarm are
		/// not kept and run for their full duration.
		/// </summary>
		private EntityBoost owlBoostSpeed;

		private enum UsedFX
		{
			StartEffect,
			LandEffect
		}

		private AudioEmitterManaged audioEmitter;

		private float customDmgScale;

		private float customWorktime;

		private float customRange;



		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			dmgStr = GetScriptableVal(0);
		}

		public override void PostInitialize()
		{
			base.PostInitialize();
			var i0 = CustomizationValue(0); //damage
			var i1 = CustomizationValue(1); //worktime
			var i2 = CustomizationValue(2); //Range

			// The customization value is a bonus on top of a base of 1, so 0.25 gives a multiplier
			// of 1.25.
			customDmgScale = i0 + 1;
			customWorktime = i1;
			customRange = i2;

			// Worktime and range bonuses are added to the parent skill once, so every later cast
			// reads the increased values.
			skillParent.WorkTime += customWorktime;
			skillParent.ExplosionRange += customRange;
		}

		public override bool Activate()
		{
			dmg = ScaleToAP(CalcStr(dmgStr)) * customDmgScale;
			// With WorkTime 4 and a cast at Time.time 10, metamorphEnd is 14.
			metamorphEnd = Time.time + skillParent.WorkTime;

			var fx = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int) UsedFX.StartEffect], Singleton<EffectManager>.instance.trans, hero.Position, Quaternion.identity);
			return true;
		}

		public override void OnBulletSpawn(BulletEffect bullet)
		{
			base.OnBulletSpawn(bullet);
			// The bullet stays hidden while the morph is set up, and ActivateBullet shows it again
			// afterwards.
			bullet.gameObject.SetActive(false);
			Metamorph();
		}

		void Metamorph()
		{
			// Если герой мертв, то взрываем пулю-пустышку и выходим.
			if (hero.State == EntityState.Dead || hero.IsWorldBaned)
			{
				if (lastBullet != null && !lastBullet.IsExploded)
				{
					lastBullet.gameObject.SetActive(true);
					lastBullet.ForceExplode();
				}
				return;
			}

			// The local value shadows the field, so the form lasts the parent skill's WorkTime,
			// including the customization bonus.
			float flyTime = skillParent.WorkTime;
			hero.Morph(skillParent.Morphs[0], flyTime);
			// Each boost gets its own id offset from NameHashCode (+13, +14, +15), so the three
			// boosts stay separate even though they share a display name.
			var silien = new EntityBoost(1, true, BoostType.Silenced, flyTime, (IAttackerControllable) hero, skillParent, "Owl Form", skillParent.NameHashCode + 13);
			var disarm = new EntityBoost(1, true, BoostType.Disarm, flyTime, (IAttackerControllable) hero, skillParent, "Owl Form", skillParent.NameHashCode + 14);
			// The speed bonus is half the hero's base move speed, for example +2 on a base of 4.
			owlBoostSpeed = new EntityBoost(hero.MoveSpeedBaseValue*0.5f, true, BoostType.MSpeed, flyTime, (IAttackerControllable) hero, skillParent, "Owl Form", skillParent.NameHashCode + 15);

			hero.Controller.HandleEntityBoost(disarm);
			hero.Controller.HandleEntityBoost(silien);
			hero.Controller.HandleEntityBoost(owlBoostSpeed);

			// Cleared for the whole form; OnBulletExplode sets it back.
			hero.IsTargetable = false;

			// A single burst on entry that hits enemy, targetable, non-building entities within
			// ExplosionRange, using the dmg from Activate.
			HitInCircle(skillParent.ExplosionRange);

			ActivateBullet();

			var ae = skillParent.GetAudioEvent(SkillAudioEventCode.ProtectiveDome);
			audioEmitter = Singleton<AudioManager>.instance.PlaySpecialEvent(hero, ae, hero.Trans, flyTime);
		}

		void HitInCircle(float range)
		{
			var items = QTree.QuadTreeFinder.FindCircle(new Vector2(hero.Position.x, hero.Position.z), range);
			foreach (Entity e in items)
			{
				if (e.IsTargetable && e.EntityTeam != hero.EntityTeam && !e.IsBuilding)
				{
					e.Controller.HandleHit(dmg, hero, skillParent);
				}
			}
		}

		// Если герой жив - делаем пулю активной. Иначе взрываем неактивную.
		void ActivateBullet()
		{
			if (hero.State == EntityState.Dead)
			{
				if (lastBullet != null && !lastBullet.IsExploded)
				{
					lastBullet.gameObject.SetActive(true);
					lastBullet.ForceExplode();
				}
				return;
			}
			lastBullet.gameObject.SetActive(true);
		}

		public override void OnBulletHit(IEntityControllable target)
		{
			if (hero.State == EntityState.Dead || hero.IsWorldBaned)
			{
				if (lastBullet != null && !lastBullet.IsExploded)
				{
					lastBullet.gameObject.SetActive(true);
					lastBullet.ForceExplode();
				}
				return;
			}
			// Hits that arrive after the form has run out do nothing.
			if (metamorphEnd < Time.time)
				return;
			base.OnBulletHit(target);
			if (target.EntityTeam != hero.EntityTeam && !target.IsBuilding)
			{
				target.Controller.HandleHit(dmg, hero, skillParent);
			}
		}

		public override void OnBulletExplode(Vector3 pos)
		{
			base.OnBulletExplode(pos);
			
			// Removes only the speed boost before restoring the hero's normal shape and
			// targetability.
			hero.Controller.HandleRemoveEntityBoost(owlBoostSpeed);
			hero.UnMorph();
			hero.IsTargetable = true;
			var ae = skillParent.GetAudioEvent(SkillAudioEventCode.ProtectiveDome);
			
			if (audioEmitter != null)
				audioEmitter.StopPlaying(ae);
		}

		
	}
}
