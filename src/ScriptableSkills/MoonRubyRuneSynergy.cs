/*
 * On activation, grants the hero ability power equal to 2% of its maximum life for 10 seconds.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class MoonRubyRuneSynergy : ScriptableSkill
    {
        private EntityBoost boost;

        public MoonRubyRuneSynergy()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            boost = new EntityBoost(0, true, BoostType.AbilityPower, 10, hero, skillParent);
        }

        public override bool Activate()
        {
            // The shared boost's value is refreshed on each activation: 2000 max life gives 40.
            boost.val = 0.02f * hero.MaxLife;
            hero.Controller.HandleEntityBoost(boost);

            return true;
        }
    }
}
