/*
 * Returns the casting hero to human form: Activate sets the hero's stance to the human value, then
 * removes the morph, and always reports success.
 */
using UnityEngine;
using Assets._Controllable;

namespace ScriptableSkills
{
    public class Disperse : ScriptableSkill
    {
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
        }

        public override bool Activate()
        {
            ChangeToHuman(hero);
            return true;
        }

        public static void ChangeToHuman(IHeroControllable hero)
        {
            hero.Stance = (int)StanceType.HumanForm;
            hero.UnMorph();
        }
    }
}
