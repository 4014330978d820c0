using System.Collections.Generic;
using QTree;
using LinqTools;
using UnityEngine;
using Assets.game;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Prime31;
using System;
using System.Linq;

namespace ScriptableSkills
{
    /*! \ingroup scriptable_skills
     *  
     *  \class WayOfSword 
     *  \implements ScriptableSkill
     *  
     *  \brief Way of sword level 1 and 2.
     *  
     *  \details Level 1:
     *  Dashes toward the direction hero is facing (distance = Normal range) and hits every enemy hero standing along the way, dealing a normal physical attack damage (damage = [Damage] + [Agility Value]).
     *  Using it again within 3 seconds performs a slashing attack to the area around the hero (range=[Secondary Range], damage = [Damage] + [Agility Value]).
     *
     *  Level 2:
     *  Dashes toward the direction hero is facing (dash range = [Range] + [Secondary Range]) and hits every enemy hero standing along the way, dealing a normal physical attack damage (damage = [Damage] + [Agility Value]).
     *  Using it again within 3 seconds performs a slashing attack to the area around the hero (range=[Secondary Range]*2,damage = [Damage] +[Agility Value]).
     *  When first gained, adds 20% (base)+[Dual-Weild](upgrade) of hero's DMG to hero's DMG.
     *  
     */
    public class WayOfSword : ScriptableSkill
    {
        /// <summary>
        /// Wait after a slash before the saved attack target is restored. It equals the local dash
        /// delay in DashAndHitForward.
        /// </summary>
        public const float HitDelay = 0.5f;

        public event System.Action<WayOfSword> onFirstUse;
        public event System.Action<WayOfSword> onSecondUse;
        public event System.Action<WayOfSword> onThirdUse;

        private string dmgStr;
        private string dmgConeStr;
        private string hitRangeStr;
        private string finalHitRangeStr;
        private EntityBoost dmgBoost;
        private EntityBoost slowHaste;
        private EntityBoost bleed;
        private EntityBoost armorBoost;
        private EntityBoost stun;
        /// <summary>
        /// Ids hit by the current dash. The list is recreated on every Activate, so the slash of
        /// that use skips them but the next use can hit them again.
        /// </summary>
        private List<int> victims;
        private float dmg;
        private float slowFactor;
        /// <summary>
        /// Elixir state read at stage one. It is kept for the rest of the combo and cleared in
        /// FinishAction.
        /// </summary>
        private bool hasElixir = false;
        

        /// <summary>
        /// Damage multiplier. A customization value of 0 gives 1x, and 0.15 gives 1.15x.
        /// </summary>
        private float customDmg;
        private float customDualWield;
        private float customSlowHaste;
        private IEntityControllable lastAtackTarget;
        /// <summary>
        /// Time.time of the last armour proc, used as the deflect cooldown origin.
        /// </summary>
        private float lastDeflect;

        public float GetHitRange() { return CalcStr(hitRangeStr); }
        public float GetFinalHitRange() { return CalcStr(finalHitRangeStr); }

        #region BaseSkill implementation

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(0);
            dmgConeStr = GetScriptableVal(1);
            hitRangeStr = GetScriptableVal(2);
            finalHitRangeStr = GetScriptableVal(3);

            armorBoost = new EntityBoost(1, true, BoostType.Armor, .1f,
                hero, skillParent, "ArmorBoost", skillParent.NameHashCode + 9, 1);
            dmgBoost = new EntityBoost(0, true, BoostType.Attack, 5f,
                hero, skillParent, "AttackBoost", skillParent.NameHashCode + 10, 1);
            slowHaste = new EntityBoost(0, true, BoostType.MSpeed, 2f,
                hero, skillParent, "MoveBoost", skillParent.NameHashCode + 11, 1);
            bleed = new EntityBoost(1, true, BoostType.Bleeding, 5f,
                hero, skillParent, string.Empty, -1, 1);
            stun = new EntityBoost(1, false, BoostType.Stunned, .25f,
                hero, skillParent, string.Empty, -1, 1);

            skillParent.onSkillLevelChange += OnSkillLevelChange;
            ((Hero)hero.LocalEntity).onBeforeRecieveHit += OnBeforeRecieveHit;
        }

        public override void PostInitialize()
        {
            // Stored as a multiplier on top of base damage rather than as a bonus.
            customDmg = CustomizationValue(0) + 1;
            customDualWield = CustomizationValue(1);
            customSlowHaste = CustomizationValue(2);
        }

        /// <summary>
        /// Stances 0-2 are the low-level combo steps and 3-5 their counterparts from level 4 up.
        /// Crossing level 3 moves the hero into the high band.
        /// </summary>
        private void OnSkillLevelChange(int before, int after, Skill skill)
        {
            if (after > 3 && hero.Stance < 3)
                hero.Stance += 3;
        }

