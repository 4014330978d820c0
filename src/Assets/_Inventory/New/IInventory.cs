/*
 * Generic inventory contract over a slot type T. Slots are reached by index, item id or shop
 * category. Items are added, removed or swapped, and inventory state is refreshed from a Photon
 * Hashtable. InventoryAction and the two handler delegates carry change notifications.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._Common;
using Assets._Controller.Dispatcher;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;

namespace Assets._Inventory.New
{
    public enum InventoryAction
    { None, ItemAdded, ItemRemoved, ItemRemovedAdded }

    public interface IInventory<T>
    {
        int Capacity { get; }
        bool SwitchSlots(T slot1, T slot2);
        T AddItem(IBaseItem item);
        bool RemoveItem(int slotId);
        void Clear();
        void UpdateProperties(Hashtable hashtable);
        T GetSlotByItemId(Id id);
        T GetSlotByAcceptableItemId(Id id);
        T GetSlot(int slotId);
        List<T> GetSlotsByCategory(Assets._Shop.ShopCategory shopCategory);
        List<T> Slots { get; set; }
        T SetLastActivationTime(Id itemId, float lastActivationTime);
        float GetLastActivationTime(Id itemId);
        /// <summary>
        /// Returns ISlot&lt;IBaseItem&gt; rather than T, whatever slot type the inventory uses.
        /// </summary>
        ISlot<IBaseItem> CanAddItem(IBaseItem item);
        Statistics ItemStats { get; }
        bool ItemsLocked { get; set; }
        InventoryStatChangeHandler OnInventoryStatChanged { get; set; }
        IInventory<T> LocalInventory { get; }
    }

    /// <summary>
    /// Receives the slot involved and the InventoryAction that happened to it.
    /// </summary>
    public delegate void InventoryChangeHandler(ISlot<IBaseItem> slot, InventoryAction action);
    public delegate void InventoryStatChangeHandler(Statistics statistics);

}
