// Stand-in for the game's backend server (not the real one): inventory/Inventory/* (the user's
// items on their pages and in the overflow, salvage, crafting and the item catalogue).
using System;
using System.Linq;
using System.Text.Json.Nodes;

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
                if (inventory == null) return null;
                JsonObject copy = (JsonObject)inventory.DeepClone();
                copy.Remove("DestroyedItems");
                return copy;
            });
            server.Register(I + "GetUserItems", c => List(c, "Items"));
            server.Register(I + "GetUserOverflowItems", c => List(c, "OverflowItems"));
            server.Register(I + "GetUserItemsByPage", c => new JsonArray(List(c, "Items").OfType<JsonObject>().Where(i => BackendStore.Number(i, "PageNo") == c.Int("page")).Select(i => (JsonNode)i.DeepClone()).ToArray()));
            server.Register(I + "GetUserPagesCount", c => BackendStore.Number(Inventory(c), "PagesCount"));
            server.Register(I + "SalvageItem", SalvageItem);
            server.Register(I + "ChangeItemPosition", c => Move(c, c.Str("itemId"), c.Int("newPage"), c.Int("newPosX"), c.Int("newPosY")));
            server.Register(I + "ChangeItemsPosition", c =>
            {
                bool all = true;
                foreach (JsonObject item in c.Array("items").OfType<JsonObject>())
                {
                    all &= Move(c, BackendStore.Text(item, "Id"), BackendStore.Number(item, "PageNo"), BackendStore.Number(item, "PosX"), BackendStore.Number(item, "PosY"));
                }
                return all;
            });
            server.Register(I + "RestoreDestroyedItem", c =>
            {
                JsonArray destroyed = BackendStore.Items(Inventory(c), "DestroyedItems");
                JsonObject item = destroyed.OfType<JsonObject>().LastOrDefault();
                if (item == null) return null;
                destroyed.Remove(item);
                c.Store.PlaceItem(c.Int("userId"), item, true);
                return item.DeepClone();
            });
            server.Register(I + "GetUserLastDestroyedItem", c =>
            {
                JsonObject item = BackendStore.Items(Inventory(c), "DestroyedItems").OfType<JsonObject>().LastOrDefault();
                return item == null ? null : item.DeepClone();
            });
            server.Register(I + "CraftItem", CraftItem);
            server.Register(I + "CheckForMissingItemDefs", c => new JsonArray(c.Array("initDataItemDefs").Select(d => d.ToString()).Where(d => c.Store.ItemDef(d) == null).Select(d => (JsonNode)d).ToArray()));
            server.Register(I + "CheckForAdditionalItemDefs", c =>
            {
                var known = c.Array("initDataItemDefs").Select(d => d.ToString()).ToList();
                return new JsonArray(c.Store.Objects("ItemDefs").Concat(c.Store.Objects("RandomItemDefs")).Select(d => BackendStore.Text(d, "GameId")).Where(d => !known.Contains(d)).Select(d => (JsonNode)d).ToArray());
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
                || (page >= 0 && (x < 0 || y < 0 || x + Math.Max(1, BackendStore.Number(item, "SizeX")) > BackendStore.PageColumns || y + Math.Max(1, BackendStore.Number(item, "SizeY")) > BackendStore.PageRows)))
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
        /// The item is destroyed (it can be restored) and pays back reagents of each kind by tier,
        /// as Item.SalvagePrive counts them: weapons and armour give nothing.
        /// </summary>
        private static object SalvageItem(Call call)
        {
            int userId = call.Int("userId");
            JsonObject inventory = Inventory(call);
            JsonObject item = call.Store.TakeItem(userId, call.Str("itemId"));
            if (item == null)
            {
                return null;
            }
            BackendStore.Items(inventory, "DestroyedItems").Add(item);
            string type = BackendStore.Text(item, "Type");
            int[] byTier = { 4, 6, 9, 16 };
            int tier = BackendStore.Number(item, "Tier");
            int price = type == "Weapon" || type == "Armor" || tier < 0 || tier >= byTier.Length ? 0 : byTier[tier];
            return call.Store.AddEachReagent(userId, price);
        }

        /// <summary>
        /// Crafting costs the definition's CraftPrice in each reagent; null when unknown, too
        /// dear or out of room.
        /// </summary>
        private static object CraftItem(Call call)
        {
            int userId = call.Int("userId");
            Inventory(call);
            JsonObject def = call.Store.ItemDef(call.Str("itemGameId"));
            int price = BackendStore.Number(def, "CraftPrice");
            if (def == null || !call.Store.CanPayEachReagent(userId, price))
            {
                return null;
            }
            JsonObject item = call.Store.NewItem(call.Str("itemGameId"));
            if (!call.Store.PlaceItem(userId, item, false))
            {
                return null;
            }
            call.Store.AddEachReagent(userId, -price);
            return item.DeepClone();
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
