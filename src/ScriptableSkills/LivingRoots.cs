/*
 * Strikes a chosen target with two tracking bullets. The skill's own bullet arrives through
 * OnBulletSpawn, and Activate fires a second, named bullet at the target. Both have their waypoint
 * paths shrunk to the current distance, and their third waypoint is kept on the target, refreshed
 * every second while lastBullet exists. Other enemy movers that a bullet hits are lifted into the
 * air. When a bullet explodes, the chosen target is slowed, nudged away and damaged.
 */
using UnityEngine;
using Assets._Controllable;
using System;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class LivingRoots : ScriptableSkill
    {
        private string secondBulletName;
        private string dmgStr;
        private string slowFactorStr;

        /// <summary>
        /// Remembered from Activate so that the waypoint updates and the explosion act on the
        /// chosen target, not on whatever a bullet happens to hit.
        /// </summary>
        private IEntityControllable target;
        private TrackingBulletEffect trackingBullet1;
        private TrackingBulletEffect trackingBullet2;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // commands order: the second bullet's name, then the damage formula, then the slow
            // formula.
            secondBulletName = commands[0];
            dmgStr = commands[1];
            slowFactorStr = commands[2];
        }

        public override bool Activate(IEntityControllable target)
        {
            this.target = target;
            trackingBullet2 = (TrackingBulletEffect)EffectManager.ShotBullet(secondBulletName, target.Trans, hero, 0f, skillParent);

            FixBulletWaypoints(trackingBullet2);
            // The second bullet reports its hits to the same OnBulletHit used by the skill's own
            // bullet.
            trackingBullet2.onHit += OnBulletHit;
            return true;
        }

        private void FixBulletWaypoints(TrackingBulletEffect bullet)
        {
            float d = (hero.Position - target.Position).magnitude;
            // Each waypoint's offset from the bullet is scaled by distance over skill range; a
            // target 3 units away with a range of 6 halves every offset, so the path fits the
            // shorter throw.
            float dr = d / skillParent.Range;
            foreach (Transform waypoint in bullet.waypoints)
            {
                Vector3 dif = (waypoint.position - bullet.transform.position) * dr;
                waypoint.position = bullet.transform.position + dif;
            }
        }

        public override void OnBulletSpawn(BulletEffect bullet)
        {
            base.OnBulletSpawn(bullet);
            trackingBullet1 = (TrackingBulletEffect)bullet;

            FixBulletWaypoints(trackingBullet1);
            UpdateWaypoints();
        }

        private void UpdateWaypoints()
        {
            // Once lastBullet is null the method returns without rescheduling, which ends the
            // once-per-second refresh loop.
            if (lastBullet == null)
                return;

            // Writing to index 2 requires each bullet to have at least three waypoints.
            if (trackingBullet1 != null)
                trackingBullet1.waypoints[2].position = target.Position;

            if (trackingBullet2 != null)
                trackingBullet2.waypoints[2].position = target.Position;

            skillParent.RunFunAfterTime(UpdateWaypoints, 1f);
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            // The chosen target and the hero's allies are skipped here; the chosen target is
            // handled in OnBulletExplode instead.
            if (target.Id == this.target.Id || target.EntityTeam == hero.EntityTeam || !target.IsMover)
                return;

            ((IMoverControllable)target).Controller.FlyOverGround(2f, 1f);
        }

        public override void OnBulletExplode(Vector3 pos)
        {
            base.OnBulletExplode(pos);
            if (target.IsMover)
            {
                // The slow lasts 3 seconds, and the slide moves the target one unit farther from
                // the hero over 0.1 seconds.
                float slowFactor = CalcStr(slowFactorStr);
                EntityBoost boost = new EntityBoost(-slowFactor, false, BoostType.MSpeed, 3f, hero, skillParent);
                target.Controller.HandleEntityBoost(boost);
                ((IMoverControllable)target).Controller.SlideToPosition(target.Position + (target.Position - hero.Position).normalized, 0.1f);
            }

            float dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);
            target.Controller.HandleHit(dmg, hero, skillParent);
        }
    }
}
