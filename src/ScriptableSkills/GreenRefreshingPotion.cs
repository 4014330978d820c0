/*
 * Gives an instant heal plus 5 seconds of life and mana regeneration. Both regeneration values
 * come from the same per-second factor, applied to maximum life and maximum mana. Initialize
 * evaluates that factor once and builds the two reusable boosts. Activate re-evaluates the heal
 * fraction and rewrites the boost values from the current maxima before applying them.
 */
using System;
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using UnityEngine;


namespace ScriptableSkills
{
    public class GreenRefreshingPotion : ScriptableSkill
    {
        private string healFactorStr;

        private float healFactor;
        private float healPerSecFactor;

        private PotionFlask flask;

        private EntityBoost hpRegen;
        private EntityBoost manaRegen;

        public GreenRefreshingPotion() { }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            healFactorStr = GetScriptableVal(SkillDescriptionStatisticType.Heal);
            // Evaluated only once here, unlike healFactorStr, which is evaluated on every
            // Activate.
            healPerSecFactor = CalcStr(GetScriptableVal(SkillDescriptionStatisticType.HealPerSecond));

            flask = (PotionFlask)Enum.Parse(typeof(PotionFlask), GetScriptableVal(SkillDescriptionStatisticType.PotionFlask), true);

            hpRegen = new EntityBoost(0, true, BoostType.LifeRegen, 5, hero, skillParent, string.Empty);
            manaRegen = new EntityBoost(0, true, BoostType.ManaRegen, 5, hero, skillParent, string.Empty);
        }

        public override bool Activate()
        {
            healFactor = CalcStr(healFactorStr);
            hero.Controller.HandleSupport(hero.MaxLife * healFactor, hero, skillParent);

            // For example, a factor of 0.02 with a MaxLife of 1000 and a MaxMana of 500 gives
            // regeneration values of 20 and 10.
            hpRegen.val = hero.MaxLife*healPerSecFactor;
            manaRegen.val = hero.MaxMana*healPerSecFactor;

            hero.Controller.HandleEntityBoost(hpRegen);
            hero.Controller.HandleEntityBoost(manaRegen);

            var heal = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], EffectManager.instance.trans, hero.Position, Quaternion.identity);
            heal.gameObject.GetOrAddComponent<PositionFollow>().target = hero.Trans;

            return true;
        }
    }
}
