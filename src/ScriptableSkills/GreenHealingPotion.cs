/*
 * Heals the hero instantly by a fraction of its maximum life and spawns a heal effect that follows
 * the hero. The flask type is parsed once in Initialize, while the heal fraction is evaluated
 * again on each Activate.
 */
using System;
using Assets._Common;
using Assets._Effects.Skills;
using UnityEngine;


namespace ScriptableSkills
{
    public class GreenHealingPotion : ScriptableSkill
    {
        private string healFactorStr;

        private float healFactor;

        private PotionFlask flask;

        public GreenHealingPotion() { }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            healFactorStr = GetScriptableVal(SkillDescriptionStatisticType.Heal);

            // The parse ignores case and throws if the stat string does not name a PotionFlask
            // member.
            flask = (PotionFlask)Enum.Parse(typeof(PotionFlask), GetScriptableVal(SkillDescriptionStatisticType.PotionFlask), true);
        }

        public override bool Activate()
        {
            healFactor = CalcStr(healFactorStr);
            // For example, a MaxLife of 800 and a heal factor of 0.25 restore 200.
            hero.Controller.HandleSupport(hero.MaxLife * healFactor, hero, skillParent);
            var heal = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], EffectManager.instance.trans, hero.Position, Quaternion.identity);
            heal.gameObject.GetOrAddComponent<PositionFollow>().target = hero.Trans;

            return true;
        }
    }
}
