/*
 * Skill script that only runs the base ScriptableSkill initialization with its commands.
 */
using System;
using UnityEngine;
using Assets._Controllable;

namespace ScriptableSkills
{
    public class TrinketCharm : ScriptableSkill
    {
        public override void Initialize(String[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
        }

    }
}
