/*
 * Lays a trap around a point for the skill's WorkTime. Activate spawns the area effect, fixes the
 * damage and the end time, and starts ResearchInPuzzle. ResearchInPuzzle reschedules itself every
 * 0.5 seconds. Each pass catches living movers within ExplosionRange that have not yet been
 * caught, pins them in place and applies stun and world-bane boosts until the end time. After the
 * end time, one final pass removes world bane. It damages caught enemies, with a bonus per breach
 * stack, heals caught allies according to the number of enemies caught, and stops everyone's
 * movement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using UnityEngine;


namespace ScriptableSkills
{
    public class ThePuzzle : ScriptableSkill
    {
        private enum UsedFx
        {
            Puzzle = 0,
            PuzzleEntity = 1
        }

        /// <summary>
        /// Victims are keyed by entity Id, so each entity is caught once per activation. Activate
        /// replaces the table.
        /// </summary>
        private Hashtable victims;
        /// <summary>
        /// The search is done in 2D on the x and z plane.
        /// </summary>
        private Vector2 target2DPos;

        private float puzzleEndTime;

        private string dmgStr;
        private string dmgPerBreachStr;
        
        private float dmg;
        private int caughtEnemyHeroes;

        private EntityBoost puzzleStun;
        private EntityBoost worldBane;


        private float customDmgScale;
        private float customWorkitme;
        private float customRange;

        public ThePuzzle() { }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(0);
            dmgPerBreachStr = GetScriptableVal(1);

            // Both boosts are built with zero duration. Each pass sets activeTime to the time left
            // before applying them.
            puzzleStun = new EntityBoost(1, false, BoostType.Stunned, 0, hero, skillParent, string.Empty);
            worldBane = new EntityBoost(1, false, BoostType.WorldBane, 0, hero, skillParent, string.Empty);

        }

        public override void PostInitialize()
        {
            base.PostInitialize();
            customDmgScale = CustomizationValue(0) + 1.0f;
            customWorkitme = CustomizationValue(1);
            customRange = CustomizationValue(2);

            // These change the parent skill itself, so the duration and range used below already
            // include the customization.
            skillParent.WorkTime += customWorkitme;
            skillParent.Range += customRange;
        }

        public override bool Activate(Vector3 pos)
        {            
            var pfx = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Puzzle], EffectManager.instance.trans, pos, Quaternion.identity);
            // The area effect lasts the full WorkTime.
            pfx.GetComponent<Autodestroy>().liveTime = skillParent.WorkTime;
            FindAndSetCustomizationForVFX(pfx);
            
            target2DPos = new Vector2(pos.x, pos.z);
            victims = new Hashtable();

            //calculate dmg
            dmg = CalcStr(dmgStr);

            dmg = ScaleToAP(dmg) * customDmgScale;

            puzzleEndTime = Time.time + skillParent.WorkTime;
            ResearchInPuzzle();
            return true;
        }

        private void ResearchInPuzzle()
        {
            // This final pass runs once and does not reschedule, which ends the loop.
            if (puzzleEndTime < Time.time)
            {
                //victims unpucked
                ICollection victimsCollection = victims.Values;
                int enemiesAround = 0;//do not use currnetly caughten enemy heroes counter - cause it can be invisible!
                foreach (IMoverControllable victim in victimsCollection)
                {
                    if (victim.EntityTeam != hero.EntityTeam)
                    {
                        enemiesAround++;
                    }
                }

                // The heal multiplier is capped at 3. For example, 5 enemies give 3.
                float aoeImpactFactor = Mathf.Min(3, enemiesAround);

                foreach (IMoverControllable victim in victimsCollection)
                {
                    victim.Controller.HandleRemoveEntityBoost(worldBane);
                    if (victim.IsTargetable)
                    {
                        if (victim.EntityTeam != hero.EntityTeam)
                        {
                            
                            var breachsStaks = TheBreach.GetBreachesCount(hero, victim);

                            // For example, dmg 100, a per-breach value of 20 and 2 stacks deal
                            // 140, after which the stacks are removed.
                            victim.Controller.HandleHit(dmg + CalcStr(dmgPerBreachStr)*breachsStaks, hero, skillParent);
                            TheBreach.RemoveBreachStacks(hero, victim);
                        }
                        else
                        {
                            if (enemiesAround > 0)
                            {
                                // Allies are healed only when at least one enemy was caught. For
                                // example, 2 enemies and a MaxLife of 1000 heal 400.
                                victim.Controller.HandleSupport(victim.MaxLife * 0.2f * aoeImpactFactor, hero, skillParent);    
                            }
                        }
                        // Resets the move target to the current position, so the victim stays put
                        // after release.
                        victim.MoveTargetPosition = victim.Position;
                    }
                }
                return;
            }

            // Uses the time left, so victims caught later lose their effects at the same moment as
            // earlier ones.
            puzzleStun.activeTime = puzzleEndTime - Time.time;
            worldBane.activeTime = puzzleEndTime - Time.time;

            var founded = QuadTreeFinder.FindCircle(target2DPos, skillParent.ExplosionRange);
            foreach (var entity in founded)
            {
                // Dead entities, non-movers and entities already caught are skipped.
                if (entity.IsMover && !victims.ContainsKey(entity.Id) && entity.State != EntityState.Dead)
                {
                    var victim = (IMoverControllable) entity.Controller.Entity;

                    victims.Add(entity.Id, victim);
                    // Pins the victim at its current position for the time left in the trap.
                    victim.Controller.BindToPos(entity.Position, 0, 100, puzzleEndTime - Time.time);
                    
                    victim.Controller.HandleEntityBoost(puzzleStun);
                    victim.Controller.HandleEntityBoost(worldBane);
                    var pfxEntity = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.PuzzleEntity],
                                                                 EffectManager.instance.trans, victim.Position, Quaternion.identity);
                    var autoDestroy = pfxEntity.GetComponent<Autodestroy>() ?? pfxEntity.gameObject.AddComponent<Autodestroy>();
                    autoDestroy.liveTime = puzzleEndTime - Time.time;

                    if (entity.EntityType == EType.Hero && entity.EntityTeam != hero.EntityTeam)
                    {
                        caughtEnemyHeroes += 1;
                    }
                }
            }
            // Because of the 0.5-second interval, the final pass can run up to 0.5 seconds after
            // puzzleEndTime.
            skillParent.RunFunAfterTime(ResearchInPuzzle, 0.5f);
        }
    }
}
