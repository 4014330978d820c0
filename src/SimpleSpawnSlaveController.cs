/*
 * Applies network updates to a SimpleSpawn, which has no attacker or mover role. Initialize caches
 * the spawn before the base controller runs. UpdateProperties lets the base apply its keys, then
 * sets commands from key 38 (a string array), the owner from key 35 (where -1 means none, and
 * other ids are resolved by EntityManager) and the look-at point from key 39.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;

using ExitGames.Client.Photon;

using UnityEngine;

using ExitGamesHashtable = ExitGames.Client.Photon.Hashtable;

class SimpleSpawnSlaveController : EntitySlaveController
{
	public override IEntityControllable Entity
    {
        get { return Spawn; }
    }

	protected ISpawnControllable Spawn { get; set; }

	public override void Initialize()
	{
	    Spawn = GetEntityComponent<SimpleSpawn>();
		base.Initialize();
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
			// An id that is neither -1 nor known to EntityManager is passed on as whatever
			// GetEntity returns.
			Spawn.SpawnOwner = spawnOwnerId == -1 ? null : Singleton<EntityManager>.instance.GetEntity(spawnOwnerId);
		}

		if (hashtable.ContainsKey((byte) 39))
		{
			Spawn.LookAtPosition = (Vector3) hashtable[(byte) 39];
		}

		return hashtable;
	}
}
