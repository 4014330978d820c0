/*
 * On activation, grants the hero ability power equal to 5% of its maximum mana for 10 seconds.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class MoonSapphireRuneSynergy : ScriptableSkill
    {
        private EntityBoost boost;

        public MoonSapphireRuneSynergy()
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
            // Recomputed on each activation from current max mana: 1000 max mana gives 50.
            boost.val = 0.05f * hero.MaxMana;
            hero.Controller.HandleEntityBoost(boost);

            return true;
        }
    }
}
