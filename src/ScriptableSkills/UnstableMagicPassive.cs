/*
 * A passive with two parts. The first Activate after the hero is inited hooks the bullet-explode
 * events of skills 0 and 1. From then on, an explode more than 3 seconds after the last spawn
 * creates a new untargetable spawn. Each Activate also checks the hero's attack target. If the
 * hero is attacking a non-tower enemy that carries an Unstable Magic stack, it stuns the target
 * and lowers its armor and magic resist for one second. It also marks the current spawn dead and
 * passes the mark boost to OnBoostRemove.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
    public class UnstableMagicPassive : ScriptableSkill
    {
        private string spawnName;
        /// <summary>
        /// Guards the one-time subscription so later activations do not add the handlers again.
        /// </summary>
        private bool initedEvents;
        /// <summary>
        /// Starts at 0, so the first explode after Time.time passes 3 creates a spawn.
        /// </summary>
        private float lastSpawnTime;

        private ISpawnControllable spawn;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            spawnName = commands[0];
            initedEvents = false;
        }


        public override bool Activate()
        {
            IEntityControllable target = hero.AttackTarget;
            if (!initedEvents && hero.Inited)
            {
                hero.GetSkill(0).onCurrentBulletExplode += OnOtherSkillBulletExplode;
                hero.GetSkill(1).onCurrentBulletExplode += OnOtherSkillBulletExplode;
                initedEvents = true;
            }
            if(target != null && target.EntityTeam != hero.EntityTeam && hero.State == EntityState.Attack && target.EntityType != EType.Tower &&
                GetStackCount("Unstable Magic", target.NonEffectBoosts) > 0)
            {
                List<EntityBoost> boosts = new List<EntityBoost>()
                {
                    new EntityBoost(1, false, BoostType.Stunned, 1, skillParent.TrueSender, skillParent, string.Empty, skillParent.NameHashCode+10),
                    new EntityBoost(-0.1f, false, BoostType.Armor, 1, skillParent.TrueSender, skillParent, string.Empty, skillParent.NameHashCode+10),
                    new EntityBoost(-0.1f, false, BoostType.MagicResist, 1, skillParent.TrueSender, skillParent,string.Empty,  skillParent.NameHashCode+10)
                };
                target.Controller.HandleEntityBoosts(boosts);
               
                if (spawn != null && spawn.State != EntityState.Dead)
                {
                    spawn.State = EntityState.Dead;
                }
                // Uses the same name, id and type as the boost UnstableMagicSpawn applies.
                EntityBoost boost = new EntityBoost(1, false, BoostType.None, 2, skillParent.TrueSender, skillParent, "Unstable Magic", "UnstableMagicSpawn".GetHashCode()+10);
                target.OnBoostRemove(boost);
            }
            return true;
        }

        public void OnOtherSkillBulletExplode(Vector3 pos)
        {
            if (lastSpawnTime + 3 < Time.time)
            {
                // Snapped to the nearest pathfinding point and set to terrain height before
                // spawning.
                pos = AstarPath.active.GetNearest(pos).clampedPosition;
                pos.y = HeightMap.GetHeight(pos);
                spawn = SpawnManager.instance.CreateSpawn(skillParent, pos, spawnName);
                if (spawn != null)
                {
                    spawn.IsTargetable = false;
                }
                lastSpawnTime = Time.time;
            }
        }
    }
}
