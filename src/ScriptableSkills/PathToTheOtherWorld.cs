/*
 * Marks a path of points with effects and, for WorkTime seconds, damages enemies near those points
 * about once a second. Activate spawns the effects, evaluates AP-scaled damage, reads the hero's
 * possessions and starts the UpdatePoints loop. That loop reschedules itself through skillParent
 * until finishTime passes. Possessed victims take double damage and, if they move and the hero is
 * alive, are bound to the hero's position.
 */
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using QTree;
using ScriptableSkills;
using UnityEngine;

using System;
using System.Collections.Generic;

namespace ScriptableSkills
{
    public class PathToTheOtherWorld : ScriptableSkill
    {
        string dmgStr;
        string fxName;

        float dmg;

        Vector3[] lastPoints;

        float finishTime;

        List<PossesionData> possesionList;

        List<int> victimList;

        public PathToTheOtherWorld() { }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = commands[0];
            fxName = commands[1];
        }

        public override bool Activate(Vector3[] points)
        {
            foreach (Vector3 point in points)
            {
                SpawnPathPart(point);
            }

            dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);

            // This may be null, and HitAtPoint then treats every victim as not possessed.
            possesionList = Possesion.GetPossesionList(hero.Id);

            finishTime = Time.time + skillParent.WorkTime;
            lastPoints = points;

            UpdatePoints();

            return true;
        }

        void SpawnPathPart(Vector3 point)
        {
            Transform fx = EffectManager.CreateFxEffect(fxName);
            fx.position = point;      
        }

        void UpdatePoints()
        {
            // The comparison is strict, so a WorkTime of zero still gives one pass, because
            // finishTime then equals Time.time.
            if (finishTime < Time.time)
                return;

            // Reset on each tick, so an enemy near several points is hit only once per tick but
            // can be hit again on the next tick.
            victimList = new List<int>();
            foreach (Vector3 point in lastPoints)
            {
                HitAtPoint(point);
            }

            skillParent.RunFunAfterTime(UpdatePoints, 1);
        }

        void HitAtPoint(Vector3 point)
        {
            List <Entity> entities = QuadTreeFinder.FindCircle(new Vector2(point.x, point.z), skillParent.ExplosionRange);
            foreach (Entity entity in entities)
            {
                if (entity.IsTargetable && (entity.EntityTeam != hero.EntityTeam) && !victimList.Contains(entity.Id))
                {
                    victimList.Add(entity.Id);
                    bool isPossessed = false;
                    if (possesionList != null)
                        foreach (PossesionData d in possesionList)
                        {
                            if (d.victim.Id == entity.Id)
                            {
                                isPossessed = true;
                                break;
                            }
                        }

                    // Example: a dmg of 120 deals 240 to a possessed victim.
                    entity.Controller.HandleHit(isPossessed ? dmg * 2 : dmg, hero, skillParent);
                    if (isPossessed && entity.IsMover && hero.State != EntityState.Dead)
                        entity.Controller.BindToPos(hero.Position, 200, 0.01f, 1);
                }
            }

        }
    }
}
