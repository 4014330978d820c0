/*
 * Accessory page in the hero items panel. It keeps its item and owning panel so the panel can show
 * the item's tooltip, and it sizes its picture within 160 pixels.
 */
using Assets._GUI._Daikon.Menu.Shop.Panel;
using Assets._OutGame;
using UnityEngine;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public class PageBuyHeroItemAccesory : PageBuyHeroItem
    {
        public dfRichTextLabel Statistics;
        public PageBuyHeroItemTurningPage turningPage;

        private PanelHeroItems _itemsPanel;
        private EquipmentItem _item;


        public PageBuyHeroItemAccesory() {}

        protected override void Awake() {
            base.Awake();
            purchaseItemType = ProductType.RandomItem;
            maxItemSize = 160;
        }

        public void Initialize(IOutGameShopProduct product, PanelHeroItems itemsPanel)
        {
            // The as cast leaves _item null when the product is not an EquipmentItem. Both fields
            // are set before base.Initialize so that OnTooltip always sees the current item.
            _item = product as EquipmentItem;
            _itemsPanel = itemsPanel;
            base.Initialize(product, string.Empty);
        }

        public void OnTooltip()
        {
            _itemsPanel.OnTooltip(_item);
        }
    }
}
