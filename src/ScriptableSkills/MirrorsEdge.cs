/*
 * Deals damage in a circle around the hero and stuns each enemy hit, skipping allies, buildings
 * and untargetable entities. Moving enemies are then pulled toward the hero and get an ice
 * reflection at their position through the ReflectionInIce skill in slot 0. The extra radius from
 * customisation is added to ExplosionRange once in PostInitialize.
 */
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
    public class MirrorsEdge : ScriptableSkill
    {
        private string dmgStr;

        private EntityBoost stun;

        private float customDmg;
        private float customRadius;
        private float customPull;

        public MirrorsEdge()
        {
        }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            // A 0.5 s stun, applied to every enemy hit, whether it moves or not.
            stun = new EntityBoost(1F, false, BoostType.Stunned, 0.5f, hero, skillParent,string.Empty);
        }

        public override void PostInitialize()
        {
            customDmg = CustomizationValue(0) + 1;
            customRadius = CustomizationValue(1);
            customPull = CustomizationValue(2);
            skillParent.ExplosionRange += customRadius;
        }

        public override bool Activate()
        {
            float dmg = ScaleToAP(CalcStr(dmgStr)) * customDmg;

            // Damage is computed once per cast and shared by every target.
            var targets = QuadTreeFinder.FindCircle(hero.QuadTreePosition, skillParent.ExplosionRange);

            foreach (var target in targets)
            {
                if (!target.IsTargetable || target.EntityTeam == hero.EntityTeam || target.IsBuilding)
                    continue;
                
                target.Controller.HandleHit(dmg, hero, skillParent,false);
                target.Controller.HandleEntityBoost(stun);
                if (target.IsMover)
                {
                    ((ReflectionInIce) hero.GetSkill(0).ScriptableSkill).CreateReflection(target.Position,
                                                                                         (IEntityControllable)target);

                    // The slide distance is 2 plus the customised pull, over 0.1 s, along the line
                    // to the hero. With customPull 1, the target moves 3 units.
                    target.Controller.SlideToPosition(
                        target.Position + (hero.Position - target.Position).normalized*(2 + customPull), 0.1f);
                }
                
                EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFX.PullTrace], target.Trans, target.Position,Quaternion.identity);
                
            }


            return true;
        }

        enum UsedFX
        {
            PullTrace
        }

    }
}
