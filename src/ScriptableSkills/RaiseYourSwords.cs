/*
 * Grants the caster an attack boost and gives every hero on the caster's team, caster included, a
 * movement-speed boost, with effects on each affected hero and on the caster's sword. Initialize
 * builds the attack boost, and PostInitialize reads three customization values. Activate combines
 * these with the evaluated value strings at cast time. PostInitialize has to run before Activate,
 * because until then customDmg stays 0 and the attack boost comes out as 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class RaiseYourSwords : ScriptableSkill
    {

        /// <summary>
        /// These are indices into skillParent.FXEffects, so that list needs at least three entries.
        /// </summary>
        private enum UsedFX
        {
            SwordGlow = 0,
            InitialAlly = 1,
            InitialSelf = 2
        }

        String dmgStr;
        String speedUpStr;

        EntityBoost speedUpBoost;
        EntityBoost dmgBoost;

        float customDmg;
        float customMspd;
        float customUptime;

        public RaiseYourSwords():base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = GetScriptableVal(0);
            speedUpStr = GetScriptableVal(1);
            
            dmgBoost = new EntityBoost(0,
                true,
                BoostType.Attack,
                5f,
                hero,
                skillParent);
        }

        public override void PostInitialize()
        {
            // Offset by 1 so the value works as a multiplier: customization 0 leaves damage
            // unchanged, and 0.2 raises it by 20%.
            customDmg = CustomizationValue(0) + 1;
            customMspd = CustomizationValue(1);
            customUptime = CustomizationValue(2);
        }

        public override bool Activate()
        {
            dmgBoost.val = ScaleToAP(CalcStr(dmgStr)) * customDmg;
            hero.Controller.HandleEntityBoost(dmgBoost);

            // A new boost is built on each cast, so its amount and its time argument, 5 plus
            // customUptime, pick up the current customization.
            speedUpBoost = new EntityBoost(
                CalcStr(speedUpStr) + customMspd,
                false,
                BoostType.MSpeed,
                5f + customUptime,
                hero,
                skillParent);
            ICollection<Entity> heroes = Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero);
            foreach (IHeroControllable h in heroes)
            {
                if (h.EntityTeam == hero.EntityTeam)
                {
                    h.Controller.HandleEntityBoost(speedUpBoost);
                    // The caster gets the InitialSelf effect and allies get InitialAlly, and each
                    // effect follows its hero's position and renderer visibility.
                    Transform auraFirstInit = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[h.Id == hero.Id ? (int)UsedFX.InitialSelf : (int)UsedFX.InitialAlly],
                        Singleton<EffectManager>.instance.trans, h.Position, Quaternion.identity);
                    auraFirstInit.gameObject.AddComponent<PositionFollow>().target = h.Trans;
                    auraFirstInit.gameObject.AddComponent<VisibilityFollow>().target = h.MainRenderer;
                }
            }

            // The sword glow is created under the first otherImportant transform of the caster's
            // renderer, so it moves with that part of the model.
            Transform auraSword = hero.LocalEntity.MainRendererComponent.otherImportant[0].transform;
            EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.SwordGlow],
                auraSword, auraSword.position, auraSword.rotation);

            return true;
        }
    }
}
