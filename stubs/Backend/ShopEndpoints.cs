// Stand-in for the game's backend server (not the real one): shopping/Shopping/*. Products with a
// reagent price bought for reagents are really paid and given; a store purchase cannot be verified
// here, so it is recorded as a failed payment (this stand-in answers unpaid).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
    public static class ShopEndpoints
    {
        public static void Register(BackendServer server)
        {
            const string S = "shopping/Shopping/";
            server.Register(S + "GetStorePricesAndProductIds", c => new JsonArray(c.Store.Objects("Prices").Select(p =>
            {
                JsonObject copy = (JsonObject)p.DeepClone();
                copy.Remove("ProductType");
                return (JsonNode)copy;
            }).ToArray()));
            server.Register(S + "GetNextPageProductIdAvailable", c =>
            {
                JsonObject inventory = c.Store.Inventory(c.Int("userId"));
                if (inventory == null || BackendStore.Number(inventory, "PagesCount") >= c.Store.Setting("MaxPages", 5)) return null;
                JsonObject page = c.Store.Objects("Prices").FirstOrDefault(p => BackendStore.Text(p, "ProductType") == "InventoryPage");
                return page == null ? null : BackendStore.Text(page, "GameId");
            });
            server.Register(S + "IsPurchasePossible", c => (int)Check(c, c.Int("userId"), c.Str("productDefId"), c.Str("productType")));
            server.Register(S + "PurchaseProductForReagents", PurchaseForReagents);
            server.Register(S + "PurchaseProduct", c =>
            {
                JsonObject transaction = new JsonObject
                {
                    ["PurchaseId"] = c.Store.NextId("LastPurchaseId"), ["UserId"] = c.Int("userId"),
                    ["ReceiptProductId"] = c.Str("productId"), ["Status"] = (int)StatusType.FailedPayment
                };
                c.Store.List("Transactions").Add(transaction);
                return transaction.DeepClone();
            });
            server.Register(S + "GetUserPendingTransaction", c => new JsonArray(c.Store.Objects("Transactions")
                .Where(t => BackendStore.Number(t, "UserId") == c.Int("userId") && (BackendStore.Number(t, "Status") == (int)StatusType.Start || BackendStore.Number(t, "Status") == (int)StatusType.Pending))
                .Select(t => t.DeepClone()).ToArray()));
            server.Register(S + "PurchaseProductByCode", RedeemCode);
        }

        private static JsonObject Price(Call call, string gameId)
        {
            return call.Store.Objects("Prices").FirstOrDefault(p => BackendStore.Text(p, "GameId") == gameId);
        }

        private static StartPurchaseMessage Check(Call call, int userId, string gameId, string productType)
        {
            JsonObject inventory = call.Store.Inventory(userId);
            if (call.Store.Profile(userId) == null || inventory == null)
            {
                return StartPurchaseMessage.INCORRECT_USER_ID;
            }
            JsonObject price = Price(call, gameId);
            if (price == null || BackendStore.Text(price, "ProductType") != productType)
            {
                return StartPurchaseMessage.INCORRECT_PRODUCT_TYPE;
            }
            switch (productType)
            {
                case "Hero":
                    return call.Store.Character(userId, gameId) != null ? StartPurchaseMessage.USER_ALREADY_OWNS_THAT_PRODUCT : StartPurchaseMessage.START_TRANSACTION_SUCCESS;
                case "InventoryPage":
                    return BackendStore.Number(inventory, "PagesCount") >= call.Store.Setting("MaxPages", 5) ? StartPurchaseMessage.USER_REACHED_MAX_PAGES_NUMBER : StartPurchaseMessage.START_TRANSACTION_SUCCESS;
                case "Skin":
                    if (call.Store.OwnsItemDef(userId, gameId))
                    {
                        return StartPurchaseMessage.USER_ALREADY_OWNS_THAT_PRODUCT;
                    }
                    break;
            }
            if (productType == "Skin" || productType == "RandomItem")
            {
                JsonObject probe = call.Store.NewItem(gameId);
                bool fits = call.Store.PlaceItem(userId, probe, false);
                if (fits)
                {
                    call.Store.TakeItem(userId, BackendStore.Text(probe, "Id"));
                }
                return fits ? StartPurchaseMessage.START_TRANSACTION_SUCCESS : StartPurchaseMessage.INSUFFICIENT_PLACE_IN_USER_INVENTORY;
            }
            return StartPurchaseMessage.START_TRANSACTION_SUCCESS;
        }

        /// <summary>
        /// Only a product with a reagent price is sold for reagents. The price is paid in each
        /// reagent kind, then the product is given: a character, an item (a skin, or a random pick
        /// among the random item definitions) or a page.
        /// </summary>
        private static object PurchaseForReagents(Call call)
        {
            int userId = call.Int("userId");
            string gameId = call.Str("gameItemId");
            string productType = call.Str("productType");
            if (Check(call, userId, gameId, productType) != StartPurchaseMessage.START_TRANSACTION_SUCCESS || Price(call, gameId)["ReagentsPrice"] == null)
            {
                return false;
            }
            int cost = BackendStore.Number(Price(call, gameId), "ReagentsPrice");
            if (!call.Store.CanPayEachReagent(userId, cost))
            {
                return false;
            }
            if (!Give(call, userId, gameId, productType))
            {
                return false;
            }
            call.Store.AddEachReagent(userId, -cost);
            BackendStore.Add(call.Store.Profile(userId), "TotalCrownsSpent", cost * BackendStore.ReagentTypes.Length);
            return true;
        }

        private static bool Give(Call call, int userId, string gameId, string productType)
        {
            switch (productType)
            {
                case "Hero":
                    BackendStore.Items(call.Store.Profile(userId), "Characters").Add(call.Store.NewCharacter(gameId));
                    return true;
                case "InventoryPage":
                    BackendStore.Add(call.Store.Inventory(userId), "PagesCount", 1);
                    return true;
                case "RandomItem":
                    var pool = call.Store.Objects("RandomItemDefs").ToList();
                    return pool.Count > 0 && call.Store.PlaceItem(userId, call.Store.NewItem(BackendStore.Text(pool[call.Store.Roll(pool.Count)], "GameId")), false);
                default:
                    return call.Store.PlaceItem(userId, call.Store.NewItem(gameId), false);
            }
        }

        /// <summary>
        /// A code gives its reagents, characters and items once to each user until it expires;
        /// what the user already owns is skipped.
        /// </summary>
        private static object RedeemCode(Call call)
        {
            int userId = call.Int("userId");
            JsonObject code = call.Store.Objects("Codes").FirstOrDefault(k => string.Equals(BackendStore.Text(k, "Code"), call.Str("code"), StringComparison.OrdinalIgnoreCase));
            if (code == null || call.Store.Profile(userId) == null)
            {
                return (int)RedeemCodeStatus.InvalidCode;
            }
            if (code["ExpiresAt"] != null && BackendStore.ParseDate(code["ExpiresAt"]) < DateTime.UtcNow)
            {
                return (int)RedeemCodeStatus.ExpiredCode;
            }
            JsonArray usedBy = BackendStore.Items(code, "UsedBy");
            if (usedBy.Any(u => u.GetValue<int>() == userId))
            {
                return (int)RedeemCodeStatus.AlreadyUsedCode;
            }
            usedBy.Add(userId);

            bool skipped = false;
            call.Store.AddEachReagent(userId, BackendStore.Number(code, "Reagents"));
            foreach (JsonNode hero in BackendStore.Items(code, "Heroes"))
            {
                if (call.Store.Character(userId, hero.ToString()) != null) skipped = true;
                else BackendStore.Items(call.Store.Profile(userId), "Characters").Add(call.Store.NewCharacter(hero.ToString()));
            }
            foreach (JsonNode item in BackendStore.Items(code, "Items"))
            {
                if (call.Store.OwnsItemDef(userId, item.ToString())) skipped = true;
                else call.Store.PlaceItem(userId, call.Store.NewItem(item.ToString()), true);
            }
            return (int)(skipped ? RedeemCodeStatus.SomeItemsAlreadyOwned : RedeemCodeStatus.Success);
        }
    }
}