        public override void OnEnableSkill(Skill skill)
        {
            base.OnEnableSkill(skill);
            // Starts the damage-boost loop 3 seconds after enabling. It then reschedules itself
            // every 5 seconds.
            skillParent.RunFunAfterTime(UpdateDmgBoost, 3);

            if (skill.Level > 3 && hero.Stance < 3)
                hero.Stance += 3;
        }

        public override bool Activate()
        {
            // Captured before the dash so RefreshAttackTarget can restore it after the slash.
            lastAtackTarget = hero.AttackTarget;

            victims = new List<int>();
            // Stance selects the combo step: 1/4 goes to stage two, 2/5 to stage three, and
            // anything else starts a new combo.
            if (hero.Stance == 1 || hero.Stance == 4)
                PlayStageTwo();
            else if (hero.Stance == 2 || hero.Stance == 5)
                PlayStageThree();
            else
            {
                PlayStageOne();
                // Follow-up uses of the combo cost no mana. RefreshManaCost sets the cost back to
                // 1 when the combo ends.
                skillParent.RunFunAfterTime(SetNullManaCost, 0.01f);
            }

            // Reapplied on every use. A customization value of 0 gives a boost value of 0.
            slowHaste.val = hero.MoveSpeedBaseValue * customSlowHaste;
            hero.Controller.HandleEntityBoost(slowHaste);

            return true;
        }

        void SetNullManaCost()
        {
            skillParent.ManaCost = 0;
        }

