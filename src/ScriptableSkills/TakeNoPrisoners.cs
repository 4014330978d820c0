/*
 * Slides the hero to the enemy nearest a chosen point and strikes it up to five times at
 * half-second intervals. Once the victim's life fraction falls below a limit, it hits for the
 * victim's full MaxLife instead. Activate picks the target, slides the hero next to it and
 * schedules Hit through skillParent.RunFunAfterTime. Each Hit that is not an execute schedules the
 * next one, so the chain ends on an execute, after the fifth strike, or when Hit finds the hero
 * unable to act or the victim untargetable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controller;
using Assets._Network;
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using Assets._Manager;

namespace ScriptableSkills
{
    public class TakeNoPrisoners : ScriptableSkill
    {
        Entity victim;
        int strikesLeft;

        String dmgStr;
        String killLimitStr;

        float dmg;
        float killLimit;

        float strikeInterval = 0.5f;

        public TakeNoPrisoners() : base()
        {
        }

        public override void Initialize(String[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = GetScriptableVal(0);
            killLimitStr = GetScriptableVal(1);
        }

        public override bool Activate(Vector3 pos)
        {
            List<Entity> entities = QTree.QuadTreeFinder.FindCircle(hero.QuadTreePosition, skillParent.Range);
            // Candidates are found within Range of the hero but ranked by squared distance to pos,
            // with a cap of 1.1 × Range²; with Range 10 the cap is 110, about 10.5 units from pos.
            float smallestDist = skillParent.Range * skillParent.Range * 1.1f;
            Entity nearestTarget = null;
            foreach (Entity e in entities)
            {
                if (e.EntityTeam != hero.EntityTeam && e.IsTargetable && e.EntityType != EType.Spawn)
                {
                    float tempDist = (e.Position - pos).sqrMagnitude;
                    if (tempDist < smallestDist)
                    {
                        nearestTarget = e;
                        smallestDist = tempDist;
                    }
                }
            }

            // If no targetable enemy other than a Spawn lies within the cap, the skill shows the
            // message and returns false.
            if (nearestTarget == null)
            {
                ShowSkillMessage(LanguageManager.GetLocalizedString(LocalizationKey.NO_TARGET_NEAR_POINT));
                return false;
            }

            dmg = ScaleToAP(CalcStr(dmgStr));
            killLimit = CalcStr(killLimitStr);

            victim = nearestTarget;
            hero.Trans.LookAt(victim.Position, Vector3.up);
            // After LookAt the forward vector points at the victim, so the hero stops one hero
            // radius short of it.
            hero.Controller.SlideToPosition(victim.Position - hero.Trans.forward * hero.Radius, strikeInterval);

            strikesLeft = 5;
            skillParent.RunFunAfterTime(Hit, strikeInterval);

            return true;
        }

        void Hit()
        {
            if (strikesLeft < 1 ||
                hero.IsStunned ||
                hero.IsSilenced ||
                hero.State == EntityState.Cast ||
                hero.State == EntityState.Dead ||
                hero.IsWorldBaned ||
                !victim.IsTargetable)
            {
                // Returning without scheduling another Hit ends the chain for good.
                return;
            }
            --strikesLeft;
            hero.Trans.LookAt(victim.Position, Vector3.up);
            hero.Controller.SlideToPosition(victim.Position - hero.Trans.forward * hero.Radius, 0.1f);

            // The execute branch hits for the victim's full MaxLife and schedules no further
            // strike.
            if (victim.Life / victim.MaxLife < killLimit)
            {
                victim.Controller.HandleHit(victim.MaxLife, hero, skillParent, false);
            }
            else
            {
                victim.Controller.HandleHit(hero.Damage + dmg, hero, skillParent, false);
                skillParent.RunFunAfterTime(Hit, strikeInterval);
            }

            hero.SetTemporaryAnimationState(1100000, 1, hero.AttackInterval);
        }
    }
}
