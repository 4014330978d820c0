/*
 * When the skill's bullet explodes, this skill deals level-scaled damage and a stun to every
 * targetable, living enemy within explosion range of the blast point.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
    public class GrapeshotTier3 : ScriptableSkill
    {
        int timeCounter;
        Vector2 hitPos;
        public GrapeshotTier3()
            : base()
        {
        }

        #region Methods

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
        }

        #endregion
        #region SkillCallBack
        public override void OnBulletExplode(Vector3 pos)
        {
            base.OnBulletExplode(pos);

            timeCounter = 0;
            // Damage is 50 plus 10 per hero level: level 5 gives 100.
            int skillDmg = 50 + 10 * hero.LocalEntity.Lvl;
            // The search uses the blast's x and z and ignores its height.
            hitPos = new Vector2(pos.x, pos.z);
            List<Entity> entities = QuadTreeFinder.FindCircle(hitPos, skillParent.ExplosionRange);

            foreach (Entity e in entities)
            {

                if (e.EntityTeam != hero.EntityTeam && e.IsTargetable && e.State != EntityState.Dead)
                {
                    e.Controller.HandleHit(skillDmg, hero, skillParent);
                    // A new stun boost, with value 1 and duration 1, is made for each target.
                    e.Controller.HandleEntityBoost(new EntityBoost(1f, false, BoostType.Stunned, 1f, hero, skillParent));
                }
            }
        }
        #endregion
    }
}
