/*
 * Gives every static map entity a controller, its init data and a sequential id while the map
 * loads. Start sets loading progress to 0.5 and starts the Initialize coroutine. The coroutine
 * visits entity kinds in a fixed order: towers, healing towers, conquest points, vendors, bases,
 * commanders, chests, chest vendors and entity activators, then the jungle and minion managers
 * when they exist. Each kind is found with FindObjectsOfType, sorted into a position-based order
 * and passed to an iterator. The iterator picks the master controller when
 * NetworkManager.IsGameMaster is true and the slave controller otherwise, and yields the next free
 * id. staticID carries that id from stage to stage, and at the end the coroutine raises
 * OnAllInitialized, sets progress to 0.7 and destroys its GameObject 60 seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._Client;
using Assets._Controllable;
using Assets._Controllable.Base;
using Assets._Controllable.BasicEntity;
using Assets._Controllable.HealingTower;
using Assets._Controllable.Tower;
using Assets._Controller;
using Assets._Manager;
using Assets._Network.Controller.Base;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets._Controllable._Initializer
{
	public class PreInitializer : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and cleared both in OnDestroy and when initialization completes, so it is
		/// null again once the map has been set up.
		/// </summary>
		public static PreInitializer instance;
		/// <summary>
		/// The first id to hand out. Each initialized entity takes the current value and the
		/// counter advances by one. With the default of 100 and three towers, the towers get 100,
		/// 101 and 102, and the next stage starts at 103.
		/// </summary>
		public int staticID = 100;
		/// <summary>
		/// Becomes true only after every stage has run, and is read through LastMapInitialized.
		/// </summary>
		private bool lastMapInitialized;

		/// <summary>
		/// Raised once, at the end of Initialize, after all stages and before loading progress
		/// moves to 0.7.
		/// </summary>
		public event Action OnAllInitialized;

		private void Awake()
		{
			instance = this;
			lastMapInitialized = false;
		}

		private void Start()
		{
			NetworkManager.instance.LoadingProgress = 0.5f;
			StartCoroutine(Initialize());
		}

		private void OnDestroy()
		{
			instance = null;
		}

		/// <summary>
		/// Each while loop drives one stage's iterator: MoveNext initializes one entity, and
		/// Current is the id that comes after it. Stages whose loop contains yield return null
		/// spread their entities one per frame, while the other stages finish within the current
		/// frame. If a kind has no instances, MoveNext returns false at once and staticID stays
		/// unchanged.
		/// </summary>
		private IEnumerator Initialize()
		{
			IEnumerator<int> enumerator = InitializeTowers(SortEntities(FindObjectsOfType(typeof(Tower.Tower))) as Tower.Tower[], staticID);
			while (enumerator.MoveNext())
			{
				yield return null;
				staticID = enumerator.Current;
			}

			enumerator = InitializeHealingTowers(SortEntities(FindObjectsOfType(typeof(HealingTower.HealingTower))) as HealingTower.HealingTower[], staticID);
			while (enumerator.MoveNext())
			{
				staticID = enumerator.Current;
			}

			enumerator = InitializeConquestPoints(SortEntities(FindObjectsOfType(typeof(ConquestPoint))) as ConquestPoint[], staticID);
			while (enumerator.MoveNext())
			{
				staticID = enumerator.Current;
			}

			enumerator = InitializeVendors(SortEntities(FindObjectsOfType(typeof(VendorEntity))) as VendorEntity[], staticID);
			while (enumerator.MoveNext())
			{
				staticID = enumerator.Current;
			}

			enumerator = InitializeBases(SortEntities(FindObjectsOfType(typeof(Base.Base))) as Base.Base[], staticID);
			while (enumerator.MoveNext())
			{
				staticID = enumerator.Current;
			}

			enumerator = InitializeCommanders(SortEntities(FindObjectsOfType(typeof (Commander))) as Commander[], staticID);
			while (enumerator.MoveNext())
			{
				yield return null;
				staticID = enumerator.Current;
			}

			enumerator = InitializeChests(SortEntities(FindObjectsOfType(typeof(Chest))) as Chest[], staticID);
			while (enumerator.MoveNext())
			{
				staticID = enumerator.Current;
			}

			enumerator = InitializeChestVendors(SortEntities(FindObjectsOfType(typeof(ChestVendor))) as ChestVendor[], staticID);
			while (enumerator.MoveNext())
			{
				yield return null;
				staticID = enumerator.Current;
			}

			enumerator = InitializeEntityActivators(SortActivatorEntities(FindObjectsOfType(typeof(EntityActivator))) as EntityActivator[], staticID);
			while (enumerator.MoveNext())
			{
				staticID = enumerator.Current;
			}

			// The jungle and minion stages run only when their manager singleton exists, and their
			// iterators take and return ids the same way as the entity stages.
			if (JungleManager.instance != null)
			{
				enumerator = JungleManager.instance.InitializeJungle(staticID);
				while (enumerator.MoveNext())
				{
					yield return null;
					staticID = enumerator.Current;
				}
			}

			if (MinionManager.instance != null)
			{
				enumerator = MinionManager.instance.PreloadMinions(staticID);
				while (enumerator.MoveNext())
				{
					yield return null;
					staticID = enumerator.Current;
				}
			}

			// This only logs; initialization carries on past the limit.
			if (staticID > 999)
			{
				Debug.LogError("More than 999 static entities in the map. Can behave unexpectedly!");
			}

			if (OnAllInitialized != null) OnAllInitialized();
			NetworkManager.instance.LoadingProgress = 0.7f;
			// Cleared here rather than left to OnDestroy, which runs only when the delayed Destroy
			// fires 60 seconds later.
			instance = null;
			lastMapInitialized = true;
			Destroy(gameObject, 60);
		}

		/// <summary>
		/// Sorts in place with Comparison, giving an order that does not depend on the order
		/// FindObjectsOfType returns. Every element must be an Entity, or the cast in Comparison
		/// throws.
		/// </summary>
		private Object[] SortEntities(Object[] objects)
		{
			if (objects == null) return null;
			Array.Sort(objects, Comparison);
			return objects;
		}

		private Object[] SortActivatorEntities(Object[] objects)
		{
			if (objects == null)
				return null;

			Array.Sort(objects, ComparisonActivator);

			return objects;
		}

		private int Comparison(Object o, Object o1)
		{
			return Vector3Compare(((Entity) o).Position, ((Entity) o1).Position);
		}

		/// <summary>
		/// Orders activators by ordinal name first and falls back to position only when the names
		/// are equal; for example, an object named A at x=50 comes before one named B at x=0.
		/// </summary>
		private int ComparisonActivator(Object o, Object o1)
		{
			if (o.name.Equals(o1.name))
				return Vector3Compare(((Entity) o).Position, ((Entity) o1).Position);
			return string.CompareOrdinal(o.name, o1.name);
		}

		/// <summary>
		/// Compares x, then y, then z, and moves to the next axis only when Mathf.Approximately
		/// reports the values equal. Example: (2,0,0) against (2,1,0) has equal x and a smaller y,
		/// so the result is -1. Any case that is neither smaller nor approximately equal on the
		/// axis being checked falls through to 1.
		/// </summary>
		private int Vector3Compare(Vector3 value1, Vector3 value2)
		{
			if (value1.x < value2.x)
				return -1;
			if (Mathf.Approximately(value1.x, value2.x))
			{
				if (value1.y < value2.y)
					return -1;
				if (Mathf.Approximately(value1.y, value2.y))
				{
					if (value1.z < value2.z)
						return -1;
					if (Mathf.Approximately(value1.z, value2.z))
						return 0;
				}
			}
			return 1;
		}

		// ReSharper disable InconsistentNaming

		private static IEnumerator<int> InitializeTowers(IEnumerable<Tower.Tower> towers, int entityId)
		{
			foreach (Tower.Tower t in towers)
			{
				var go = t.gameObject;
				var staticTeam = t.awakeTeam;

				IEntityController controller;
				//set online controller
				if (NetworkManager.IsGameMaster)
					controller = go.GetComponent<TowerMasterController>();
				else
					controller = go.GetComponent<TowerSlaveController>();

				// entityId++ passes the current id, and the iterator then yields the incremented
				// value, which is the id the next entity gets. Each tower's init values are picked
				// from Towers by its towerInitId.
				t.Initialize(controller, PersistentSingleton<InitDataManager>.instance.Towers[t.towerInitId], staticTeam, entityId++);
				controller.Initialize();
				yield return entityId;
			}
		}

		private static IEnumerator<int> InitializeHealingTowers(IEnumerable<HealingTower.HealingTower> towers, int entityId)
		{
			foreach (HealingTower.HealingTower t in towers)
			{
				var go = t.gameObject;
				var staticTeam = t.awakeTeam;
				IEntityController controller;

				if (NetworkManager.IsGameMaster)
					controller = go.GetComponent<HealingTowerMasterController>();
				else
					controller = go.GetComponent<HealingTowerSlaveController>();

				t.Initialize(controller, PersistentSingleton<InitDataManager>.instance.HealingTower, staticTeam, entityId++);
				controller.Initialize();
				yield return entityId;
			}
		}

		private static IEnumerator<int> InitializeConquestPoints(IEnumerable<ConquestPoint> points, int entityId)
		{
			foreach (var t in points)
			{
				var go = t.gameObject;
				var staticTeam = t.awakeTeam;
				IEntityController controller;

				if (NetworkManager.IsGameMaster)
					controller = go.GetComponent<ConquestPointMasterController>();
				else
					controller = go.GetComponent<ConquestPointSlaveController>();

				t.Initialize(controller, PersistentSingleton<InitDataManager>.instance.ConquestPoint, staticTeam, entityId++);
				controller.Initialize();
				yield return entityId;
			}
		}

		private static IEnumerator<int> InitializeVendors(IEnumerable<VendorEntity> vendors, int entityId)
		{
			foreach (VendorEntity t in vendors)
			{
				var go = t.gameObject;
				var staticTeam = t.awakeTeam;
				IEntityController controller;

				if (NetworkManager.IsGameMaster)
					controller = go.GetComponent<VendorMasterController>();
				else
					controller = go.GetComponent<VendorSlaveController>();

				t.Initialize(controller, PersistentSingleton<InitDataManager>.instance.Vendor, staticTeam, entityId++);
				controller.Initialize();
				yield return entityId;
			}
		}

		private static IEnumerator<int> InitializeBases(IEnumerable<Base.Base> bases, int entityId)
		{
			foreach (Base.Base b in bases)
			{
				var go = b.gameObject;
				var staticTeam = b.awakeTeam;

				IEntityController controller;
				if (NetworkManager.IsGameMaster)
					controller = go.GetComponent<Assets._AI.Controller.Base.BaseMasterController>();
				else
					controller = go.GetComponent<BaseSlaveController>();

				b.Initialize(controller, PersistentSingleton<InitDataManager>.instance.BaseBuilding, staticTeam, entityId++);
				// Casting to UnityEngine.Object makes the comparison use Unity's null check, so a
				// missing controller is logged instead of throwing; the id is still consumed and
				// yielded.
				if ((Object) controller != null)
				{
					controller.Initialize();
				}
				else
				{
					Debug.LogError("NULL controller for " + b);
				}
				yield return entityId;
			}
		}

		private static IEnumerator<int> InitializeCommanders(IEnumerable<Commander> commanders, int entityId)
		{
			foreach (Commander t in commanders)
			{
				// An exception while initializing one commander is logged and the loop still
				// yields, so later commanders are processed. The id is consumed only if entityId++
				// was evaluated before the failure.
				try
				{
					var go = t.gameObject;
					var staticTeam = t.awakeTeam;
					IEntityController controller;
					//set online controller
					if (NetworkManager.IsGameMaster)
					{
						controller = go.GetComponent<CommanderMasterController>();
					}
					else
					{
						controller = go.GetComponent<CommanderSlaveController>();
					}
					// East commanders use the CommanderEast init values, and every other team uses
					// CommanderWest.
					t.Initialize(controller,
						t.awakeTeam == Team.East
							? (EntityInitValues)PersistentSingleton<InitDataManager>.instance.CommanderEast
							: PersistentSingleton<InitDataManager>.instance.CommanderWest, staticTeam, entityId++);
					controller.Initialize();
				}
				catch (Exception e) {
					Debug.LogError(e);
				}

				yield return entityId;
			}
		}

		private IEnumerator<int> InitializeChests(Chest[] chests, int entityId)
		{
			foreach (Chest chest in chests)
			{
				var go = chest.gameObject;
				var staticTeam = chest.awakeTeam;

				IEntityController controller;
				if (NetworkManager.IsGameMaster)
				{
					controller = go.GetComponent<ChestMasterController>();
				}
				else
				{
					controller = go.GetComponent<ChestSlaveController>();
				}

				var initData = PersistentSingleton<InitDataManager>.instance.Chest;
				chest.Initialize(controller, initData, staticTeam, entityId++);
				// The spawn point is taken from the chest's position after Initialize has run.
				chest.SpawnPoint = chest.Position;
				controller.Initialize();

				yield return entityId;
			}
		}

		private IEnumerator<int> InitializeChestVendors(ChestVendor[] chestVendors, int entityId)
		{
			foreach (var chestVendor in chestVendors)
			{
				var go = chestVendor.gameObject;
				// Chest vendors always join the Jungle team, whatever their awakeTeam, and they
				// reuse the Chest init values.
				const byte staticTeamByte = (byte) Team.Jungle;

				IEntityController controller;
				if (NetworkManager.IsGameMaster)
				{
					controller = go.GetComponent<ChestVendorMasterController>();
				}
				else
				{
					controller = go.GetComponent<ChestVendorSlaveController>();
				}

				var initData = PersistentSingleton<InitDataManager>.instance.Chest;
				chestVendor.Initialize(controller, initData, (Team) staticTeamByte, entityId++);
				controller.Initialize();

				yield return entityId;
			}
		}

		private IEnumerator<int> InitializeBridgeSupports(BridgeSupport[] bridgeSupports, int entityId)
		{
			foreach (var bridgeSupport in bridgeSupports)
			{
				var go = bridgeSupport.gameObject;
				IEntityController controller;
				if (NetworkManager.IsGameMaster)
				{
					controller = go.GetComponent<BridgeSupportMasterController>();
				}
				else
				{
					controller = go.GetComponent<BridgeSupportSlaveController>();
				}

				var initData = PersistentSingleton<InitDataManager>.instance.Chest;
				bridgeSupport.Initialize(controller, (EntityInitValues) bridgeSupport.initData, bridgeSupport.awakeTeam, entityId++);
				bridgeSupport.SpawnPoint = bridgeSupport.Position;
				controller.Initialize();

				yield return entityId;
			}
		}

		private IEnumerator<int> InitializeEntityActivators(EntityActivator[] entityActivators, int entityId)
		{
			foreach (EntityActivator activator in entityActivators)
			{
				var go = activator.gameObject;
				IEntityController controller;
				if (NetworkManager.IsGameMaster)
				{
					controller = go.GetComponent<EntityActivatorMasterController>();
				}
				else
				{
					controller = go.GetComponent<EntityActivatorSlaveController>();
				}

				AttackerInitValues initData = null;
				// Takes the first init entry whose entityName contains the activator's baseName as
				// a substring, so the order of EntityActivators decides between entries that both
				// match.
				for (int i = 0; i < PersistentSingleton<InitDataManager>.instance.EntityActivators.Length; i++)
				{
					AttackerInitValues initVals = PersistentSingleton<InitDataManager>.instance.EntityActivators[i];
					if (initVals.entityName.Contains(activator.baseName))
					{
						initData = initVals;
						break;
					}
				}
				// Without matching init data the activator is not initialized and takes no id. The
				// unchanged id is yielded, so the next activator receives it.
				if (initData == null)
				{
					Debug.LogError("No init data for: " + activator.baseName);
					yield return entityId;
				}
				else
				{
					activator.Initialize(controller, initData, activator.awakeTeam, entityId++);
					activator.SpawnPoint = activator.Position;
					controller.Initialize();

					yield return entityId;
				}
			}
		}

		// ReSharper restore InconsistentNaming

		public bool LastMapInitialized { 
			get
			{
				return lastMapInitialized;
			}
		}
	}
}
