/*
 * Skill that, on activation, applies an attack boost elixir to the hero, may heal, spawns an aura
 * effect that follows the hero and sets rim shading on the hero's material for the elixir's
 * duration. Initialize builds the boost and reads the stat strings; PostInitialize then applies
 * three customization values, so it must run after Initialize. onUsed is raised at the start of
 * each Activate, which GeraltAnimController listens to for its AlchemyUsed trigger.
 */
using System;
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Skins;
using UnityEngine;

namespace ScriptableSkills
{
    public class WayOfAlchemy : ScriptableSkill
    {
        public event Action<WayOfAlchemy> onUsed;

        string dmgStr;
        string attackBonusStr;
        EntityBoost elixir;
        Autodestroy lastAuraADestroy;

        float customDmg;
        float customUptime;
        float customHeal;

        /// <summary>
        /// Rim alpha for skill levels 1 to 4; any other level leaves the rim color unchanged.
        /// </summary>
        float[] rimVisibilityOnLevel = new float[] { 0.5f, 0.6f, 0.7f, 1f };

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.DamagePerHalfSecond);
            attackBonusStr = GetScriptableVal(SkillDescriptionStatisticType.AttackBonus);
            // The boost object is created once and reused on every activation; Activate only
            // recomputes its val.
            elixir = new EntityBoost(1f, true, BoostType.Attack, 5f, hero, skillParent, "WoAElixir", -1, 1);
            // On death the elixir, aura and rim are removed whatever the level, unlike
            // TryRemoveElixir.
            hero.onDeath += (_) => { TrueRemoveElixir(); };
        }

        public override void PostInitialize()
        {
            // The first customization is added to 1 to make a damage multiplier: 0.2 gives 1.2,
            // which raises CalcDmg by 20%.
            customDmg = CustomizationValue(0) + 1f;
            customUptime = CustomizationValue(1);
            customHeal = CustomizationValue(2);
            // Lengthens the elixir; Activate reuses activeTime for the aura lifetime and the rim
            // timer, so all three stay in step.
            elixir.activeTime += customUptime;
        }

        public override bool Activate()
        {
            if (onUsed != null)
                onUsed(this);
            // The attack bonus is recomputed from the stat string on each use.
            elixir.val = CalcStr(attackBonusStr);
            hero.Controller.HandleEntityBoost(elixir);
            // The heal is a fraction of max life: 0.1 with MaxLife 800 gives 80.
            if (customHeal != 0f)
                hero.Controller.HandleSupport(customHeal * hero.MaxLife, hero, skillParent);
            // Level 4 uses the second FX entry; other levels use the first.
            var fx = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[skillParent.Level == 4 ? 1 : 0], Singleton<EffectManager>.instance.trans,
                                                                    hero.Position,
                                                                    Quaternion.identity);
            var pf = fx.GetComponent<PositionFollow>();
            if (pf == null)
                pf = fx.gameObject.AddComponent<PositionFollow>();
            pf.target = hero.Trans;
            lastAuraADestroy = fx.GetComponent<Autodestroy>();
            if (lastAuraADestroy == null)
                lastAuraADestroy = fx.gameObject.AddComponent<Autodestroy>();
            // The aura lives exactly as long as the elixir.
            lastAuraADestroy.liveTime = elixir.activeTime;

            // Changes the shared material, which affects every renderer using that material, not
            // just this hero.
            hero.MainRenderer.sharedMaterial.SetFloat("_Rim", -0.4f);
            hero.MainRenderer.sharedMaterial.SetFloat("_RimMove", 1f);

            var idx = skillParent.Level - 1;
            if (idx >= 0 && idx < rimVisibilityOnLevel.Length)
                hero.MainRenderer.sharedMaterial.SetColor("_RimColor", new Color(0f, 0.86f, 1f, rimVisibilityOnLevel[idx]));

            skillParent.RunFunAfterTime(HideRim, elixir.activeTime);

            // Level 4 picks a different audio event code from the other levels.
            var ev = (SkillAudioEventCode)(skillParent.Level == 4 ? 27 : 26);

            var snd = skillParent.GetAudioEvent(ev);
            AudioManager.instance.PlaySpecialEvent(hero, snd, hero.Position, float.PositiveInfinity);
            return true;
        }

        private void HideRim()
        {
            hero.MainRenderer.sharedMaterial.SetColor("_RimColor", Color.clear);
            hero.MainRenderer.sharedMaterial.SetFloat("_RimMove", 0f);
        }

        public bool HasElixir()
        {
            // True when at least one stack named after the elixir is in the hero's DamageBoosts.
            return GetStackCount(elixir.name, hero.DamageBoosts) > 0;
        }

        public void TryRemoveElixir()
        {
            // Above level 3 the elixir is kept here; only TrueRemoveElixir, called on death,
            // removes it then.
            if (skillParent.Level > 3) // required on stack
                return;
            TrueRemoveElixir();
        }

        void TrueRemoveElixir()
        {
            hero.Controller.HandleRemoveEntityBoost(elixir);
            // Releases the aura only if it is not already back in its pool, then drops the
            // reference and clears the rim.
            if (lastAuraADestroy != null && !lastAuraADestroy.IsInPool)
                lastAuraADestroy.Release();
            lastAuraADestroy = null;
            HideRim();
        }

        public float CalcDmg()
        {
            // Example: a stat of 10 with customDmg 1.2 gives 12.
            return CalcStr(dmgStr) * customDmg;
        }
    }
}
