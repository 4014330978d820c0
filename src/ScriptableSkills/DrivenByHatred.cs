/*
 * Shoots a bullet that is relaunched from the hero up to three times, with each flight dealing
 * more damage. ResetBullet and ResetBulletWaypoints call each other through timers, and each
 * flight lasts 0.33 seconds. At the end of a flight, enemies along the remaining path are swept,
 * then the bullet is hidden and relaunched. After the third flight the bullet is forced to
 * explode. victimList lets each enemy be hit once per flight. A separate 2-second loop refreshes
 * an attack boost from damage and mana.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using System.Collections.Generic;
using UnityEngine;

namespace ScriptableSkills
{
    public class DrivenByHatred : ScriptableSkill
    {
        private string dmgStr;

        private int resetBulletCounter;

        private Vector3 beg;
        private Vector3 end;

        private List<int> victimList;
        private float dmg;

        private EntityBoost fockusedSensesBoost;

        private float customDmgScale;
        private float customExplosionRange;
        private float customRange;

        public DrivenByHatred()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = GetScriptableVal(0);
        }

        public override void PostInitialize()
        {
            base.PostInitialize();

            // Lasts 100000 seconds and is tied to the hero's skill 3; UpdateFocusedSenses fills in
            // its value.
            fockusedSensesBoost = new EntityBoost(0, true, BoostType.Attack, 100000, hero, hero.GetSkill(3));

            // A customization value of 0.15 gives a damage scale of 1.15.
            customDmgScale = CustomizationValue(0) + 1f;
            customExplosionRange = CustomizationValue(1);
            customRange = CustomizationValue(2);

            // Adds to the skill's ranges instead of setting them, so every extra call widens them
            // again.
            skillParent.ExplosionRange += customExplosionRange;
            skillParent.Range += customRange;
        }


        public override bool Activate(Vector3 beg, Vector3 end)
        {
            this.beg = beg;

            // Moves the aim point to exactly Range along the ground-plane direction: beg (0,0,0),
            // end (3,0,4) and Range 10 give end (6, end.y, 8).
            Vector2 direction = new Vector2(end.x - beg.x, end.z - beg.z).normalized * skillParent.Range;
            this.end = new Vector3(beg.x + direction.x, end.y, beg.z + direction.y);

            dmg = ScaleToAP(CalcStr(dmgStr)) * customDmgScale;

            resetBulletCounter = 0;

            return true;
        }

        public override void OnBulletSpawn(BulletEffect bullet)
        {
            base.OnBulletSpawn(bullet);

            ResetBullet();
        }

        private void ResetBullet()
        {
            // Stops after the third flight, when the hero is stunned or world-banned, or when
            // there is no bullet. Any live bullet is made visible before it is forced to explode.
            if (resetBulletCounter > 2 || hero.IsStunned || hero.IsWorldBaned || lastBullet == null)
            {
                if (lastBullet != null && !lastBullet.IsExploded)
                {
                    lastBullet.gameObject.SetActive(true);
                    lastBullet.ForceExplode();
                }
                return;
            }

            resetBulletCounter++;

            // Flights after the first need the hit sweep and a short delay before relaunching; the
            // first flight launches at once.
            if (resetBulletCounter > 1)
            {
                // When the bullet is missing or already exploded, no relaunch is scheduled and the
                // cycle ends.
                if (lastBullet != null && !lastBullet.IsExploded)
                {
                    Vector3 lineVector3 = lastBullet.transform.position - hero.Position;
                    float distanceSquared = lineVector3.sqrMagnitude;

                    // Only while the bullet is within Range of the hero, because the flight was
                    // cut short: enemies on the line from the full-range point ahead back to the
                    // bullet are hit.
                    if (distanceSquared < skillParent.Range * skillParent.Range)
                    {
                        Vector2 lookVector2 = hero.QuadTreePosition + new Vector2(lineVector3.x, lineVector3.z).normalized * skillParent.Range;

                        List<Entity> entities = QuadTreeFinder.FindInLine(lookVector2, new Vector2(lastBullet.transform.position.x, lastBullet.transform.position.z),
                            skillParent.ExplosionRange);

                        foreach (var entity in entities)
                        {
                            OnBulletHit(entity);
                        }
                    }

                    lastBullet.gameObject.SetActive(false);

                    skillParent.RunFunAfterTime(ResetBulletWaypoints, 0.01f);

                    return;
                }
            }
            else ResetBulletWaypoints();
        }

        private void ResetBulletWaypoints()
        {
            if (hero == null) return;

            // A new list per flight lets the same enemy be hit once on every flight.
            victimList = new List<int>();
            TrackingBulletEffect tracking = lastBullet as TrackingBulletEffect;
            // The start point is nudged slightly back along the hero's facing.
            Vector3 beg = hero.ShootStartPosition - hero.Trans.forward * 0.001f;
            // The third waypoint mirrors beg through end, so the bullet keeps flying on the same
            // line past end.
            Vector3[] waypoints = new Vector3[3] { beg, end, 2 * end - beg };

            tracking.transform.position = hero.ShootStartPosition;

            tracking.DefineWaypoints(waypoints);

            lastBullet.transform.LookAt(end);
            lastBullet.gameObject.SetActive(true);

            // Schedules the next check, which ends this flight after 0.33 seconds.
            skillParent.RunFunAfterTime(ResetBullet, 0.33f);

            AudioEvent shootEvent = skillParent.GetAudioEvent(SkillAudioEventCode.IorvethDBHShoot);
            Singleton<AudioManager>.instance.PlaySpecialEvent(hero, shootEvent, hero.Trans);
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            if (!target.IsTargetable || target.EntityTeam == hero.EntityTeam || victimList.Contains(target.Id)) return;

            // The bonus grows by 10 per flight: flight 1 adds 0, flight 2 adds 10 and flight 3
            // adds 20.
            target.Controller.HandleHit(dmg + 10f * (resetBulletCounter - 1), hero, skillParent);

            victimList.Add(target.Id);

            AudioEvent hitEvent = skillParent.GetAudioEvent(SkillAudioEventCode.IorvethDBHExplode);
            Singleton<AudioManager>.instance.PlaySpecialEvent(hero, hitEvent, lastBullet.transform.position);

            if(lastBullet != null && !lastBullet.IsExploded)
            {
                // Hides the bullet after a hit. It is shown again when ResetBulletWaypoints
                // relaunches it or ResetBullet forces it to explode.
                lastBullet.gameObject.SetActive(false);
            }
        }

        public override void OnEnableSkill(Skill skill)
        {
            base.OnEnableSkill(skill);

            // Each call here starts a chain that reschedules itself every 2 seconds.
            skillParent.RunFunAfterTime(UpdateFocusedSenses, 2f);
        }

        private void UpdateFocusedSenses()
        {
            if (fockusedSensesBoost != null)
            {
                // 50 base damage and 400 mana give 50 * 400 * 0.001 = 20 attack.
                fockusedSensesBoost.val = hero.DamageBase * hero.Mana * 0.001f;
                hero.Controller.HandleEntityBoost(fockusedSensesBoost);
            }

            skillParent.RunFunAfterTime(UpdateFocusedSenses, 2f);
        }
    }
}
