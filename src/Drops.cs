/*
 * On the host entity's death, spawns the configured drop prefab with an item name at the entity's
 * position and rotation, but only on the game master. Start subscribes to the death event and
 * caches the transform.
 */
using System;
using Assets._Controllable.BasicEntity;
using Assets._Controller;
using UnityEngine;

/*
 * Script for targets that release items when they are killed
 */

public class Drops : MonoBehaviour
{
    public string itemName;
    public Drop chestPrefab;

    private Entity entity;
    private IEntityController controller;
    /// <summary>
    /// Hides the inherited transform property; filled from base.transform in Start.
    /// </summary>
    private Transform transform;

    void Start()
    {
        entity = GetComponent<Entity>();
        entity.onDeath += entity_OnDeath;
        CacheTransform();
    }

    void entity_OnDeath(IEntityControllable entity)
    {        
        try
        {
            // Assigns to the referenced prefab object itself, so anything else using it sees the
            // value; an unset chestPrefab throws here and is logged below.
            chestPrefab.dropName = itemName;
            if (NetworkManager.IsGameMaster)
            {
                Singleton<EntityManager>.instance.SpawnMasterEntity(chestPrefab, Position, Rotation);
            }
        }
        catch (NullReferenceException e)
        {
            Debug.LogError("Drops component not set up properly. Maybe no Chest Prefab is set?" + e, this);
        }
    }
    private void CacheTransform()
    {
        transform = base.transform;
    }
    private Vector3 Position
    {
        get { return transform.position; }
    }
    private Quaternion Rotation
    {
        get { return transform.rotation; }
    }
}
