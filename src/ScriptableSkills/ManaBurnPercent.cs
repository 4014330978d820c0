/*
 * Each released auto-attack against a hero adds a fraction of that hero's maximum mana, read from
 * the first command, to its lost mana.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class ManaBurnPercent : ScriptableSkill
    {
        private float manaBurn;
        public ManaBurnPercent()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            manaBurn = this.CalcStr(commands[0]);
            ((Hero)(hero.LocalEntity)).OnAutoAttackRelease += new OnAutoAttack(OnAutoAttack);
        }


        public void OnAutoAttack(IAttackerControllable attacker, IEntityControllable target)
        {
            // The burn scales with the target: a factor of 0.05 against 400 maximum mana adds 20.
            if (target.EntityType == EType.Hero)
            {
                ((IHeroControllable)target).LostMana += manaBurn * ((IHeroControllable)target).MaxMana;
            }
        }

        /// <summary>
        /// The handler is removed here, so the burn stops once the skill is destroyed.
        /// </summary>
        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();
            ((Hero)(hero.LocalEntity)).OnAutoAttackRelease -= new OnAutoAttack(OnAutoAttack);
        }
    }
}
