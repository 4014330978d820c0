/*
 * Each auto-attack the hero releases against an enemy hero adds 2% of that hero's maximum mana to
 * its lost mana. The subscription is made in Initialize and removed in OnSkillDestroy.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class SunSapphireRuneSynergy : ScriptableSkill
    {
        public SunSapphireRuneSynergy()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            ((Hero)hero.LocalEntity).OnAutoAttackRelease += OnAutoAttack;
        }

        public void OnAutoAttack(IAttackerControllable attacker, IEntityControllable target)
        {
            // The type check guards the cast below, and every other kind of target is ignored.
            if(target.EntityType == EType.Hero)
            {
                IHeroControllable targetedHero = (IHeroControllable)target;

                // A hero with 800 max mana loses 16 more.
                targetedHero.LostMana += 0.02f * targetedHero.MaxMana;
            }
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();

            ((Hero)hero.LocalEntity).OnAutoAttackRelease -= OnAutoAttack;
        }
    }
}
