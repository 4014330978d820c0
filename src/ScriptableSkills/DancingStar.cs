/*
 * Launches a bomb that leaves a damaging, slowing zone behind it. BombActivate fixes the damage
 * and the hero's position at launch. OnBulletExplode later turns the skill type into a
 * SkillTrigger shape built from that start position and the impact point. The trigger then calls
 * OnTriggerHit for every entity inside on each check, damaging enemies and halving the speed of
 * those that move.
 */
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;
using System;

namespace ScriptableSkills
{
    public class DancingStar : BombTemplate
    {
		string dmgStr;
		string dmgAddPerHeroLevelStr;

		float dmg;
		float dmgAddPerHeroLevel;

		EntityBoost slow;

		Vector3 heroStartPos;

		public DancingStar()
		{
		}
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            dmgAddPerHeroLevelStr = GetScriptableVal(SkillDescriptionStatisticType.AdditionalDamagePerLevel);

            // The value stays zero here and is filled in for each victim in OnTriggerHit.
            slow = new EntityBoost(0, false, BoostType.MSpeed, 3f, (IAttackerControllable)hero, skillParent);
        }

        public override void BombActivate()
        {
            base.BombActivate();

            dmg = CalcStr(dmgStr);
            dmgAddPerHeroLevel = CalcStr(dmgAddPerHeroLevelStr);
            // Example: a base of 100 and 10 per level at hero level 5 gives 100 + 10 * 5 = 150.
            dmg += dmgAddPerHeroLevel * hero.Lvl;

            // OnBulletExplode uses this as the zone's origin even if the hero has moved since
            // launch.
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
            
            // Area centers on the launch spot, and the chain below replaces it for the other
            // types. A type that matches none of them leaves points null.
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
                // An offset perpendicular to the flight line, scaled to ExplosionRange. Example:
                // start (0,0), impact (0,10) and range 2 give p (0,-10) and x (-2,0), so the
                // points are (-2,10), (2,10) and (0,0), a wedge from the hero that is 4 wide at
                // the impact.
                Vector2 x = new Vector2(p.y, -p.x).normalized * skillParent.ExplosionRange;
                points = new[] { new Vector2(v_position.x, v_position.y) + x, new Vector2(v_position.x, v_position.y) - x, new Vector2(v_heroStartPos.x, v_heroStartPos.y) };
            }

            SkillTrigger skillTrigger = g.AddComponent<SkillTrigger>();
            // Checks every second for five seconds, so an enemy that stays inside is hit at each
            // check.
            skillTrigger.Initialize(type, points, 1, skillParent.ExplosionRange, 5);
            skillTrigger.onEntityTrigger += OnTriggerHit;
        }

        void OnTriggerHit(Entity victim, SkillTrigger trigger)
        {
            if (victim.IsTargetable && (victim.EntityTeam != hero.EntityTeam))
            {
                victim.Controller.HandleHit(dmg, hero, skillParent);
                if (victim.IsMover)
                {
                    IMoverControllable m = (IMoverControllable) victim;
                    // Example: a base speed of 300 gives a boost value of -150 for three seconds.
                    slow.val = -m.MoveSpeedBaseValue * 0.5f;
                    m.Controller.HandleEntityBoost(slow);
                }
            }
        }
  
	}
}
