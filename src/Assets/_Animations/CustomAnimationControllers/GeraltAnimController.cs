/*
 * Drives Geralt's animator from his three skills and his stance. Start runs the base Start, which
 * resolves Hero, then subscribes to events of the skills in slots 0, 1 and 2 and to
 * Hero.onStanceChange; each skill event sets a matching animator trigger. Stance 3 or more counts
 * as dual-wielding, and the first rise into that range raises onSecondSwordFirstUnsheathe.
 * OnDestroy removes the same handlers.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers
{
    class GeraltAnimController : HeroCustomAnimController
    {
        /// <summary>
        /// Slot indexes passed to Hero.GetSkill; WayOfSignsID is also compared with
        /// animState.skillId in SetSignTrigger.
        /// </summary>
        const int WayOfTheSwordID = 0;
        const int WayOfSignsID = 1;
        const int WayOfAlchemyID = 2;

        /// <summary>
        /// Raised at most once per controller, because the stance handler unsubscribes itself as
        /// soon as stance reaches 3 or more.
        /// </summary>
        public event System.Action<GeraltAnimController> onSecondSwordFirstUnsheathe;

        protected override void Start()
        {
            // base.Start must run first because it assigns Hero, which every subscription below
            // reads.
            base.Start();
            AttachToEvents();
            SetSecondSwordUnsheatheTrigger();
        }

        private void AttachToEvents()
        {
            AttachToWayOfTheSwordEvents();
            AttachToWayOfSignsEvents();
            AttachToWayOfAlchemyEvents();
        }

        private void SetSecondSwordUnsheatheTrigger()
        {
            Hero.onStanceChange += Hero_onStanceChange;
        }

        private void Hero_onStanceChange(IHeroControllable sender, int before, int after)
        {
            // Example: before 2, after 3 raises the event; before 3, after 4 does not. In both
            // cases the handler removes itself, so a later rise into dual wielding never raises it
            // again.
            if (after >= 3)
            {
                if (before < 3)
                {
                    if (onSecondSwordFirstUnsheathe != null) 
                        onSecondSwordFirstUnsheathe(this);
                }
                Hero.onStanceChange -= Hero_onStanceChange;
            }
        }

        protected override void SetAnimatorFields()
        {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            SetDualWieldBool();
            Defaults.SetSpeed(this);
        }

        private void AttachToWayOfAlchemyEvents()
        {
            try
            {
                // If the slot's ScriptableSkill is not a WayOfAlchemy, the cast gives null and the
                // next line throws NullReferenceException; it is caught and logged, and each of
                // the three attach methods has its own try, so one missing skill does not block
                // the others.
                var skill = Hero.GetSkill(WayOfAlchemyID).ScriptableSkill as ScriptableSkills.WayOfAlchemy;
                skill.onUsed += wayOfAlchemy_onUsed;
            }
            catch (System.NullReferenceException e)
            {
                UnityMock.Debug.LogWarning("[GeraltAnimControllers] Where a mah skills? Can't connect to my alchemy events...\n" + e,
                            this);
            }
        }

        private void wayOfAlchemy_onUsed(ScriptableSkills.WayOfAlchemy obj)
        {
            SetAlchemyUsedTrigger();
        }

        private void AttachToWayOfSignsEvents()
        {
            try
            {
                var skill = Hero.GetSkill(WayOfSignsID).ScriptableSkill as ScriptableSkills.WayOfSigns;
                skill.onUsed += wayOfSigns_onUsed;
                skill.onPutOnGround += wayOfSigns_onPutOnGround;
                // Each of the three sign events maps to its own trigger; the handlers ignore the
                // sender argument.
                skill.onInterrupted += wayOfSigns_onInterrupted;
            }
            catch (System.NullReferenceException e)
            {
                UnityMock.Debug.LogWarning("[GeraltAnimControllers] Where a mah skills? Can't connect to my signs events...\n" + e,
                            this);
            }
        }

        private void wayOfSigns_onInterrupted(ScriptableSkills.WayOfSigns obj)
        {
            animator.SetTrigger("SignInterrupted");
        }

        private void wayOfSigns_onPutOnGround(ScriptableSkills.WayOfSigns obj)
        {
            animator.SetTrigger("SignPutOnTheGround");
        }

        private void wayOfSigns_onUsed(ScriptableSkills.WayOfSigns obj)
        {
            animator.SetTrigger("SignUsed");
        }

        private void AttachToWayOfTheSwordEvents()
        {
            try
            {
                var skill = Hero.GetSkill(WayOfTheSwordID).ScriptableSkill as ScriptableSkills.WayOfSword;
                skill.onFirstUse += wayOfSword_onFirstUse;
                skill.onSecondUse += wayOfSword_onSecondUse;
                skill.onThirdUse += wayOfSword_onThirdUse;
            }
            catch (System.NullReferenceException e)
            {
                UnityMock.Debug.LogWarning("[GeraltAnimControllers] Where a mah skills? Can't connect to my sword events...\n" + e,
                            this);
            }
        }

        private void wayOfSword_onThirdUse(ScriptableSkills.WayOfSword obj)
        {
            SetSwordThirdUse();
        }

        private void wayOfSword_onSecondUse(ScriptableSkills.WayOfSword obj)
        {
            SetSwordSecondUse();
        }

        private void wayOfSword_onFirstUse(ScriptableSkills.WayOfSword obj)
        {
            SetSwordFirstUse();
        }

        private void SetDualWieldBool()
        {
            // Uses the same threshold of 3 as Hero_onStanceChange, so stances 3 and above count as
            // dual wielding.
            if (animState.stance >= 3)
                animator.SetBool("IsDualWielding", true);
            else
                animator.SetBool("IsDualWielding", false);
        }

        private void SetSignTrigger()
        {
            // Fires SignUsed only while the current cast skill id equals the signs slot index.
            if (animState.skillId == WayOfSignsID)
                animator.SetTrigger("SignUsed");
        }

        private void SetAlchemyUsedTrigger()
        {
            animator.SetTrigger("AlchemyUsed");
            // Resetting skillId to -1 means the next SetCastSkillId call pushes -1 instead of the
            // alchemy slot, unless skillId is set again in between.
            animState.skillId = -1;
        }

        private void SetSwordFirstUse()
        {
            animator.SetTrigger("SwordFirstUse");
        }

        private void SetSwordSecondUse()
        {
            animator.SetTrigger("SwordSecondUse");
        }

        private void SetSwordThirdUse()
        {
            animator.SetTrigger("SwordThirdUse");
        }

        protected override void SetAttackShuffleFloat(float value)
        {
            // Writes to AttackNumber, not AttackShuffle, and maps the value to 0 or 1: value*2 is
            // cut to an int, then clamped to [0,1]. Examples: 0.4 gives 0.8, then 0, so 0; 0.7
            // gives 1.4, then 1, so 1; 1.0 gives 2, clamped to 1.
            animator.SetFloat("AttackNumber", Mathf.Clamp01((int)(value * 2)));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Hero is null only if Start never ran, and then none of these handlers were
            // subscribed.
            if (Hero != null)
            {
                Hero.onStanceChange -= Hero_onStanceChange;

                // Each skill is looked up again and null-checked before removal; any exception
                // from the lookups is logged as a warning, so destruction goes on.
                try
                {
                    var skill = Hero.GetSkill(WayOfTheSwordID).ScriptableSkill as ScriptableSkills.WayOfSword;
                    if (skill != null)
                    {
                        skill.onFirstUse -= wayOfSword_onFirstUse;
                        skill.onSecondUse -= wayOfSword_onSecondUse;
                        skill.onThirdUse -= wayOfSword_onThirdUse;
                    }
                    var skillA = Hero.GetSkill(WayOfAlchemyID).ScriptableSkill as ScriptableSkills.WayOfAlchemy;
                    if (skillA != null)
                        skillA.onUsed -= wayOfAlchemy_onUsed;
                    var skill2 = Hero.GetSkill(WayOfSignsID).ScriptableSkill as ScriptableSkills.WayOfSigns;
                    if (skill2 != null)
                    {
                        skill2.onUsed -= wayOfSigns_onUsed;
                        skill2.onPutOnGround -= wayOfSigns_onPutOnGround;
                        skill2.onInterrupted -= wayOfSigns_onInterrupted;
                    }
                }
                catch (System.Exception e)
                {
                    UnityMock.Debug.LogWarning("[GeraltAnimController] Exception in OnDestroy (harmless)\n" + e, this);
                }
            }
        }

    }
}
