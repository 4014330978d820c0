/*
 * Builds an armor ribbon list for a hero. It takes the inventory items whose HeroDefId matches the
 * hero's entity name, whose type is Armor and that are not hidden in the shop, wraps each one as
 * an Armor ribbon item, and passes the list to the base tier-ordered LoadRibbons. Its preview
 * downloads the selected item's asset onto the hero and resets the character rotation.
 */
using System.Collections.Generic;
using System.Linq;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;

namespace Assets._GUI._Daikon.Menu.Shop.Panel
{
    using Hero = Assets._OutGame.Hero;
    public class PanelHeroArmors : PanelHero
    {
        protected override void ShowRibbons(Hero hero)
        {
            var equipmentItems = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems.Where(
                    invitem => invitem.HeroDefId == hero.HeroInitDataValues.entityName
                    && invitem.ItemType == EquipmentItemType.Armor
                    && !invitem.HideInShop)
                .ToList();

            List<UIShopSkinsRibbonItem> shopSkinsRibbonItems = CopyEqItems(equipmentItems);

            this.LoadRibbons(shopSkinsRibbonItems);
        }

        protected override void ShowSkinPreview(IOutGameShopProduct product, Hero hero)
        {
            base.ShowSkinPreview(product, hero);
            // The product is cast to IOutGameShopItem to get the asset name; OnLoadSkin decides
            // whether the camera comes back on.
            OutGameCharacterPreview.instance.DownloadShopSkin(hero.HeroInitDataValues, ((IOutGameShopItem)product).GetAssetName(), string.Empty, OnLoadSkin);
            this.ShopMenu.characterRotation.ResetRotation();
        }


        /// <summary>
        /// Wraps each equipment item one-to-one, keeping the input order.
        /// </summary>
        private static List<UIShopSkinsRibbonItem> CopyEqItems(IEnumerable<EquipmentItem> equipmentItems)
        {
            return
                equipmentItems.Select(
                    equipmentItem =>
                    new UIShopSkinsRibbonItem(equipmentItem, UIShopSkinsRibbonItem.TypeOfItem.Armor)).ToList();
        }
    }
}
