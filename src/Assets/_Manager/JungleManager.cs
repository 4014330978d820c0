/*
 * Holds monster init values and builds monster entities for EntityManager, which it registers with
 * on Start as the initializer for monsters. Once InitDataManager reports its data loaded, the init
 * values are copied into a dictionary keyed by name. Readiness is checked every 5 seconds, or the
 * copy happens earlier when GetInitValues needs it. Network spawns are matched to a prefab by
 * spawn name and team, and the prefab is loaded from Resources. InitializeJungle only hands its
 * start id back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._Client;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._Initializer;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Assets._Manager
{
	class JungleManager : Singleton<JungleManager>, IInitializesEntity
	{
		public MonsterNameAndPrefab[] prefabs;
		public Transform dragonSpawnPoint;
		public Monster dragonPrefab;
		private Dictionary<string, MonsterInitValues> monsterInitVals;

		#region Nested type: MonsterName

		[Obsolete("not used anywhere", true)]
		private enum MonsterName
		{
			Aracha,
			Drowner,
			Nekker,
			Kayran,
			Harpy,
			Endrega,
			Brawler
		}

		#endregion

		private void Start()
		{
			EntityManager.instance.RegisterInitializer(EType.Monster, this);
			StartCoroutine(CheckInitedData());
		}

		private IEnumerator CheckInitedData()
		{
			if (PersistentSingleton<InitDataManager>.instance != null && PersistentSingleton<InitDataManager>.instance.DataLoaded)
				ImportMonsterInitVals();
			else
			{
				// Each retry starts a new coroutine after a 5-second wait, and polling ends once
				// the data is loaded.
				yield return new WaitForSeconds(5);
				StartCoroutine(CheckInitedData());
			}
		}

		private void ImportMonsterInitVals()
		{
			monsterInitVals = new Dictionary<string, MonsterInitValues>();
			if (InitDataManager.instance.Monsters != null)
				for (int i = 0; i < InitDataManager.instance.Monsters.Length; i++)
				{
					MonsterInitValues mInitVal = InitDataManager.instance.Monsters[i];
					// Dictionary.Add throws if an entityName repeats.
					monsterInitVals.Add(mInitVal.entityName, mInitVal);
				}
		}

		// Stub
		public IEnumerator<int> InitializeJungle(int startID)
		{
			// Yields its start id once, so the caller's id counter comes back unchanged.
			yield return startID;
		}

		public Entity NewLocalEntity(Entity prefab, Vector3 position, Quaternion rotation)
		{
			return (Entity) Instantiate(prefab, position, rotation);
		}

		public Entity NewNetworkEntity(Hashtable data, Vector3 position, Quaternion rotation)
		{
			var spawnedVendorName = (string) data[(byte) EntityProperties.SpawnName];
			var team = (Team) (byte) data[(byte) EntityProperties.SpawnTeam];
			// The casts on the spawn data run outside the try, so only failures in the prefab
			// lookup or instantiation are caught, logged and turned into a null result.
			try
			{
				var prefab = GetMonsterPrefab(spawnedVendorName, team);
				return (Entity) Instantiate(prefab, position, rotation);
			}
			catch (Exception e)
			{

				Debug.LogError("Probably wrong monster name. Exiting Monster Initialization. ( '" + spawnedVendorName + " of " + team + "' ?)\n" + e);
				return null;
			}
		}

		private Entity GetMonsterPrefab(string name, Team team)
		{
			// Matches the name without regard to case and the team exactly; First throws when
			// nothing matches, and NewNetworkEntity catches that.
			var prefabName = prefabs.Where(p => p.name.Equals(name, StringComparison.OrdinalIgnoreCase)).Where(p => p.team == team).First().prefabName;
			return Resources.Load<Monster>("Monsters/" + prefabName);
		}

		public EntityInitValues GetInitValues(Entity newEntity)
		{
			MonsterInitValues initVals;
			string baseName = ((Monster) newEntity).baseName;

			// Returns null for an unknown baseName; a monster created before the delayed import has
			// run imports the values here.
			if (monsterInitVals == null)
				ImportMonsterInitVals();
			if (!(monsterInitVals.TryGetValue(baseName, out initVals)))
			{
				Debug.LogWarning("Unable to find init data for: " + baseName);
				return null;
			}
			else
				return initVals;
		}
	}
}
