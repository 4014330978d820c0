/*
 * Places a delayed earthquake that pulses damage and slow every second. Only the outer ring
 * between SecondaryRange and ExplosionRange is hit until the raven from skill 0 enters the circle.
 * That switches the earthquake to a full disc, deals raven damage, and restarts its timer and
 * effect. Activate stores per-cast values and schedules StartEarthquake after 1 s. StartEarthquake
 * starts the damage loop, the raven-watch loop and the pre-explosion effect timer. All of these
 * share earthquakeEndTime and stop once it passes. IsInEarthquake is public and is used by the
 * raven skill to skip its pull inside the area.
 */
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using QTree;
using LinqTools;
using UnityEngine;

namespace ScriptableSkills
{
    public class WeddingRing : ScriptableSkill
    {
        private string dmgStr;
        private string dmgRavenStr;
        private string slowFactorStr;

        private float dmg;
        private float dmgRaven;

        /// <summary>
        /// Centre of the current earthquake; it is used by every range test, effect and sound.
        /// </summary>
        private Vector3 earthquakePosition;

        private EntityBoost slow;

        /// <summary>
        /// Damage total converted into healing when the hero stands inside the earthquake.
        /// </summary>
        private float dmgDealt;

        //params
        private float slowFactor;
        private float earthquakeEndTime;
        /// <summary>
        /// The ranges are squared once per cast so that range tests can compare sqrMagnitude
        /// without square roots.
        /// </summary>
        private float sqrExplosionRange;
        private float sqrRingExplosionRange;

        //customisations
        private float customDmg;
        private float customSlow;
        private float customHeal;


        /// <summary>
        /// True while only the outer ring is hit; RefreshCircle clears it for the rest of the cast.
        /// </summary>
        private bool isBasicStage = true;


        /// <summary>
        /// Kept so that RefreshCircle can extend the lifetime of the effect.
        /// </summary>
        private Autodestroy earthquakeAutodestroy;

        public WeddingRing()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            dmgRavenStr = GetScriptableVal(SkillDescriptionStatisticType.DamageRaven);
            slowFactorStr = GetScriptableVal(SkillDescriptionStatisticType.Slow);
            // Lasts 1.1 s, just over the 1 s pulse interval, so a target that stays inside remains
            // slowed between pulses.
            slow = new EntityBoost(0.05f, false, BoostType.MSpeed, 1.1f, hero, skillParent,string.Empty);
        }

        public override void PostInitialize()
        {
            InitCustomization();
        }

        void InitCustomization()
        {
            customDmg = 1 + CustomizationValue(0);
            customSlow = CustomizationValue(1);
            customHeal = CustomizationValue(2);
        }

