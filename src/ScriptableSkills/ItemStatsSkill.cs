/*
 * Two activated item skills grant a temporary flat boost: attack in ItemAdPercIncrease and ability
 * power in ItemSpPercIncrease. Each boost equals a factor read from the first command times the
 * hero's base stat at activation, and lasts for the skill's cooldown.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class ItemAdPercIncrease : ScriptableSkill
    {
        float adIncFactor;
        EntityBoost adInc;
        public ItemAdPercIncrease()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            string command = commands[0];
            // commands needs at least one entry, which CalcStr turns into the multiplier.
            this.adIncFactor = this.CalcStr(command);
            adInc = new EntityBoost(0, true, BoostType.Attack, skillParent.CoolDown, hero, skillParent, string.Empty, -1);
        }

        public override bool Activate()
        {
            // The value is recomputed on each activation: base damage 60 with factor 0.2 gives 12.
            adInc.val = hero.DamageBase * adIncFactor;
            hero.Controller.HandleEntityBoost(adInc);
            return true;
        }
    }

    public class ItemSpPercIncrease : ScriptableSkill
    {
        float spIncFactor;
        EntityBoost spInc;
        public ItemSpPercIncrease()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            string command = commands[0];
            this.spIncFactor = this.CalcStr(command);
            spInc = new EntityBoost(0, true, BoostType.AbilityPower, skillParent.CoolDown, hero, skillParent, string.Empty, -1);
        }

        public override bool Activate()
        {
            // The same rule applies to ability power: base 80 with factor 0.25 gives 20.
            spInc.val = hero.AbilityPowerBase * spIncFactor;
            hero.Controller.HandleEntityBoost(spInc);
            return true;
        }
    }
}
