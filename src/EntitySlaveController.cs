/*
 * Drives an entity whose state comes from the network instead of being computed here. Property
 * hashtables carry a sequence number in EntityProperty.Time. UpdateQueues files them in ascending
 * order, and each UpdateController call applies the queued packets whose time is due against
 * server time minus the interpolation lag. A superseded packet is still applied if it is marked
 * reliable and dropped otherwise. Hits, heals, regeneration and boosts are applied to the entity
 * locally, while slide, bind, fly and damage-redirection setup do nothing. Initialize must run
 * first, since it creates the queue and subscribes the boost events that HandleEntityBoosts raises
 * without a null check.
 */
using ExitGames.Client.Photon;
using System.Collections.Generic;
using Assets._Client;
using UnityEngine;
using System;
using System.Linq;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controller;
using Assets._Network.Codes;
using Assets._Debug;

using System.Collections;
using Assets._Controllable._EntityPreferences;
using Hashtable = ExitGames.Client.Photon.Hashtable;


internal abstract class EntitySlaveController : IEntityController
{

#pragma warning disable 0067
    /// <summary>
    /// These two events start with an empty delegate so they can be raised without a null check.
    /// onHandleSupport has no default and is checked before it is raised.
    /// </summary>
    public override event OnHandleHit onHandleHit = delegate { };
    public override event OnEntityBoostRecieve onBoostRecieve;
    public override event OnEntityBoostRecieve onBoostRemove;
    public override event OnHandleKill onHandleKill = delegate { };
#pragma warning restore 0067
    public override event OnHandleSupport onHandleSupport;

    OnControllerCommand onCommand;
    public override event OnControllerCommand onCommandEvent
    {
        add { onCommand += value; }
        remove { onCommand -= value; }
    }

    /// <summary>
    /// Nodes are kept in ascending order of sequence number, with one merged property table per
    /// number.
    /// </summary>
    protected LinkedList<KeyValuePair<int, Hashtable>> propertiesQueue;
    private float lastRegenUpTime;


    /// <summary>
    /// Skips towers and bases, and otherwise runs at most once per second. Each positive boost in
    /// lifeRegen heals by its value through HandleSupport: a boost of 5 heals 5. The heal is
    /// skipped when life is within 0.001 of max, and non-positive boosts are ignored. Returns true
    /// only when a tick ran.
    /// </summary>
    public virtual bool UpdateRegen()
    {
        if (Entity.EntityType != EType.Tower && Entity.EntityType != EType.Base && lastRegenUpTime + 1 < Time.time)
        {
            var lifeRegen = Entity.LocalEntity.lifeRegen;
            lifeRegen.BoostCheck();
            for (int i = 0; i < lifeRegen.Boosts.Count; i++)
            {
                if (lifeRegen.Boosts[i].val > 0 && Math.Abs(Entity.Life - Entity.MaxLife) < 0.001f)
                    continue;
                if (lifeRegen.Boosts[i].val > 0)
                    HandleSupport(lifeRegen.Boosts[i].val * 1, lifeRegen.Boosts[i].Owner, null);
            }
            lastRegenUpTime = Time.time;
            return true;
        }
        return false;
    }

