/*
 * Implements a chained dash skill and a passive mark-and-dash behaviour. Activate gathers enemy
 * movers in a rect around the cast point, hides the hero, and starts a timer chain in which each
 * HitNextTarget call handles one victim and then schedules the next; each step spawns a slide
 * effect that starts at lastSlidePos. Auto-attack releases and bullet hits mark enemies, and a
 * polling loop started on enable, together with attack-target changes, blinks the hero toward a
 * marked attack target that is between 1.5 and 6 units away. entityShiftLastEndTime is stamped
 * when a cast starts and when its chain ends, and it blocks the passive blink for 0.6 seconds
 * after either.
 */
using System.Collections;using System.Collections.Generic;using Assets._Controllable.BasicEntity;using QTree;using UnityEngine;using SkillEffects=Assets._Effects.Skills.ScriptableSkills;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
namespace ScriptableSkills
{
	public class EntityShift : ScriptableSkill,SkillEffects.IMakesDamage
	{
        /// <summary>
        /// The squared forms are compared against sqrMagnitude, which avoids square roots: 6 gives
        /// 36 and 1.5 gives 2.25.
        /// </summary>
        public const float passiveDashRange = 6f;
        public const float passiveDashRangeSqr = passiveDashRange * passiveDashRange;
        public const float passiveMinDashRange = 1.5f;
        public const float passiveMinDashRangeSqr = passiveMinDashRange * passiveMinDashRange;
        /// <summary>
        /// Each value's integer doubles as an index into skillParent.FXEffects through At, so the
        /// order must match that array.
        /// </summary>
        enum UsedFX
        {
            Teleport,
            SlideCharge,
            HitCharge,
            StartPosClone
        }
		
		string dmgStr;
        float dmg;
		/// <summary>
		/// Starts at 1 so damage is unscaled until InitCustomization runs from PostInitialize.
		/// </summary>
		float customDmg = 1f;
        float customDmgBuff;
        float customCooldown;
		EntityBoost markTarget;
		EntityBoost hideBoost;
        EntityBoost dmgBuff;
        /// <summary>
        /// Start point of the next slide effect. It is set to the target's position as each slide
        /// spawns and refreshed when a slide reaches its target, so successive slides chain from
        /// victim to victim.
        /// </summary>
        Vector3 lastSlidePos;

        /// <summary>
        /// Time of the last cast start or chain end; CheckDashToTarget refuses to dash within 0.6
        /// seconds of it.
        /// </summary>
        float entityShiftLastEndTime;
        /// <summary>
        /// The start-position clone of the running chain, kept so the chain's end can release it
        /// before its own lifetime expires.
        /// </summary>
        Autodestroy startPosCloneAutodestroy;

		public EntityShift ()
		{
		}
		
		/// <summary>
		/// Recomputed on every read, so it reflects the current scaling rather than the value
		/// cached in dmg.
		/// </summary>
		float SkillEffects.IMakesDamage.Damage
		{
			get{
                return CalcDmg();
			}
		}

        #region Overrides

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Damage);

