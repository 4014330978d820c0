/*
 * On activation, grants the hero attack equal to 4% of its current attack target's maximum life
 * for 1 second.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class SunMoonRuneSynergy : ScriptableSkill
    {
        private EntityBoost boost;

        public SunMoonRuneSynergy()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            boost = new EntityBoost(0, true, BoostType.Attack, 1, hero, skillParent);
        }

        public override bool Activate()
        {
            // With no attack target, activation still reports success but grants nothing.
            if (hero.AttackTarget != null)
            {
                // A target with 3000 max life gives 120 attack.
                boost.val = 0.04f * hero.AttackTarget.MaxLife;
                hero.Controller.HandleEntityBoost(boost);
            }

            return true;
        }
    }
}
