/*
 * Out-game hero model: it finds its static definition through InitDataManager and its per-user
 * record in the user profile, both looked up by HeroDefId on first read and then cached. Equipped
 * items are built lazily from the user record's item slots. Equipping and unequipping change the
 * local lists directly in offline mode; online they set the inventory's IsEquipmentBlocked flag,
 * send a request, and let the matching callback move items between the hero and the inventory,
 * then clear the flag and run any queued position save. The proficiency and skill methods change
 * local values first and then call the server unless offline.
 */
using System;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;

namespace Assets._OutGame
{
	public class Hero : IOutGameShopHero
	{
	    public Hero()
	    {
	        // This list is replaced on the first read of EquippedItems, because
	        // _initedEquippedItems starts false.
	        _equippedItems = new List<Item>();
	    }

	    /// <summary>
	    /// JsonIgnore keeps a member out of JsonFx serialization; among the instance members, only
	    /// HeroDefId and ProductId lack it, so those two are the hero's serialized state.
	    /// </summary>
	    [Pathfinding.Serialization.JsonFx.JsonIgnore]
	    public static int SkillUpgradesSize = 3;

	    [Pathfinding.Serialization.JsonFx.JsonIgnore]
	    public static int ProficienciesSize = 3;

        /// <summary>
        /// The events start as empty delegates so they can be invoked without a null check.
        /// </summary>
        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public Action<Hero> OnProficienciesRefresh = delegate { };

        /// <summary>
        /// The Send events fire at the start of AddEquipmentItem and RemoveEquipmentItem, before
        /// any check. The Recieve events fire only once an item has actually moved.
        /// </summary>
        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public Action<Item> OnEquipemntItemAddRecieve = delegate { };

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public Action<Item> OnEquipmentItemRemoveRecieve = delegate { };

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public Action<Item> OnEquipemntItemAddSend = delegate { };

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public Action<Item> OnEquipmentItemRemoveSend = delegate { };

	    [Pathfinding.Serialization.JsonFx.JsonIgnore]
        // ReSharper disable once InconsistentNaming
        private List<Item> _equippedItems;

	    /// <summary>
	    /// A separate flag is needed because the constructor already sets _equippedItems to an
	    /// empty list, so a null test could not detect the first read.
	    /// </summary>
	    [Pathfinding.Serialization.JsonFx.JsonIgnore]
        // ReSharper disable once InconsistentNaming
        private bool _initedEquippedItems;

        /// <summary>
        /// These two fields hold the removed item's inventory page and position between the
        /// UnbindItem request and OnUnbindItemRecieve. There is one pair per hero, so a second
        /// unbind sent before the first answer arrives overwrites them.
        /// </summary>
        [Pathfinding.Serialization.JsonFx.JsonIgnore]
	    private Vector2 tempItemPosition;

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
	    private int tempItemPage;

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
	    public bool IsAvilable
	    {
	        get
	        {
	            return HeroInitDataValues.isUsedInGame;
	        }
	    }

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public Vector2 Size
        {
            get
            {
                return new Vector2(1, 1);
            }
        }

        public string HeroDefId { get; set; }

        public string ProductId { get; set; }

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public int Experience { get; set; }

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public int CurrentProficienciesCount { get; set; }

		/// <summary>
		/// Returns null while no user record for this hero is found.
		/// </summary>
		[Pathfinding.Serialization.JsonFx.JsonIgnore]
        public List<SkillUpgrade> SkillUpgrades
	    {
            get { return HeroDataBaseValues == null ? null : HeroDataBaseValues.SkillUpgrades; }
	    }

        /// <summary>
        /// Matches by Id, not by reference; the first call also builds EquippedItems.
        /// </summary>
        public bool HasItem(Item item)
        {
            return EquippedItems.FirstOrDefault(equippedItems => equippedItems.Id == item.Id) != null;
        }