    public override void HandleHit(float dmg, IAttackerControllable attacker, Skill skill, bool forceDmg = false)
    {
        // A dead entity takes no damage, but onHandleHit is still raised.
        if (Entity.IsAlive)
        {
            if (skill != null)
            {
                var boosts = skill.EnemyBoosts;
                HandleEntityBoosts(boosts);
            }

            // Forced damage skips the redirection list entirely.
            if (forceDmg)
                Entity.ReceiveHit(dmg, attacker, skill);
            else
            {
                float realDmg = dmg;
                // Each live redirect target is hit with realDmg × dmgFactor, and the life it
                // actually lost is taken off realDmg. For 100 damage and factor 0.5, the target is
                // hit for 50. If it loses 40, the entity goes on with 60, and later redirects work
                // from that reduced value.
                for (byte i = 0; i < Entity.DamageRedirectList.Count; i++)
                {
                    DamageRedirectInfo redirectInfo = Entity.DamageRedirectList[i];

                    if (redirectInfo.target == null || redirectInfo.target.State == EntityState.Dead)
                        continue;

                    // The target is made targetable only for this hit, and its previous flag is
                    // restored afterwards.
                    bool wasTargetable = redirectInfo.target.LocalEntity.isTargetable;
                    redirectInfo.target.LocalEntity.isTargetable = true; //we don't care about targetable when triggering damage to a redirect target

                    float lastLife = redirectInfo.target.Life;
                    redirectInfo.target.Controller.HandleHit(realDmg * redirectInfo.dmgFactor, attacker, skill);
                    float passedDmg = lastLife - redirectInfo.target.Life;

                    //extra mana spending
                    if (redirectInfo.manaCost > 0 && Entity.EntityType == EType.Hero)
                    {
                        IHeroControllable heroCtrl = (IHeroControllable)Entity;

                        // For a hero, insufficient mana shrinks the credited redirection. Suppose
                        // passedDmg is 40 and manaCost is 0.5, so 20 mana is needed. With 10 mana
                        // the ratio is 0.5, and only 20 is removed from realDmg.
                        float manaNeeded = passedDmg * redirectInfo.manaCost;
                        float manaUsedPercentage = heroCtrl.Mana / manaNeeded;
                        if (manaUsedPercentage < 1)
                        {
                            passedDmg *= manaUsedPercentage;
                        }
                    }

                    redirectInfo.target.LocalEntity.isTargetable = wasTargetable;

                    realDmg = realDmg - passedDmg;
                }

                // ReceiveHit returns the damage actually dealt, and that value feeds vampirism.
                realDmg = Entity.ReceiveHit(realDmg, attacker, skill);
                // Only non-skill hits on non-buildings heal the attacker, by dealt damage ×
                // Vampirism: 60 × 0.1 heals 6.
                if (!Entity.IsBuilding && skill == null && attacker.Vampirism > 0.0f)
                    attacker.Controller.HandleSupport(realDmg * attacker.Vampirism, attacker, null);
            }
        }
        onHandleHit(dmg, attacker, skill);
    }

    public override bool IsEntityMaster
    {
        get { return false; }
    }

    public override void HandleSupport(float heal, IAttackerControllable supporter, Skill skill)
    {
        if (!Entity.IsAlive)
            return;

        if (skill != null)
        {
            var boosts = skill.AllyBoosts;
            HandleEntityBoosts(boosts);
        }

        // The heal is applied before listeners are told, and dead entities get neither.
        Entity.ReceiveSupport(heal, supporter, skill);

        if (onHandleSupport != null)
            onHandleSupport(heal, supporter, skill);
    }

    /// <summary>
    /// Called by EntityInitializer after Entity.Initialize. The queue, the flags and the boost
    /// subscriptions must exist before any update or boost is handled.
    /// </summary>
    public override void Initialize()
    {
        propertiesQueue = new LinkedList<KeyValuePair<int, Hashtable>>();
        isInitialized = true;
        enabled = true;

        onBoostRecieve += Entity.OnBoostRecieve;
        onBoostRemove += Entity.OnBoostRemove;

        base.Initialize();
    }

    void Update()
    {
        // Nothing runs until Initialize, and inactive entities are skipped. UpdateInactive drains
        // the queue without calling UpdateEntity.
        if (!isInitialized)
            return;

        if (!Entity.Active)
            return;

        UpdateController();
        Entity.UpdateEntity(true);
    }

    public override void UpdateInactive()
    {
        UpdateController();
    }

