/*
 * Shop page for hero lore that adds nothing to Page.
 */
using UnityEngine;


namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public class PageHeroLore : Page
    {
        public PageHeroLore()
            : base()
        {

        }
     }
}
