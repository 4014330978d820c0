/*
 * Applies network updates to a MovingSpawn. The Attacker and Mover properties look the component
 * up on each access, while Spawn is cached in Initialize. UpdateProperties runs the base first,
 * then sets commands (key 38), the owner (key 35, where -1 means none) and the look-at point (key
 * 39).
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;


using ExitGames.Client.Photon;

using UnityEngine;

using ExitGamesHashtable = ExitGames.Client.Photon.Hashtable;

class MovingSpawnSlaveController : MoverSlaveController
{
	public override IEntityControllable Entity
    {
        get { return Spawn; }
    }

	protected override IAttackerControllable Attacker
	{
		get { return GetEntityComponent<MovingSpawn>(); }
	}

	protected override IMoverControllable Mover
	{
	    get { return GetEntityComponent<MovingSpawn>(); }
	}

	protected ISpawnControllable Spawn { get; set; }

	public override void Initialize()
	{
	    Spawn = GetEntityComponent<MovingSpawn>();
		base.Initialize();
	}

    protected override ExitGamesHashtable PlayAction(ExitGamesHashtable hashtable)
	{
		// Adds nothing to the base action handling.
		return base.PlayAction(hashtable);
	}

	protected override ExitGamesHashtable UpdateProperties(ExitGamesHashtable hashtable, bool overdue)
	{
		hashtable = base.UpdateProperties(hashtable, overdue);

		if (hashtable.ContainsKey((byte) 38))
		{
			Spawn.Commands = (string[])hashtable[(byte) 38];
		}

		if (hashtable.ContainsKey((byte) 35))
		{
			int spawnOwnerId = (int) hashtable[(byte)35];
			// EntityManager resolves the owner by id. -1 clears the owner.
			Spawn.SpawnOwner = spawnOwnerId == -1 ? null : Singleton<EntityManager>.instance.GetEntity(spawnOwnerId);
		}

		if (hashtable.ContainsKey((byte) 39))
		{
			Spawn.LookAtPosition = (Vector3) hashtable[(byte) 39];
		}

		return hashtable;
	}
}