    public override void UpdateController()
    {
        // Packets are played this many milliseconds behind server time: server time 10000 with a
        // lag of 100 gives 9900.
        int minTimeDelayed = NetworkManager.instance.ServerTimeInMilliSeconds - NetworkManager.InterpolationTimeLagInMilliseconds;

        if (propertiesQueue.Count != 0)
        {
            // The head is overdue when the packet after it is already due. For keys 9800, 9850 and
            // 9950 with a limit of 9900, the 9800 entry is applied only if it is reliable and is
            // removed either way, and the loop stops before 9950.
            while (propertiesQueue.First.Next != null && propertiesQueue.First.Next.Value.Key <= minTimeDelayed)
            {
                var overdueProperties = propertiesQueue.First.Value.Value;
                if (overdueProperties.Contains((byte)EntityProperty.Reliable) && (bool)overdueProperties[(byte)EntityProperty.Reliable])
                {
                    HandleIncommingData(overdueProperties, true);
                }

                propertiesQueue.RemoveFirst();
            }

            // The head is applied and removed even if its own key is later than the limit, so a
            // non-empty queue loses one entry on every call.
            var mainProperties = propertiesQueue.First.Value.Value;
            HandleIncommingData(mainProperties, false);
            propertiesQueue.RemoveFirst();
        }

        if (Entity.State == EntityState.Dead)
            Entity.LocalEntity.DistributeBody(0);

        UpdateRegen();
    }

    /// <summary>
    /// Empties the whole queue at once, applying only reliable entries and discarding the rest.
    /// </summary>
    public void Flush()
    {
        while (propertiesQueue.Count != 0)
        {
            var queuedProperties = propertiesQueue.First.Value.Value;
            if (queuedProperties.Contains((byte)EntityProperty.Reliable) && (bool)queuedProperties[(byte)EntityProperty.Reliable])
            {
                HandleIncommingData(queuedProperties, true);
            }

            propertiesQueue.RemoveFirst();
        }
    }

    private void HandleIncommingData(Hashtable prop, bool reliable)
    {
        try
        {
            // Any exception from one packet is logged and swallowed, so the following packets are
            // still processed. Each value in the Actions dictionary is then passed to PlayAction.
            UpdateProperties(prop, reliable);

            if (prop.Contains((byte)EntityProperty.Actions))
            {
                foreach (var entry in (Dictionary<byte, object>)prop[(byte)EntityProperty.Actions])
                {
                    PlayAction((Hashtable)entry.Value);
                }
            }
        }
        catch (Exception exception)
        {
            DebugManager.LogError(exception.ToString(), this);
        }
    }

    public override void Respawn(Vector3 pos)
    {
        // Setting Active to false first forces a false-to-true change even when the entity was
        // already active.
        if (Entity.Active)
            Entity.Active = false;

        Entity.Active = true;

        Entity.FixedPosition = pos;
        Entity.State = EntityState.Stay;
        Entity.LostLife = 0f;
        Entity.Reset();

        // Listeners to onCommandEvent hear about the respawn after the entity has been reset.
        OnCommandEvent();
    }




    public override void OnCommandEvent()
    {
        if (onCommand != null)
            onCommand();
    }

    public override void HandleEntityBoosts(List<EntityBoost> boosts)
    {
        // A boost with no owner is given this entity as owner, and this changes the passed object.
        // Listeners receive a copy. onBoostRecieve is only non-null after Initialize has
        // subscribed the entity.
        foreach (var boost in boosts)
        {
            if (boost.Owner == null)
                boost.Owner = (IAttackerControllable)Entity;
            onBoostRecieve(new EntityBoost(boost));
        }
    }

    public override void HandleEntityBoost(EntityBoost boost)
    {
        onBoostRecieve(new EntityBoost(boost));
    }

    public override void HandleRemoveEntityBoosts(List<EntityBoost> boosts)
    {
        foreach (var boost in boosts)
        {
            HandleRemoveEntityBoost(boost);
        }
    }

    public override void HandleRemoveEntityBoost(EntityBoost boost)
    {
        // Unlike receiving, removal passes the original boost, not a copy.
        onBoostRemove(boost);
    }

