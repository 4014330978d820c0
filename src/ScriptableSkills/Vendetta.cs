/*
 * Vendetta hides the hero and picks the enemy hero with the most Life near the chosen point. After
 * 0.98 s, UnHide repeats the search if that target became invalid, raises onReappear, and
 * teleports the hero behind the target to stun and damage it. Cooldowns are refunded when the
 * predicted hit would kill. With no target, the hero reappears at the chosen point. Customization
 * scales damage and extends range and stun time.
 */
using Pathfinding;
using QTree;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Effects.Skills.ScriptableSkills;
using System;
using UnityEngine;

// ReSharper disable once CheckNamespace

namespace ScriptableSkills
{
    public class Vendetta : ScriptableSkill , IMakesDamage{
        enum UsedFX {
            HIT,
            HIDE,
            SHOW
        }

        string dmgStr;
        Vector3 targetPos;
        EntityBoost hideBoost;
        EntityBoost stun;
        EntityBoost stunSelf;

        /// <summary>
        /// Activate sets this and UnHide reads it; it is cleared at each activation, so a previous
        /// cast's target is never reused.
        /// </summary>
        IHeroControllable bestTarget;
        
        float customDmgScale;
        float customStun;
        float customRange;

        public event Action<Vendetta> onReappear;

        float IMakesDamage.Damage {
            get { return CalcFullDmg(); }
        }

        public override void Initialize (string[] commands, Skill skillParent)
        {
            base.Initialize (commands, skillParent);
            dmgStr = GetScriptableVal (0);
            hideBoost = new EntityBoost(1f, true, BoostType.WorldBane, 1f, hero, skillParent);
            stun = new EntityBoost(1f, false, BoostType.Stunned, 1f, hero, skillParent);
            stunSelf = new EntityBoost(1f, true, BoostType.Stunned, .5f, hero, skillParent);
        }

        public override void PostInitialize() {
            base.PostInitialize();
            // A customization value of 0.25 gives a damage multiplier of 1.25, and zero leaves
            // damage unchanged.
            customDmgScale = this.CustomizationValue(0) + 1f;
            customStun = this.CustomizationValue(1);
            customRange = this.CustomizationValue(2);
            skillParent.Range += customRange;
            stun.activeTime += customStun;
        }

        public override bool Activate(Vector3 pos) {
            // Snaps the point to the nearest pathfinding position and terrain height; both the
            // search circle and the fallback reappear point use it.
            targetPos = AstarPath.active.GetNearest(pos).clampedPosition;
            targetPos.y = HeightMap.GetHeight(targetPos);
            hero.Controller.HandleEntityBoost(hideBoost);
            // The 0.98 s delay sets how long the hero stays hidden before UnHide runs.
            skillParent.RunFunAfterTime(UnHide, 0.98f);
            bestTarget = null;
            var targets = QuadTreeFinder.FindCircle(new Vector2(targetPos.x, targetPos.z), skillParent.ExplosionRange);
            foreach (var entity in targets) {
                if (entity.EntityType != EType.Hero || !entity.IsTargetable || entity.EntityTeam == hero.EntityTeam 
                    || entity.State == EntityState.Dead)
                    continue;
                // Keeps the enemy hero with the highest Life; when Life is equal, the first one
                // found stays chosen.
                if (bestTarget == null || bestTarget.Life < entity.Life) {
                    bestTarget = (IHeroControllable) entity;
                }
            }
            var part = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.HIDE],
                                                              Singleton<EffectManager>.instance.trans, hero.Position, hero.Rotation);
            return true;
        }

        void UnHide() {
            // The target chosen at activation may have died or become untargetable during the
            // hide, so the search is rerun around the same point.
            if (bestTarget == null || !bestTarget.IsTargetable || bestTarget.State == EntityState.Dead) {
                bestTarget = null;
                var targets = QuadTreeFinder.FindCircle(new Vector2(targetPos.x, targetPos.z), skillParent.ExplosionRange);
                foreach (var entity in targets) {
                    if (entity.EntityType != EType.Hero || !entity.IsTargetable || entity.EntityTeam == hero.EntityTeam 
                        || entity.State == EntityState.Dead)
                        continue;
                    if (bestTarget == null || bestTarget.Life < entity.Life) {
                        bestTarget = (IHeroControllable) entity;
                    }
                }
            }

            if (bestTarget != null) {
                if (onReappear != null) {
                    onReappear(this);
                }

                hero.Controller.HandleRemoveEntityBoost(hideBoost);
                
                var tpPos = (hero.Position - bestTarget.Position).normalized;
                // Places the hero two radii from the target on the hero's side, e.g. a radius of
                // 0.5 puts it 1 unit away, then snaps that point to the navmesh.
                var pos = bestTarget.Position + tpPos * hero.Radius * 2f;
                pos = AstarPath.active.GetNearest(pos).clampedPosition;
                hero.Position = pos;

                // With a zero direction the hero lands at the target's position and keeps its
                // current facing.
                if(tpPos != Vector3.zero) {
                    var rot = tpPos * -1;
                    rot.y = 0f;
                    
                    hero.Trans.LookAt(hero.Position + rot, Vector3.up);
                }
                    
                hero.Controller.HandleEntityBoost(stunSelf);
                hero.ChangeOnlyTargetPosition(hero.Position); // reset positioon to the new one.
                bestTarget.Controller.HandleEntityBoost(stun);

                float curDmg = CalcFullDmg();
                // If the predicted hit would leave the target below 1 Life, skills 0 and 1 have
                // ActivationTime moved back 5 s and Vendetta moves back by half its cooldown, e.g.
                // 6 s for a 12 s cooldown; all of this happens before the real hit is applied.
                float predictedDmg = bestTarget.CalculateHit(curDmg, hero, skillParent);
                if (bestTarget.Life - predictedDmg < 1f) { // if we kill hero we repeat his skills cooldown
                    hero.GetSkill(0).ActivationTime -= 5f;
                    hero.GetSkill(1).ActivationTime -= 5f;
                    skillParent.ActivationTime -= 0.5f * skillParent.CoolDown; 
                }
                bestTarget.Controller.HandleHit(curDmg, hero, skillParent);

            var part = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int) UsedFX.HIT],
                                                              Singleton<EffectManager>.instance.trans, bestTarget.Position, hero.Rotation);

            var audio = skillParent.GetAudioEvent(SkillAudioEventCode.IorvethVendettaHit);
            Singleton<AudioManager>.instance.PlaySpecialEvent(hero, audio, hero.Trans);
            } else { // No one to execute, nothing happens just he is visible and can move
                // Without a target, the hero's fixed position and move target are both set to the
                // saved point.
                hero.FixedPosition = targetPos;
                hero.MoveTargetPosition = targetPos;
            }

            // The SHOW effect plays in both branches, at wherever the hero ended up.
            var ender = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.SHOW],
                                                              Singleton<EffectManager>.instance.trans, hero.Position, hero.Rotation);
        }

        float CalcFullDmg() {
            float dmg = ScaleToAP(CalcStr(dmgStr)) * customDmgScale;
            return dmg;
        }
    }
}
