/*
 * Skill script that picks a new attack target through WorldBreak.FindClosestTarget when activated.
 */
using System;
using UnityEngine;

using Assets._Controllable;
using Assets._Controllable.BasicEntity;


namespace ScriptableSkills
{
    public class Omni : ScriptableSkill
    {
        bool isReverse;

        public override void Initialize(String[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // Command "1" clears isReverse; any other first command sets it.
            if (commands[0] == "1")
            {
                isReverse = false;
            }
            else
            {
                isReverse = true;
            }
        }

        public override bool Activate()
        {
            // The second argument is true when the hero has no attack target and false when it has
            // one; isReverse goes third.
            if (hero.AttackTarget == null)
            {
                hero.AttackTarget = WorldBreak.FindClosestTarget(hero, true, isReverse);
            }
            else
            {
                hero.AttackTarget = WorldBreak.FindClosestTarget(hero, false, isReverse);
            }
            return true;
        }
    }
}