        /// <summary>
        /// Returns the first equipped item of the given type, or null if none is equipped.
        /// </summary>
        public Item GetItem(EquipmentItemType type)
        {
            return EquippedItems.FirstOrDefault(item => item.ItemType == type);
        }

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public List<Item> EquippedItems
        {
            // The list is built once. If the user record is still missing at that moment, an empty
            // list is cached and the flag is set, so slots loaded later are not picked up here.
            get
            {
                if (!_initedEquippedItems)
                {
                    _equippedItems = InitEquipmentItems();
                    _initedEquippedItems = true;
                }

                return _equippedItems;
            }
        }

       

       
       /// <summary>
       /// Collects each slot's bound item and skips empty slots; for example, three slots with one
       /// empty give a two-item list.
       /// </summary>
       private List<Item> InitEquipmentItems()
       {
           if (HeroDataBaseValues == null)
           {
               return new List<Item>();
           }

           var itemSlots = HeroDataBaseValues.ItemSlots;
           List<Item> oitms = new List<Item>();

           foreach (var itemSlot in itemSlots)
           {
               if (itemSlot.BindedItem != null)
               {
                   oitms.Add(itemSlot.BindedItem);
               }
           }

           return oitms;
        }

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public List<EquipmentItem> AvilablEquippmentItems
        {
            get
            {
                return HeroInitDataValues.HeroOutGameAvilableItems;
            }
        }

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        private HeroInitValues _heroInitDataValues;
        /// <summary>
        /// Looks the definition up by HeroDefId on first read. A null result is not cached, so the
        /// lookup is repeated on the next read, and the setter can override it.
        /// </summary>
        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public HeroInitValues HeroInitDataValues
        {
            get
            {
                if (_heroInitDataValues == null)
                {
                    _heroInitDataValues = PersistentSingleton<InitDataManager>.instance.GetHeroInitValuesByName(HeroDefId);
                }

                return _heroInitDataValues;
            }
            set { _heroInitDataValues = value; }
        }

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public EquipmentItemProficiencyTier LockedEquipmentProficiencyTier
        {
            // Picks the "Item" proficiency from the user record and the Item tier thresholds from
            // the definition, then tests the thresholds from highest to lowest using a strict
            // greater-than. With tierIndexes {3, 6, 9}, 7 points gives Tier2 and exactly 3 points
            // gives Tier0. Both entries must exist and tierIndexes must hold at least three
            // values.
            get
            {
                var itemProficiency = HeroDataBaseValues.Proficiencies.FirstOrDefault(p => p.Type == "Item");
                var itemProficiencyInit = HeroInitDataValues.proficienciesTiers.FirstOrDefault(p => p.HeroProficiencyType == ProficiencyType.Item);

                if (itemProficiency.Points > itemProficiencyInit.tierIndexes[2])
                    return EquipmentItemProficiencyTier.Tier3;

                if (itemProficiency.Points > itemProficiencyInit.tierIndexes[1])
                    return EquipmentItemProficiencyTier.Tier2;

                if (itemProficiency.Points > itemProficiencyInit.tierIndexes[0])
                    return EquipmentItemProficiencyTier.Tier1;

                return EquipmentItemProficiencyTier.Tier0;
            }
        }

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public int LockedSkillProficiencyTier
        {
            // Works like LockedEquipmentProficiencyTier but for the "Skill" proficiency, and
            // returns the tier as a number from 0 to 3.
            get
            {
                var itemProficiency = HeroDataBaseValues.Proficiencies.FirstOrDefault(p => p.Type == "Skill");
                var itemProficiencyInit = HeroInitDataValues.proficienciesTiers.FirstOrDefault(p => p.HeroProficiencyType == ProficiencyType.Skill);

                if (itemProficiency.Points > itemProficiencyInit.tierIndexes[2])
                    return 3;

                if (itemProficiency.Points > itemProficiencyInit.tierIndexes[1])
                    return 2;

                if (itemProficiency.Points > itemProficiencyInit.tierIndexes[0])
                    return 1;

                return 0;
            }
        }

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        private HeroUserData _heroDataBaseValues;

        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public HeroUserData HeroDataBaseValues
        {
            // Searches the profile's Characters by DefId. A null result, or a missing profile,
            // leaves the cache empty, so the search runs again on the next read.
            get
            {
                if (_heroDataBaseValues == null)
                {
                    if (ServiceManager.OutGameUserProfile != null && ServiceManager.OutGameUserProfile.Characters != null)
                    {
                        _heroDataBaseValues =
                           ServiceManager.OutGameUserProfile.Characters.FirstOrDefault(hero => hero.DefId == HeroDefId);
                    }
                }

                return _heroDataBaseValues;
            }
            set { _heroDataBaseValues = value; }
        }

