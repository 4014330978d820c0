using System.Linq;

using UnityEngine;

using Galmetec.ServerEngine.Client.Model;

namespace Assets._OutGame
{
	public partial class EquipmentMenu
	{
		/// <summary>
		/// Places the item on the inventory page being shown, at the cell nearest to the control's
		/// top-left corner or, with autoIntersects, at the cell forcedPosition names. It fits when
		/// every cell its size covers lies on a regular page (never the overflow page) and no placed
		/// item covers it. The item then takes that page and cell, leaving its old page or the
		/// overflow items; an equipped item is handed to the inventory by PutItemIntoInventory.
		/// positionToPlace is the control's Position on the page panel, so rows go downward.
		/// </summary>
		public bool CanPlaceItemInTheInventory(
			dfControl Control,
			Item item,
			Vector2 size,
			bool isEquipped,
			out EquipmentSlot slotToPlace,
			out Vector3 positionToPlace,
			out int pageToPlace,
			bool autoIntersects = false,
			Vector3 forcedPosition = default(Vector3))
		{
			slotToPlace = null;
			pageToPlace = currentPage - 1;
			positionToPlace = Vector3.zero;

			if (pageToPlace < 0 || pageToPlace >= inventory.PagesCount)
			{
				return false;
			}

			Vector2 cell = forcedPosition;
			if (!autoIntersects)
			{
				Rect gridRect = Grids.GetScreenRect();
				Rect itemRect = Control.GetScreenRect();
				if (!itemRect.Intersects(gridRect))
				{
					return false;
				}
				cell = new Vector2(Mathf.Round((itemRect.x - gridRect.x) * InventorySlotsHorizontal / gridRect.width),
					Mathf.Round((itemRect.y - gridRect.y) * InventorySlotsVertical / gridRect.height));
			}

			if (!CanFitItem(pageToPlace, size, cell))
			{
				return false;
			}

			if (!isEquipped)
			{
				if (inventory.OverflowItems.RemoveAll(i => i.Id == item.Id) > 0)
				{
					inventory.Items.Add(item);
				}
				foreach (EquipmentPage page in inventory.Pages)
				{
					page.Items.Remove(item);
				}
				inventory.Pages[pageToPlace].AddItem(item);
			}
			item.PageNo = pageToPlace;
			item.Position = cell;

			slotToPlace = Slots.FirstOrDefault(s => s.ItemType == EquipmentItemType.None);
			positionToPlace = new Vector3(cell.x * baseWidth, -cell.y * baseHeight, 0);
			return true;
		}
	}
}