    public override void HandleEntityDeath(IEntityControllable victim, IAttackerControllable attacker, IEnumerable<HitInfo> assisters)
    {
    }

    public override void SetLostEntityLife(float val)
    {
        Entity.LostLife = val;
    }

    /// <summary>
    /// Hashtable with key -  sequenceNumber, and Hashtable;
    /// 
    /// Use this for slave entities only!
    /// </summary>
    public virtual void UpdateQueues(Hashtable hashtable, bool containsAllEntities = false)
    {
        // The Time entry is the sequence number the queue is ordered by.
        int sequenceNumber = (int)hashtable[(byte)EntityProperty.Time];

        if (propertiesQueue.Count != 0)
        {
            // Only the newest entry is checked for a matching number. A match is merged into it
            // and not queued separately.
            if (propertiesQueue.Last.Value.Key == sequenceNumber)
            {
                var reliableInOrder = propertiesQueue.Last.Value.Value[(byte)EntityProperty.Reliable];
                var reliableInCome = hashtable[(byte)EntityProperty.Reliable];
                if (reliableInOrder == reliableInCome)
                    DebugManager.LogError("Not good, duplicate packets: " + (reliableInOrder != null && (bool)reliableInOrder ? "reliable" : "unreliable") + " and " + (reliableInCome != null && (bool)reliableInCome ? "reliable" : "unreliable"), this);
                // Every key except ID, Time and Reliable overwrites the existing entry. If the
                // incoming packet is reliable, the merged entry is marked reliable, so the overdue
                // logic in UpdateController will not drop it.
                foreach (DictionaryEntry entry in hashtable)
                {
                    if ((byte)entry.Key == (byte)EntityProperty.ID || (byte)entry.Key == (byte)EntityProperty.Time || (byte)entry.Key == (byte)EntityProperty.Reliable)
                        continue;
                    if (hashtable.ContainsKey((byte)EntityProperty.Reliable) && (bool)hashtable[(byte)EntityProperty.Reliable])
                    {
                        propertiesQueue.Last.Value.Value[(byte)EntityProperty.Reliable] = true;
                    }
                    propertiesQueue.Last.Value.Value[entry.Key] = entry.Value;
                }
                return;
            }
        }

        //add or merge new properties
        if (propertiesQueue.Count == 0 || propertiesQueue.Last.Value.Key < sequenceNumber)
        {
            propertiesQueue.AddLast(new KeyValuePair<int, Hashtable>(sequenceNumber, hashtable));
        }
        else // broken ping - add this packet before to keep sequence in order
        {
            // A late packet walks back to the first node whose predecessor is not larger. For keys
            // 10, 12 and 15 with 11 incoming, the walk stops at 12 and 11 is inserted before it.
            // An incoming 12 equals an existing key and is dropped with a warning instead of
            // merged.
            var nodePacket = propertiesQueue.Last;
            while (nodePacket.Previous != null && nodePacket.Previous.Value.Key > sequenceNumber)
            {
                nodePacket = nodePacket.Previous;
            }
            if (nodePacket.Value.Key != sequenceNumber)
            {
                propertiesQueue.AddBefore(nodePacket, new KeyValuePair<int, Hashtable>(sequenceNumber, hashtable));
            }
            else
            {
                DebugManager.LogWarning("Duplicate param " + (EntityProperty)(byte)nodePacket.Value.Key + " in overdue packet...", this);
            }
        }
    }

    /// <summary>
    /// Will return a HashTable for play
    /// </summary>
    protected virtual Hashtable PlayAction(Hashtable hashtable)
    {
        // Before Initialize, or without an entity, the table is cleared and returned empty. The
        // base version does nothing more.
        if (!isInitialized || Entity == null)
        {
            var id = (int)hashtable[(byte)EntityProperty.Time];
            Debug.LogWarning("Entity not set in PlayActions for id: " + id);
            hashtable.Clear();
            return hashtable;
        }

        return hashtable;
    }

