/*
 * Defines a spawned entity with no movement, attack or skill. It holds a lifetime, a self-destruct
 * flag, an owner and a look-at position. It reports owner, command and look-at changes through
 * OnPropertyChanged and schedules its own destruction when deactivated.
 */
using UnityEngine;

using Assets._Manager;

using Assets._Controllable.BasicEntity;
using Assets._Network.Sender.BasicEntity;
using Assets._Network.Codes;

public class SimpleSpawn : Entity, IEntityControllable, ISpawnControllable
{
    protected bool isSelfDestruct;

    public override void Awake()
    {
        base.Awake();

        EntityType = EType.Spawn;
    }

    public override void Initialize(Assets._Controller.IEntityController controller, EntityInitValues initValues, Assets._Client.Team team, int entityId)
    {
        base.Initialize(controller, initValues, team, entityId);

        // Init values are expected to be SpawnInitValues; only the lifetime and self-destruct flag
        // are used, and the QTree is updated after base initialization.
        SpawnInitValues val = initValues as SpawnInitValues;
        LifeTime = val.lifeTime;
        isSelfDestruct = val.selfDestruct;

        UpdateQTree(true);
    }

    /// <summary>
    /// The getter returns null here and the setter only reports the value; derived classes may
    /// override both.
    /// </summary>
    public virtual string[] Commands
    {
        get
        {
            return null;
        }
        set
        {
            OnPropertyChanged(EntityProperty.Commands, value);
        }
    }

    private Vector3 _lookAtPosition;
    public Vector3 LookAtPosition
    {
        get
        {
            return _lookAtPosition;
        }
        set
        {
            OnPropertyChanged(EntityProperty.LookAtPosition, value, false);
            _lookAtPosition = value;
        }
    }

    public float LifeTime { get; set; }

    public float LifeTimeLeft
    {
        // Seconds left, for example 50 + 8 - 55 = 3; the value is negative after expiry.
        get { return InitTime + LifeTime - Time.time; }
    }

    public SpawnType TypeOfSpawn
    {
        get { return SpawnType.Simple; }
    }

    public bool IsSelfDestruct
    {
        get { return isSelfDestruct; }
    }

    private IEntityControllable _spawnOwner;
    public IEntityControllable SpawnOwner
    {
        get
        {
            return _spawnOwner;
        }
        set
        {
            OnPropertyChanged(EntityProperty.OwnerID, value != null ? value.Id : -1);//because -1 is --none-- Id
            _spawnOwner = value;
        }
    }

    public override bool Active
    {
        get
        {
            return base.Active;
        }
        set
        {
            base.Active = value;
            if (!value)
            {
                // Waits at least 30 seconds, unlike the 10 used by the moving and attacking
                // spawns. For example, LifeTime 12 waits 30 seconds and LifeTime 45 waits 45.
                EntityManager.instance.LateDestroy(Mathf.Max(LifeTime, 30), this);
            }
        }
    }

    public override string SkillDataPackageName
    {
        get
        {
            // Read through the owner's local entity, so SpawnOwner must be set before this is
            // read.
            return SpawnOwner.LocalEntity.SkillDataPackageName;
        }
    }
    
    /// <summary>
    /// None by default; SimpleSpawnMasterController.HandleSupport treats the Shield value
    /// specially.
    /// </summary>
    public virtual SpawnSpecialisation SpecialistationOfSpawn
    {
        get
        {
            return SpawnSpecialisation.None;
        }
    }
}
