/*
 * Builds game entities through per-type IInitializesEntity objects that are registered by EType.
 * Creation works the same way for locally spawned prefabs and for entities described by a network
 * hashtable: the initializer instantiates the object, then the entity is given its controller,
 * init values and team. Network entities then have the full received data applied at once. The
 * three CreateNetworkEntity overloads differ only in where the EType comes from: a parameter or
 * the hashtable's type key.
 */
using System;
using System.Collections.Generic;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Controller;
using Assets._Manager;
using UnityEngine;

namespace Assets._Manager
{
    class EntityInitializer
    {
        /// <summary>
        /// One initializer per entity type. CreateEntity refuses any type missing from this map.
        /// </summary>
        private readonly DictionaryEType<IInitializesEntity> initializers = new DictionaryEType<IInitializesEntity>();

        /// <summary>
        /// Registering a type a second time replaces the earlier initializer.
        /// </summary>
        public void RegisterInitializer(EType eType, IInitializesEntity initer)
        {
            initializers[eType] = initer;
        }

        /// <summary>
        /// Local entities take their type from the prefab and their team from prefab.awakeTeam. No
        /// network data is involved.
        /// </summary>
        public Entity CreateLocalEntity(Entity prefab, Vector3 position, Quaternion rotation, int id = 0)
        {
            return CreateEntity(prefab.EntityType, NetSide.Local, position, rotation, prefab, null, id);
        }

        public Entity CreateNetworkEntity(EType eType, ExitGames.Client.Photon.Hashtable data)
        {
            // Only swaps the argument order to reach the overload below.
            return CreateNetworkEntity(data, eType);
        }

        public Entity CreateNetworkEntity(ExitGames.Client.Photon.Hashtable data, EType eType)
        {
            // Position and id must be present in the data. Rotation is optional, and without it
            // the entity faces Vector3.forward and a log line is written.
            Vector3 position = (Vector3)data[(byte)8/*ElementProperty.Position*/];
            Quaternion rotation;
            if (data.ContainsKey((byte)17/*ElementProperty.RotationY*/))
                rotation = (Quaternion)data[(byte)17/*ElementProperty.RotationY*/];
            else
            {
                rotation = Quaternion.LookRotation(Vector3.forward);
                Debug.Log("[EntityInitializer] No rotation has been sent for new network entity.");
            }
            int entityID = (int)data[(byte)1/*ElementProperty.Id*/];
            return CreateEntity(eType, NetSide.Network, position, rotation, null, data, entityID);
        }

        public Entity CreateNetworkEntity(ExitGames.Client.Photon.Hashtable data)
        {
            // The type is stored as a byte in the data, so it is unboxed as byte before being cast
            // to EType.
            EType entityType = (EType)(byte)data[(byte)37/*ElementProperty.EntityType*/];
            return CreateNetworkEntity(data, entityType);
        }

        private Entity CreateEntity(EType eType, NetSide netSide, Vector3 position, Quaternion rotation, Entity prefab, ExitGames.Client.Photon.Hashtable data, int entityId)
        {
            // An unregistered type logs a warning in IsTypeRegistered and yields null, and so does
            // a null from NewEntity. Callers must handle a null result.
            if (!IsTypeRegistered(eType))
                return null;// Temp: some statistic towers were not registered

            // NewEntity returns null on a missing initializer or a null from the initializer (e.g.
            // unknown drop prefab); creation then stops and returns null.
            Entity newEntity = NewEntity(eType, netSide, position, rotation, prefab, data);
            if (newEntity == null)
                return null;
            var controller = GetController(newEntity, netSide);

            newEntity.SpawnPoint = position;

            // The init values come from the same initializer that built the entity.
            EntityInitValues initValues = initializers[eType].GetInitValues(newEntity);

            Team myTeam = GetTeam(netSide, prefab, data);
            // The entity is initialized before its controller. For a slave controller,
            // controller.Initialize creates the property queue and sets isInitialized.
            // UpdatePropertiesNow must come after it, because otherwise UpdateProperties treats
            // the entity as unset and clears the data.
            newEntity.Initialize(controller, initValues, myTeam, entityId);
            controller.Initialize();

            if (netSide == NetSide.Network)
            {
                var slaveCtrl = controller as EntitySlaveController;
                // Only network entities get the spawn hashtable applied straight away, so they
                // start with the state that was sent instead of waiting for queued updates.
                if (slaveCtrl)
                    slaveCtrl.UpdatePropertiesNow(data);
            }

            return newEntity;
        }

        /// <summary>
        /// The team comes from the prefab for local entities and from the data's team byte for
        /// network ones. Any other side gets Team.None.
        /// </summary>
        private Team GetTeam(NetSide netSide, Entity prefab, ExitGames.Client.Photon.Hashtable data)
        {
            if (netSide == NetSide.Local)
                return prefab.awakeTeam;
            if (netSide == NetSide.Network)
                return (Team)(byte)data[(byte)4/*ElementProperty.MyTeam*/];
            return Team.None;
        }

        /// <summary>
        /// Only KeyNotFoundException is caught here. It is logged with the prefab name, or
        /// NULL_PREFAB for network creation where no prefab is passed.
        /// </summary>
        private Entity NewEntity(EType eType, NetSide side, Vector3 position, Quaternion rotation, Entity prefab, ExitGames.Client.Photon.Hashtable data = null)
        {
            try
            {
                if (side == NetSide.Local)
                    return initializers[eType].NewLocalEntity(prefab, position, rotation);
                if (side == NetSide.Network)
                    return initializers[eType].NewNetworkEntity(data, position, rotation);
                return null;
            }
            catch (KeyNotFoundException exc)
            {
                Debug.LogError("[EntityInitializer] Unable to get entity for type " + eType + ":" + (prefab ? prefab.name : "NULL_PREFAB") + "\n" + exc);
                return null;
            }
        }

        /// <summary>
        /// A local entity is driven by its EntityMasterController component, a network one by its
        /// EntitySlaveController component.
        /// </summary>
        private IEntityController GetController(Entity entity, NetSide side)
        {
            if (side == NetSide.Local)
                //for master: init master controller
                return (entity).gameObject.GetComponent<EntityMasterController>();
            if (side == NetSide.Network)
                //for slave instance: init slave controller
                return (entity).gameObject.GetComponent<EntitySlaveController>();
            return null;
        }

        private bool IsTypeRegistered(EType entityType)
        {
            if (initializers.ContainsKey(entityType))
                return true;

            Debug.LogWarning("[EntityInitializer] Type " + entityType +
                " is not registered. \nIs it statically created entity or you missed initializer registration? " +
                "\n(or entity has it's own form of synchronization?)");

            return false;
        }
    }
}
