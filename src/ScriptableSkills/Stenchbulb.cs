/*
 * Throws a bomb that leaves a zone that slows and silences enemies. BombActivate records the
 * hero's position, and OnBulletExplode builds a SkillTrigger from the skill type, that position
 * and the impact point. Each trigger check passes the entities inside to OnTriggerHit. Only
 * enemies that move are affected, and no damage is dealt.
 */
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;
using System;

namespace ScriptableSkills
    {
    public class Stenchbulb : BombTemplate
    {
        float slowFactor;

        EntityBoost slow;
        EntityBoost silence;

        Vector3 heroStartPos;

        public Stenchbulb()
        {
        }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            // The slow statistic is a fraction of base speed, evaluated once at Initialize rather
            // than on each cast.
            slowFactor = CalcStr(GetScriptableVal(SkillDescriptionStatisticType.Slow));

            // Both boosts last 1.1 seconds, a little longer than the one-second trigger interval,
            // so an enemy that stays in the zone keeps them between checks.
            slow = new EntityBoost(0, false, BoostType.MSpeed, 1.1f, (IAttackerControllable)hero, skillParent);
            silence = new EntityBoost(1, false, BoostType.Silenced, 1.1f, (IAttackerControllable)hero, skillParent);
        }

        public override void BombActivate()
        {
            base.BombActivate();
			
            heroStartPos = hero.Position;
        }

        public override void OnBulletExplode(Vector3 pos)
        {
            base.OnBulletExplode(pos);

            GameObject g = new GameObject(skillParent.name + "Trigger");
            g.transform.parent = Singleton<EffectManager>.instance.trans;
            SkillTriggerType type = SkillTriggerType.Area;
            Vector2[] points = null;

            Vector2 v_heroStartPos = new Vector2(heroStartPos.x, heroStartPos.z);
            Vector2 v_position = new Vector2(pos.x, pos.z);

            // Area centers on the hero's launch position, and the branches below replace it for
            // AreaTarget, LineShot and FrontShot.
            if (skillParent.Type == SkillType.Area)
            {
                type = SkillTriggerType.Area;
                points = new[] { v_heroStartPos };
            }
            if (skillParent.Type == SkillType.AreaTarget)
            {
                type = SkillTriggerType.Area;
                points = new[] { v_position };
            }
            else if (skillParent.Type == SkillType.LineShot)
            {
                type = SkillTriggerType.Line;
                points = new[] { v_heroStartPos, v_position };
            }
            else if (skillParent.Type == SkillType.FrontShot)
            {
                type = SkillTriggerType.Triangle;
                Vector2 p = v_heroStartPos - v_position;
                // A side offset of ExplosionRange perpendicular to the throw. This gives a
                // triangle with its tip at the hero's start and a base twice the range wide across
                // the impact point.
                Vector2 x = new Vector2(p.y, -p.x).normalized * skillParent.ExplosionRange;
                points = new[] { new Vector2(v_position.x, v_position.y) + x, new Vector2(v_position.x, v_position.y) - x, new Vector2(v_heroStartPos.x, v_heroStartPos.y) };
            }

            SkillTrigger skillTrigger = g.AddComponent<SkillTrigger>();
            // Checks once a second for three seconds.
            skillTrigger.Initialize(type, points, 1, skillParent.ExplosionRange, 3);
            skillTrigger.onEntityTrigger += OnTriggerHit;
        }

        void OnTriggerHit(Entity victim, SkillTrigger trigger)
        {
            if (victim.IsTargetable && (victim.EntityTeam != hero.EntityTeam) && victim.IsMover)
            {
                IMoverControllable m = (IMoverControllable)victim;
                // Example: a slowFactor of 0.3 and a base speed of 300 give a boost value of -90.
                slow.val = -m.MoveSpeedBaseValue * slowFactor;
                m.Controller.HandleEntityBoost(slow);
                // Silence needs no value for each victim, so the same boost is passed on
                // unchanged.
                m.Controller.HandleEntityBoost(silence);
            }
        }

    }
}
