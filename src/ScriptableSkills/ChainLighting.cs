/*
 * Channels a straight lightning beam from the cast point in the aimed direction, cut to the
 * skill's Range. Activate disarms the hero, fixes both beam ends and the damage, and schedules
 * StopCast after WorkTime. OnBulletSpawn starts UpdateHit, which strikes enemies in a triangle
 * every 0.5 s for as long as a bullet exists, and it also adds the hand effect, sound and
 * animation. StopCast forces the bullet to explode, and OnBulletExplode removes the disarm,
 * effect, HUD channel, sound and animation.
 */
using System;
using System.Collections.Generic;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets.game;
using UnityEngine;

namespace ScriptableSkills
{
	public class ChainLighting : ScriptableSkill
	{
		/// <summary>
		/// Damage formula from scriptable value 0, evaluated with CalcStr on each Activate rather
		/// than once here.
		/// </summary>
		private string dmg1Str;
		private Vector3 beg;
		private Vector3 end;
		private Vector2 beg2D;
		private float dmg1;
		private float dmg2;
		private float dmg3;
		private Transform triggerEffect;
		private AudioEvent audioEvent;
		private AudioEmitterManaged audioEmitter;
		private EntityBoost disarmBoost;
		private float customDmgScale;
		private float customUptime;
		private float customRange;

		public ChainLighting()
		{
		}

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			this.dmg1Str = base.GetScriptableVal(0);
			// One disarm instance reused for every cast; Activate overwrites its activeTime with
			// the current WorkTime.
			this.disarmBoost = new EntityBoost(1f, true, BoostType.Disarm, 1f, this.hero, skillParent, string.Empty, -1);
		}

		public override void PostInitialize()
		{
			base.PostInitialize();
			// Value plus one, so a customization of 0 leaves damage unchanged and 0.5 makes it 1.5
			// times.
			customDmgScale = CustomizationValue(0) + 1;
			customUptime = CustomizationValue(1);
			customRange = CustomizationValue(2);
			// Added straight onto the parent skill, so every later read of WorkTime and Range,
			// including channel length and beam end, already contains them.
			skillParent.WorkTime += customUptime;
			skillParent.Range += customRange;
		}

		public override bool Activate(Vector3 beg, Vector3 end)
		{
			this.BlockAutoTargetTillBulletExplode();
			this.disarmBoost.activeTime = this.skillParent.WorkTime;
			this.hero.Controller.HandleEntityBoost(this.disarmBoost);
			this.beg = beg;
			// Only the aimed direction is kept: beg (0,0,0), aimed (3,0,4) and Range 10 give end
			// (6,0,8), whatever distance was clicked; aiming exactly at beg gives a zero direction
			// and end equals beg.
			this.end = beg + (end - beg).normalized * this.skillParent.Range;
			this.beg2D = new Vector2(beg.x, beg.z);
			// Computed once per cast; every UpdateHit tick reuses this value.
			this.dmg1 = ScaleToAP(this.CalcStr(this.dmg1Str)) * customDmgScale;
			// StopCast runs once WorkTime has passed and forces out a bullet that has not exploded
			// yet.
			this.skillParent.RunFunAfterTime(this.StopCast, this.skillParent.WorkTime);
			this.hero.Trans.LookAt(this.end, Vector3.up);
			if (this.SkillHeroIsLocal)
			{
				PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StartChanneling(this.skillParent.WorkTime, this.skillParent.Icon, 0f, false);
			}
			return true;
		}

		public override void OnBulletSpawn(BulletEffect bullet)
		{
			base.OnBulletSpawn(bullet);
			this.UpdateHit();
			this.triggerEffect = EffectManager.CreateFxEffect<Transform>(this.skillParent.FXEffects[1], this.hero.LocalEntity.MainRendererComponent.leftHandOffsetTransform, this.hero.LocalEntity.MainRendererComponent.leftHandOffsetTransform.position, this.hero.Rotation, -1);
			this.triggerEffect.LookAt(this.end, Vector3.up);
			// The effect is parented to the moving left hand, so this component re-aims it at the
			// fixed beam end every frame.
			this.triggerEffect.gameObject.AddComponent<LookAtPosition>().targetPos = this.end;
			FindAndSetCustomizationForVFX(this.triggerEffect);
			this.audioEvent = this.skillParent.GetAudioEvent(SkillAudioEventCode.ChainLighting);
			// Infinite duration; the sound only ends through StopPlaying in OnBulletExplode.
			this.audioEmitter = Singleton<AudioManager>.instance.PlaySpecialEvent(this.hero, this.audioEvent, this.hero.Position, float.PositiveInfinity);
			this.hero.SetTemporaryAnimationState(800000, 1, skillParent.WorkTime);
		}

