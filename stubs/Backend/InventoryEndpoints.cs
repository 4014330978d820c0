// Stand-in for the game's backend server (not the real one): inventory/Inventory/* (the user's
// items on their pages and in the overflow, salvage and the item catalogue).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Galmetec.ServerEngine.Client.Model;

namespace Backend
{
    public static class InventoryEndpoints
    {
        public static void Register(BackendServer server)
        {
            const string I = "inventory/Inventory/";
            server.Register(I + "GetUserInventory", c =>
            {
                JsonObject inventory = c.Store.Inventory(c.Int("userId"));
                return inventory == null ? null : inventory.DeepClone();
            });
            server.Register(I + "GetUserItems", c => List(c, "Items"));
            server.Register(I + "GetUserOverflowItems", c => List(c, "OverflowItems"));
            server.Register(I + "GetUserPagesCount", c => BackendStore.Number(Inventory(c), "PagesCount"));
            server.Register(I + "SalvageItem", SalvageItem);
            server.Register(I + "ChangeItemsPosition", c =>
            {
                bool all = true;
                foreach (JsonObject item in c.Array("items").OfType<JsonObject>())
                {
                    all &= Move(c, BackendStore.Text(item, "Id"), BackendStore.Number(item, "PageNo"), BackendStore.Number(item, "PosX"), BackendStore.Number(item, "PosY"));
                }
                return all;
            });
            server.Register(I + "Test_InsertDefItem", c => InsertDef(c, "ItemDefs", c.Object("itemDef")));
            server.Register(I + "Test_InsertRandomDefItem", c => InsertDef(c, "RandomItemDefs", c.Object("randomItemDef")));
            server.Register(I + "Test_InsertItem", c =>
            {
                JsonObject given = c.Object("item");
                int userId = c.Int("userId");
                if (given == null || c.Store.Inventory(userId) == null) return false;
                JsonObject item = c.Store.NewItem(BackendStore.Text(given, "DefId"));
                return c.Store.PlaceItem(userId, item, c.Bool("overflowAvailable"));
            });
            server.Register(I + "Test_RemoveItem", c => c.Store.Inventory(c.Int("userId")) != null && c.Store.TakeItem(c.Int("userId"), c.Str("itemId")) != null);
        }

        private static JsonObject Inventory(Call call)
        {
            JsonObject inventory = call.Store.Inventory(call.Int("userId"));
            if (inventory == null)
            {
                throw new BadRequest("No user " + call.Int("userId"));
            }
            return inventory;
        }

        private static JsonArray List(Call call, string list)
        {
            return (JsonArray)BackendStore.Items(Inventory(call), list).DeepClone();
        }

        /// <summary>
        /// Moves an item to a page spot (page -1: the overflow); false when the user has no such
        /// item, the page does not exist or the item would leave the page.
        /// </summary>
        private static bool Move(Call call, string itemId, int page, int x, int y)
        {
            int userId = call.Int("userId");
            JsonObject inventory = Inventory(call);
            JsonObject item = BackendStore.Items(inventory, "Items").Concat(BackendStore.Items(inventory, "OverflowItems")).OfType<JsonObject>().FirstOrDefault(i => BackendStore.Text(i, "Id") == itemId);
            if (item == null || page >= BackendStore.Number(inventory, "PagesCount")
                || (page >= 0 && (x < 0 || y < 0 || x + Math.Max(1, BackendStore.Number(item, "SizeX")) > EquipmentPage.Columns || y + Math.Max(1, BackendStore.Number(item, "SizeY")) > EquipmentPage.Rows)))
            {
                return false;
            }
            call.Store.TakeItem(userId, itemId);
            item["PageNo"] = page < 0 ? -1 : page;
            item["PosX"] = x;
            item["PosY"] = y;
            BackendStore.Items(inventory, page < 0 ? "OverflowItems" : "Items").Add(item);
            return true;
        }

        /// <summary>
        /// The item is destroyed and pays back reagents of each kind as Item.SalvagePrive counts
        /// them (a type it does not name, such as Skin, counts as None).
        /// </summary>
        private static object SalvageItem(Call call)
        {
            int userId = call.Int("userId");
            Inventory(call);
            JsonObject item = call.Store.TakeItem(userId, call.Str("itemId"));
            if (item == null)
            {
                return null;
            }
            EquipmentItemType type;
            Enum.TryParse(BackendStore.Text(item, "Type"), out type);
            return call.Store.AddEachReagent(userId, Item.SalvagePrive(BackendStore.Number(item, "Tier"), type));
        }

        private static bool InsertDef(Call call, string list, JsonObject def)
        {
            if (def == null || string.IsNullOrEmpty(BackendStore.Text(def, "GameId")) || call.Store.ItemDef(BackendStore.Text(def, "GameId")) != null)
            {
                return false;
            }
            call.Store.List(list).Add(def.DeepClone());
            return true;
        }
    }
}
