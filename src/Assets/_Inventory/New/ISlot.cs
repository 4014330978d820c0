/*
 * Slot contract for a generic item type. A slot holds a counted stack up to a capacity and
 * declares the item type, tier and shop category it accepts. It also links to a parent slot and a
 * child slot.
 */
using Assets._Common;
using Assets._Controllable.BasicEntity;
using ExitGames.Client.Photon;
using Assets._Shop;

namespace Assets._Inventory.New
{
    /// <summary>
    /// Slot interface. Defines basic behaviour for item slots
    /// </summary>
    public interface ISlot<T>
    {
        /// <summary>
        /// The slot's own Id is a plain int, while ItemId uses the Id type for the item it holds.
        /// </summary>
        int Id { get; set; }
        Id ItemId { get; }
        float LastActivationTime { get; set; }
        ItemType AcceptableItemType { get; }
        ItemTier AcceptableItemTier { get; }
        ShopCategory ShopCategory { get; }
        T Item { get; }
        int Count { get;}
        int Capacity { get; }
        T ModifyItem(T item, IAttackerControllable buyer, int count);
        bool PutItem(T item, IAttackerControllable buyer);
        T PopItem();
        bool IsFull();
        void Clear();
        ISlot<T> ChildSlot { get; set; }
        ISlot<T> ParentSlot { get; set; }
        bool CheckIfCanPutItem(IBaseItem item, IAttackerControllable buyer);
    }
}
