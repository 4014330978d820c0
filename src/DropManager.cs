/*
 * Acts as the entity initializer for drops. Awake indexes the drop prefabs by object name, and
 * Start registers this object with EntityManager for EType.Drop, so the index exists before any
 * drop can be created.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;


internal class DropManager : Singleton<DropManager>, IInitializesEntity
{
    public Drop[] dropsPrefabs;
    private Dictionary<string, Entity> dropsPrefsByName = new Dictionary<string, Entity>();


    protected override void Awake()
    {
        base.Awake();
        foreach (var drop in dropsPrefabs)
        {
            // Dictionary.Add throws if two prefabs share a name.
            dropsPrefsByName.Add(drop.name, drop);
        }
    }

    private void Start()
    {
        EntityManager.instance.RegisterInitializer(EType.Drop, this);
    }

    public Entity NewLocalEntity(Entity prefab, Vector3 position, Quaternion rotation)
    {
        var newEntity = (Drop)Instantiate(prefab, position, rotation);
        newEntity.name = newEntity.dropName;
        return newEntity;
    }

    public Entity NewNetworkEntity(ExitGames.Client.Photon.Hashtable data, Vector3 position, Quaternion rotation)
    {
        // The drop name is read from key 5, but the prefab is always the one named DropChest. The
        // received name is only written onto the new Drop.
        var dropName = (string)data[(byte)5];

        Entity prefab = null;

        var prefabName = "DropChest";

        if (!dropsPrefsByName.TryGetValue(prefabName, out prefab))
        {
            UnityMock.Debug.LogWarning("Don't have prefab by name " + dropName + ".", this);
            // Without a DropChest prefab this returns null, and EntityInitializer then returns
            // null for the whole creation.
            return null;
        }

        Drop newEntity = (Drop)Instantiate(prefab, position, rotation);
        newEntity.dropName = dropName;
        return newEntity;
    }

    public EntityInitValues GetInitValues(Entity newEntity)
    {
        // Every drop gets the same BaseBuilding init values.
        return InitDataManager.instance.BaseBuilding;
    }

    public void ClearMemory()
    {
        dropsPrefsByName.Clear();
    }
}
