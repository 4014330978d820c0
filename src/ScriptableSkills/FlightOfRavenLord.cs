/*
 * Implements a raven that flies out to a point at a fixed distance and then returns to the hero,
 * damaging enemies it passes and pulling some of them toward the hero. It also adds a passive mark
 * system. Hits from skills 0, 1 and 3 put a skull mark on enemies, and the hero's next auto-attack
 * on a marked enemy swaps it for a raven mark that drains life regeneration. Initialize must run
 * before PostInitialize, because the customisation step writes into the resistance boost that
 * Initialize creates. Enemy hits consult the WeddingRing in skill slot 1 to decide whether to
 * pull.
 */
using System;
using System.Linq;
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using LinqTools;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
    public class FlightOfRavenLord : ScriptableSkill
    {
        /// <summary>
        /// Formula text read once in Initialize; each Activate evaluates it again to get dmg.
        /// </summary>
        private string dmgStr;

        private float dmg;

        //customisations
        private float customDmg;
        /// <summary>
        /// Customisation values read in PostInitialize; customDmg is 1 plus slot 0, so an empty
        /// customisation gives a multiplier of 1.
        /// </summary>
        private float customResist;
        private float customRange;

        /// <summary>
        /// Start and clamped end of the current flight; OnBulletSpawn reads both to build the
        /// raven's waypoints.
        /// </summary>
        private Vector3 beg;
        private Vector3 end;

        /// <summary>
        /// Magic resist given to the hero when the returning raven passes through them; its value
        /// comes from customisation slot 2.
        /// </summary>
        private EntityBoost resistance;
        private EntityBoost skullMark;
        /// <summary>
        /// The raven mark's value is recomputed for each target in OnAARelease before it is
        /// applied.
        /// </summary>
        private EntityBoost ravenMark;

        /// <summary>
        /// Running total of damage from this cast, reset in Activate and summed from CalculateHit.
        /// </summary>
        private float dmgDealt;

        public FlightOfRavenLord()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            resistance = new EntityBoost(0f, false, BoostType.MagicResist, 5f, hero, skillParent,string.Empty);

            // The name and the NameHashCode offsets let these boosts be found on a target's boost
            // list by name.
            skullMark = new EntityBoost(1f, false, BoostType.None, 5f, hero, skillParent, "Skull mark", skillParent.NameHashCode + 10);
            ravenMark = new EntityBoost(0f, false, BoostType.LifeRegen, 5f, hero, skillParent, "Raven over head", skillParent.NameHashCode + 11, 2);
        }

        public override void PostInitialize()
        {
            InitCustomValues();
            InitPassive();
        }

        private void InitCustomValues()
        {
            customDmg = 1f + CustomizationValue(0);
            customRange = CustomizationValue(1);
            customResist = CustomizationValue(2);
            // Adds to the skill's range once at setup, so every later cast uses the longer range.
            skillParent.Range += customRange;
            resistance.val = customResist;
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            this.beg = beg;
            // The target point is rescaled to exactly Range along the aim direction and then
            // flattened to the start height. With beg (0,0,0), end (3,5,4) and Range 10, the
            // direction is about (0.42,0.71,0.57), giving (4.24,7.07,5.66), which becomes
            // (4.24,0,5.66).
            end = beg + (end - beg).normalized*skillParent.Range;
            end.y = beg.y;
            this.end = end;
            // The customisation multiplier is applied before AP scaling here, unlike the other
            // skills, which scale first.
            dmg = ScaleToAP(CalcStr(dmgStr)*customDmg);
            dmgDealt = 0f;
            return true;
        }

        public override void OnBulletSpawn(BulletEffect bullet)
        {
            base.OnBulletSpawn(bullet);
			var trackingBullet = (TrackingBulletEffect)bullet;
            // The bullet stays inactive while it is moved and retargeted, and is reactivated after
            // its path runs end to beg.
            trackingBullet.gameObject.SetActive(false);

            var waypoints = new Vector3[]{end, beg};
            trackingBullet.transform.position = end;
            trackingBullet.DefineWaypoints(waypoints);
            trackingBullet.transform.LookAt(beg);
            trackingBullet.gameObject.SetActive(true);
            // Starts a 0.1 s loop that keeps the return waypoint on the hero.
            skillParent.RunFunAfterTime(UpdateRavenPath, 0.1f);
        }

        private void UpdateRavenPath()
        {
            // The loop ends once no bullet is live.
            if (lastBullet == null)
                return;
			var track = (TrackingBulletEffect)lastBullet;
            // Moves the second waypoint to the hero's current shoot position, so the raven homes
            // back to the hero even after they move.
            track.waypoints[1].position = hero.ShootStartPosition;
            skillParent.RunFunAfterTime(UpdateRavenPath, 0.1f);
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            if (!target.IsTargetable || !target.IsMover)
                return;

            if (target.Id == hero.Id)
            {
                // The resist is only applied when customisation gave it a non-zero value.
                if (Mathf.Abs(resistance.val) > 0.001f)
                {
                    hero.Controller.HandleEntityBoost(resistance);
                }
                return;
            }
            else if (target.EntityTeam != hero.EntityTeam)
            {
                // The raven's facing is compared with the direction from the target to the hero,
                // and the target is pulled only when both point the same way (dot product above
                // zero). Targets inside the skill 1 earthquake are never pulled.
                Vector3 toRaven = lastBullet.transform.forward;
                if (!(((WeddingRing) hero.GetSkill(1).ScriptableSkill).IsInEarthquake(target.Position)))
                {
                    var direction = hero.Position - target.Position;
                    var dirmag = direction.magnitude;
                    var dirnormalized = direction/dirmag;
                    if (Vector2.Dot(dirnormalized.ToVec2XZ(), toRaven.ToVec2XZ()) > 0)
                    {
                        // Pulls the target at most 2 units toward the hero over 0.2 s, and less
                        // when it is already closer than 2.
                        target.Controller.SlideToPosition(target.Position + dirnormalized*Mathf.Min(2, dirmag), 0.2f);
                    }
                }
                // The expected damage is added to the total before HandleHit applies it.
                dmgDealt += target.CalculateHit(dmg, hero, skillParent);
                target.Controller.HandleHit(dmg, hero, skillParent, false);
            }
        }

        private void InitPassive()
        {
            ((Hero)hero.LocalEntity).OnAutoAttackRelease += OnAARelease;
            // The same handler is attached to skills 0, 1 and 3, so hits from any of them add a
            // skull mark.
            hero.GetSkill(0).onCurrentBulletHit += OnPassiveBulletHit;
            hero.GetSkill(1).onCurrentBulletHit += OnPassiveBulletHit;
            hero.GetSkill(3).onCurrentBulletHit += OnPassiveBulletHit;
        }

        void OnAARelease(IAttackerControllable attacker, IEntityControllable target)
        {
            if (target.IsMover && target.IsTargetable && target.EntityTeam != hero.EntityTeam
               && ScriptableSkill.IsBoostOnList(skullMark.name, target.NonEffectBoosts))
            {
                target.Controller.HandleRemoveEntityBoost(skullMark);
                // The drain is 1% of max base life plus enough to cancel base regeneration. With
                // MaxBaseLife 1000 and LifeRegenBase 5, the value is -15.
                ravenMark.val = -0.01f * target.MaxBaseLife - target.LifeRegenBase;
                target.Controller.HandleEntityBoost(ravenMark);
                EffectManager.CreateStack(skillParent.StackEffects[(int)UsedStack.RavenMark], ravenMark.name, target, true);
            }
        }



        private void OnPassiveBulletHit(IEntityControllable victim)
        {
            if (victim.IsMover && victim.IsTargetable && victim.EntityTeam != hero.EntityTeam)
            {
                // The visual stack is only created for a fresh mark, but the boost is reapplied on
                // every hit.
                if (!IsBoostOnList(skullMark.name, victim.NonEffectBoosts))
                {
                    EffectManager.CreateStack(skillParent.StackEffects[(int) UsedStack.SkullMark], skullMark.name,
                                              victim, true);
                }
                victim.Controller.HandleEntityBoost(skullMark);
            }
        }

        /// <summary>
        /// Indices into skillParent.StackEffects.
        /// </summary>
        enum UsedStack
        {
            SkullMark,
            RavenMark
        }
        
    }
}
