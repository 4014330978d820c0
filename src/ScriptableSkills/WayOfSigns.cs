/*
 * Way of Signs starts a channel lasting CastTime and places a trap trigger at the hero shortly
 * before the bullet's wait ends. Enemy movers in the trap lose move and attack speed, are silenced
 * at level 4, and take damage if an elixir from skill 2's WayOfAlchemy was consumed at placement.
 * Level 4 also changes the visuals and audio, and an end explosion plays just before expiry.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using System;
using UnityEngine;
using Assets._Common;

namespace ScriptableSkills {
    public class WayOfSigns : ScriptableSkill {
        string lifeTimeStr;
        string slowFactorStr;
        string slowAttackFactorStr;
        /// <summary>
        /// These boost objects are created once and reused; OnTrigger sets their val for each
        /// victim before applying them.
        /// </summary>
        EntityBoost slow;
        EntityBoost slowAttack;
        EntityBoost silence;
        /// <summary>
        /// Zero means no elixir was used for the current trap, which turns off both the damage and
        /// the elixir visuals.
        /// </summary>
        float elixirDmg;
        float slowFactor;
        float slowAttackFactor;

        float customDmg;
        float customUptime;
        float customCastTime;

        Vector3 trapPos;

        public event Action<WayOfSigns> onUsed;
        public event Action<WayOfSigns> onPutOnGround;
        public event Action<WayOfSigns> onInterrupted;

        private enum UsedFx {
            YrdenBase,
            YrdenElixir,
            HelitropBase,
            HelitropElixir,
            StartExplosion,
            EndExplosion
        }

        public override void Initialize(string[] commands, Skill skillParent) {
            base.Initialize(commands, skillParent);
            this.lifeTimeStr = GetScriptableVal(SkillDescriptionStatisticType.LifeTime);
            this.slowFactorStr = GetScriptableVal(SkillDescriptionStatisticType.Slow);
            this.slowAttackFactorStr = GetScriptableVal(SkillDescriptionStatisticType.SlowAttack);
            slow = new EntityBoost(0f, false, BoostType.MSpeed, 0.6f, hero, skillParent);
            slowAttack = new EntityBoost(0f, false, BoostType.ASpeed, 0.6f, hero, skillParent);
            silence = new EntityBoost(1f, false, BoostType.Silenced, 0.6f, hero, skillParent);
        }

        public override void PostInitialize() {
            customDmg = this.CustomizationValue(0) + 1f;
            customUptime = this.CustomizationValue(1);
            customCastTime = this.CustomizationValue(2);
            // Cast time is floored at 0.1 s, so a customization of -2 on a 1.5 s cast still gives
            // 0.1.
            skillParent.CastTime = Mathf.Max(skillParent.CastTime + customCastTime, 0.1f);
        }

        public override bool Activate() {
            if (onUsed != null) {
                onUsed(this);
            }

            // Only the local player's hero drives the channeling HUD, and OnBulletExplode stops
            // it.
            if (SkillHeroIsLocal) {
                PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StartChanneling(skillParent.CastTime, skillParent.Icon);
            }

            return true;
        }

        public override void OnBulletSpawn(BulletEffect bullet) {
            base.OnBulletSpawn(bullet);
            // The bullet waits the full cast time, and the trap below is scheduled 0.1 s before
            // that.
            bullet.sendWaitTime = skillParent.CastTime;

            slowFactor = CalcStr(slowFactorStr);
            slowAttackFactor = CalcStr(slowAttackFactorStr);

            // Casts shorter than 0.2 s set the trap at once; otherwise a 1.5 s cast, for example,
            // sets it after 1.4 s.
            if (skillParent.CastTime - 0.1f < 0.1f) {
                SetTrap();
            }
            else {
                skillParent.RunFunAfterTime(SetTrap, skillParent.CastTime - 0.1f);
            }
        }

        void SetTrap() {
            // A missing or already exploded bullet cancels the trap, and only onInterrupted is
            // raised.
            if (lastBullet == null || lastBullet.IsExploded) {
                if (onInterrupted != null) {
                    onInterrupted(this);
                }
                return;
            }


            trapPos = HeightMap.CalcPositionWithHeight(hero.Position);
            var go = new GameObject("WayOfSigns_trigger");

            var trig = go.AddComponent<SkillTrigger>();
            // Below level 4 the duration comes from the skill data, and at level 4 it is a fixed 4
            // s. Uptime customization is added in both cases, e.g. 4 + 1.5 = 5.5 s.
            var lifeTime = (skillParent.Level < 4 ? CalcStr(lifeTimeStr) : 4f) + customUptime;

            // The area trigger is centred on the hero's quad-tree position, uses ExplosionRange as
            // its size and expires after lifeTime.
            trig.Initialize(SkillTriggerType.Area, new[] { hero.QuadTreePosition }, 0.5f,
                            skillParent.ExplosionRange, lifeTime);
            trig.onEntityTrigger += OnTrigger;

            // The elixir is read and consumed here, at placement, so one elixir powers one trap.
            var isElixirEnabled = GetScriptableSkill<WayOfAlchemy>(2).HasElixir();

            if (isElixirEnabled) {
                elixirDmg = ScaleToAP(GetScriptableSkill<WayOfAlchemy>(2).CalcDmg()) * customDmg;
                GetScriptableSkill<WayOfAlchemy>(2).TryRemoveElixir();
            } else {
                elixirDmg = 0f;
            }


            if (onPutOnGround != null) {
                onPutOnGround(this);
            }

            var skillAudioEventCode = SkillAudioEventCode.WayOfSign1; 

            // Level 4 uses the WayOfSign2 pair of sounds and lower levels use the WayOfSign1 pair;
            // the Enhanced variant is chosen when an elixir was consumed.
            if (skillParent.Level == 4) { // Mastery
                skillAudioEventCode = isElixirEnabled ?  SkillAudioEventCode.WayOfSign2Enhanced :
                    SkillAudioEventCode.WayOfSign2;
            } else if (isElixirEnabled) {
                skillAudioEventCode = SkillAudioEventCode.WayOfSign1Enhanced;
            }

            var audioEvent = skillParent.GetAudioEvent(skillAudioEventCode);
            Singleton<AudioManager>.instance.PlaySpecialEvent(hero, audioEvent, trapPos, lifeTime);


            var explosionStart = EffectManager.CreateFxEffect<Transform>(
                skillParent.FXEffects[(int) UsedFx.StartExplosion], Singleton<EffectManager>.instance.trans, trapPos,
                Quaternion.identity);

            // The end explosion plays 0.1 s before the trap's lifetime runs out.
            skillParent.RunFunAfterTime(TrapExplosion, lifeTime - 0.1f);

            // The level selects Yrden or Helitrop visuals, and elixirDmg above zero selects the
            // elixir variant of each.
            if (skillParent.Level < 4) {
                CreateSignFX(skillParent.FXEffects[elixirDmg > 0f ? (int) UsedFx.YrdenElixir : (int) UsedFx.YrdenBase], lifeTime);
            } else {
                CreateSignFX(skillParent.FXEffects[elixirDmg > 0f ? (int) UsedFx.HelitropElixir : (int) UsedFx.HelitropBase], lifeTime);
            }

            
        }

        public override void OnBulletExplode(Vector3 pos) {
            base.OnBulletExplode(pos);
            if (SkillHeroIsLocal) {
                PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StopChanneling();
            }
        }

        void TrapExplosion() {
            var explosion = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int) UsedFx.EndExplosion],
                Singleton<EffectManager>.instance.trans, trapPos, Quaternion.identity);
        }

        void CreateSignFX(Transform prefab, float lifeTime) {
            var sign = EffectManager.CreateFxEffect<Transform>(prefab, Singleton<EffectManager>.instance.trans, trapPos,
                Quaternion.identity);

            // The sign effect gets an Autodestroy, reusing one already on the prefab, so its
            // lifetime matches the trap's.
            var destroy = sign.GetComponent<Autodestroy>();
            if (destroy == null) {
                destroy = sign.gameObject.AddComponent<Autodestroy>();
            }

            destroy.liveTime = lifeTime;
        }

        void OnTrigger(Entity victim, SkillTrigger arg2) {
            // Allies, untargetable entities and non-movers are ignored; the Mover casts below
            // depend on the IsMover check.
            if (!victim.IsTargetable 
                || victim.EntityTeam == hero.EntityTeam 
                || !victim.IsMover) {
                return;
            }

            // The slow is the negative base speed times the factor, e.g. a base of 300 and a
            // factor of 0.3 give -90.
            slow.val = -((Mover)victim).MoveSpeedBaseValue * slowFactor;
            victim.Controller.HandleEntityBoost(slow);
            slowAttack.val = -((Mover)victim).AttackSpeedBase * slowAttackFactor;
            victim.Controller.HandleEntityBoost(slowAttack);

            if (skillParent.Level == 4) {
                victim.Controller.HandleEntityBoost(silence);
            }

            if (elixirDmg > 0f) {
                victim.Controller.HandleHit(elixirDmg, hero, skillParent);
            }
        }
    }
}