        /// <summary>
        /// Returns true whenever the online request is sent, not when the item is equipped; the
        /// real outcome arrives in OnBindItemRecieve. Offline, an item that is already equipped is
        /// not moved, but its slot is still rebound.
        /// </summary>
        public bool AddEquipmentItem(Item item)
        {
            OnEquipemntItemAddSend(item);
            if (NetworkManager.isOfflineMode)
            {
                Item itemik = EquippedItems.FirstOrDefault(itemik2 => itemik2.Id == item.Id);
                if (itemik == null)
                {
                    //Find in inventory 
                    itemik = ServiceManager.OutGameUserProfile.Inventory.Items.FirstOrDefault(itemik2 => itemik2.Id == item.Id);
                    
                    if(itemik == null)
                    {
                        Debug.LogError("Couldnt find item: " + item.Id + " in out game inventory.");
                        return false;
                    }

                    // Only one item per Type can be equipped, so any current item of that type is
                    // swapped out.
                    Item tempItem = EquippedItems.FirstOrDefault(itemik2 => itemik2.Type == itemik.Type);
                    if (tempItem != null)
                    {
                        //remove previous item
                        EquippedItems.Remove(tempItem);
                        // The displaced item takes over the new item's page and position, so the
                        // swap keeps the inventory grid filled at the same spot.
                        tempItem.PageNo = itemik.PageNo;
                        tempItem.Position = itemik.Position;
                    }

                    EquippedItems.Add(itemik);
                    ServiceManager.OutGameUserProfile.Inventory.RemoveItem(itemik);

                    // The displaced item is added both to the flat Items list and to its page,
                    // keeping the two views in step.
                    if (tempItem != null)
                    {
                        ServiceManager.OutGameUserProfile.Inventory.Items.Add(tempItem);
                        ServiceManager.OutGameUserProfile.Inventory.Pages[tempItem.PageNo].AddItem(tempItem);
                    }
                }

                // Slots are matched by the Type string; a slot is created if the hero has none of
                // that type yet.
                var iSlot = HeroDataBaseValues.ItemSlots.FirstOrDefault(itemik2 => itemik2.Type == item.Type);
                if (iSlot == null)
                {
                    HeroDataBaseValues.ItemSlots.Add(new ItemSlot(){BindedItem = item, Type = item.Type});
                }
                else
                {
                    iSlot.BindedItem = item;
                }

                // This passes the resolved instance from the equipped list or inventory, not the
                // caller's argument.
                OnEquipemntItemAddRecieve(itemik);
                return true;
            }

            // The flag is raised before the request and cleared in OnBindItemRecieve on every
            // path.
            ServiceManager.OutGameUserProfile.Inventory.IsEquipmentBlocked = true;
            PersistentSingleton<ServiceManager>.instance.BindItem(OnBindItemRecieve, HeroDefId, item.Id, item.ItemType);
            return true;
        }

        /// <summary>
        /// Requires at least three proficiencies and three skill upgrades, each with three values.
        /// Every one of the nine upgrade values is set to 2. The local reset happens even offline
        /// and is not undone if the server reports failure.
        /// </summary>
        public void ResetProficiencies()
        {
            HeroDataBaseValues.Proficiencies[0].Points = 0;
            HeroDataBaseValues.Proficiencies[1].Points = 0;
            HeroDataBaseValues.Proficiencies[2].Points = 0;

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    HeroDataBaseValues.SkillUpgrades[i].Values[j] = 2;
                }
            }

            if (NetworkManager.isOfflineMode)
            {
                return;
            }

