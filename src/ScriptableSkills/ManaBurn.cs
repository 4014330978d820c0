/*
 * Each released auto-attack against a hero adds a flat amount, read from the first command, to
 * that hero's lost mana.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class ManaBurn : ScriptableSkill
    {
        private float manaBurn;
        public ManaBurn()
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
            // Only hero targets are affected, since only they are cast to IHeroControllable.
            if (target.EntityType == EType.Hero)
            {
                ((IHeroControllable)target).LostMana += manaBurn;
            }
        }

        /// <summary>
        /// Unhooking with a new delegate works because delegates for the same method and target
        /// compare equal.
        /// </summary>
        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();
            ((Hero)(hero.LocalEntity)).OnAutoAttackRelease -= new OnAutoAttack(OnAutoAttack);
        }
    }
}
