using System.Collections.Generic;
using Galmetec.ServerEngine.Client.Model;

namespace Galmetec.ServerEngine.Client.Service
{
    /// <summary>
    /// Prices, purchases for reagents, store purchases checked by the backend, and codes.
    /// </summary>
    public class ShoppingService : BaseService
    {
        public List<ItemPriceDTO> GetStorePricesAndProductIds()
        {
            return ReceiveList<ItemPriceDTO>("shopping/Shopping/GetStorePricesAndProductIds", new { });
        }

        /// <summary>
        /// The store product id of the next inventory page the user can buy.
        /// </summary>
        public string GetNextPageProductIdAvailable(int userId, Store store)
        {
            return Receive<string>("shopping/Shopping/GetNextPageProductIdAvailable", new { userId, store });
        }

        /// <summary>
        /// A StartPurchaseMessage value.
        /// </summary>
        public int IsPurchasePossible(int userId, string productDefId, ProductType productType)
        {
            return ReceiveInt("shopping/Shopping/IsPurchasePossible", new { userId, productDefId, productType });
        }

        public Transaction PurchaseProduct(int userId, string productId, string receipt, Store store)
        {
            return Receive<Transaction>("shopping/Shopping/PurchaseProduct", new { userId, productId, receipt, store });
        }

        /// <summary>
        /// A RedeemCodeStatus value.
        /// </summary>
        public int PurchaseProductByCode(int userId, string code)
        {
            return ReceiveInt("shopping/Shopping/PurchaseProductByCode", new { userId, code });
        }

        public List<Transaction> GetUserPendingTransaction(int userId)
        {
            return ReceiveList<Transaction>("shopping/Shopping/GetUserPendingTransaction", new { userId });
        }

        /// <summary>
        /// False when the user lacks the reagents or the product is not for sale.
        /// </summary>
        public bool PurchaseProductForReagents(int userId, string gameItemId, ProductType productType)
        {
            return ReceiveBool("shopping/Shopping/PurchaseProductForReagents", new { userId, gameItemId, productType });
        }
    }
}
