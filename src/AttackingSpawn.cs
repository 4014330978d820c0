/*
 * Defines a spawned entity that can attack and owns at most one skill, created from a skill name
 * given in its spawn init values. Initialize reads the skill name, lifetime and self-destruct
 * flag. PostInitialize then builds the skill, and the Skill getter and UseSkill build it on demand
 * if it is still missing. Setters for commands, look-at position and owner report each change
 * through OnPropertyChanged; the commands setter stores nothing. Deactivation schedules
 * destruction, and Pop hands the skill back to the skill manager.
 */
using UnityEngine;
using Assets._Manager;

using Assets._Controllable.BasicEntity;

using System.Collections;


using Assets._Network.Codes;
using Assets._Network.Sender.BasicEntity;


public class AttackingSpawn : Attacker, IAttackerControllable, IEntityControllable, IAttackingSpawnControllable, ISpawnControllable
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

        // The init values are expected to be SpawnInitValues; the skill name, lifetime and
        // self-destruct flag come from them.
        SpawnInitValues val = initValues as SpawnInitValues;
        skillName = val.skill;
        LifeTime = val.lifeTime;
        isSelfDestruct = val.selfDestruct;

        UpdateQTree(true);

        // For spawns on the local player's team, the clickable object is shrunk to zero scale
        // unless both it and the push collider exist and share a name; if either is missing the
        // condition holds, and only an existing clickable object is scaled.
        if (team == NetworkManager.instance.PlayerTeam)
        {
            if (pushCollider == null || clickableObject == null || pushCollider.name != this.clickableObject.name)
            {
                if (clickableObject)
                    clickableObject.transform.localScale = new Vector3(0, 0, 0);
            }
        }
    }

    public override void PostInitialize()
    {
        base.PostInitialize();

        // A skill name of length 0 or 1 creates no skill here.
        if (skillName.Length > 1)
        {
            skill = SkillManager.CreateSkill(skillName, this);
            // The skill level starts at the spawn's level, and the Exp setter keeps the two in
            // step afterwards.
            skill.Level = Lvl;
        }
    }

    protected override void PostInitOnce()
    {
        base.PostInitOnce();
    }

    /// <summary>
    /// Places a ring under the spawn to show its reach: the enemy prefab when the spawn is not on
    /// the local hero's team, the ally prefab otherwise.
    /// </summary>
    protected void DisplayAreaRing()
    {
        Transform obj;
        if (EntityTeam != PlayerManager.instance.LocalHeroTeam)
        {
            obj = (Transform)GameObject.Instantiate(SelectionManager.instance.selectionEnemyPrefab);
        }
        else
        {
            obj = (Transform)GameObject.Instantiate(SelectionManager.instance.selectionAllyPrefab);
        }
        
        // The ring is scaled by the attack range when that exceeds 0.5, else by the skill's
        // explosion range, and then doubled. For example, a prefab of scale 1 with attack range 3
        // ends at scale 6.
        obj.localScale = obj.localScale * ((AttackRange > 0.5f) ? AttackRange : skill.ExplosionRange);
        obj.localScale = obj.localScale * 2f;
        // The ring sits 0.1 units above the spawn. The Destroyer removes it with its children
        // after LifeTime seconds, and parenting it to Trans makes it follow the spawn.
        obj.position = new Vector3(Trans.position.x, Trans.position.y + 0.1f, Trans.position.z);
        obj.gameObject.AddComponent<Destroyer>().DestroyWithChildren(LifeTime);
        obj.parent = Trans;
    }

    /// <summary>
    /// Here the getter yields null and the setter only reports the value without keeping it;
    /// derived classes may override both.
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
            // The change is reported before the backing field is updated.
            OnPropertyChanged(EntityProperty.LookAtPosition, value, false);
            _lookAtPosition = value;
        }
    }

    public float LifeTime { get; set; }

    /// <summary>
    /// Seconds remaining, for example InitTime 100 + LifeTime 20 - Time.time 115 = 5; the value
    /// turns negative once the lifetime has passed.
    /// </summary>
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
        get { return SpawnType.Attacking; }
    }

    /// <summary>
    /// Builds the skill on first access, but only when a non-empty skill name is known; with no
    /// name it returns null.
    /// </summary>
    public Skill Skill
    {
        get
        {
            if (skill == null && !string.IsNullOrEmpty(skillName))
            {
                skill = SkillManager.CreateSkill(skillName, this);
                skill.Level = Lvl;
            }
            return skill;
        }
    }

    /// <summary>
    /// Sends the cast action first, then switches to the attack state, builds the skill if
    /// PostInitialize did not, and activates it.
    /// </summary>
    public void UseSkill()
    {
        OnUseSkill();

        State = EntityState.Attack;

        if (skill == null)
        {
            skill = SkillManager.CreateSkill(skillName, this);
            skill.Level = Lvl;
        }
        skill.Activate();
    }

    private void OnUseSkill()
    {
        // A Sender is present only when the controller attached one, which it does in multiplayer.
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
    /// The spawn's single skill always has id 0; any other skill gives -1.
    /// </summary>
    public override int FindSkillId(Skill skill)
    {
        if (skill == this.skill)
            return 0;

        return -1;
    }

    /// <summary>
    /// Id 0 maps back to the single skill, which may be null; any other id logs a warning and
    /// returns null.
    /// </summary>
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
            // After base.Exp is set, the skill level is copied from Lvl whenever the two differ.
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
            OnPropertyChanged(EntityProperty.OwnerID, value!= null ? value.Id : -1);//because -1 is --none-- Id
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
            // Deactivating schedules destruction after the larger of LifeTime and 10 seconds. For
            // example, LifeTime 4 waits 10 seconds and LifeTime 25 waits 25.
            base.Active = value;
            if (!value)
            {
                EntityManager.instance.LateDestroy(Mathf.Max(LifeTime, 10), this);
            }
        }
    }

    public override string SkillDataPackageName
    {
        get
        {
            // Skill data is read through the owner's local entity, so SpawnOwner must be set
            // before this is read.
            return SpawnOwner.LocalEntity.SkillDataPackageName;
        }
    }

    public virtual SpawnSpecialisation SpecialistationOfSpawn
    {
        get
        {
            return SpawnSpecialisation.None;
        }
    }

    /// <summary>
    /// The skill is handed back to the skill manager and the field cleared, so a later Skill or
    /// UseSkill call builds a fresh one.
    /// </summary>
    public override void Pop()
    {
        base.Pop();
        SkillManager.instance.DestroySkill(skill);
        skill = null;
    }
}