        public override bool Activate(Vector3 pos)
        {
            dmgDealt = 0f;

            dmg = ScaleToAP(CalcStr(dmgStr)) * customDmg;
            dmgRaven = ScaleToAP(CalcStr(dmgRavenStr)) *customDmg;
            slowFactor = CalcStr(slowFactorStr) + customSlow;

            earthquakePosition = pos;

            sqrExplosionRange = skillParent.ExplosionRange * skillParent.ExplosionRange;
            sqrRingExplosionRange = skillParent.SecondaryRange * skillParent.SecondaryRange;

            // The 1 s delay matches the extra second added to the effect's lifetime below.
            skillParent.RunFunAfterTime(StartEarthquake, 1f);

            isBasicStage = true;

            var earthquakeFx = EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFX.Earthquake],
                                                 Singleton<EffectManager>.instance.trans, pos, Quaternion.identity);
            earthquakeAutodestroy = earthquakeFx.GetOrAddComponent<Autodestroy>();
            earthquakeAutodestroy.liveTime = skillParent.WorkTime + 1f;

            return true;
        }

        private void StartEarthquake()
        {
            // The end time is set here, not in Activate, so the area lasts WorkTime after the
            // delay.
            earthquakeEndTime = Time.time + skillParent.WorkTime;
            CheckEarthquake();
            CheckRaven();
            skillParent.RunFunAfterTime(PreExplosionFX, skillParent.WorkTime);
            var audioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.YenWeddingRing);
            Singleton<AudioManager>.instance.PlaySpecialEvent(hero, audioEvent, earthquakePosition, skillParent.WorkTime);
        }

        private void PreExplosionFX()
        {
            // Waits in steps until the last second before the end time, then spawns the effect. If
            // RefreshCircle has extended the time, the effect is deferred again.
            if (earthquakeEndTime - 1f > Time.time)
            {
                skillParent.RunFunAfterTime(PreExplosionFX, earthquakeEndTime - Time.time);
            }
            else
            {
                EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFX.PreExplosion],Singleton<EffectManager>.instance.trans, earthquakePosition,
                                             Quaternion.identity);
            }
        }

        private void CheckEarthquake()
        {
            if (earthquakeEndTime < Time.time)
                return;

            // The square search is only a broad phase; the ring or disc test below does the exact
            // distance check.
            var targets = QuadTreeFinder.FindRect(earthquakePosition.ToVec2XZ(), skillParent.ExplosionRange);

            foreach (var target in targets)
            {
                if (target.IsTargetable && target.EntityTeam != hero.EntityTeam)
                {
                    // With ExplosionRange 5 and SecondaryRange 3, the basic stage hits squared
                    // distances 9 to 25. A target 4 units away is hit, and one 2 units away is
                    // not.
                    if (isBasicStage && IsInEarthquakeRing(target.Position)
                        || !isBasicStage && IsInEarthquake(target.Position))
                    {
                        dmgDealt += target.CalculateHit(dmg, hero, skillParent);
                        target.Controller.HandleHit(dmg, hero, skillParent, false);

                        if (target.IsMover)
                        {
                            // The slow is base move speed times slowFactor, negated. With speed 4
                            // and factor 0.3, the value is -1.2.
                            slow.val = -((Mover) target).MoveSpeedBaseValue*slowFactor;
                            target.Controller.HandleEntityBoost(slow);
                        }
                    }

                }
            }
            CheckYenInEarthquake();
            // The loop repeats every second until earthquakeEndTime passes.
            skillParent.RunFunAfterTime(CheckEarthquake, 1);
        }


        private void CheckYenInEarthquake()
        {
            if (IsInEarthquake(hero.Position) && Mathf.Abs(customHeal) > 0.001f)
            {
                // Heals the hero for the accumulated damage times the customised heal factor, then
                // clears the total. While the hero is outside, the damage keeps accumulating.
                hero.Controller.HandleSupport(dmgDealt * customHeal, hero, skillParent);
                dmgDealt = 0;
            }
        }


        public bool IsInEarthquake(Vector3 pos)
        {
            // Every query returns false once the earthquake has ended.
            if (earthquakeEndTime < Time.time)
                return false;

            if ((earthquakePosition - pos).sqrMagnitude <= sqrExplosionRange)
                return true;

            return false;
        }

        public bool IsInEarthquakeRing(Vector3 pos)
        {
            if (earthquakeEndTime < Time.time)
                return false;

            float dist = (earthquakePosition - pos).sqrMagnitude;

            if (dist <= sqrExplosionRange && dist >= sqrRingExplosionRange)
                return true;

            return false;
        }

        void CheckRaven()
        {
            if (earthquakeEndTime < Time.time)
                return;

            // Reads the raven bullet from slot 0 and checks it every 0.1 s until it is inside the
            // disc or the earthquake ends.
            var skill = hero.GetSkill(0).ScriptableSkill as FlightOfRavenLord;

            if (skill.LastBullet != null && IsInEarthquake(skill.LastBullet.transform.position))
            {
                EffectManager.CreateFxEffect(skillParent.FXEffects[(int) UsedFX.Vapors], EffectManager.Transform,
                                             earthquakePosition, Quaternion.identity);
                var audioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.YenVapors);
                Singleton<AudioManager>.instance.PlaySpecialEvent(hero, audioEvent, earthquakePosition, float.PositiveInfinity);
                // The switch to the full disc happens 0.5 s after the raven enters.
                skillParent.RunFunAfterTime(RefreshCircle, 0.5f);
            }
            else
            {
                skillParent.RunFunAfterTime(CheckRaven, 0.1f);
            }
        }

        void RefreshCircle()
        {
            isBasicStage = false;
            // Restarts the full WorkTime from now, which also keeps the damage loop running
            // longer.
            earthquakeEndTime = Time.time + skillParent.WorkTime;

            var entities = QuadTreeFinder.FindCircle(earthquakePosition.ToVec2XZ(), skillParent.ExplosionRange);

            foreach (var target in entities)
            {
                if (target.IsTargetable && target.EntityTeam != hero.EntityTeam)
                {
                    // Uses the raven damage and hits the whole disc once, in addition to the
                    // regular pulses.
                    dmgDealt += target.CalculateHit(dmgRaven, hero, skillParent);
                    target.Controller.HandleHit(dmgRaven, hero, skillParent, false);
                }
            }

            earthquakeAutodestroy.liveTime = skillParent.WorkTime;
            // Restarts the effect's lifetime to match the new end time and shows the inner circle
            // for the full-disc stage.
            earthquakeAutodestroy.Reset();
            earthquakeAutodestroy.GetComponent<YenWeddingContainer>().innerCircle.gameObject.SetActive(true);
        }


        enum UsedFX
        {
            Earthquake,
            Vapors,
            PreExplosion
        }

    }
}
