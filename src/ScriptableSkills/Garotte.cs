/*
 * Runs a stealth ambush. Activate gives the hero a concealment boost and a speed boost, and spawns
 * fade-in and run effects. It also records in expectedNewAttackTime the end of a window during
 * which auto-attack events and state changes count. The first auto-attack released inside that
 * window deals scaled damage, silences the target, briefly snares the hero and ends stealth.
 * BreakSkillUse, which Aard and Quen call on activation, ends stealth early. Setting
 * expectedNewAttackTime to 0 closes the window, which turns every later handler into a no-op.
 */
using System;
using Assets._Effects;
using Assets._Manager;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Common;
using Assets._Effects.Skills;
using Assets._Effects.Skills.ScriptableSkills;
using UnityEngine;

namespace ScriptableSkills
{
    public class Garotte : ScriptableSkill, IMakesDamage
    {
        private string damageStr;
        private string silenceTimeStr;

        private EntityBoost hidingBoost;
        private EntityBoost speedBoost;
        private EntityBoost shortRoot;

        /// <summary>
        /// This is the end of the ambush window. Once Time.time passes it, the event handlers do
        /// nothing, and StopHidingEffects zeroes it to close the window early.
        /// </summary>
        private float expectedNewAttackTime;

        enum UsedFX
        {
            FadeIn = 0,
            Run = 1,
            FadeOut = 2,
            Hit = 3,    
        }

        private Transform fx;
        private Autodestroy fxAutoDestroy;

        /// <summary>
        /// Makes the fade-out effect spawn at most once per activation, whether it comes from the
        /// timer, the attack start or BreakSkillUse.
        /// </summary>
        private bool wasFadeOut;

        private float customDmgScale;
        private float customMspd;
        private float customSilence;

        #region IMakesDamage
        /// <summary>
        /// Recomputed on every read, so it reflects current ability power and customization.
        /// </summary>
        float IMakesDamage.Damage { get { return CalcFullDmg(); } }
        #endregion

        public Garotte() { }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            damageStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            silenceTimeStr = GetScriptableVal(SkillDescriptionStatisticType.Silence);

            // The concealment and speed boosts both last 10 seconds. Activate sizes the run
            // effect's lifetime and the scheduled fade-out from hidingBoost.activeTime.
            hidingBoost = new EntityBoost(-1, true, BoostType.ChanceToBeSeen, 10.0f, hero, skillParent, string.Empty);
            speedBoost = new EntityBoost(0.6f, true, BoostType.MSpeed, 10.0f, hero, skillParent, string.Empty);
            // This snare is applied to the hero, not the target, for 1 second after the ambush
            // hit.
            shortRoot = new EntityBoost(1.0f, true, BoostType.Snare, 1f, hero, skillParent, string.Empty);

            ((Hero)hero.LocalEntity).OnAutoAttackStart += OnAutoAttackStart;
            ((Hero)hero.LocalEntity).OnAutoAttackRelease += OnAutoAttackRelease;
            ((Hero)hero.LocalEntity).OnAutoAttackBreak += OnOnAutoAttackBreak;

            // These event subscriptions are made here once and are never removed in this class.
            hero.LocalEntity.onStateChanged += OnStateChanged;
        }

        public override void PostInitialize()
        {
            base.PostInitialize();

            customDmgScale = CustomizationValue(0) + 1.0f;
            customMspd = CustomizationValue(1);
            customSilence = CustomizationValue(2);

            // speedBoost is a shared instance, so each call adds to its value. For example, 0.6
            // plus 0.1 gives 0.7.
            speedBoost.val += customMspd;
        }