		private void UpdateHit()
		{
			// This return is the only way out of the 0.5 s rescheduling loop, so ticks continue
			// until lastBullet is null.
			if (this.lastBullet == null)
			{
				return;
			}
			this.skillParent.ActivationTime = NetworkManager.instance.ServerTimeInSeconds;
			this.hero.Trans.LookAt(this.end, Vector3.up);
			// LookAt tilts the hero when the beam end sits at a different height; zeroing the y of
			// forward keeps the hero upright.
			if (Mathf.Abs(this.hero.Trans.forward.y) > 0.001f)
			{
				this.hero.Trans.forward = new Vector3(this.hero.Trans.forward.x, 0f, this.hero.Trans.forward.z);
			}
			Vector3 diff = this.end - this.beg;
			// (diff.z, -diff.x) is perpendicular to the beam in the XZ plane. For diff (0,0,10)
			// and ExplosionRange 2, v is (2,0), so the triangle has its apex at beg and a base 4
			// wide across end.
			Vector2 v = new Vector2(diff.z, -diff.x).normalized * this.skillParent.ExplosionRange;
			List<Entity> entities = QTree.QuadTreeFinder.FindTriangle(new Vector2(this.end.x, this.end.z) + v, new Vector2(this.end.x, this.end.z) - v, new Vector2(this.beg.x, this.beg.z));
			foreach (Entity entity in entities)
			{
				// Allies and untargetable entities are skipped; every enemy in the triangle takes
				// the full dmg1 on each tick, with no falloff.
				if (entity.IsTargetable && entity.EntityTeam != this.hero.EntityTeam)
				{
					Vector2 target2D = new Vector2(entity.Position.x, entity.Position.z);
					float distToMain = (target2D - this.beg2D).sqrMagnitude;
					entity.Controller.HandleHit(this.dmg1, this.hero, this.skillParent);
					Transform hitEffect = EffectManager.CreateFxEffect<Transform>(this.skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, entity.Position, entity.Rotation, -1);
				}
			}
			// Rescheduled unconditionally, so the first tick happens at bullet spawn and then
			// every 0.5 s.
			this.skillParent.RunFunAfterTime(this.UpdateHit, 0.5f);
		}

		private void StopCast()
		{
			// When the bullet has already exploded, nothing happens, so the scheduled call is
			// harmless after an early end.
			if (this.lastBullet != null && !this.lastBullet.IsExploded)
			{
				this.lastBullet.ForceExplode();
			}
		}

		public override void OnBulletExplode(Vector3 pos)
		{
			base.OnBulletExplode(pos);
			if (this.triggerEffect != null)
			{
				EffectManager.ReleaseOrDestroyGameObject(this.triggerEffect);
			}
			this.triggerEffect = null;
			this.hero.Controller.HandleRemoveEntityBoost(this.disarmBoost);
			// Guarded against a missing GUI manager or HUD item, unlike the StartChanneling call
			// in Activate.
			if (this.SkillHeroIsLocal && PersistentSingleton<GUIManager>.instance != null && PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem != null)
			{
				PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StopChanneling(null);
			}
			if (this.audioEvent != null && this.audioEmitter != null)
			{
				this.audioEmitter.StopPlaying(this.audioEvent);
			}
			this.hero.SetTemporaryAnimationState(800000, 1, 0f);
		}

		/// <summary>
		/// Values match the FXEffects indices used above: 0 for hit effects and 1 for the hand
		/// trigger effect.
		/// </summary>
		private enum UsedFX
		{
			HitEffect,
			TriggerEffect
		}
	}
}