    /// <summary>
    /// Applies data immediately, outside the queue and as non-overdue. EntityInitializer calls it
    /// with the spawn data.
    /// </summary>
    public void UpdatePropertiesNow(Hashtable hashtable)
    {
        UpdateProperties(hashtable);
    }

    /// <summary>
    /// Will return a HashTable for play
    /// </summary>
    protected virtual Hashtable UpdateProperties(Hashtable hashtable, bool overdue = false)
    {
        // Before Initialize, or without an entity, nothing is applied and the table is cleared.
        if (!isInitialized || Entity == null)
        {
            var id = (int)hashtable[(byte)EntityProperty.ID];
            Debug.LogWarning("Entity not set in UpdateProperties for id: " + id);
            hashtable.Clear();
            return hashtable;
        }

        if (hashtable.ContainsKey((byte)EntityProperty.ManualRespawning))
        {
            var isManualRespawning = (bool)hashtable[(byte)EntityProperty.ManualRespawning];
            Entity.IsManualRespawning = isManualRespawning;
        }

        if (hashtable.ContainsKey((byte)EntityProperty.Active))
        {
            var lastState = hashtable[(byte)EntityProperty.State];
            bool active = (bool)hashtable[(byte)EntityProperty.Active];
            // A dead, inactive entity is only reactivated if the same packet carries a State other
            // than Dead. Active = true with no State, or with State Dead, is refused with a
            // warning.
            if (active && !Entity.Active && Entity.State == EntityState.Dead)
            {
                if (lastState == null || (byte)lastState == (byte)EntityState.Dead)
                {
                    DebugManager.LogWarning("Not activating a dead entity: " + Entity.ToString(), this);
                }
                else
                {
                    Entity.Active = (bool)hashtable[(byte)EntityProperty.Active];
                }
            }
            else
            {
                Entity.Active = (bool)hashtable[(byte)EntityProperty.Active];
            }
        }

        if (hashtable.ContainsKey((byte)EntityProperty.LostLife))
        {
            // The local-input log fires only when lost life grows. The value is applied in every
            // case.
            if ((float)hashtable[(byte)EntityProperty.LostLife] > Entity.LostLife && IsLocalInput)
            {
                DebugManager.Log("Lost life: " + (float)hashtable[(byte)EntityProperty.LostLife] + ", was: " + Entity.LostLife, this);
            }
            Entity.LostLife = (float)hashtable[(byte)EntityProperty.LostLife];
        }

        #region LastHitter
        if (hashtable.ContainsKey((byte)EntityProperty.LastHitter))
        {
            int lastHitterId = (int)hashtable[(byte)EntityProperty.LastHitter];
            // -1 means no entity. Other ids are resolved through EntityManager. LastHitter, Killer
            // and LastHeroHitter are set before State is read, so a killer sent in the same packet
            // counts for the death below.
            Entity.LastHitter = lastHitterId == -1 ? null : (IAttackerControllable)EntityManager.instance.GetEntity(lastHitterId);
        }
        #endregion

        #region Killer
        if (hashtable.ContainsKey((byte)EntityProperty.Killer))
        {
            int killerId = (int)hashtable[(byte)EntityProperty.Killer];
            Entity.Killer = killerId == -1 ? null : (IAttackerControllable)EntityManager.instance.GetEntity(killerId);
        }
        #endregion

        #region LastHeroHitter
        if (hashtable.ContainsKey((byte)EntityProperty.LastHeroHitter))
        {
            int lastHeroHtterId = (int)hashtable[(byte)EntityProperty.LastHeroHitter];
            Entity.LastHeroHitter = lastHeroHtterId == -1 ? null : (IHeroControllable)EntityManager.instance.GetEntity(lastHeroHtterId);
        }
        #endregion

        if (hashtable.ContainsKey((byte)EntityProperty.Position))
        {
            if (IsLocalInput)
            {
                DebugManager.Log("FixedPosition Update", this);
            }
            // The teleport events bracket the position change, and the cast requires the entity to
            // be a Hero whenever it is in Teleport state.
            if (Entity.State == EntityState.Teleport)
            {
                ((Hero)Entity).FireOnTeleportBlinkEvent();
            }
            Entity.FixedPosition = (Vector3)hashtable[(byte)EntityProperty.Position];
            if (Entity.State == EntityState.Teleport)
            {
                ((Hero)Entity).FireOnTeleportBlinkedEvent();
            }
        }

        // ExtendedState is applied before State.
        if (hashtable.ContainsKey((byte)EntityProperty.ExtendedState))
        {
            Entity.ExtendedState = (ExtendedState)(byte)hashtable[(byte)EntityProperty.ExtendedState];
        }
        if (hashtable.ContainsKey((byte)EntityProperty.State))
        {
            var newState = (EntityState)(byte)hashtable[(byte)EntityProperty.State];

            //handle entity kills and deaths due to different processing 
            if (newState == EntityState.Dead && Entity.Killer != null && newState != Entity.State)
            {
                Entity.LostLife = Entity.MaxLife;
                Entity.State = newState;

                EntityManager.instance.NotifyEntitiesAboutDeath(Entity,
                        Entity.Killer,
                        (Entity.EntityType == EType.Hero) ? ((Hero)Entity).HitList : Enumerable.Empty<HitInfo>());
            }
            else if (Entity.State == EntityState.Dead && newState != EntityState.Dead)
            {
                if (!hashtable.ContainsKey((byte)EntityProperty.Position))
                {
                    DebugManager.LogWarning("Entity Network Respawn Error - no FixedPosition supplied!");
                }
                Respawn(Entity.FixedPosition);
            }
            else
            {
                Entity.State = newState;
            }
        }

        if (hashtable.ContainsKey((byte)EntityProperty.IsTargetable))
        {
            Entity.IsTargetable = (bool)hashtable[(byte)EntityProperty.IsTargetable];
        }

        if (hashtable.ContainsKey((byte)EntityProperty.VisibleForEnemies))
        {
            Entity.IsVisibleForEnemies = (bool)hashtable[(byte)EntityProperty.VisibleForEnemies];
        }

        if (hashtable.ContainsKey((byte)EntityProperty.Name))
        {
            Entity.EntityName = (string)hashtable[(byte)EntityProperty.Name];
        }

        #region Experience
        if (hashtable.ContainsKey((byte)EntityProperty.Experience))
        {
            Entity.Exp = (int)hashtable[(byte)EntityProperty.Experience];
        }
        #endregion

        if (hashtable.ContainsKey((byte)EntityProperty.DamageRedirectList))
        {
            var redirectDic = (Dictionary<byte, object>)hashtable[(byte)EntityProperty.DamageRedirectList];
            // The redirect list updates itself from the received dictionary.
            Entity.DamageRedirectList.UpdateProperties(redirectDic);
        }

        if (hashtable.ContainsKey((byte)EntityProperty.Seed))
        {
            // A new System.Random replaces the generator, and the same seed yields the same
            // sequence of values.
            int seed = (int)hashtable[(byte)EntityProperty.Seed];
            Entity.LocalEntity.RandomGenerator = new System.Random(seed);
        }

        return hashtable;
    }

    /// <summary>
    /// Master-side movement and redirection setup do nothing on a slave. Its position arrives only
    /// through the Position property.
    /// </summary>
    public override void SlideToPosition(Vector3 pos, float slideTime = 0.5f)
    {
        //nop
    }

    public override void BindToPos(Vector3 pos, float range, float slideSpeed, float time)
    {
        //nop
    }

    public override void FlyOverGround(float yOffset, float time)
    {
        //nop
    }

    public override void AddDamageRedirection(DamageRedirectInfo info)
    {
        //nop            
    }

    public override void RemoveDamageRedirection(IEntityControllable target)
    {
        //nop            
    }
}
