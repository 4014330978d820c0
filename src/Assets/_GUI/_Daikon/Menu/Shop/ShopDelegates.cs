/*
 * Click callbacks for shop UI elements, each passing the clicked element so a shared handler can
 * tell which one fired.
 */
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Shop
{
    public delegate void ShopButtonChampionClicked(UIShopButtonChampion button);
    public delegate void ShopButtonBundleClicked(UIShopButtonBundle button);
    public delegate void ShopRibbonClicked(UIShopSkinsRibbonItem product);
}
