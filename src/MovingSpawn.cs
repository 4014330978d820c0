/*
 * Defines a spawned entity that moves and attacks and owns at most one skill, taken by name from
 * its spawn init values. Initialize reads the skill name, lifetime and self-destruct flag.
 * PostInitialize creates the skill, and the Skill getter and UseSkill create it on demand if it is
 * still absent. Owner, command and look-at changes are reported through OnPropertyChanged for a
 * network sender to forward. Deactivation schedules destruction, and calls for help are turned
 * off.
 */
using UnityEngine;

using Assets._Manager;

using Assets._Controllable.BasicEntity;
using Assets._Network.Sender.BasicEntity;

using Assets._Network.Codes;

public class MovingSpawn : Mover, IAttackerControllable, IEntityControllable, IMoverControllable, IAttackingSpawnControllable, IMovingSpawnControllable, ISpawnControllable
{
    protected Skill skill;
    protected bool isSelfDestruct;
    protected string skillName;

    public override void Awake()
    {
        base.Awake();

        EntityType = EType.Spawn;
    }

    public override void Initialize(Assets._Controller.IEntityController controller, EntityInitValues initValues, Assets._Client.Team team, int entityId)
    {
        base.Initialize(controller, initValues, team, entityId);

        // The init values are expected to be SpawnInitValues; this spawn does no QTree update and
        // no clickable-object scaling here.
        SpawnInitValues val = initValues as SpawnInitValues;
        skillName = val.skill;
        LifeTime = val.lifeTime;
        isSelfDestruct = val.selfDestruct;
    }

    public override void PostInitialize()
    {
        base.PostInitialize();

        // A skill name of length 0 or 1 creates no skill here.
        if (skillName.Length > 1)
        {
            skill = SkillManager.CreateSkill(skillName, this);
            skill.Level = Lvl;
        }
    }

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
        get { return InitTime + LifeTime - Time.time; }
    }
    
    public bool IsSelfDestruct
    {
        get { return isSelfDestruct; }
    }

    public SpawnType TypeOfSpawn
    {
        get { return SpawnType.Moving; }
    }

    /// <summary>
    /// Creates the skill on first access, with its level matching the spawn's; unlike UseSkill, it
    /// sends no cast action.
    /// </summary>
    public Skill Skill
    {
        get 
        {
            if (skill == null)
            {
                skill = SkillManager.CreateSkill(skillName, this);
                skill.Level = Lvl;
            }
            return skill; 
        }
    }

    /// <summary>
    /// Sends the cast action to the network first, creates the skill if needed, then activates it;
    /// the entity state is not changed here.
    /// </summary>
    public void UseSkill()
    {
        OnUseSkill();

        if (skill == null)
        {
            skill = SkillManager.CreateSkill(skillName, this);
            skill.Level = Lvl;
        }
        skill.Activate();
    }

    private void OnUseSkill()
    {
        if (Sender != null)
        {
            ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable
            {
                { ActionProperty.ActionType, EntityAction.CastSkill }
            };
            Sender.SendAction(eventData);
        }
    }

    /// <summary>
    /// The single skill has id 0 and any other skill gives -1; GetSkill maps id 0 back to it.
    /// </summary>
    public override int FindSkillId(Skill skill)
    {
        if (skill == this.skill)
            return 0;

        return -1;
    }

    public override Skill GetSkill(int id)
    {
        if (id == 0)
            return skill;
        Debug.LogWarning("Not found skill " + id);
        return null;
    }

    public override int Exp
    {
        get
        {
            return base.Exp;
        }
        set
        {
            // Whenever Exp is set, the skill level is copied from Lvl if the two differ.
            base.Exp = value;

            if (skill != null)
            {
                if (skill.Level != Lvl)
                {
                    skill.Level = Lvl;
                }
            }
        }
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
            // Deactivation schedules destruction after the larger of LifeTime and 10 seconds, so
            // LifeTime 3 waits 10 seconds.
            if (!value)
            {
                EntityManager.instance.LateDestroy(Mathf.Max(LifeTime, 10), this);
            }
        }
    }

    /// <summary>
    /// Left empty so this spawn never calls others for help.
    /// </summary>
    protected override void CallForHelp()
    {
        // nothing to do
    }

    public override string SkillDataPackageName
    {
        get
        {
            // Read through the owner's local entity, so SpawnOwner must be set first.
            return SpawnOwner.LocalEntity.SkillDataPackageName;
        }
    }

    /// <summary>
    /// Returns None here; derived classes may override it.
    /// </summary>
    public virtual SpawnSpecialisation SpecialistationOfSpawn
    {
        get
        {
            return SpawnSpecialisation.None;
        }
    }
}
