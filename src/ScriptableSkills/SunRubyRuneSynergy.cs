/*
 * Each incoming hit larger than 1 grants the hero attack equal to 2% of its maximum life for 3
 * seconds. The hit handler is attached in Initialize and detached in OnSkillDestroy.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class SunRubyRuneSynergy : ScriptableSkill
    {
        private EntityBoost boost;

        public SunRubyRuneSynergy()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            boost = new EntityBoost(0, true, BoostType.Attack, 3, hero, skillParent);

            hero.Controller.onHandleHit += OnHandleHit;
        }

        public void OnHandleHit(float dmg, IAttackerControllable attacker, Skill skill)
        {
            if(dmg > 1f)
            {
                // Recomputed on each hit from current max life: 1500 max life gives 30.
                boost.val = hero.MaxLife * 0.02f;
                hero.Controller.HandleEntityBoost(boost);
            }
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();

            hero.Controller.onHandleHit -= OnHandleHit;
        }
    }
}
