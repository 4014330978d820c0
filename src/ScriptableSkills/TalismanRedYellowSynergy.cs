/*
 * On activation, if the hero is below half life, grants attack equal to 20% of its damage for 10
 * seconds.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class TalismanRedYellowSynergy : ScriptableSkill
    {
        private EntityBoost boost;

        public TalismanRedYellowSynergy()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            // The starting value of 20 is overwritten in Activate before the boost is applied.
            boost = new EntityBoost(20f, true, BoostType.Attack, 10, hero, skillParent);
        }

        public override bool Activate()
        {
            // 400 life out of 1000 gives 0.4, which qualifies; a Damage of 80 then gives a boost
            // of 16.
            if (hero.Life / hero.MaxLife < 0.5f)
            {
                boost.val = 0.2f * hero.Damage;
                hero.Controller.HandleEntityBoost(boost);
            }

            return true;
        }
    }
}
