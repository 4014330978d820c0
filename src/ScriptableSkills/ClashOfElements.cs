/*
 * Fires a tracking bullet along the supplied waypoints and, while the bullet exists, damages
 * nearby enemies once a second. Activate computes the damage values and reapplies the stance.
 * OnBulletSpawn routes the bullet through the waypoints Activate stored and starts HitEveryone.
 * HitEveryone reschedules itself until the bullet is gone or the hero is silenced or stunned.
 * Ember stacks on a target add flat damage and Pearl stacks add a slow.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using System.Collections.Generic;
using UnityEngine;

namespace ScriptableSkills
{
    public class ClashOfElements : ScriptableSkill
    {
        private string dmgStr;
        private string emberDmgStr;

        private float dmg;
        private float emberDmg;

        private TrackingBulletEffect trackingBullet;

        private Vector3[] waypoints;

        public ClashOfElements()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = commands[0];
            // Ember damage is read from the command after base damage.
            emberDmgStr = commands[1];
        }

        public override bool Activate(Vector3[] points)
        {
            // Kept for OnBulletSpawn, which runs after Activate and needs the path.
            waypoints = points;

            dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);

            // Unlike the base damage, the per-stack ember bonus is not scaled by ability power.
            emberDmg = CalcStr(emberDmgStr);

            // The stance is reapplied rather than toggled: Ice calls SwitchToIce and any other
            // stance calls SwitchToFire.
            if (hero.Stance == (int)ElementStance.Ice)
            {
                IdaSkillSupport.SwitchToIce(hero);
            }
            else
            {
                IdaSkillSupport.SwitchToFire(hero);
            }

            BlockAutoTargetTillBulletExplode();

            return true;
        }

        public override void OnBulletSpawn(BulletEffect spawnedBullet)
        {
            base.OnBulletSpawn(spawnedBullet);

            trackingBullet = spawnedBullet as TrackingBulletEffect;
            trackingBullet.DefineWaypoints(waypoints);

            trackingBullet.transform.position = waypoints[0] + new Vector3(0.01f, -0.01f, 0.01f);

            HitEveryone();
        }

        private void HitEveryone()
        {
            // Ends the once-per-second loop, because no further call is scheduled from here.
            if (lastBullet == null || hero.IsSilenced || hero.IsStunned)
            {
                return;
            }

            // Only the bullet's x and z are used, so the search is a 2.5-radius circle on the
            // ground plane.
            List<Entity> entities = QuadTreeFinder.FindCircle(new Vector3(
                lastBullet.transform.position.x,
                lastBullet.transform.position.z), 2.5f);

            foreach (Entity entity in entities)
            {
                if (!entity.IsTargetable || entity.EntityTeam == hero.EntityTeam) continue;

                int emberCount = GetStackCount("Ember", entity.NonEffectBoosts);
                // Each Ember stack adds emberDmg: base 100, ember 20 and 3 stacks give 100 + 3 *
                // 20 = 160.
                float dmgTotal = dmg + emberCount * emberDmg;

                entity.Controller.HandleHit(dmgTotal, hero, skillParent);

                int pearlCount = GetStackCount("Pearl", entity.NonEffectBoosts);

                if (pearlCount > 0)
                {
                    if (entity.EntityType == EType.Hero || entity.EntityType == EType.Minion)
                    {
                        // Scales with Pearl stacks: 2 stacks give a value of -0.4 lasting 4
                        // seconds, and only heroes and minions get it.
                        EntityBoost waveBoost = new EntityBoost(-0.2f * pearlCount, false, BoostType.MSpeed, 2f * pearlCount, hero, skillParent);
                        entity.Controller.HandleEntityBoost(waveBoost);
                    }
                }
            }

            // Repeats every second, so an enemy still inside the circle is hit again on each tick.
            skillParent.RunFunAfterTime(HitEveryone, 1f);
        }
    }
}
