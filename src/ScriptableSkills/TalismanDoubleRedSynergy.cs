/*
 * Grants the hero a 2-second movement speed boost of 0.1 each time it handles a hit. The handler
 * is attached in Initialize and removed in OnSkillDestroy.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class TalismanDoubleRedSynergy : ScriptableSkill
    {
        private EntityBoost boost;

        public TalismanDoubleRedSynergy()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            boost = new EntityBoost(0.1f, true, BoostType.MSpeed, 2, hero, skillParent);

            hero.Controller.onHandleHit += OnHandleHit;
        }

        /// <summary>
        /// The damage amount is not checked, so every hit reported to this handler triggers the
        /// boost.
        /// </summary>
        public void OnHandleHit(float dmg, IAttackerControllable attacker, Skill skill)
        {
            hero.Controller.HandleEntityBoost(boost);
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();

            hero.Controller.onHandleHit -= OnHandleHit;
        }
    }
}