            PersistentSingleton<ServiceManager>.instance.ResetCharacterProficiencies(OnResetCharacterProficienciesCallback, HeroDefId);
        }

        /// <summary>
        /// Points stop at 10, so a proficiency already at 10 stays there. An unknown type changes
        /// nothing locally but is still sent to the server when online.
        /// </summary>
        public void InsertProficiencyPoint(string proficienctyType)
        {
            Proficiency prof = HeroDataBaseValues.Proficiencies.FirstOrDefault(p => p.Type == proficienctyType);
            if (prof != null && prof.Points < 10)
            {
                prof.Points++;
            }

            if (NetworkManager.isOfflineMode)
            {
                return;
            }

            PersistentSingleton<ServiceManager>.instance.InsertProficiencyPoint(OnInsertProficiencyPointCallback, HeroDefId, proficienctyType);
        }

        void OnResetCharacterProficienciesCallback(object obj, AsyncTask task)
        {
            // The result is cast straight to bool; a false result is only logged.
            if (!(bool)obj)
            {
                Debug.LogError("Couldn't reset proficiencies");
                return;
            }
            
        }

        void OnInsertProficiencyPointCallback(object obj, AsyncTask task)
        {
            
        }

        /// <summary>
        /// The result is expected to be the bound item's id string. The item is searched for in the
        /// equipped list, then the inventory Items, then OverflowItems. An item that is already
        /// equipped moves nothing but still fires OnEquipemntItemAddRecieve.
        /// </summary>
        void OnBindItemRecieve(object obj, AsyncTask task)
        {
            if (obj != null)
            {
                var bindedItemId = (string)obj;
                // An empty id is only logged and processing continues, so the lookups below simply
                // find nothing.
                if (bindedItemId.IsEmptyOrNull())
                {
                    Debug.LogError("Couldn't bind item to slot!");
                }

                //Is in slots'
                Item item = EquippedItems.FirstOrDefault(item2 => item2.Id == bindedItemId);

                bool overflow = false;
                //Find in inventory 
                if (item == null)
                {
                    item = ServiceManager.OutGameUserProfile.Inventory.Items.FirstOrDefault(item2 => item2.Id == bindedItemId);
                    if(item == null)
                    {
                        item = ServiceManager.OutGameUserProfile.Inventory.OverflowItems.FirstOrDefault(item2 => item2.Id == bindedItemId);
                        // When the item is found nowhere, the block is lifted and any queued save
                        // is run here, because this path returns before the common cleanup at the
                        // end and fires no event.
                        if (item == null)
                        {
                            Debug.LogError("Couldnt find item: " + bindedItemId + " in out game inventory.");
                            ServiceManager.OutGameUserProfile.Inventory.IsEquipmentBlocked = false;

                            if (ServiceManager.OutGameUserProfile.Inventory.SaveItemsPositionQueued)
                            {
                                ServiceManager.OutGameUserProfile.Inventory.SaveItemsPositionQueued = false;
                                ServiceManager.OutGameUserProfile.Inventory.SaveItemsPosition();
                            }
                            return;
                        }
                        // For an item taken from overflow, the displaced item goes back to
                        // overflow instead of onto an inventory page.
                        overflow = true;
                        ServiceManager.OutGameUserProfile.Inventory.OverflowItems.Remove(item);
                    }

					Item tempItem = EquippedItems.FirstOrDefault((item2 =>item2.Type == item.Type));
					if(tempItem != null)
					{
					    //remove previous item
						EquippedItems.Remove(tempItem);
					    tempItem.PageNo = item.PageNo;
					    tempItem.Position = item.Position;

					    if (overflow)
					    {
                            ServiceManager.OutGameUserProfile.Inventory.OverflowItems.Add(tempItem);
					    }
					    else
					    {
                            ServiceManager.OutGameUserProfile.Inventory.Items.Add(tempItem);
                            ServiceManager.OutGameUserProfile.Inventory.Pages[tempItem.PageNo].Items.Add(tempItem);
					    }
					}
					
                    EquippedItems.Add(item);
                    ServiceManager.OutGameUserProfile.Inventory.RemoveItem(item);
                }

                OnEquipemntItemAddRecieve(item);


            }
            else
            {
                Debug.LogError("Couldn't recieve info about binding item!");
            }

            // This runs on every path that reaches the end, including a null result, so the
            // inventory is never left blocked.
            ServiceManager.OutGameUserProfile.Inventory.IsEquipmentBlocked = false;

            // If a save of item positions was queued, the flag is cleared and the save runs now
            // that the block is lifted.
            if (ServiceManager.OutGameUserProfile.Inventory.SaveItemsPositionQueued)
            {
                ServiceManager.OutGameUserProfile.Inventory.SaveItemsPositionQueued = false;
                ServiceManager.OutGameUserProfile.Inventory.SaveItemsPosition();
            }
        }

        /// <summary>
        /// Offline, this returns without invoking the callback, so callers must not wait on it
        /// there.
        /// </summary>
        public void SaveSkillUpgrades(Action<object, AsyncTask> saveSkillUpgradesCallback)
        {
            if (NetworkManager.isOfflineMode)
            {
                return;
            }

            PersistentSingleton<ServiceManager>.instance.SaveSkillUpgrades(saveSkillUpgradesCallback, HeroDefId, SkillUpgrades);
        }

        /// <summary>
        /// Offline, the item is unequipped, its slot is cleared, and it is put back into the
        /// inventory list and onto page PageNo. Online with unbind true, the inventory is blocked,
        /// the item's page and position are stored, and the server unbinds by ItemType. With unbind
        /// false, the item only leaves the local equipped list: its slot and the inventory stay
        /// unchanged and no request is sent.
        /// </summary>
        public void RemoveEquipmentItem(Item item, bool unbind = true)
        {
            OnEquipmentItemRemoveSend(item);
            if (NetworkManager.isOfflineMode)
            {
                Item itemik = EquippedItems.FirstOrDefault(eqItem => eqItem.Id == item.Id);
                if (itemik != null)
                {
                    EquippedItems.Remove(item);
                    ItemSlot itemSlot = HeroDataBaseValues.ItemSlots.FirstOrDefault(s => s.Type == item.Type);
                    if (itemSlot != null)
                    {
                        itemSlot.BindedItem = null;
                    }
                    ServiceManager.OutGameUserProfile.Inventory.Items.Add(item);
                    ServiceManager.OutGameUserProfile.Inventory.Pages[item.PageNo].AddItem(item);
                    OnEquipmentItemRemoveRecieve(item);
                }
                else
                {
                    Debug.LogError("No such item: " + item.Id + " to remove!");
                }
            }
            else
            {
                if (unbind == true)
                {
                    ServiceManager.OutGameUserProfile.Inventory.IsEquipmentBlocked = true;
                    tempItemPage = item.PageNo;
                    tempItemPosition = item.Position;
                    PersistentSingleton<ServiceManager>.instance.UnbindItem(OnUnbindItemRecieve, HeroDefId, item.ItemType);
                }
                else
                {
                    Item itemik = EquippedItems.FirstOrDefault(eqItem => eqItem.Id == item.Id);
                    if (itemik != null)
                    {
                        _equippedItems.Remove(itemik);

                        OnEquipmentItemRemoveRecieve(itemik);
                    }
                    else
                    {
                        Debug.LogError("No such item: " + item.Id + " to remove!");
                    }
                }
            }

            
        }

        /// <summary>
        /// The result is the unbound item's id string. The lookup reads _equippedItems directly
        /// rather than through EquippedItems, so it runs no lazy build. The slot is matched by
        /// ItemType's string form against the slot Type.
        /// </summary>
        private void OnUnbindItemRecieve(object obj, AsyncTask task)
        {
            if (obj != null)
            {
                var unbindedItemId = (string) obj;
                if (unbindedItemId.IsEmptyOrNull())
                {
                    Debug.LogError("Couldn't unbind item!");
                }

                Item unbindItem =
                    _equippedItems.FirstOrDefault(eqItem => eqItem.Id == unbindedItemId);

                if (unbindItem != null)
                {
                    var slot = HeroDataBaseValues.ItemSlots.FirstOrDefault(s => s.Type == unbindItem.ItemType.ToString());
                    if (slot != null)
                    {
                        slot.BindedItem = null;
                    }
                    
                    _equippedItems.Remove(unbindItem);
                    // Restores the page and position stored in RemoveEquipmentItem, so the item
                    // returns to the spot it was dragged to.
                    unbindItem.PageNo = tempItemPage;
                    unbindItem.Position = tempItemPosition;
                    ServiceManager.OutGameUserProfile.Inventory.Items.Add(unbindItem);
                    ServiceManager.OutGameUserProfile.Inventory.Pages[tempItemPage].AddItem(unbindItem);
                    OnEquipmentItemRemoveRecieve(unbindItem);
                }
            }
            else
            {
                Debug.LogError("Couldn't unbind item!");
            }

            // This is reached on every path, so the block set in RemoveEquipmentItem is always
            // cleared and any queued position save is run afterward.
            ServiceManager.OutGameUserProfile.Inventory.IsEquipmentBlocked = false;

            if (ServiceManager.OutGameUserProfile.Inventory.SaveItemsPositionQueued)
            {
                ServiceManager.OutGameUserProfile.Inventory.SaveItemsPositionQueued = false;
                ServiceManager.OutGameUserProfile.Inventory.SaveItemsPosition();
            }
        }


	    public string GetProductDefID()
	    {
	        return HeroDefId;
	    }

	    public string GetProductName()
	    {
            return HeroInitDataValues.LocalizedEntityName;
	    }

        public string GetEntityName()
        {
            return HeroInitDataValues.entityName;
        }

	    public string GetProductDescription()
	    {
	        return string.Empty;
	    }

        /// <summary>
        /// Always returns Tier0, independent of LockedEquipmentProficiencyTier.
        /// </summary>
        public EquipmentItemProficiencyTier GetProficiencyTier()
        {
            return EquipmentItemProficiencyTier.Tier0;
        }
    }
}
