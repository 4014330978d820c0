/*
 * Gives the casting hero an ability-power boost and a movement-speed boost, and attaches an aura
 * effect that follows the hero. Initialize evaluates the tuning strings once and builds both boost
 * objects. Activate fills in their amounts from the hero's current level and base speed, passes
 * them to the hero's controller and spawns the aura.
 */
using System;
using UnityEngine;
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class BlackthornNCoffe : ScriptableSkill
    {
        
        PotionFlask flask;

        EntityBoost powerBoost;
        EntityBoost mSpeedBoost;

        float powerBoostVal;
        float powerBoostPerLevel;
        float mSpeedBoostFactor;

        public BlackthornNCoffe():base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            // Each string is evaluated through CalcStr once here, and only the hero-dependent
            // parts are recomputed when the skill is activated.
            powerBoostVal = CalcStr(GetScriptableVal(SkillDescriptionStatisticType.PowerBoost));
            powerBoostPerLevel = CalcStr(GetScriptableVal(SkillDescriptionStatisticType.PowerBoostPerHeroLevel));
            mSpeedBoostFactor = CalcStr(GetScriptableVal(SkillDescriptionStatisticType.MovementSpeedBonus));
            flask = (PotionFlask)Enum.Parse(typeof(PotionFlask), GetScriptableVal(SkillDescriptionStatisticType.PotionFlask), true);

            powerBoost = new EntityBoost(
                powerBoostVal,
                true, 
                BoostType.AbilityPower,
                8f, 
                hero, 
                skillParent);

            // Built with value 0 because the amount depends on the hero's base speed, which
            // Activate reads at cast time.
            mSpeedBoost = new EntityBoost(
                0,
                true,
                BoostType.MSpeed,
                8f,
                hero,
                skillParent);
        }

        public override bool Activate()
        {
            // A flat base plus a per-level term: base 20 with 3 per level at level 10 gives 50.
            powerBoost.val = powerBoostVal + powerBoostPerLevel * hero.Lvl;
            hero.Controller.HandleEntityBoost(powerBoost);

            // Scales the hero's base speed instead of adding a flat amount: base 300 with factor
            // 0.1 gives 30.
            mSpeedBoost.val = hero.MoveSpeedBaseValue * mSpeedBoostFactor;
            hero.Controller.HandleEntityBoost(mSpeedBoost);

            Transform aura = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0],
                Singleton<EffectManager>.instance.trans, hero.Position, Quaternion.identity);
            // PositionFollow keeps the aura, which is spawned under the effect manager's
            // transform, on the hero while it moves.
            PositionFollow acom = aura.gameObject.GetOrAddComponent<PositionFollow>();
            acom.target = hero.Trans;

            return true;
        }
    }
}
