/*
 * Returns 5% of each incoming hit larger than 1 to its attacker, as damage from the hero. The
 * handler is attached in Initialize and removed in OnSkillDestroy.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class SunAmberRuneSynergy : ScriptableSkill
    {
        public SunAmberRuneSynergy()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            hero.Controller.onHandleHit += OnHandleHit;
        }

        public void OnHandleHit(float dmg, IAttackerControllable attacker, Skill skill)
        {
            if (dmg > 1f)
            {
                // A 200-damage hit returns 10 damage to the attacker.
                attacker.Controller.HandleHit(dmg * 0.05f, hero, skillParent);
            }
        }

        public override void OnSkillDestroy()
        { 
            base.OnSkillDestroy();

            hero.Controller.onHandleHit -= OnHandleHit;
        }
    }
}
