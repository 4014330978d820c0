/*
 * Shop panel for one hero's weapons. It picks the inventory items that belong to the hero, are
 * weapons and are not hidden from the shop. It wraps each one as a weapon ribbon item and loads
 * them as ribbons. Previewing a product also downloads that product's asset onto the character
 * preview.
 */
using System.Collections.Generic;
using System.Linq;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;

namespace Assets._GUI._Daikon.Menu.Shop.Panel
{
    using Hero = Assets._OutGame.Hero;
    public class PanelHeroWeapons : PanelHero
    {
        #region Public

        #endregion

        #region Private

        protected override void ShowRibbons(Hero hero)
        {
            // Items are matched to the hero by comparing HeroDefId with the hero's entityName, so
            // items for other heroes never reach the ribbons.
            var equipmentItems = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems.Where(invitem =>
                    invitem.HeroDefId == hero.HeroInitDataValues.entityName
                    && invitem.ItemType == EquipmentItemType.Weapon
                    && !invitem.HideInShop
                ).ToList();

            var shopSkinsListItems = CopyEqItems(equipmentItems);
            LoadRibbons(shopSkinsListItems);
        }

        private static List<UIShopSkinsRibbonItem> CopyEqItems(IEnumerable<EquipmentItem> equipmentItems)
        {
            return equipmentItems.Select(equipmentItem => new UIShopSkinsRibbonItem(equipmentItem, UIShopSkinsRibbonItem.TypeOfItem.Weapon)).ToList();
        }

        protected override void ShowSkinPreview(IOutGameShopProduct product, Hero hero)
        {
            base.ShowSkinPreview(product, hero);
            // This runs after the base preview. The product must be an IOutGameShopItem for the
            // cast to succeed, and the loaded skin is handed to OnLoadSkin. Rotation is reset
            // right after the download call, not when the download finishes.
            OutGameCharacterPreview.instance.DownloadShopSkin(hero.HeroInitDataValues, string.Empty, ((IOutGameShopItem)product).GetAssetName(), OnLoadSkin);
            ShopMenu.characterRotation.ResetRotation();
        }

        #endregion
    }
}
