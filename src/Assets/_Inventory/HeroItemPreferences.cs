/*
 * Keeps one preferred shop item Id per ShopCategory in a Hashtable, with built-in fallbacks for
 * potions and bombs. AddItem never overwrites a category and stores an empty Id in place of null.
 * GetItemOrFirstPossible treats an empty Id like a missing entry and substitutes the category
 * default. Keys and Values hand out the table's own collections.
 */
using System.Collections;

using Assets._Common;
using Assets._Shop;

namespace Assets._Inventory{

    public class HeroItemPreferences{

        public HeroItemPreferences(){ 
            _prefferedItems = new Hashtable();
        }

        private Hashtable _prefferedItems;

        public Id GetItem(ShopCategory category){
            // The Hashtable indexer returns null for a missing key, so this yields null rather
            // than throwing.
            return (Id)_prefferedItems[category];
        }

        public static Id GetDefaultItemIdForCategory(ShopCategory category){
            if (category == ShopCategory.Potions)
                return new Id("GreenHealingPotionNormal");
            if (category == ShopCategory.Bombs)
                return new Id("GrapeshotAreaTarget");
            // Categories other than potions and bombs have no default.
            return null;
        }

        public Id GetItemOrFirstPossible(ShopCategory category){
            var rv = (Id)_prefferedItems[category];
            // Example: after AddItem(Bombs, null) the stored Id is empty, so this returns
            // "GrapeshotAreaTarget". For a category without a default the result can still be
            // null.
            if (rv == null || string.IsNullOrEmpty(rv.Value))
                rv = GetDefaultItemIdForCategory(category);
            return rv;
        }

        public ICollection Keys{
            get { return _prefferedItems.Keys; }
        }

        public ICollection Values { 
            get{ return _prefferedItems.Values; }
        }

        public bool AddItem(ShopCategory category, Id itemId){
            // The first registration wins, and a duplicate returns false.
            if (_prefferedItems.ContainsKey(category))
                return false;

            _prefferedItems.Add(category, itemId != null ? itemId : new Id(string.Empty));
            return true;
        }

        public void RemoveItem(ShopCategory category){
            if (_prefferedItems.ContainsKey(category))
                _prefferedItems.Remove(category);
        }

    }

}