        public override bool Activate()
        {
            hero.Controller.HandleEntityBoost(hidingBoost);
            hero.Controller.HandleEntityBoost(speedBoost);

            // For example, at Time.time 100 with a WorkTime of 5, the window lasts until 105.
            expectedNewAttackTime = Time.time + skillParent.WorkTime;

            EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int) UsedFX.FadeIn], EffectManager.instance.trans, hero.Position, hero.Trans.rotation);

            // The run effect and the timed fade-out exist only for the hero's own team or a
            // spectator. For everyone else fx stays null, and the fade-out comes only from an
            // attack start or a break.
            if (PlayerManager.instance.LocalHeroTeam == hero.EntityTeam || NetworkManager.instance.Spectator)
            {
                fx = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int) UsedFX.Run], hero.Trans, hero.Position, hero.Trans.rotation);

                fxAutoDestroy = fx.GetComponent<Autodestroy>() ?? fx.gameObject.AddComponent<Autodestroy>();
                fxAutoDestroy.liveTime = hidingBoost.activeTime;

                // The fade-out is scheduled for when the hiding boost expires, matching the run
                // effect's lifetime.
                skillParent.RunFunAfterTime(FadeOut, hidingBoost.activeTime);
            }

            // This is reset on every activation, so the first FadeOut of this cast still spawns
            // its effect.
            wasFadeOut = false;
            return true;
        }

        /// <summary>
        /// StopHidingEffects does nothing outside the window, but FadeOut still spawns the fade
        /// effect if it has not run yet this activation.
        /// </summary>
        public void BreakSkillUse()
        {
            StopHidingEffects();
            FadeOut();
        }

        private void OnStateChanged(EntityState before, EntityState after, IEntityControllable entity)
        {
            // Inside the window, only entering the Teleport state ends stealth.
            if (Time.time > expectedNewAttackTime)
            {
                return;
            }
            if (after == EntityState.Teleport)
            {
                BreakSkillUse();
            }
        }

        public void OnAutoAttackStart(IAttackerControllable attacker, IEntityControllable target)
        {
            if (Time.time > expectedNewAttackTime)
            {
                return;
            }
            // Sets the same animation state that OnOnAutoAttackBreak sets again with a final
            // argument of 0.
            hero.SetTemporaryAnimationState(400000, 1, 1);
            FadeOut();
        }

        private void OnOnAutoAttackBreak(IAttackerControllable attacker, IEntityControllable target)
        {
            if (Time.time > expectedNewAttackTime)
            {
                return;
            }
            hero.SetTemporaryAnimationState(400000, 1, 0);   
        }

        public void OnAutoAttackRelease(IAttackerControllable attacker, IEntityControllable target)
        {
            if (Time.time > expectedNewAttackTime)
            {
                return;
            }
            // Closing the window first means any further attack events in this activation are
            // ignored, so only one ambush hit is dealt.
            StopHidingEffects();

            var aaHitEvent = skillParent.GetAudioEvent(SkillAudioEventCode.AutoAttackHit);
            AudioManager.instance.PlaySpecialEvent(hero, aaHitEvent, target.Position, float.PositiveInfinity);


            float calcublatedDmg = CalcFullDmg();

            target.Controller.HandleHit(calcublatedDmg, hero, skillParent);

            // The silence length is the base stat plus customization. For example, 1.5 plus 0.5
            // gives 2 seconds.
            float silenceTime = (CalcStr(silenceTimeStr) + customSilence);
            
            EntityBoost dummSilence = new EntityBoost(1, false, BoostType.Silenced, silenceTime, hero, skillParent, string.Empty);
            target.Controller.HandleEntityBoost(dummSilence);

            hero.Controller.HandleEntityBoost(shortRoot);

            EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Hit], EffectManager.instance.trans, target.Position, hero.Trans.rotation);
        }

        private void StopHidingEffects()
        {
            if (Time.time > expectedNewAttackTime)
            {
                return;
            }
            // Zeroing the window makes this method and every event handler return early from now
            // on.
            expectedNewAttackTime = 0;
            hero.Controller.HandleRemoveEntityBoost(hidingBoost);
            hero.Controller.HandleRemoveEntityBoost(speedBoost);

            // Releases through Autodestroy when it is present. Otherwise the effect's object is
            // destroyed directly. Both references are cleared either way.
            if (fx && fxAutoDestroy)
            {
                fxAutoDestroy.Release();
            }
            else if (fx && fx.gameObject)
            {
                UnityEngine.Object.Destroy(fx.gameObject);    
            }
            fx = null;
            fxAutoDestroy = null;
        }

        public float CalcDamageFromStr()
        {
            return CalcStr(damageStr);
        }

        private void FadeOut()
        {
            if (!wasFadeOut)
            {
                wasFadeOut = true;
                var fadeEffect = skillParent.FXEffects[(int)UsedFX.FadeOut];
                EffectManager.CreateFxEffect<Transform>(fadeEffect, EffectManager.instance.trans, hero.Position, hero.Trans.rotation);
            }
        }

        /// <summary>
        /// Base damage is scaled by ability power, then by the customization multiplier. For
        /// example, if ability power brings 100 to 120, a multiplier of 1.25 gives 150.
        /// </summary>
        private float CalcFullDmg()
        {
            return ScaleToAP(CalcDamageFromStr()) * customDmgScale;
        }
    }

}
