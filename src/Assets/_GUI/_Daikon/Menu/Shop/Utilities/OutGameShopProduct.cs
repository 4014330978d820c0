/*
 * Wraps the shop product on display. Its store-facing values, such as reagents, price, store ID,
 * price value and currency, are read from InAppPurchaseManager by the product's def ID on every
 * access. Nothing is cached, so changing the product changes every property at once.
 */
using System;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Shop.Utilities
{
    [Serializable]
    public class OutGameShopProduct
    {
        public OutGameShopProduct(IOutGameShopProduct product) {
            Product = product;
        }

        public IOutGameShopProduct Product { get; private set; }

        public void ChangeProduct(IOutGameShopProduct product) {
            Product = product;
        }

        public string Reagents {
            get { return InAppPurchaseManager.instance.GetReagents(GameID); }
        }
        public string Price
        {
            get { return InAppPurchaseManager.instance.GetPrice(GameID); }
        }
        public string ProductID
        {
            get { return InAppPurchaseManager.instance.GetStoreID(GameID); }
        }
        public string CashValue
        {
            get { return InAppPurchaseManager.instance.GetPriceValue(GameID); }
        }
        public string Currency
        {
            get { return InAppPurchaseManager.instance.GetCurrency(GameID); }
        }

        /// <summary>
        /// Every store lookup is keyed by this def ID, so Product must be set before any of those
        /// properties is read.
        /// </summary>
        public string GameID
        {
            get { return Product.GetProductDefID(); }
        }
        public string Name
        {
            get { return Product.GetProductName(); }
        }
        public Vector2 Size
        {
            get { return Product.Size; }
        }
    }
}
