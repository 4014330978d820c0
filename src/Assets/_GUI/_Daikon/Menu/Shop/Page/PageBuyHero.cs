/*
 * Hero purchase page base that loads a product into the page and decides which purchase controls
 * are shown when there is no price.
 */
using Assets._GUI._Daikon.Menu.Shop.Interfaces;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public abstract class PageBuyHero : PageBuy
    {

        public abstract void Initialize(IOutGameShopProduct product, string tierCircleSpriteName);

        /// <summary>
        /// Points CurrentProduct at the new product first, so that SetPrices runs against it. The
        /// description label is optional and is skipped when it is not assigned.
        /// </summary>
        protected void Init(IOutGameShopProduct product) {
            CurrentProduct.ChangeProduct(product);

            Title.Text = product.GetProductName();
            if (Description != null)
                Description.Text = product.GetProductDescription();
            SetPrices();
        }


        /// <summary>
        /// Shown state for an item that cannot be bought: both pay buttons are hidden and the Owned
        /// marker is shown. PayCash may be unassigned, but PayGame is not checked.
        /// </summary>
        protected override void SetPricesHide()
        {
            if (PayCash != null)
                PayCash.Hide();
            PayGame.Hide();
            Owned.Show();
        }

    }
}
