/*
 * Scriptable skill that turns the hero into a morphed form. Activate switches the hero to stance
 * 1, starts channeling on the local client and schedules HitGorund 1.3 seconds later. HitGorund
 * morphs the hero for the skill's work time, applies attack, life regen and vampirism boosts,
 * stuns and damages enemies in the explosion range, and schedules Unmorph. Unmorph resets the
 * stance, removes the boosts and plays an effect. It also runs on a change to stance 0, or when
 * the hero leaves the Dead state while morphed.
 */
namespace ScriptableSkills
{
    using UnityEngine;
    using Assets._Controllable;
    using Assets._Controllable.BasicEntity;
    using Assets._Controllable._EntityPreferences;
    using Assets._Common;
    using _GUI;

    public class BearForm : ScriptableSkill
    {
        #region Types

        private enum UsedFx
        {
            Morph,
            Unmorph
        }

        #endregion Types

        #region Fields

        private string dmgStr;

        private string regenBoostStr;

        private string dmgBoostStr;

        private string vampBoostStr;

        private float aSpeedDecrase = 0.2f;

        /// <summary>
        /// These are set only in PostInitialize and only for skill ids below 4; otherwise they keep
        /// their default of zero.
        /// </summary>
        float customDmg, customStunTime, customUptime;

        private EntityBoost dmgBoost, regenBoost, vampBoost;

        private EntityBoost stun;

        #endregion Fields

        #region Methods

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            dmgBoostStr = GetScriptableVal(SkillDescriptionStatisticType.DamageBoost);
            regenBoostStr = GetScriptableVal(SkillDescriptionStatisticType.RegenBoost);
            vampBoostStr = GetScriptableVal(SkillDescriptionStatisticType.VampBoost);

            stun = new EntityBoost(1f, false, BoostType.Stunned, 1.5f, hero, skillParent);
            // The attack boost's value is left at zero here and computed in HitGorund on each
            // morph; the regen and vampirism values are fixed at this point.
            dmgBoost = new EntityBoost(0f, true, BoostType.Attack, 0f, hero, skillParent);
            regenBoost = new EntityBoost(CalcStr(regenBoostStr), true, BoostType.LifeRegen, 0f, hero, skillParent);
            vampBoost = new EntityBoost(CalcStr(vampBoostStr), true, BoostType.Vampirism, 0f, hero, skillParent);
        }

        public override void PostInitialize()
        {

            if (skillParent.MyId < 4) //skill is not in a stance
            {
                ((Hero)hero.LocalEntity).onStanceChanged += OnStanceChanged;
                hero.LocalEntity.onStateChanged += OnStateChanged;
                customDmg = CustomizationValue(0) + 1;
                customStunTime = CustomizationValue(1);
                customUptime = CustomizationValue(2);
                skillParent.WorkTime += customUptime;
                stun.activeTime += customStunTime;
            }

        }

        public override bool Activate()
        {
            // Activation is refused only when both conditions hold, so stance 1 without a current
            // morph effect still activates.
            if (hero.Stance == 1 && hero.CurrentMorphEffect != null)
            {
                return false;
            }

            var workTime = skillParent.WorkTime;
            hero.Stance = 1;
            skillParent.RunFunAfterTime(HitGorund, 1.3f);
            // Stamps the skill four ids above this one with the current server time, so it counts
            // as activated now.
            hero.GetSkill(skillParent.MyId + 4).ActivationTime = NetworkManager.instance.ServerTimeInSeconds;

            if (SkillHeroIsLocal)
            {
                GUIManager.instance.GameLayout.ChannelingHUDItem.StartChanneling(1.5f, skillParent.Icon);
            }

            return true;
        }

        private void HitGorund()
        {
            // A hero that died during the 1.3 second delay gets no morph, boosts or damage; its
            // stance of 1 is reset by OnStateChanged when it leaves the Dead state.
            if (hero.State == EntityState.Dead)
            {
                return;
            }

            // Work time is read when the morph lands, so the morph, the scheduled Unmorph and all
            // three boosts share one duration.
            var workTime = skillParent.WorkTime;
            hero.Morph(skillParent.Morphs[0], workTime);
            skillParent.RunFunAfterTime(Unmorph, workTime);

            {
                // The attack boost value is recalculated on every morph.
                dmgBoost.val = CalcStr(dmgBoostStr);
                dmgBoost.activeTime = workTime;
                regenBoost.activeTime = workTime;
                vampBoost.activeTime = workTime;

                hero.Controller.HandleEntityBoost(dmgBoost);
                hero.Controller.HandleEntityBoost(regenBoost);
                hero.Controller.HandleEntityBoost(vampBoost);
            }

            // Damage is computed once and applied to every enemy found in the circle around the
            // hero.
            var damage = ScaleToAP(CalcStr(dmgStr));
            var entities = QTree.QuadTreeFinder.FindCircle(hero.QuadTreePosition, skillParent.ExplosionRange);

            foreach (var entity in entities)
            {
                // Untargetable entities and those on the hero's own team are skipped; every other
                // entity is stunned before it takes the hit.
                if (entity.IsTargetable && entity.EntityTeam != hero.EntityTeam)
                {
                    entity.Controller.HandleEntityBoost(stun);
                    entity.Controller.HandleHit(damage, hero, skillParent, false);
                    (hero.GetSkill(0).ScriptableSkill as RecklessCharge).CheckPassiveForTarget(entity);
                }
            }

            EffectManager.CreateFxEffect(skillParent.FXEffects.At(UsedFx.Morph), EffectManager.Transform, hero.Position, Quaternion.identity);
        }

        private void OnStanceChanged(IHeroControllable sender, int before, int after)
        {
            // Only an actual change into stance 0 triggers Unmorph.
            if (after != before && after == 0)
            {
                Unmorph();
            }
        }

        private void OnStateChanged(EntityState before, EntityState after, IEntityControllable entity)
        {
            // A hero leaving the Dead state is put back to stance 0 if it is still in another
            // stance.
            if (before == EntityState.Dead && after != EntityState.Dead && hero.Stance != 0)
            {
                hero.Stance = 0; 
            }

            // Only the old state is tested, so any change out of Dead while a morph effect exists
            // unmorphs the hero.
            if (before == EntityState.Dead && hero.CurrentMorphEffect != null)
            {
                Unmorph();
            }
        }

        private void Unmorph()
        {
            if (hero.Stance != 0)
            {
                hero.Stance = 0;
            }

            hero.UnMorph();

            // The same boost instances that HitGorund applied are removed.
            hero.Controller.HandleRemoveEntityBoost(dmgBoost);
            hero.Controller.HandleRemoveEntityBoost(regenBoost);
            hero.Controller.HandleRemoveEntityBoost(vampBoost);

            EffectManager.CreateFxEffect(skillParent.FXEffects.At(UsedFx.Unmorph), EffectManager.Transform, hero.Position, Quaternion.identity);
        }

        private bool SkillHeroIsLocal
        {
            get
            {
                return hero.Controller.IsLocalInput;
            }
        }

        #endregion Methods
    }
}