        //WayOfSword Dash
        /// <summary>
        /// Dashes in direction hero is facing. Goal position is calculated in straight line equal to Skill Range, 
        /// shooting QuadTree query to find every entity along the line within Skill Secondary Range.
        /// Every enemy in query range is hit and stunned.
        /// After the dash, a slash hits enemies around the hero.
        /// </summary>
        void DashAndHitForward()
        {
            Vector3 pos = hero.Position + hero.Trans.forward * skillParent.Range;
            float hitDelay = 0.5f;
            hero.Controller.SlideToPosition(hero.Position + hero.Trans.forward * skillParent.Range, hitDelay);

            // Stance is updated one frame after the dash. The dash of stage three therefore still
            // sees 2/5 and uses cone damage with the final slash.
            if (hero.Stance == 2 || hero.Stance == 5)
                dmg = ScaleToAP(CalcStr(dmgConeStr)) * customDmg;
            else
                dmg = ScaleToAP(CalcStr(dmgStr)) * customDmg;
            
            // Line query from the hero to the dash end, with SecondaryRange as its width.
            List<Entity> found = QuadTreeFinder.FindInLine(hero.QuadTreePosition, new Vector2(pos.x, pos.z), skillParent.SecondaryRange);
            foreach (var e in found)
            {
                if (TryHitEntity(e))
                {
                    victims.Add(e.Id);
                    e.Controller.HandleEntityBoost(stun);
                    if (hasElixir)
                        e.Controller.SlideToPosition(pos + hero.Trans.forward * hero.Radius, 0.4f);
                }
            }

            // Timed to land when the 0.5 s slide finishes. The visual effect is started earlier,
            // at 0.38 s.
            if (hero.Stance == 2 || hero.Stance == 5)
                skillParent.RunFunAfterTime(UseFinalSlash, hitDelay);
            else
                skillParent.RunFunAfterTime(UseSlash, hitDelay);

            SkillAudioEventCode code = SkillAudioEventCode.WayOfSwordDash;
            EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFx.Trail], hero.Trans, hero.Position, Quaternion.identity);
            if (hero.Stance == 2 || hero.Stance == 5)
            {
                code = SkillAudioEventCode.WayOfSwordFinalDash;
                skillParent.RunFunAfterTime(PlayFinalSlash, 0.38f);
            }
            else
                skillParent.RunFunAfterTime(PlaySlash, 0.38f);

            var aEvent = skillParent.GetAudioEvent(code);
            Singleton<AudioManager>.instance.PlaySpecialEvent(hero, aEvent, pos);
        }

        private void PlaySlash()
        {
            EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFx.DashImpact],
                Singleton<EffectManager>.instance.trans, hero.Position + hero.Trans.forward, hero.Rotation);
        }

        private void PlayFinalSlash()
        {
            EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFx.FinalHit],
                Singleton<EffectManager>.instance.trans, hero.Position + hero.Trans.forward, hero.Rotation);
        }

        private void UseFinalSlash() { HitAround(CalcStr(finalHitRangeStr)); }
        private void UseSlash() { HitAround(CalcStr(hitRangeStr)); }

        void HitAround(float range)
        {
            List<Entity> found = QuadTreeFinder.FindCircle(hero.QuadTreePosition, range);
            foreach (var e in found)
            {
                // Skips dash victims so one use never hits the same entity twice.
                if (e.IsTargetable && e.EntityTeam != hero.EntityTeam && !victims.Contains(e.Id))
                    TryHitEntity(e);
            }

            skillParent.RunFunAfterTime(RefreshAttackTarget, HitDelay);
        }

        void RefreshAttackTarget()
        {
            if (lastAtackTarget != null)
            {
                hero.AttackTarget = lastAtackTarget;
                hero.Trans.LookAt(lastAtackTarget.Position);
            }
        }

        bool TryHitEntity(Entity e)
        {
            if (e.IsTargetable && e.EntityTeam != hero.EntityTeam)
            {
                e.Controller.HandleHit(dmg, hero, skillParent, false);
                if (e.IsMover && hasElixir)
                    e.Controller.HandleEntityBoost(bleed);
                return true;
            }
            return false;
        }

        #endregion

        void ClearCD()
        {
            // Back-dates activation by CoolDown + 1 so the skill is off cooldown for the next
            // combo step.
            skillParent.ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds - skillParent.CoolDown - 1;
        }

        /// <summary>
        /// First use of way of sword. Dashes and hits forward and schedules timer for second use.
        /// </summary>
        void PlayStageOne()
        {
            if (onFirstUse != null) onFirstUse(this);
            // The elixir is read and then consumed on the first use only.
            hasElixir = GetScriptableSkill<WayOfAlchemy>(2).HasElixir();
            GetScriptableSkill<WayOfAlchemy>(2).TryRemoveElixir();

            DashAndHitForward();
            // If no second use arrives within WorkTime, the stance is still 1/4 and the combo is
            // closed.
            skillParent.RunFunAfterTime(CheckStageTwo, skillParent.WorkTime);
            // Deferred by a frame so the stance read during this activation is still the old one.
            skillParent.RunFunAfterTime(ClearCD, Time.deltaTime);
            skillParent.RunFunAfterTime(SetStanceAfterOne, Time.deltaTime);
        }

        void SetStanceAfterOne()
        {
            hero.Stance = skillParent.Level < 4 ? 1 : 4;
        }

        void CheckStageTwo()
        {
            if (hero.Stance == 1 || hero.Stance == 4)
                FinishAction();
        }

        /// <summary>
        /// Second use of way of sword. AoE damage is applied and timer for third use is scheduled.
        /// </summary>
        void PlayStageTwo()
        {
            if (onSecondUse != null) onSecondUse(this);
            DashAndHitForward();
            skillParent.RunFunAfterTime(CheckStageThree, skillParent.WorkTime);
            skillParent.RunFunAfterTime(ClearCD, Time.deltaTime);
            skillParent.RunFunAfterTime(SetStanceAfterTwo, Time.deltaTime);
        }

        void SetStanceAfterTwo()
        {
            hero.Stance = skillParent.Level < 4 ? 2 : 5;
        }

        void CheckStageThree()
        {
            if (hero.Stance == 2 || hero.Stance == 5)
                FinishAction();
        }

        /// <summary>
        /// Here combo ends. AoE damage is applied.
        /// </summary>
        void PlayStageThree()
        {
            if (onThirdUse != null) onThirdUse(this);

            DashAndHitForward();
            FinishAction();
        }

        void FinishAction()
        {
            skillParent.RunFunAfterTime(FinishActionStance, Time.deltaTime);
            // Activation is stamped now, so the full cooldown starts when the combo ends.
            skillParent.ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
            hasElixir = false;
            GameManager.instance.StartFunctionAfterTime(RefreshManaCost, 0.1f);
        }

        void RefreshManaCost()
        {
            skillParent.ManaCost = 1;
        }

        void FinishActionStance()
        {
            hero.Stance = skillParent.Level < 4 ? 0 : 3;
        }

        /// <summary>
        /// Updates DMG Boost Attribute every 5 seconds.
        /// </summary>
        void UpdateDmgBoost()
        {
            if (skillParent.Level > 3)
            {
                // With DamageBase 100 and a dual-wield customization of 0.1, the boost value is
                // 100 × 0.3 = 30. The boost is applied only above level 3, but the loop keeps
                // running at every level.
                dmgBoost.val = hero.DamageBase * (0.2f + customDualWield);
                hero.Controller.HandleEntityBoost(dmgBoost);
            }
            skillParent.RunFunAfterTime(UpdateDmgBoost, 5);
        }

        private void OnBeforeRecieveHit(IEntityControllable arg1, float dmg, IAttackerControllable attacker, Skill skill)
        {
            // While an elixir is held the deflect has no cooldown. Otherwise it waits 3 s.
            float deflectCooldown = GetScriptableSkill<WayOfAlchemy>(2).HasElixir() ? 0 : 3;

            // Only hits without a skill can trigger the armour boost.
            if(skill != null || lastDeflect + deflectCooldown > Time.time)
                return;

            if (hero.RandomGenerator.Next(0, 100) <= 25)
            {
                hero.Controller.HandleEntityBoost(armorBoost);
                lastDeflect = Time.time;
            }
        }

        /// <summary>
        /// Indices into skillParent.FXEffects.
        /// </summary>
        private enum UsedFx
        {
            Trail = 0,
            DashImpact = 1,
            FinalHit = 2,
        }
    }
}
