/*
 * Restricts a slot to one item id and spaces successful puts apart by a cooldown in game time; the
 * time is stamped only after a put succeeds, so refused attempts never restart the cooldown.
 */
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Debug;
using Assets._Shop;
using UnityEngine;

namespace Assets._Inventory.New
{
    public class BindedItemSlot : ItemSlot
    {
        private float _timeItemAdded;

        public BindedItemSlot(int id, int capacity, Id acceptableItemId, ItemType acceptableType,
            ItemTier accpetableItemTier, ShopCategory shopCategory) : base(id, capacity, acceptableType,
                accpetableItemTier, shopCategory)
        {
            DebugManager.Assert(acceptableItemId != null);
            _timeItemAdded = 0;
            AcceptableItemId = acceptableItemId;
        }

        // Public interface

        public Id AcceptableItemId { get; private set; }

        public override bool CheckIfCanPutItem(IBaseItem item, IAttackerControllable buyer)
        {
            // With cooldown 3 and the last put at 10, puts pass from 13; the stamp starts at zero,
            // so the first put waits until Time.time reaches the cooldown.
            return base.CheckIfCanPutItem(item, buyer) && (item.Id == AcceptableItemId) &&
                   (Time.time >= _timeItemAdded + InventorySettings.currentInstance.chestVendorItemAddCooldown);
        }

        public override bool PutItem(IBaseItem item, IAttackerControllable buyer)
        {
            if (base.PutItem(item, buyer))
            {
                _timeItemAdded = Time.time;
                return true;
            }
            else
                return false;
        }
    }
}
