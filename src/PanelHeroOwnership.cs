/*
 * Provides a hero panel with exactly two ribbons, the basic skin and the champion statistics. Each
 * ribbon still opens through the base page flow, and then a local InitPage shows either SkinPage
 * or StatsPage. The preview always downloads the hero's default look, and the camera stays off
 * while the statistics page is visible.
 */
using System.Collections.Generic;
using Assets._GUI._Daikon.Menu.Shop;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using Assets._GUI._Daikon.Menu.Shop.Page;
using Assets._OutGame;
using UnityEngine;
using _GUI._Daikon.Menu.Champion;

public class PanelHeroOwnership : Assets._GUI._Daikon.Menu.Shop.Panel.PanelHero
{
    public PageHeroStatistics StatsPage;

    /// <summary>
    /// Both items wrap the hero itself, so the basic skin comes first and the statistics come
    /// second.
    /// </summary>
    protected override void ShowRibbons(Assets._OutGame.Hero hero)
    {
        var equipmentItems = new List<UIShopSkinsRibbonItem>()
                                 {
                                    new UIShopSkinsRibbonItem(hero, UIShopSkinsRibbonItem.TypeOfItem.BasicSkin),
                                    new UIShopSkinsRibbonItem(hero, UIShopSkinsRibbonItem.TypeOfItem.ChampionStats)
                                 };

        this.LoadRibbons(equipmentItems);
    }

    protected override void ShowSkinPreview(IOutGameShopProduct product, Assets._OutGame.Hero hero)
    {
        base.ShowSkinPreview(product, hero);
        // Empty asset names request the hero's default model instead of a shop item.
        OutGameCharacterPreview.instance.DownloadShopSkin(hero.HeroInitDataValues, string.Empty, string.Empty, OnLoadSkin);
        this.ShopMenu.characterRotation.ResetRotation();
    }

    /// <summary>
    /// Overload, not an override, called after OpenNewPage. For statistics it hides the skin page
    /// and fills StatsPage from the menu's current champion. Otherwise it shows SkinPage again with
    /// no tier circle. Either way the camera is turned off until a load finishes.
    /// </summary>
    protected void InitPage(UIShopSkinsRibbonItem equipmentItem)
    {
        if (equipmentItem.ItemType == UIShopSkinsRibbonItem.TypeOfItem.ChampionStats)
        {
            SkinPage.Control.Hide();
            StatsPage.Control.Show();
            StatsPage.Init(ShopMenu.CurrentChampionButton.hero);
        }
        else
        {
            StatsPage.Control.Hide();
            SkinPage.Control.Show();
            SkinPage.Initialize(equipmentItem.Product, string.Empty);
            SkinPreloader.SetActive(true);
        }

        OutGameCharacterPreview.instance.DisableCamera(false);
    }

    /// <summary>
    /// Skips the preview load while statistics are on screen.
    /// </summary>
    protected override void OnPageChangingEnd()
    {
        if (!StatsPage.Control.IsVisible)
        {
            base.OnPageChangingEnd();
        }
    }

    /// <summary>
    /// Replaces the tier ordering: ribbons follow list order, with ZOrder i and label i + 1, no
    /// tier sprite, and ribbons drawn from the menu's hero ribbon pool.
    /// </summary>
    protected override void LoadRibbons(List<UIShopSkinsRibbonItem> equipmentItems)
    {
        for (int i = 0; i < equipmentItems.Count; i++)
        {
            UIShopSkinsRibbonItem equipmentItem = equipmentItems[i];
            UIShopSkinRibbon ribbon = this.ShopMenu.GetHeroRibbon();
            ribbon.transform.localScale = Vector3.one;
            RibbonsScrollPanel.AddControl(ribbon.Control);
            RibbonsList.Add(ribbon);
            ribbon.Control.Show();
            ribbon.Control.ZOrder = i;
            string ribbonTierSpriteName = string.Empty;
            ribbon.Init(ribbonTierSpriteName, equipmentItem, ShowSkinPage, i + 1);
        }
    }

    /// <summary>
    /// OpenNewPage first fills SkinPage through the base InitPage; the overload then reworks the
    /// layout for the ribbon's item type.
    /// </summary>
    protected override void ShowSkinPage(UIShopSkinsRibbonItem ribbonItem)
    {
        InvokePageChanged();
        OpenNewPage(ribbonItem);
        InitPage(ribbonItem);
    }

    /// <summary>
    /// Also keeps the camera off when the load finishes while the statistics page is visible.
    /// </summary>
    protected override void OnLoadSkin(GameObject skin, GameObject weapon, object objInfo)
    {
        if (Control.IsVisible == false || ShopMenu.CurrentSkinPanel != this || StatsPage.Control.IsVisible)
        {
            OutGameCharacterPreview.instance.DisableCamera(false);
        }
        else
        {
            SkinPreloader.SetActive(false);
            OutGameCharacterPreview.instance.EnableCamera();
        }
    }
}
