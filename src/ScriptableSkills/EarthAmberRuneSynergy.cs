/*
 * Gives the hero a small armor and magic resist boost each time it releases an auto-attack.
 * Initialize builds both boosts once and subscribes to the hero's auto-attack event.
 * OnSkillDestroy removes the handler, so the two must stay paired.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class EarthAmberRuneSynergy : ScriptableSkill
    {
        private EntityBoost arBoost;
        private EntityBoost mrBoost;

        public EarthAmberRuneSynergy()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            // Both boosts last 1 second and are reapplied on every attack.
            arBoost = new EntityBoost(0.01f, true, BoostType.Armor, 1f, hero, skillParent, "EarthAmberRuneSynergy", skillParent.NameHashCode + 10, 5);
            mrBoost = new EntityBoost(0.01f, true, BoostType.MagicResist, 1f, hero, skillParent, "EarthAmberRuneSynergy", skillParent.NameHashCode + 11, 5);

            ((Hero)hero.LocalEntity).OnAutoAttackRelease += OnAutoAttack;
        }

        public void OnAutoAttack(IAttackerControllable attacker, IEntityControllable target)
        {
            hero.Controller.HandleEntityBoost(arBoost);
            hero.Controller.HandleEntityBoost(mrBoost);
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();

            ((Hero)hero.LocalEntity).OnAutoAttackRelease -= OnAutoAttack;
        }
    }
}
