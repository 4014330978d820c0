/*
 * Armor page variant, bought as a skin, with the picture limited to 160 pixels.
 */
namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public class PageBuyHeroItemArmor : PageBuyHeroItem
    {
        public PageBuyHeroItemArmor() { }

        protected override void Awake() {
            base.Awake();
            purchaseItemType = ProductType.Skin;
            maxItemSize = 160;
        }
    }
}
