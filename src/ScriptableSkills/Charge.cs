/*
 * A charge led by the hero's own spawns. Activate gathers the living spawns owned by this hero
 * within an 8 by 8 square, slides them toward the end point and calls UpdateCheck at once.
 * UpdateCheck runs up to five times, 0.1 seconds apart. It shoves enemy non-hero movers aside and
 * stops at the first other enemy, which it passes to RushToTarget. RushToTarget sends every spawn
 * at that target and damages and debuffs buildings. On a hero it snares the target, speeds up the
 * hero and hooks the auto-attack release event until it fires once or the snare time passes.
 * lastTarget and towerDmg are shared with the delayed callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class Charge : ScriptableSkill
    {
        /// <summary>
        /// Spawns picked by the last Activate. UpdateCheck and RushToTarget both iterate over this
        /// list.
        /// </summary>
        private List<IMovingSpawnControllable> movingSpawns;
        private string snareTimeStr;
        private string championDmgStr;
        private string towerDmgStr;
        private string dmgReduceTimeStr;
        /// <summary>
        /// Number of UpdateCheck runs for this cast, reset to 0 in Activate.
        /// </summary>
        private int checks;
        private Vector3 end;
        private EntityBoost snare;
        private EntityBoost speedBoost;
        private EntityBoost towerDebuff;
        /// <summary>
        /// Set in RushToTarget and read later by HitTheBuilding, so it holds the value for the most
        /// recent building target.
        /// </summary>
        private float towerDmg;
        /// <summary>
        /// Target of the last rush, read by OnAutoAttack and HitTheBuilding after their delays.
        /// </summary>
        private IEntityControllable lastTarget;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            snareTimeStr = commands[0];
            championDmgStr = commands[1];
            towerDmgStr = commands[2];
            dmgReduceTimeStr = commands[3];

            snare = new EntityBoost(1f, false, BoostType.Snare, 0f, hero, skillParent);
            speedBoost = new EntityBoost(0.6f, true, BoostType.MSpeed, 0f, hero, skillParent);
            towerDebuff = new EntityBoost(0f, false, BoostType.Attack, 0f, hero, skillParent);
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            this.end = end;
            // Square of side 8 centred on the hero: its corner is the hero position minus 4 on x
            // and z.
            List<Entity> entities = QTree.QuadTreeFinder.FindRect(hero.Position.x - 4, hero.Position.z - 4, 8, 8);
            movingSpawns = new List<IMovingSpawnControllable>();
            foreach (Entity ent in entities)
            {
                if (ent.EntityTeam == hero.EntityTeam && ent.EntityType == EType.Spawn)
                {
                    ISpawnControllable s = (ISpawnControllable)ent;
                    // A spawn joins the charge only if it is alive, owned by this hero and its
                    // name contains the fixed fragment.
                    if (s.SpawnOwner.Id == hero.Id && s.EntityName.Contains("Yarpen") && s.State != EntityState.Dead)
                    {
                        movingSpawns.Add((IMovingSpawnControllable)ent);
                        ((IMovingSpawnControllable)ent).Controller.SlideToPosition(end, 0.5f);
                        s.Trans.LookAt(end, Vector3.up);
                        ((IMovingSpawnControllable)ent).MoveTargetPosition = end;
                        s.State = EntityState.Run;
                    }
                }
            }
            // Reset before the first call, which runs immediately rather than after a delay.
            checks = 0;
            UpdateCheck();
            return true;
        }

        private void UpdateCheck()
        {
            checks++;
            // The counter is incremented before the check. Runs 1 to 5 proceed, at 0, 0.1, 0.2,
            // 0.3 and 0.4 seconds after Activate. The sixth run returns without rescheduling.
            if (checks > 5)
            {
                return;
            }
            foreach (IMovingSpawnControllable ent in movingSpawns)
            {
                if (ent.State != EntityState.Dead)
                {
                    // A 2 by 2 square around each living spawn.
                    List<Entity> hits = QTree.QuadTreeFinder.FindRect(ent.Position.x - 1, ent.Position.z - 1, 2, 2);
                    foreach (Entity e in hits)
                    {
                        if (e.EntityTeam != hero.EntityTeam && e.IsTargetable && e.State != EntityState.Dead)
                        {
                            // Non-hero movers are pushed 1.5 units along the push direction and
                            // the charge goes on. Any other enemy, such as a hero or a building,
                            // starts the rush, and no further check is scheduled.
                            if (e.IsMover && e.EntityType != EType.Hero)
                            {
                                Vector3 pushV = CalculatePushV(end, e);
                                ((IMoverControllable)e).Controller.SlideToPosition(e.Position + pushV.normalized * 1.5f, 0.1f);
                            }
                            else
                            {
                                RushToTarget(e, ent);
                                return;
                            }
                            // Only the first qualifying enemy near each spawn is handled per
                            // check.
                            break;
                        }
                    }
                }
            }
            skillParent.RunFunAfterTime(new Skill.AfterTimeRunFun(UpdateCheck), 0.1f);
        }

        private void RushToTarget(IEntityControllable target, IMovingSpawnControllable colidedSpawn)
        {
            lastTarget = target;
            if (target.IsBuilding)
            {
                // Building damage is evaluated once here and reused for the delayed hits from the
                // other spawns.
                towerDmg = CalcStr(towerDmgStr);
                towerDmg = ScaleToAP(towerDmg);
                if (target.EntityType == EType.Tower)
                {
                    float dmgReduceTime = CalcStr(dmgReduceTimeStr);
                    // The tower's attack is cut by a quarter of its current damage. For example,
                    // damage 200 gives val -50, for dmgReduceTime seconds.
                    towerDebuff.val = -0.25f * ((IAttackerControllable)target).Damage;
                    towerDebuff.activeTime = dmgReduceTime;
                    target.Controller.HandleEntityBoost(towerDebuff);
                }
            }
            foreach (IMovingSpawnControllable ent in movingSpawns)
            {
                if (ent.State != EntityState.Dead)
                {
                    // Each spawn stops at the target's edge: the target position plus the unit
                    // direction toward the spawn, times the target radius.
                    ent.Controller.SlideToPosition(target.Position + (ent.Position - target.Position).normalized * target.Radius, 0.2f);
                    ent.Trans.LookAt(target.Position, Vector3.up);
                    ent.State = EntityState.Run;
                    ent.AttackTarget = target;
                    if (target.IsBuilding)
                    {
                        // The spawn that collided hits at once. The others hit through
                        // HitTheBuilding after 0.1 to 0.3 seconds, so a building takes one
                        // towerDmg hit per living spawn.
                        if (ent.Id == colidedSpawn.Id)
                        {
                            target.Controller.HandleHit(towerDmg, hero, skillParent, false);
                        }
                        else
                        {
                            float time = 0.2f + UnityEngine.Random.Range(-0.1f, 0.1f);
                            skillParent.RunFunAfterTime(new Skill.AfterTimeRunFun(HitTheBuilding), time);
                        }
                    }
                }
            }
            // The snare on the target and the speed boost on the hero both last snareTime.
            if (target.EntityType == EType.Hero)
            {
                float snareTime = CalcStr(snareTimeStr);
                snare.activeTime = snareTime;
                target.Controller.HandleEntityBoost(snare);
                speedBoost.activeTime = snareTime;
                hero.Controller.HandleEntityBoost(speedBoost);
                ((Hero)hero.LocalEntity).OnAutoAttackRelease += new OnAutoAttack(OnAutoAttack);
                // Unhooks the handler when the snare ends if no auto-attack has already done so.
                skillParent.RunFunAfterTime(new Skill.AfterTimeRunFun(FreeAutoAttackEvent), snareTime);
            }
        }

        /// <summary>
        /// Runs on the hero's auto-attack release. Unless the hero is blind, it deals champion
        /// damage to lastTarget, not to the attack's victim. It then ends the snare early and
        /// unhooks itself, so the bonus lands once.
        /// </summary>
        void OnAutoAttack(IAttackerControllable attacker, IEntityControllable victim)
        {
            if (attacker.IsBlind)
            {
                return;
            }
            float championDmg = CalcStr(championDmgStr);
            championDmg = ScaleToAP(championDmg);
            lastTarget.Controller.HandleHit(championDmg, hero, skillParent, false);
            lastTarget.Controller.HandleRemoveEntityBoost(snare);
            FreeAutoAttackEvent();
        }

        /// <summary>
        /// Removing a handler that is no longer attached does nothing, so the timed call after an
        /// early removal is harmless.
        /// </summary>
        void FreeAutoAttackEvent()
        {
            ((Hero)hero.LocalEntity).OnAutoAttackRelease -= new OnAutoAttack(OnAutoAttack);
        }

        void HitTheBuilding()
        {
            lastTarget.Controller.HandleHit(towerDmg, hero, skillParent, false);
        }
    }
}
