/*
 * Exposes a read-only damage amount, as a float, for anything that deals damage.
 */
using UnityEngine;

namespace Assets._Effects.Skills.ScriptableSkills
{
    interface IMakesDamage
    {
        float Damage { get; }
    }
}
