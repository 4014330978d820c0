/*
 * Lowers the armor and magic resist of any target the hero auto-attacks, as long as that target is
 * a mover. Initialize builds the two boosts and subscribes to the hero's auto-attack release.
 * OnSkillDestroy removes the handler, so each subscription is undone.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class MoonAmberRuneSynergy : ScriptableSkill
    {
        private EntityBoost arBoost;
        private EntityBoost mrBoost;

        public MoonAmberRuneSynergy()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            // Negative values lasting 1 second, reapplied on each qualifying attack.
            arBoost = new EntityBoost(-.005f, false, BoostType.Armor, 1f, hero, skillParent, "MoonAmberRuneSynergy", skillParent.NameHashCode + 10, 5);
            mrBoost = new EntityBoost(-.005f, false, BoostType.MagicResist, 1f, hero, skillParent, "MoonAmberRuneSynergy", skillParent.NameHashCode + 11, 5);

            ((Hero)hero.LocalEntity).OnAutoAttackRelease += OnAutoAttack;
        }

        public void OnAutoAttack(IAttackerControllable attacker, IEntityControllable target)
        {
            // Targets that are not movers get neither boost.
            if (target.IsMover)
            {
                target.Controller.HandleEntityBoost(arBoost);
                target.Controller.HandleEntityBoost(mrBoost);
            }
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();

            ((Hero)hero.LocalEntity).OnAutoAttackRelease -= OnAutoAttack;
        }
    }
}
