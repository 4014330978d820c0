/*
 * A passive run through Activate. When the hero's attack target is a bleeding enemy mover, it
 * gives the hero an attack boost of 15% of its damage and plays a blood effect on the target. A
 * target that is not a mover makes the cast throw, and the empty catch ignores it.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class SurgicalPrecisionPassive : ScriptableSkill
    {
        private string bloodSquirt = "BloodSquirt";

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
        }

        public override bool Activate()
        {
            IEntityControllable target = hero.AttackTarget;
            if (target != null && target.EntityTeam != hero.EntityTeam)
            {
                try
                {
                    if (((IMoverControllable)target).IsBleeding)
                    {
                        // Lasts one attack interval plus 0.1 seconds. For example, damage 100 and
                        // interval 1.2 give +15 attack for 1.3 seconds.
                        EntityBoost increaseDmg = new EntityBoost(0.15f * hero.Damage, true, BoostType.Attack,
                            hero.AttackInterval + 0.1f, hero, skillParent, "Surgical Precision", skillParent.NameHashCode + 10);
                        hero.Controller.HandleEntityBoost(increaseDmg);
                        var fx = EffectManager.CreateFxEffect(bloodSquirt);
                        fx.parent = target.Trans;
                        fx.position = target.ShootStartPosition;
                    }
                }
                catch
                {
                }
            }
            return true;
        }
    }
}
