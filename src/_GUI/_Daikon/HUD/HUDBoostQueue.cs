/*
 * Mirrors the selected entity's boosts as timed icons in a GUI list. Every half second a coroutine
 * drops icons for boosts the entity no longer has, then adds new boosts or refreshes existing
 * ones. Each HUDBoostItem counts down its own duration. When it expires, it calls back into
 * Remove, which deletes both the list item and the boost's entry in activeBoosts. The poll does
 * nothing until SelectEntity has set an entity.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using _GUI._Daikon.Item;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;

namespace  _GUI._Daikon.HUD
{
    public class HUDBoostQueue: HUDElement
	{
		public GameObject debuffItem;
		public GUIList<HUDBoostItem> list;
		public List<Transform> debuffsPositions;

		/// <summary>
		/// Boosts currently shown; AddBoost and Remove(EntityBoost) keep it in step with the list
		/// items.
		/// </summary>
		public List<EntityBoost> activeBoosts;

		private IEntityControllable selectedEntity;

		private const float UpdateInterval = 0.5f;
		
		protected override void Start()
		{
			list = new GUIList<HUDBoostItem>(transform);
			list.itemsPosition = debuffsPositions;
			StartCoroutine(CheckDebuffs());
		}
		
		protected IEnumerator CheckDebuffs()
		{
			while (true)
			{
				if (selectedEntity != null)
				{
					// ToList materializes the difference first. OnDisable below ends in Remove,
					// which changes activeBoosts while a lazy Except would still be enumerating
					// it.
					var boostsToDelete = activeBoosts.Except(selectedEntity.AllCollectedBoosts).ToList();
					foreach (var boost in boostsToDelete)
					{
						var hudBoostItem = GetHUDBoostItem(boost);
						if (hudBoostItem != null)
							hudBoostItem.OnDisable();
					}
					if (selectedEntity != null)
						AddBoosts(selectedEntity.AllCollectedBoosts);
				}
				
				yield return new WaitForSeconds(UpdateInterval);
			}
		}

        public void AddBoosts(IEnumerable<EntityBoost> boosts)
        {
			HUDBoostItem hudBoostItem = null;
			if (selectedEntity.IsAlive)
			{
				foreach (EntityBoost boost in boosts)
				{
					hudBoostItem = ContainsBoost(boost);
					
					if (hudBoostItem == null)
					{
						AddBoost(boost);
					}
					else if (hudBoostItem.Boost.stackCount != boost.stackCount &&
							 hudBoostItem.Boost.maxStackCount > 1)
					{
						// A changed stack count on a stackable boost re-runs Setup, which restarts
						// the icon's countdown from the current time.
						hudBoostItem.Setup(boost, this);
					}
				}                
			}
        }

		protected HUDBoostItem ContainsBoost(EntityBoost boost)
		{
			EntityBoost newBoost;

			foreach (HUDBoostItem item in list.itemsList)
			{
				newBoost = item.Boost;
				// Because && binds tighter than ||, an item matches either the very same boost
				// object or a boost with the same non-null skill and a nearly equal duration.
				if (boost == newBoost ||
					boost.Skill != null &&
					boost.Skill == newBoost.Skill &&
					Mathf.Approximately(boost.activeTime, newBoost.activeTime))
				{
				    return item;
				}
			}
			
			return null;
		}
		
		public void AddBoost(EntityBoost boost)
		{
			if (boost.activeTime <= 0 || boost.Skill == null)
            {
                return;
            }

            GameObject newBoost = list.CreateItem(debuffItem).gameObject;
			HUDBoostItem hudBoostItem = newBoost.GetComponent<HUDBoostItem>();
			hudBoostItem.Setup(boost, this);
			activeBoosts.Add(boost);
		}

		public void Remove(EntityBoost boost)
		{
			HUDBoostItem item = GetHUDBoostItem(boost);
			if (item != null)
			{
				Remove(item);
                activeBoosts.Remove(boost);
            }
		}

		public void Remove(HUDBoostItem item)
		{
			list.RemoveItem(item);
		}

		public HUDBoostItem GetHUDBoostItem(EntityBoost boost)
		{
			return list.GetItem(hudBoostItem => hudBoostItem.Boost == boost);
		}

        public void OnEnable()
        {
           StartCoroutine(CheckDebuffs());
        }

		public void SelectEntity(IEntityControllable entity)
		{
			selectedEntity = entity;
		}
	}
}
