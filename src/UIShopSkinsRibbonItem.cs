/*
 * Pairs a shop product with a ribbon item type. Hero panels build one for each ribbon, and
 * PanelHeroOwnership uses the type to choose between the skin page and the statistics page.
 */
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using UnityEngine;

public class UIShopSkinsRibbonItem
{
    public UIShopSkinsRibbonItem(IOutGameShopProduct product, TypeOfItem itemType)
    {
        Product = product;
        ItemType = itemType;
    }

    public IOutGameShopProduct Product { get; private set; }

    public TypeOfItem ItemType { get; private set; }

    /// <summary>
    /// PanelHeroArmors creates Armor items, and PanelHeroOwnership creates BasicSkin and
    /// ChampionStats items.
    /// </summary>
    public enum TypeOfItem
    {
        Weapon,
        Armor,
        ChampionStats,
        ChampionLore,
        BasicSkin
    }
}
