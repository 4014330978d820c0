/*
 * Chooses the next item a bot hero should buy from its shopping list, picking a random shop page
 * by the list's page chances and then an item on that page.
 */
namespace Assets._AI.Shopping
{
    using System.Collections.Generic;
    using Assets._Common;
    using Assets._Shop;
    using UnityEngine;

    class ShopItemChooserAi : MonoBehaviour
    {
        private BotShopList shoppingList;

        private IHeroControllable hero;

        private List<BotShopList.ShopPage> availablePages = new List<BotShopList.ShopPage>
                                                                {
                                                                    BotShopList.ShopPage.Damage, BotShopList.ShopPage.Defense,
                                                                    BotShopList.ShopPage.Magic
                                                                };

        public ShopItemChooserAi Initialize(BotShopList shoppingList, IHeroControllable hero)
        {
            this.shoppingList = shoppingList;
            this.hero = hero;
            return this;
        }

        public Id RollNewItemToBuy(BaseShop shop)
        {
            // Repeats until a page yields an item. Pages with no items are removed from
            // availablePages, a field, so they stay removed for later calls, and null comes back
            // once none remain.
            while (true)
            {
                if (this.availablePages.IsEmptyOrNull())
                    return null;

                BotShopList.ShopPage page = this.shoppingList.itemPageChances.GetRandomPage(this.availablePages);

                Id currentItem = null;
                foreach (var shopItem in this.shoppingList.items)
                {
                    if (shopItem.Page == page)
                    {
                        currentItem = shopItem.GetId();
                        if (shop.CanAddItem(shopItem.GetId(), this.hero.Wallet, this.hero.Inventory))
                            break;
                    }
                }

                // The first item on the page that the shop can add is returned; if none can be
                // added, currentItem holds the last item on the page and is returned all the same.
                if (currentItem != null)
                    return currentItem;

                this.availablePages.Remove(page);
            }
        }
    }

}
