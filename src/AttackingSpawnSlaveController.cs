/*
 * Applies network updates to an AttackingSpawn. Initialize resolves the spawn component before the
 * base controller initializes. PlayAction handles one action code itself and passes the rest to
 * the base. UpdateProperties lets the base apply its keys first, then copies the spawn's commands,
 * its owner and the point it looks at.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;


using ExitGames.Client.Photon;

using UnityEngine;

using ExitGamesHashtable = ExitGames.Client.Photon.Hashtable;

class AttackingSpawnSlaveController : AttackerSlaveController
{
	public override IEntityControllable Entity
    {
        get { return Spawn; }
    }

	protected override IAttackerControllable Attacker
	{
		// Looks up the component again on each access rather than caching it.
		get { return GetEntityComponent<AttackingSpawn>(); }
	}

	protected ISpawnControllable Spawn { get; set; }

	public override void Initialize()
	{
	    // Assigned before base.Initialize, so Entity is not null by the time the base runs.
	    Spawn = GetEntityComponent<AttackingSpawn>();
		base.Initialize();
	}

    protected override ExitGamesHashtable PlayAction(ExitGamesHashtable hashtable)
	{
		// The value is unboxed as a byte, so a value of any other type throws
		// InvalidCastException.
		if (hashtable.Contains((byte) 2) && (byte) hashtable[(byte) 2] == 0)
		{
            Spawn.IsVisibleForEnemies = true;
			Spawn.Cast<AttackingSpawn>().UseSkill();
			// Returns without calling the base, so the base does not see this action.
			return hashtable;
		}

		return base.PlayAction(hashtable);
	}

	protected override ExitGamesHashtable UpdateProperties(ExitGamesHashtable hashtable, bool overdue)
	{
		hashtable = base.UpdateProperties(hashtable, overdue);

		if (hashtable.ContainsKey((byte) 38))
		{
			// The value must be a string array, or the cast throws.
			Spawn.Commands = (string[])hashtable[(byte) 38];
		}

		if (hashtable.ContainsKey((byte) 35))
		{
			int spawnOwnerId = (int) hashtable[(byte)35];
			// -1 means no owner. Any other id is looked up in EntityManager.
			Spawn.SpawnOwner = spawnOwnerId == -1 ? null : Singleton<EntityManager>.instance.GetEntity(spawnOwnerId);
		}

		if (hashtable.ContainsKey((byte) 39))
		{
			Spawn.LookAtPosition = (Vector3) hashtable[(byte) 39];
		}

		return hashtable;
	}
}
