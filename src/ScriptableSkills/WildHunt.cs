/*
 * Channels a cast, then holds an area around the hero's position for WorkTime, dealing repeated
 * damage to enemies and binding every unit that enters. Activate shows the channel and the cast
 * effect until the bullet is sent; OnBulletExplode starts the hunt through StartHunt, which
 * creates a SkillTrigger area. OnTrigger damages enemies and, on first contact, buffs allied units
 * or silences and reduces the armor of enemy units, then follows their moves. OnPositionChange
 * pulls any followed unit that leaves the circle back inside, and OnSkillFinish drops all of them
 * when the trigger is destroyed.
 */
using System;
using System.Collections.Generic;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
	public class WildHunt : ScriptableSkill
	{
		/// <summary>
		/// Equal to the 0.5f passed to SkillTrigger.Initialize in StartHunt.
		/// </summary>
		private const float triggerInterval = 0.5f;
		private string armorDebuffStr;
		private string dmgStr;
		private EntityBoost armorDebuff;
		private EntityBoost silence;
		private EntityBoost dmgBuff;
		private EntityBoost powerBuff;
		private float customArmorDebuff;
		private float customUptime;
		private float customBonusForArmy;
		/// <summary>
		/// In Time.time. Every boost given during the hunt lasts until this moment, no matter when
		/// a unit joins.
		/// </summary>
		private float huntEndTime;
		private float armorDebufFactor;
		private float dmg;
		/// <summary>
		/// Every mover that entered the area, allies and enemies. Entries stay for the whole hunt,
		/// so a unit unbound on death or teleport is not bound again; the set becomes null when the
		/// hunt ends.
		/// </summary>
		private HashSet<Entity> targets;
		private Vector2 startPos2D;
		private Autodestroy castAutodestroy;
		private Autodestroy drakkarAutodestroy;
		private AudioEvent audioEvent;
		private AudioEmitterManaged audioEmitter;

		public WildHunt()
		{
		}

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			this.armorDebuffStr = base.GetScriptableVal(SkillDescriptionStatisticType.ArmorDebuff);
			this.dmgStr = base.GetScriptableVal(SkillDescriptionStatisticType.DamagePerHalfSecond);
			this.armorDebuff = new EntityBoost(0f, false, BoostType.Armor, 0f, this.hero, skillParent, string.Empty, -1);
			this.silence = new EntityBoost(1f, false, BoostType.Silenced, 0f, this.hero, skillParent, string.Empty, -1);
			this.dmgBuff = new EntityBoost(0f, false, BoostType.Attack, 0f, this.hero, skillParent, string.Empty, -1);
			this.powerBuff = new EntityBoost(0f, false, BoostType.AbilityPower, 0f, this.hero, skillParent, string.Empty, -1);
		}

		public override void PostInitialize()
		{
			customArmorDebuff = CustomizationValue(0);
			customUptime = CustomizationValue(1);
			customBonusForArmy = CustomizationValue(2);
			// Extends everything that reads WorkTime: hunt length, trigger life, drakkar effect
			// and loop sound.
			skillParent.WorkTime += customUptime;
		}

		public override bool Activate()
		{
			if (this.hero.Stance == HeroStance.OnMountDismounting)
			{
				return false;
			}
			if (this.SkillHeroIsLocal)
			{
				// The channel lasts the bullet's sendWaitTime, the same time as the cast effect's
				// life.
				PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StartChanneling(this.skillParent.Bullet.sendWaitTime, this.skillParent.Icon, 0f, false);
			}
			castAutodestroy = EffectManager.CreateFxEffect<Transform>(this.skillParent.FXEffects.At(UsedFx.CastEffect), EffectManager.Transform, this.hero.Position, Quaternion.identity).GetOrAddComponent<Autodestroy>();
			castAutodestroy.liveTime = this.skillParent.Bullet.sendWaitTime;
			return true;
		}

		public override void OnBulletExplode(Vector3 pos)
		{
			base.OnBulletExplode(pos);
			// The hunt starts only if the hero is alive; HUD and cast effect cleanup happen either
			// way.
			if (this.hero.State != EntityState.Dead)
			{
				this.StartHunt();
			}
			if (this.SkillHeroIsLocal)
			{
				PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StopChanneling(null);
			}
			// A destroyed Unity object tests false here; liveTime 0 ends a still-living cast
			// effect at once.
			if (castAutodestroy)
			{
				castAutodestroy.liveTime = 0f;
			}
		}

		private void StartHunt()
		{
			this.targets = new HashSet<Entity>();
			this.startPos2D = this.hero.QuadTreePosition;
			this.huntEndTime = Time.time + this.skillParent.WorkTime;
			// Customization and formula are summed into one factor of ArmorBase that is taken
			// away.
			this.armorDebufFactor = customArmorDebuff + this.CalcStr(this.armorDebuffStr);
			// GetSkill(0) must be LeadingCavalry, or the cast throws.
			int num = ((LeadingCavalry)this.hero.GetSkill(0).ScriptableSkill).CalcSolidersCount();
			// 5 soldiers with army customization 1 give an attack buff of 15 and an ability power
			// buff of 30.
			this.dmgBuff.val = (2f + customBonusForArmy) * num;
			this.powerBuff.val = (4f + customBonusForArmy * 2f) * num;
			// Per-trigger damage is fixed for the whole hunt.
			this.dmg = ScaleToAP(CalcStr(dmgStr));
			GameObject triggerGO = new GameObject("DrakkarTrigger");
			SkillTrigger st = triggerGO.AddComponent<SkillTrigger>();
			// Centred on the same point as startPos2D, with radius ExplosionRange and lifetime
			// WorkTime.
			st.Initialize(SkillTriggerType.Area, new[] {this.hero.QuadTreePosition}, 0.5f, skillParent.ExplosionRange, skillParent.WorkTime);
			st.onEntityTrigger += OnTrigger;
			// Cleanup depends on the trigger being destroyed, which fires onDestroy.
			st.onDestroy += OnSkillFinish;
			drakkarAutodestroy = EffectManager.CreateFxEffect<Transform>(this.skillParent.FXEffects.At(UsedFx.Drakkar), EffectManager.Transform, this.hero.Position, Quaternion.identity).GetOrAddComponent<Autodestroy>();
			drakkarAutodestroy.liveTime = this.skillParent.WorkTime;
			audioEvent = this.skillParent.GetAudioEvent(SkillAudioEventCode.EredinDrakkarLoop);
			audioEmitter = Singleton<AudioManager>.instance.PlaySpecialEvent(this.hero, audioEvent, this.hero.Position, skillParent.WorkTime);
		}

		private void OnSkillFinish(SkillTrigger obj)
		{
			// Boosts are not removed here; their activeTime already ends at huntEndTime.
			foreach (Entity target in this.targets)
			{
				this.UnbindTarget(target);
			}
			this.targets = null;
			if (drakkarAutodestroy)
			{
				drakkarAutodestroy.liveTime = 0f;
			}
			
			if (this.audioEvent != null)
			{
				if (this.audioEmitter != null)
				{
					this.audioEmitter.StopPlaying(this.audioEvent);
				}
				// The stop sound plays whenever the loop event existed, even when no emitter was
				// returned.
				AudioEvent emitter = this.skillParent.GetAudioEvent(SkillAudioEventCode.EredinDrakkarStop);
				Singleton<AudioManager>.instance.PlaySpecialEvent(this.hero, emitter, this.hero.Position, float.PositiveInfinity);
			}
		}

		private void OnTrigger(Entity target, SkillTrigger st)
		{
			// Movers of either team are bound; enemies that are not movers are only damaged.
			if (target.IsMover)
			{
				AddTargetToSpy(target);
			}
			if (target.EntityTeam == hero.EntityTeam)
			{
				return;
			}
			target.Controller.HandleHit(dmg, hero, skillParent);
		}

		private void AddTargetToSpy(Entity target)
		{
			// Duplicates return early, so each unit gets its boosts and subscriptions once per
			// hunt.
			if (targets.Contains(target))
			{
				return;
			}
			targets.Add(target);
			if (target.EntityTeam == this.hero.EntityTeam)
			{
				// Remaining hunt time: a hunt started at 10 s with WorkTime 6 ends at 16 s, so a
				// unit joining at 13 s gets 3 s.
				this.dmgBuff.activeTime = this.huntEndTime - Time.time;
				this.powerBuff.activeTime = this.huntEndTime - Time.time;
				target.Controller.HandleEntityBoost(this.dmgBuff);
				target.Controller.HandleEntityBoost(this.powerBuff);
			}
			else
			{
				this.silence.activeTime = this.huntEndTime - Time.time;
				this.armorDebuff.activeTime = this.huntEndTime - Time.time;
				// The shared debuff is rewritten per enemy: ArmorBase 40 and factor 0.25 give -10.
				this.armorDebuff.val = -target.ArmorBase * this.armorDebufFactor;
				target.Controller.HandleEntityBoost(this.armorDebuff);
				target.Controller.HandleEntityBoost(this.silence);
			}
			// Both subscriptions are removed in UnbindTarget.
			target.onStateChanged += this.OnTargetStateChange;
			target.onPositionChanged += this.OnPositionChange;
			EffectManager.CreateFxEffect<Transform>(this.skillParent.FXEffects.At(UsedFx.TargetEffect), EffectManager.Transform, target.Position, Quaternion.identity, -1);
		}

		private void OnPositionChange(Vector3 pos, Entity target)
		{
			var unitPos2D = pos.ToVec2XZ();
			Vector2 diff = unitPos2D - this.startPos2D;
			// Squared distances avoid a square root. With range 10, start (0,0) and position
			// (12,0), 144 > 100, so the unit is moved to (9.9, 0).
			if (diff.sqrMagnitude > this.skillParent.ExplosionRange * this.skillParent.ExplosionRange)
			{
				Vector3 targetPos = (this.startPos2D + diff.normalized * this.skillParent.ExplosionRange * 0.99f).ToVec3xz();
				// Snapped to the nearest pathfinding graph position and given terrain height
				// before being forced.
				targetPos = HeightMap.CalcPositionWithHeight(AstarPath.active.GetNearest(targetPos).clampedPosition);
				target.FixedPosition = targetPos;
			}
		}

		private void OnTargetStateChange(EntityState before, EntityState after, IEntityControllable entity)
		{
			// Unbinds on death or when the unit leaves the Teleport state.
			if (after == EntityState.Dead || before == EntityState.Teleport)
			{
				UnbindTarget(entity.LocalEntity);
			}
		}

		private void UnbindTarget(Entity entity)
		{
			// Removing a handler that is not attached does nothing, so the second unbind from
			// OnSkillFinish after a death is harmless.
			entity.onStateChanged -= this.OnTargetStateChange;
			entity.onPositionChanged -= this.OnPositionChange;
			if (entity != null)
			{
				EffectManager.CreateFxEffect<Transform>(this.skillParent.FXEffects.At(UsedFx.TargetEffect), EffectManager.Transform, entity.Position, Quaternion.identity, -1);
			}
		}

		/// <summary>
		/// Selects entries from FXEffects through At.
		/// </summary>
		private enum UsedFx
		{
			CastEffect,
			TargetEffect,
			Drakkar
		}
	}
}
