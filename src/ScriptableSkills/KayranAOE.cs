/*
 * Gives a monster-side skill fixed bullet damage and a reward on death. Initialize builds two
 * reusable speed boosts and subscribes to state changes of the sender's entity. When that entity
 * dies, the boosts take the killer as owner and go to every living hero on the killer's team.
 * Every spawn ticker whose name contains Kayran then has its last spawn time reset to the current
 * server time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Client;
using Assets._Controllable;

namespace ScriptableSkills
{
    public class KayranAOE : ScriptableSkill
    {
        private EntityBoost mspeedBoost;
        private EntityBoost aspeedBoost;
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // The boost values are 0.15 and 0.30, each lasting 30; the owner is left null here and
            // filled in only when a death occurs.
            aspeedBoost = new EntityBoost(0.15f, true, BoostType.ASpeed, 30, null, skillParent);
            mspeedBoost = new EntityBoost(0.30f, true, BoostType.MSpeed, 30, null, skillParent);

            // The subscription is tied to the sender's local entity, so OnEntityStateChanged hears
            // only that entity's changes.
            skillParent.Sender.LocalEntity.onStateChanged += OnEntityStateChanged;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            // The damage is a fixed 75, not read from commands, and is credited to the sender
            // rather than to hero.
            target.Controller.HandleHit(75f, skillParent.Sender, skillParent);
        }

        private void OnEntityStateChanged(EntityState before, EntityState after, IEntityControllable entity)
        {
            if (after == EntityState.Dead)
            {
                IAttackerControllable killer = entity.ComputeLastKiller();
                // With no killer found there is no reward and no ticker reset.
                if (killer == null)
                    return;

                // The same two boost objects are reused on every death, so their owner is
                // overwritten with the latest killer.
                aspeedBoost.Owner = killer;
                mspeedBoost.Owner = killer;

                ICollection<Entity> teammates = EntityManager.instance.GetEntitiesOfTeam(killer.EntityTeam);
                foreach (Entity teammate in teammates)
                {
                    if (teammate.EntityType == EType.Hero && teammate.State != EntityState.Dead)
                    {
                        teammate.Controller.HandleEntityBoost(aspeedBoost);
                        teammate.Controller.HandleEntityBoost(mspeedBoost);
                    }
                }

                // Resetting lastSpawnTime restarts the 300-second wait that KayranLure checks
                // before it allows another summon.
                ReleaseMonsterTicker[] tickers = MonoBehaviour.FindObjectsOfType<ReleaseMonsterTicker>();
                foreach (ReleaseMonsterTicker ticker in tickers)
                {
                    if (ticker.name.Contains("Kayran"))
                    {
                        ticker.lastSpawnTime = NetworkManager.instance.ServerTimeInSeconds;
                    }
                }
            }
        }
    }
}
