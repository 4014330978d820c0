/*
 * Runs a channelled cage skill at a target point. Activate roots and silences the caster, checks
 * for interrupts at quarter points of the cast, schedules SpawnCage after CastTime and schedules
 * FinishSkill after CastTime plus WorkTime. SpawnCage damages and binds enemies around the point,
 * spawns the cage effect and starts a CheckChanneling loop that keeps enemies bound and counts
 * screen swipes, or AI coin flips, into YenCageHits. OnYenCageHitsChange, subscribed to the hero's
 * slash-count event, deals cage damage and advances the cage's destruction visuals. FinishSkill
 * can be reached from several paths, and skillEndTime guards it so its cleanup and hit-count
 * effects run once per activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using ExitGames.Client.Photon;
using QTree;

namespace ScriptableSkills
{
	public class GoldenCage : ScriptableSkill
	{
		enum UsedFX
		{
			Cage,
			CageHit,
			LocalScratch,
			CageExplosion
		}

		/// <summary>
		/// Swipe cap. Reaching it ends the skill early, plays the cage explosion and gives the
		/// stun-plus-bleed tier in FinishSkill.
		/// </summary>
		const int maxSwipeCount = 9;

		private string dmgStr;
		private string dmgCageStr;

		private float dmg;
		private float dmgCage;

		private float customDmg;
		private float customWorkTime;
		private float customCastTime;

		/// <summary>
		/// Absolute Time.time at which the channel ends. FinishSkill sets it to zero, and
		/// CheckChanneling and FinishSkill treat zero or less as "no active cast".
		/// </summary>
		private float skillEndTime;

		private UnityEngine.Transform cage;

		private UnityEngine.Vector3 targetPos;
		/// <summary>
		/// Previous pointer sample used for swipe detection. Zero means there is no sample yet, so
		/// the first poll only records the position.
		/// </summary>
		private UnityEngine.Vector3 lastMousePos;
		private UnityEngine.Vector2 lastJoyPos;

		private EntityBoost selfSilence;
		private EntityBoost selfRoot;
		private EntityBoost slow;
		private EntityBoost stun;
		private EntityBoost bleed;

		/// <summary>
		/// Marks an interrupted cast. SpawnCage checks it so a cast broken before the spawn never
		/// creates the cage.
		/// </summary>
		private bool rupted;

		CageDestructionLevels vfxDestructionLevels;
		AudioEvent cageHitAudioEvent;

		/// <summary>
		/// Camera centering setting saved in Activate and restored in FinishSkill.
		/// </summary>
		bool isCameraCenteringEnabled;

		private int previousHits = 0;

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);

			dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
			dmgCageStr = GetScriptableVal(SkillDescriptionStatisticType.DamageYenCage);

			((Hero) hero.LocalEntity).onSlashSkillCountChanged += OnYenCageHitsChange;
			hero.LocalEntity.onStateChanged += OnStateChange;

			// Both self boosts are removed explicitly in FinishSkill, so the WorkTime duration
			// given here only bounds them if that removal never happens.
			selfSilence = new EntityBoost(1f, true, BoostType.Silenced, skillParent.WorkTime, hero, skillParent);
			selfRoot = new EntityBoost(1f, true, BoostType.Snare, skillParent.WorkTime, hero, skillParent);
			// The value is zero here because FinishSkill rewrites it per target from that target's
			// base move speed.
			slow = new EntityBoost(0f, false, BoostType.MSpeed, 3f, hero, skillParent);
			stun = new EntityBoost(1f, false, BoostType.Stunned, 1f, hero, skillParent);
			bleed = new EntityBoost(1f, false, BoostType.Bleeding, 5f, hero, skillParent);
		}

		public override void PostInitialize()
		{
			InitCustomization();

			cageHitAudioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.YenCageHit);
		}

		void InitCustomization()
		{
			// Customization slot 0 is a bonus on top of 1, so a value of 0.2 gives a 1.2x damage
			// multiplier.
			customDmg = 1f + CustomizationValue(0);
			customWorkTime = CustomizationValue(1);
			customCastTime = CustomizationValue(2);

			// These add to the parent's timings, so the result accumulates if InitCustomization
			// runs more than once.
			skillParent.WorkTime += customWorkTime;
			skillParent.CastTime += customCastTime;
		}

		public override bool Activate(UnityEngine.Vector3 pos)
		{
			rupted = false;

			// Damage is fixed at activation, so AP changes during the channel do not alter this
			// cast.
			dmg = ScaleToAP(CalcStr(dmgStr))*customDmg;
			dmgCage = ScaleToAP(CalcStr(dmgCageStr))*customDmg;

			YenCageHits = 0;

			// Clearing the previous sample makes the first CheckChanneling poll of this cast only
			// record the pointer instead of counting a swipe.
			lastMousePos = UnityEngine.Vector2.zero;

			targetPos = pos;
			skillParent.RunFunAfterTime(SpawnCage, skillParent.CastTime);

			// For example, with CastTime 1, WorkTime 4 and activation at time 10, the channel ends
			// at 15, the same moment the scheduled FinishSkill fires.
			skillEndTime = skillParent.WorkTime + UnityEngine.Time.time + skillParent.CastTime;
			skillParent.RunFunAfterTime(FinishSkill, skillParent.WorkTime + skillParent.CastTime);

			hero.Controller.HandleEntityBoost(selfRoot);
			hero.Controller.HandleEntityBoost(selfSilence);
			hero.IsAutoTargetEnabled = false;

			// Interrupts are polled at 25%, 50% and 75% of the cast. SpawnCage repeats the same
			// checks at 100%.
			skillParent.RunFunAfterTime(CheckForInterrupt, skillParent.CastTime * 0.25f);
			skillParent.RunFunAfterTime(CheckForInterrupt, skillParent.CastTime * 0.50f);
			skillParent.RunFunAfterTime(CheckForInterrupt, skillParent.CastTime * 0.75f);

			// Camera, click blocking and the HUD bar change only for the local player's hero, and
			// FinishSkill restores them under the same condition.
			if (SkillHeroIsLocal) {
				isCameraCenteringEnabled = CameraController.instance.CharacterCentering;
				CameraController.instance.CharacterCentering = false;
				ClickableObject.BlockAllClicks = true;
				Singleton<CameraController>.instance.SmoothLookAtPoint(pos);
				PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StartChanneling(skillParent.CastTime, skillParent.Icon, 0f, false);
			}

			return true;
		}

		/// <summary>
		/// If the hero is silenced, stunned, dead, world-banned or forced to move, it leaves the
		/// Cast state, the cast is marked interrupted and the skill ends. Otherwise the camera is
		/// turned back to the target point.
		/// </summary>
		void CheckForInterrupt()
		{
			if (hero.IsNegativeSilenced || hero.IsStunned || hero.State == EntityState.Dead || hero.IsWorldBaned || hero.IsForcedToMove) {
				if (hero.State == EntityState.Cast) {
					hero.State = EntityState.Stay;
				}
				rupted = true;
				FinishSkill();
			} else {
				if (SkillHeroIsLocal) {
					Singleton<CameraController>.instance.SmoothLookAtPoint(targetPos);
				}
			}
		}

		/// <summary>
		/// Death or teleport ends the skill as interrupted. If no cast is active, FinishSkill only
		/// re-enables auto targeting and returns.
		/// </summary>
		private void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
		{
			if (after == EntityState.Dead || after == EntityState.Teleport) {
				rupted = true;
				FinishSkill();
			}
		}


		void SpawnCage()
		{
			// The rupted test here also catches interruptions already recorded by
			// CheckForInterrupt or OnStateChange, so no cage is spawned after them.
			if (hero.IsNegativeSilenced || hero.IsStunned || hero.State == EntityState.Dead || hero.IsWorldBaned || hero.IsForcedToMove || rupted) {
				rupted = true;
				FinishSkill();
				return;
			}
			IList<Entity> ents;

			// This is the initial hit. Each targetable enemy in ExplosionRange takes dmg and is
			// bound to the point for WorkTime.
			ents = QuadTreeFinder.FindCircle(targetPos.ToVec2XZ(), skillParent.ExplosionRange);
			
			foreach (var item in ents) {
				if (item.IsTargetable && item.EntityTeam != hero.EntityTeam) {
					item.Controller.HandleHit(dmg, hero, skillParent);
					item.Controller.BindToPos(targetPos, skillParent.ExplosionRange, 0f, skillParent.WorkTime);
				}
			}

			// Starts the polling loop. CheckChanneling reschedules itself until its end test stops
			// it.
			skillParent.RunFunAfterTime(CheckChanneling, 0.1f);

			cage = EffectManager.CreateFxEffect<UnityEngine.Transform>(skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, targetPos, UnityEngine.Quaternion.identity, -1);
			// The cage removes itself after WorkTime. FinishSkill sets liveTime to 0 to remove it
			// sooner.
			cage.GetOrAddComponent<Autodestroy>().liveTime = skillParent.WorkTime;

			vfxDestructionLevels = cage.GetComponent<CageDestructionLevels>();

			if (SkillHeroIsLocal) {
				Singleton<CameraController>.instance.LookAtPoint(targetPos);
				ShowSkillMessage(LanguageManager.GetLocalizedString(LocalizationKey.SWIPE_TO_HIT));
				PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StartChanneling(skillParent.WorkTime, skillParent.Icon, 0f, true);
				CameraController.instance.enabled = false;
			}
		}

		void CheckChanneling()
		{
			// The loop stops without rescheduling once FinishSkill has zeroed skillEndTime or the
			// end time has passed. Only in the second case does the FinishSkill call below do any
			// cleanup.
			if (skillEndTime <= 0f || skillEndTime < UnityEngine.Time.time) {
				rupted = skillEndTime >= UnityEngine.Time.time;
				FinishSkill();
				return;
			}

			// Cancels any attack or move order so the caster stays where it is while channelling.
			if (hero.AttackTarget != null || hero.MoveTargetPosition != hero.Position) {
				hero.MoveTargetPosition = hero.Position;
			}

			IList<Entity> ents;

			ents = QuadTreeFinder.FindCircle(targetPos.ToVec2XZ(), skillParent.ExplosionRange);

			foreach (var item in ents) {
				if (item.IsTargetable && item.EntityTeam != hero.EntityTeam) {
					// Each tick rebinds enemies with 85% of the radius and short values, renewed
					// on every 0.3 s reschedule.
					item.Controller.BindToPos(targetPos, skillParent.ExplosionRange * 0.85f, 0.005f, 0.33f);

				}
			}

			skillParent.RunFunAfterTime(CheckChanneling, 0.3f);

			// Swipe input is read only on the machine whose local hero is the caster.
			if (PlayerManager.instance.LocalHero != null && PlayerManager.instance.LocalHero.Id == hero.Id) {
				UnityEngine.Vector3 pos = UnityEngine.Input.mousePosition;
				UnityEngine.Vector2 joyPos = Singleton<InputManager>.instance.padController != null && Singleton<InputManager>.instance.padController.joystick != null ? Singleton<InputManager>.instance.padController.joystick.TargetDirection : UnityEngine.Vector2.zero;
				if ((InputManager.MovementType == MovementType.Tap && lastMousePos != UnityEngine.Vector3.zero)
					|| (InputManager.MovementType == MovementType.Joystick && lastJoyPos != UnityEngine.Vector2.zero)) {
					// The swipe threshold is 10% of screen width, compared squared. On a
					// 1920-pixel-wide screen that is 192 px, or 36864 squared. For the joystick,
					// the squared change must exceed 0.5, a change of about 0.71.
					float dist = UnityEngine.Screen.width * 0.1f;
					if ((InputManager.MovementType == MovementType.Tap && (lastMousePos - pos).ToVec2XY().sqrMagnitude > dist * dist) ||
						(InputManager.MovementType == MovementType.Joystick && (joyPos - lastJoyPos).sqrMagnitude > 0.5f)) {
						// The literal 9 equals maxSwipeCount, so at most nine swipes are counted.
						if (YenCageHits < 9) {
							YenCageHits++;

							// The scratch effect points from the world point under the previous
							// pointer position to the one under the current position.
							UnityEngine.Vector3 posFrom = Singleton<DrawSkillCatcher>.instance.CastDrawRay(lastMousePos, true);

							if (cage != null) {
								UnityEngine.Transform scratch = EffectManager.CreateFxEffect<UnityEngine.Transform>(skillParent.FXEffects[(int) UsedFX.LocalScratch], EffectManager.Transform, cage.transform.position, UnityEngine.Quaternion.identity, -1);

								var posTo = Singleton<DrawSkillCatcher>.instance.CastDrawRay(pos, true);

								UnityEngine.Vector3 dir = (posTo-posFrom).normalized;

								scratch.forward = dir;
							}
						}
					} else {
						// A movement below the threshold keeps the old sample as the reference, so
						// slow drags add up until they cross the threshold.
						pos = lastMousePos;
						joyPos = lastJoyPos;
					}
				}

				lastMousePos = pos;
				lastJoyPos = joyPos;
			}    

			if (SkillHeroIsLocal) {
				Singleton<CameraController>.instance.LookAtPoint(targetPos);
			}

			// On the master for an AI-driven hero, each 0.3 s tick has a 50% chance to add a hit,
			// about 1.7 hits per second on average.
			if (hero.Controller.IsEntityMaster && ((HeroMasterController) hero.Controller).heroAI.IsHeroControlledByAI && YenCageHits < maxSwipeCount) {
				if (UnityEngine.Random.value < 0.5f) {
					YenCageHits++;
				}
			}
		}

		void FinishSkill()
		{
			// Runs before the guard, so auto targeting is re-enabled even on a call that does
			// nothing else.
			hero.IsAutoTargetEnabled = true;

			// Interrupt checks, state changes, the channel timeout, the scheduled finish and the
			// ninth hit can all call this, and this guard lets only the first call of each
			// activation proceed.
			if (skillEndTime <= 0f) {
				return;
			}

			skillEndTime = 0f;

			hero.Controller.HandleRemoveEntityBoost(selfRoot);
			hero.Controller.HandleRemoveEntityBoost(selfSilence);
			hero.MoveTargetPosition = hero.Position;

			// Effects by final hit count: 0–2 hits add nothing, 3–5 give a 33% slow, 6–8 a 66%
			// slow, and 9 gives stun and bleed. Only movers are affected.
			int hitCount = YenCageHits;

			if (hitCount > 0) {
				IList<Entity> ents;

				ents = QuadTreeFinder.FindCircle(targetPos.ToVec2XZ(), skillParent.ExplosionRange);
				foreach (var item in ents) {
					if (item.IsTargetable && item.EntityTeam != hero.EntityTeam && item.IsMover) {
						if (hitCount >= maxSwipeCount) {
							item.Controller.HandleEntityBoost(stun);
							item.Controller.HandleEntityBoost(bleed);
						}
						else if (hitCount >= 6) {
							// The single slow boost has its value rewritten for each target before
							// it is applied. For example, a base speed of 6 at 7 hits gives -3.96.
							slow.val = -0.66f * ((Mover) item).MoveSpeedBaseValue;
							item.Controller.HandleEntityBoost(slow);
						}
						else if (hitCount >= 3) {
							slow.val = -0.33f * ((Mover) item).MoveSpeedBaseValue;
							item.Controller.HandleEntityBoost(slow);
						}
					}
			  }
			}

			if (cage != null) {
				//Explosion
				EffectManager.CreateFxEffect<UnityEngine.Transform>(skillParent.FXEffects[3], Singleton<EffectManager>.instance.trans, cage.transform.position, UnityEngine.Quaternion.identity, -1);
				cage.GetComponent<Autodestroy>().liveTime = 0f;
				var destructSound = skillParent.GetAudioEvent(SkillAudioEventCode.YenCageDestroy);
				Singleton<AudioManager>.instance.PlaySpecialEvent(hero, destructSound, cage.transform.position, float.PositiveInfinity);
				// Clearing cage stops later calls from spawning a second explosion.
				// vfxDestructionLevels is left set, so OnYenCageHitsChange can still run its
				// explosion after this.
				cage = null;
			}

			if (SkillHeroIsLocal) {
				PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StopChanneling(null);

				CameraController.instance.CharacterCentering = isCameraCenteringEnabled;
				CameraController.instance.enabled = true;
				ClickableObject.BlockAllClicks = false;
			}

			hero.SetTemporaryAnimationState(1200000, 1f, 0.2f);
		}

		/// <summary>
		/// Each positive count change deals dmgCage to enemies in range. On the ninth hit,
		/// FinishSkill runs first, then the hit and destruction visuals play.
		/// </summary>
		void OnYenCageHitsChange(Hero hero, int hits)
		{
			if (hits > 0) {
				IList<Entity> ents;

				ents = QuadTreeFinder.FindCircle(targetPos.ToVec2XZ(), skillParent.ExplosionRange);
				foreach (var item in ents) {
					if (item.IsTargetable && item.EntityTeam != hero.EntityTeam) {
						item.Controller.HandleHit(dmgCage, hero, skillParent);
					}
				}

				if (hits >= maxSwipeCount) {
					FinishSkill();
				}

				EffectManager.CreateFxEffect<UnityEngine.Transform>(skillParent.FXEffects[1], EffectManager.Transform, targetPos, UnityEngine.Quaternion.identity, -1);

				if (vfxDestructionLevels != null) {
					// Visual levels only rise: 1–3 hits give level 0, 4–6 give level 1, 7–8 give
					// level 2, and 9 explodes.
					if (hits >= 1 && vfxDestructionLevels.DestructionLevel < 0) {
						vfxDestructionLevels.SetActiveLev(0);
					}

					if (hits >= 4 && vfxDestructionLevels.DestructionLevel < 1) {
						vfxDestructionLevels.SetActiveLev(1);
					}

					if (hits >= 7 && vfxDestructionLevels.DestructionLevel < 2) {
						vfxDestructionLevels.SetActiveLev(2);
					}

					if (hits == maxSwipeCount) {
						vfxDestructionLevels.Explode();
					}
				} else {
					UnityEngine.Debug.LogWarning("Null vfxDestructionLevels");
				}

				// The hit sound is skipped on the final hit, where FinishSkill plays the destroy
				// sound instead.
				if (hits < maxSwipeCount && cageHitAudioEvent != null) {
					Singleton<AudioManager>.instance.PlaySpecialEvent(hero, cageHitAudioEvent, targetPos, float.PositiveInfinity);
				}
			}
		}
		/// <summary>
		/// The count is stored in hero.SlashScreenCount. The local hero writes it through the input
		/// dispatcher, and other copies write the field directly.
		/// </summary>
		public int YenCageHits {
			get {
				return hero.SlashScreenCount;
			}
			set {
				if (SkillHeroIsLocal) {
					((HeroInputDispatcher) PlayerManager.InputDispatcher).SetSlashScreenCounter(value);
				}
				else {
					hero.SlashScreenCount = value;
				}
			}
		}
	}
}
