using System;
using System.Collections.Generic;

namespace Assets._Shop
{
    /// <summary>
    /// Price increases a shop applies in one category to synergy items and to their coatings.
    /// </summary>
    [Serializable]
    public class ShopCategoryPreference : IShopCategoryPreference
    {
        public ShopCategory shopCategory;
        public List<float> synergyItemPricesIncrease = new List<float>();
        public List<float> coatingSynergyItemPricesIncrease = new List<float>();

        public ShopCategory ShopCategory
        {
            get { return shopCategory; }
        }

        public List<float> SynergyItemPricesIncrease
        {
            get { return synergyItemPricesIncrease; }
        }

        public List<float> CoatingSynergyItemPricesIncrease
        {
            get { return coatingSynergyItemPricesIncrease; }
        }
    }
}