            markTarget = new EntityBoost(1, false, BoostType.None, 3f, hero, skillParent, "CiriTarget", skillParent.NameHashCode + 10);
            hideBoost = new EntityBoost(1f, true, BoostType.WorldBane, 0f, hero, skillParent);
            dmgBuff = new EntityBoost(0f,true,BoostType.Attack,5f, hero, skillParent, "CiriDmgBuff", skillParent.NameHashCode+11, 3);
        }

        void InitCustomization()
        {
            // Customization slot 0 is a bonus fraction added to 1; for example, 0.2 gives a 1.2x
            // multiplier in CalcDmg.
            customDmg = CustomizationValue(0)+1f;
            customDmgBuff = CustomizationValue(1);
            customCooldown = CustomizationValue(2);

            skillParent.ChangeCoolDown(customCooldown);
        }

        public override bool Activate(Vector3 pos)
        {
            // Cached once per cast. Every hit in the chain adds hero.Damage, read at the moment of
            // that hit, to this value.
            dmg = CalcDmg();

            entityShiftLastEndTime = Time.time;
            var victims = QuadTreeFinder.FindRect(pos.ToVec2XZ(), skillParent.ExplosionRange);
            var neededVictims = new List<Entity>();
			foreach(var victim in victims)
				if(victim.IsTargetable && victim.EntityTeam!=hero.EntityTeam && victim.IsMover)
					neededVictims.Add(victim);

			// Targets are required to be enemy, targetable and movers. With none, only the blink
			// and the hide boost for one WorkTime happen, and no hit chain is started.
			if(neededVictims.Count>0)
            {
                // The hide lasts one WorkTime per victim; for example, WorkTime 0.3 with 3 victims
                // gives 0.9. The final HitNextTarget call also removes the boost explicitly.
                hideBoost.activeTime = skillParent.WorkTime * neededVictims.Count;
                hero.Controller.HandleEntityBoost(hideBoost);
                var hitData = new EntityShiftHitData();
                hitData.victims = neededVictims;
                hitData.nextVictimToHit = 0;

                // The first hit lands one WorkTime after the cast, and HitNextTarget reschedules
                // itself with the same shared hit data.
                skillParent.RunFunAfterTime(HitNextTarget, skillParent.WorkTime, hitData);

                EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFX.Teleport), EffectManager.Transform, hero.Position);
                // The first slide goes from the hero to the first victim and seeds lastSlidePos
                // with that victim's position.
                SpawnSlideFX(neededVictims[0].Trans, hero.Position);

                var effect = skillParent.GetAudioEvent(SkillAudioEventCode.CiriBlink);
                AudioManager.instance.PlaySpecialEvent(hero, effect, hero.Position, Mathf.Infinity);

                var startPosClone =  EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFX.StartPosClone), EffectManager.Transform, hero.Position);
                startPosCloneAutodestroy = startPosClone.GetOrAddComponent<Autodestroy>();
                // The clone's lifetime equals the hide duration; HitNextTarget's final call
                // releases it if it is still out of the pool.
                startPosCloneAutodestroy.liveTime = skillParent.WorkTime * neededVictims.Count;
            }
            else
            {
                hideBoost.activeTime = skillParent.WorkTime;
                hero.Controller.HandleEntityBoost(hideBoost);
                EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFX.Teleport), EffectManager.Transform, hero.Position);
                var effect = skillParent.GetAudioEvent(SkillAudioEventCode.CiriBlink);
                AudioManager.instance.PlaySpecialEvent(hero, effect, hero.Position, Mathf.Infinity);
            }

			return true;
        }

        /// <summary>
        /// The slide prefab must carry a PositionFollowSmooth, since the result of GetComponent is
        /// used without a check. lastSlidePos moves to the target's current position straight away,
        /// so the next slide starts there even if this one has not arrived yet.
        /// </summary>
        void SpawnSlideFX(Transform targetTrans, Vector3 from)
        {
            var positionFollow = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFX.SlideCharge), EffectManager.Transform, from);
            var positionFollowSmooth = positionFollow.GetComponent<PositionFollowSmooth>();
            positionFollowSmooth.target = targetTrans;
            positionFollowSmooth.onTargetReach+= OnSlideSmoothReach;

            lastSlidePos = positionFollowSmooth.target.position;
        }

        void OnSlideSmoothReach(PositionFollowSmooth obj)
        {
            lastSlidePos = obj.target.position;
        }

        /// <summary>
        /// Once the index is past the last victim, the slide heads back to the hero.
        /// </summary>
        void SpawnSlideFX(EntityShiftHitData shiftData)
        {
            if(shiftData.nextVictimToHit<shiftData.victims.Count)
            {
                var victim = shiftData.victims[shiftData.nextVictimToHit];
                SpawnSlideFX(victim.Trans, lastSlidePos);
            }
            else
                SpawnSlideFX(hero.Trans, lastSlidePos);



        }

        /// <summary>
        /// Each call consumes one index. An untargetable victim, or one outside Range plus
        /// ExplosionRange, is skipped without damage, yet still costs one WorkTime step and one
        /// slide. When the index reaches the victim count, the chain ends: the hide boost is
        /// removed, the attack target is cleared and the end time is stamped.
        /// </summary>
        void HitNextTarget(object obj)
        {
            var shiftData = (EntityShiftHitData)obj;

            var pureDmg = dmg + hero.Damage;

            if(shiftData.nextVictimToHit<shiftData.victims.Count)
            {
                var target = shiftData.victims[shiftData.nextVictimToHit];

                if (!target.IsTargetable || !hero.HasInRange(target, skillParent.Range + skillParent.ExplosionRange))
                {
                    shiftData.nextVictimToHit++;
                    skillParent.RunFunAfterTime(HitNextTarget, skillParent.WorkTime, shiftData);
                    SpawnSlideFX(shiftData);
                    return;
                }

                // The index is advanced before SpawnSlideFX, so the slide aims at the following
                // victim, or at the hero after the last one.
                shiftData.nextVictimToHit++;

                if (customDmgBuff != 0f)
                {
                    // The buff value scales with base damage; for example, 0.1 with DamageBase 50
                    // gives 5. It is reapplied on every successful hit.
                    dmgBuff.val = customDmgBuff * hero.DamageBase;
                    hero.Controller.HandleEntityBoost(dmgBuff);
                }
                target.Controller.HandleHit(pureDmg, hero, skillParent, false);

                EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFX.HitCharge), EffectManager.Transform, target.Position);

                SpawnSlideFX(shiftData);

                var effect = skillParent.GetAudioEvent(SkillAudioEventCode.EntityShiftHit);
                AudioManager.instance.PlaySpecialEvent(hero, effect, target.Position, Mathf.Infinity);


                skillParent.RunFunAfterTime(HitNextTarget, skillParent.WorkTime, shiftData);
            }
            else
            {
                hero.Controller.HandleRemoveEntityBoost(hideBoost);
                hero.AttackTarget = null;
                entityShiftLastEndTime = Time.time;

                // The IsInPool check skips a clone that its Autodestroy has already returned to
                // the pool.
                if (startPosCloneAutodestroy != null && !startPosCloneAutodestroy.IsInPool)
                {
                    startPosCloneAutodestroy.Release();
                    startPosCloneAutodestroy = null;
                }
            }
        }

		/// <summary>
		/// Marks come from this hero's auto-attack releases and from bullet hits of skill 6 and of
		/// this skill. Attack-target changes try a dash, and customization and cooldown are applied
		/// here, after Initialize has built the boosts.
		/// </summary>
		public override void PostInitialize ()
		{
            ((Hero)hero.LocalEntity).OnAutoAttackRelease += OnAARelease;
            hero.GetSkill(6).onSkillBulletHit+= OnSkillHitToMark;
            skillParent.onSkillBulletHit += OnSkillHitToMark;
            ((Hero)hero.LocalEntity).onAttackTargetChanged += OnAttackTargetChange;
            InitCustomization();
        }

        /// <summary>
        /// A single instance is passed through the whole timer chain: victims stays fixed and
        /// nextVictimToHit advances.
        /// </summary>
        public class EntityShiftHitData
        {
            public List<Entity> victims;
            public int nextVictimToHit;
        }

        public override void OnEnableSkill(Skill skill)
        {
            // The dash check first runs 2 seconds after enabling, then CheckDashToTargetLoop
            // repeats it every 0.4 seconds by rescheduling itself.
            skillParent.RunFunAfterTime(CheckDashToTargetLoop, 2f);
        }

        void CheckDashToTargetLoop()
        {
            CheckDashToTarget();
            skillParent.RunFunAfterTime(CheckDashToTargetLoop,.4f);
        }

        /// <summary>
        /// This needs an attack target. Unless acceptAnyState is set, the hero must be running; it
        /// is rejected while casting or teleporting, and within 0.6 seconds of
        /// entityShiftLastEndTime.
        /// </summary>
        void CheckDashToTarget(bool acceptAnyState = false)
        {
            if (hero.AttackTarget == null || (!acceptAnyState && hero.State != EntityState.Run) || hero.State == EntityState.Cast || hero.State == EntityState.Teleport || entityShiftLastEndTime + .6f > Time.time)
                return;

			var distSqr = (hero.QuadTreePosition-hero.AttackTarget.QuadTreePosition).sqrMagnitude;
            // The distance must lie strictly between 1.5 and 6 units, measured on
            // QuadTreePosition, and the target must carry the mark.
            if (distSqr < passiveDashRangeSqr && distSqr > passiveMinDashRangeSqr && HasMark(hero.AttackTarget))
            {
                EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFX.Teleport), EffectManager.Transform, hero.Position);

                SpawnSlideFX(hero.AttackTarget.Trans, hero.Position);
                
                var dir = hero.AttackTarget.Position - hero.Position;
                var dirMagn = dir.magnitude;
                // This shortens the jump so the hero stops at attack range. For example, a
                // distance of 5 with AttackRange 2 gives a factor of 0.6 and a 3-unit move; Max
                // keeps the factor at 0 when the target is already within range.
                dir *= Mathf.Max(0f, (dirMagn - hero.AttackRange) / dirMagn);
                hero.FixedPosition = hero.Position+ dir;

                EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFX.Teleport), EffectManager.Transform, hero.FixedPosition);

                var effect = skillParent.GetAudioEvent(SkillAudioEventCode.CiriBlink);
                AudioManager.instance.PlaySpecialEvent(hero, effect, hero.FixedPosition, Mathf.Infinity);
            }
        }

        void OnAttackTargetChange(IAttackerControllable attacker, IEntityControllable target)
        {
            if (hero.State == EntityState.Dead)
                return;

            // acceptAnyState lets a new target trigger the dash even when the hero is not running.
            CheckDashToTarget(acceptAnyState : true);
        }

        void OnAARelease(IAttackerControllable attacker, IEntityControllable target)
		{
			Mark(target);
		}

        void OnSkillHitToMark(Skill arg1, BulletEffect arg2, IEntityControllable victim)
        {
			Mark (victim);
        }

		/// <summary>
		/// Only targetable enemy movers are marked. The stack visual is created only when no mark
		/// exists yet, while the boost is handed over on every mark.
		/// </summary>
		void Mark(IEntityControllable victim)
		{
			if(victim.EntityTeam!=hero.EntityTeam && victim.IsTargetable && victim.IsMover)
			{
				if(!HasMark(victim))
				{
					StackEffect stack = EffectManager.CreateStack(skillParent.StackEffects[0], markTarget.name, victim, true);
				}
				victim.Controller.HandleEntityBoost(markTarget);
			}
		}

		public void Unmark(IEntityControllable victim)
		{
            victim.Controller.HandleRemoveEntityBoost(markTarget);
		}

        #endregion

        float CalcDmg()
		{
			return ScaleToAP(CalcStr(dmgStr)) * customDmg;
		}

		/// <summary>
		/// Looks up the boost by the same name markTarget is created with in Initialize.
		/// </summary>
		public static bool HasMark(IEntityControllable entity)
		{
			return IsBoostOnList("CiriTarget", entity.NonEffectBoosts);
		}
	}
}
