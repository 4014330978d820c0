/*
 * Gives the casting hero an attack-speed boost and a vampirism boost, and spawns an aura that
 * tracks the hero. Initialize builds both boosts. Activate sets the attack-speed amount from the
 * hero's base attack speed and applies both boosts through the hero's controller.
 */
using System;
using UnityEngine;
using Assets._Controllable._EntityPreferences;
using Assets._Common;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class DualColorTabbaco : ScriptableSkill
    {

        String aSpeedFactorStr;
        float aSpeedFactor;
        float vampFactor;
        PotionFlask flask;

        EntityBoost vampBoost;
        EntityBoost aSpeedBoost;

        public DualColorTabbaco():base()
        {
        }
        
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            // The attack-speed factor is kept as a string and evaluated with CalcStr on every
            // activation, while the vampirism value is evaluated once here.
            aSpeedFactorStr = GetScriptableVal(SkillDescriptionStatisticType.AttackSpeed);
            vampFactor = CalcStr(GetScriptableVal(SkillDescriptionStatisticType.Vampirism));
            flask = (PotionFlask)Enum.Parse(typeof(PotionFlask), GetScriptableVal(SkillDescriptionStatisticType.PotionFlask), true);

            aSpeedBoost = new EntityBoost(
                0,
                true,
                BoostType.ASpeed,
                8f,
                hero,
                skillParent);

            vampBoost = new EntityBoost(
                vampFactor,
                true,
                BoostType.Vampirism,
                8f,
                hero,
                skillParent);
        }

        public override bool Activate()
        {
            aSpeedFactor = CalcStr(aSpeedFactorStr);
            // Multiplies base attack speed by the factor: 1.2 × 0.25 gives a boost of 0.3.
            aSpeedBoost.val = hero.AttackSpeedBase * aSpeedFactor;
            hero.Controller.HandleEntityBoost(aSpeedBoost);

            // The same vampirism boost object, still holding its Initialize-time value, is applied
            // again on every cast.
            hero.Controller.HandleEntityBoost(vampBoost);

            Transform aura = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0],
                Singleton<EffectManager>.instance.trans, hero.Position, Quaternion.identity);
            PositionFollow acom = aura.gameObject.GetOrAddComponent<PositionFollow>();
            acom.target = hero.Trans;

            return true;
        }
    }
}
