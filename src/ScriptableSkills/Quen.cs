/*
 * Grants a shield that absorbs a number of damaging hits and retaliates on each one. Activate ends
 * Garotte stealth and sets the charge count. It mirrors the charges as stacks of armor and
 * magic-resist boosts, fixes the retaliation damage, and creates the stack visual 0.2 seconds
 * later. OnHit spends a charge per hit, strikes back and clears the shield at zero. It also
 * refreshes a separate movement-speed boost, credited to the special-slot skill, which is
 * recalculated from the hero's life fraction. Received support and state changes refresh that
 * boost too, and death clears the shield.
 */
using UnityEngine;
using Assets._Common;
using Assets._Manager;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class Quen : ScriptableSkill
    {
        private string hitsAbsorbStr;
        private string dmgStr;

        private float dmg;

        private EntityBoost invictibleRBoost;
        private EntityBoost invictibleABoost;

        private EntityBoost determinationBoost;

        /// <summary>
        /// This counts the remaining charges and is also the stack count SetQuenStacks gives each
        /// defense boost.
        /// </summary>
        private int hitsToAbsorb;

        private Transform quenFx;

        private float customDmgScale;
        private int customAbsorb;
        private float customCooldown;

        public Quen() { }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            hitsAbsorbStr = GetScriptableVal(SkillDescriptionStatisticType.AbsorbInstances);
            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);

            hero.Controller.onHandleHit += OnHit;

            invictibleRBoost = new EntityBoost(10, true, BoostType.MagicResist, skillParent.WorkTime, hero, skillParent, 
                string.Format("Quen effect"));

            invictibleABoost = new EntityBoost(10, true, BoostType.Armor, skillParent.WorkTime, hero, skillParent, 
                string.Format("Quen effect"));

            ((Hero)hero.LocalEntity).onDeath += OnDeath;
        }

        public override void PostInitialize()
        {
            // UpdateDetermination skips all of its work while this boost is null, that is, until
            // PostInitialize has run.
            determinationBoost = new EntityBoost(0, true, BoostType.MSpeed, 0, hero, hero.GetSkill(SkillSlot.Special), string.Empty);
            ((Hero)hero.LocalEntity).onRecieveSupport += RecieveSupport;
            ((Hero)hero.LocalEntity).onStateChanged += OnStateChange;

            customDmgScale = CustomizationValue(0) + 1.0f;
            customAbsorb = (int)CustomizationValue(1);
            customCooldown = CustomizationValue(2);
            // Customization slot 2 shortens the cooldown. For example, 1.5 becomes
            // ChangeCoolDown(-1.5).
            skillParent.ChangeCoolDown(-customCooldown);
        }

        private void FinishQuen()
        {
            // With zero stacks, SetQuenStacks removes both defense boosts and reapplies nothing.
            hitsToAbsorb = 0;
            
            SetQuenStacks(hitsToAbsorb);

            if (quenFx)
            {
                EffectManager.ReleaseOrDestroyGameObject(quenFx);
                quenFx = null;
            }
        }

        private void OnDeath(IEntityControllable ientity)
        {
            FinishQuen();
        }

        private void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
        {
            if (after != before)
            {
                UpdateDetermination();
            }
        }

        void RecieveSupport(IEntityControllable arg1, float arg2, IAttackerControllable arg3, Skill arg4)
        {
            UpdateDetermination();
        }

        private void UpdateDetermination()
        {
            if (determinationBoost != null)
            {
                var percentCurHP = hero.Life / hero.MaxLife;

                // The long duration keeps the boost in effect until the code below removes it.
                determinationBoost.activeTime = 10000f;

                // Life bands set the boost: above 75% or dead removes it, below 25% gives 0.6,
                // below 50% gives 0.4, and anything else gives 0.2. For example, 40% life gives
                // 0.4. Exactly 75% falls in the 0.2 band and exactly 25% falls in the 0.4 band.
                if (percentCurHP > 0.75 || hero.Life == 0)
                {
                    if (determinationBoost.val > 0)
                    {
                        determinationBoost.val = 0;
                        hero.Controller.HandleRemoveEntityBoost(determinationBoost);
                    }
                }
                else
                {
                    if (percentCurHP < 0.25)
                    {
                        determinationBoost.val = 0.6f;
                    }
                    else
                    {
                        if (percentCurHP < 0.5)
                        {
                            determinationBoost.val = 0.4f;
                        }
                        else
                        {
                            determinationBoost.val = 0.2f;
                        }
                    }    
                }

                // Reapplied on every update that leaves a nonzero value, so the current band
                // replaces the earlier one.
                if (determinationBoost.val > 0)
                {
                    hero.Controller.HandleEntityBoost(determinationBoost);    
                }
            }
        }

        private void OnHit(float dmg, IAttackerControllable attacker, Skill skill)
        {
            if (hero.State == EntityState.Dead)
            {
                return;
            }
            UpdateDetermination();
            // Hits of 1 damage or less do not spend a charge.
            if (hitsToAbsorb > 0 && dmg > 1)
            {
                hitsToAbsorb--;
                if (hero.MainRenderer.enabled)
                {
                    // The last charge shows the full shatter effect and earlier charges show the
                    // weak one. Neither appears while the hero's renderer is disabled.
                    var shatterFx = skillParent.FXEffects[(hitsToAbsorb == 0 ? (int)UsedFX.QuenShatter : (int)UsedFX.QuenShatterWeak)];
                    EffectManager.CreateFxEffect<Transform>(shatterFx, hero.Trans, hero.Position, Quaternion.identity);    
                }
                
                if (hitsToAbsorb == 0)
                {
                    FinishQuen();
                }
                else
                {
                    SetQuenStacks(hitsToAbsorb);
                }

                if (attacker.IsTargetable)
                {
                    // Retaliation uses the field this.dmg fixed at Activate, not the incoming dmg
                    // parameter.
                    attacker.Controller.HandleHit(this.dmg, hero, skillParent);
                    var hitFx = skillParent.FXEffects[(int) UsedFX.QuenHitEnemy];
                    EffectManager.CreateFxEffect<Transform>(hitFx, EffectManager.instance.trans, attacker.Position, Quaternion.identity);
                }
            }
        }

        enum UsedFX
        {
            QuenShatterWeak = 0,
            QuenShatter = 1,
            QuenHitEnemy = 2,

        }

        public override bool Activate()
        {
            ((Garotte)hero.GetSkill(SkillSlot.Movement).ScriptableSkill).BreakSkillUse();

            // For example, a base of 3 plus customAbsorb 1 gives 4 charges. That number is also
            // the stack cap of both boosts.
            hitsToAbsorb = (int)CalcStr(hitsAbsorbStr) + customAbsorb;
            invictibleABoost.maxStackCount = hitsToAbsorb;
            invictibleRBoost.maxStackCount = hitsToAbsorb;
            SetQuenStacks(hitsToAbsorb);
            
            dmg = ScaleToAP(CalcStr(dmgStr))*customDmgScale;

            // The visual is delayed by 0.2 seconds, and SetUpQuenMat subtracts the same 0.2 from
            // its lifetime.
            skillParent.RunFunAfterTime(SetUpQuenMat, 0.2f);

            return true;
        }

        private void SetUpQuenMat()
        {
            quenFx = EffectManager.CreateStack(skillParent.StackEffects[0], invictibleABoost.Name, hero).transform;

            var autoDestroy = quenFx.GetComponent<AutoDeactivate>() ?? quenFx.gameObject.AddComponent<AutoDeactivate>();
            // This makes the visual end with the boost's duration measured from Activate. For
            // example, a WorkTime of 6 gives 5.8 seconds.
            autoDestroy.activeTime = invictibleABoost.activeTime - 0.2f;


            // Removing the handler before adding it keeps exactly one subscription if the same
            // stack object is handed back again.
            autoDestroy.onDeactivate -= onStackDeactive;
            autoDestroy.onDeactivate += onStackDeactive;

            UpdateQuenEffect();
        }

        void onStackDeactive()
        {
            EffectManager.ReleaseOrDestroyGameObject(quenFx);
            quenFx = null;
        }


        private void UpdateQuenEffect()
        {
            if (quenFx != null)
            {
                // The visual shows while the hero is alive and either its chance to be seen is
                // above 0.5 or the local hero shares its team. The check repeats every 0.5 seconds
                // and stops once quenFx is cleared.
                quenFx.gameObject.SetActive((hero.ChanceToBeSeen > 0.5f || PlayerManager.instance.LocalHeroTeam == hero.EntityTeam) && hero.State != EntityState.Dead);

                skillParent.RunFunAfterTime(UpdateQuenEffect, 0.5f);
            }
        }

        private void SetQuenStacks(int stackCount)
        {
            // The stacks are rebuilt from scratch: both boosts are removed, then each is applied
            // stackCount times.
            hero.OnBoostRemove(invictibleABoost);
            hero.OnBoostRemove(invictibleRBoost);

            for (int i = 0; i < stackCount; i++)
            {
                hero.Controller.HandleEntityBoost(invictibleABoost);
                hero.Controller.HandleEntityBoost(invictibleRBoost);
            }
        }
    }
}
