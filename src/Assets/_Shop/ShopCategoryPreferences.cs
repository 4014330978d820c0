/*
 * Keeps a serializable list of shop category preferences with lookup, add, remove and clear by
 * category. Lookups take the first entry whose category matches. AddPreference is the only path
 * that refuses a second entry for a category. The list passed to the second constructor may
 * already hold duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix;
using Assets._Shop;

namespace Assets._Shop
{
	[Serializable]
	public class ShopCategoryPreferences : IShopCategoryPreferences
	{
		public List<ShopCategoryPreference> Preferences;

		public ShopCategoryPreferences()
		{
			Preferences = new List<ShopCategoryPreference>();
		}

		public ShopCategoryPreferences(List<ShopCategoryPreference> preferences)
		{
			// Stores the caller's list reference itself, so later changes to that list show up
			// here and the reverse.
			Preferences = preferences;
		}

		#region IShopCategoryPreferences

		public IShopCategoryPreference GetPreference(ShopCategory shopCategory)
		{
			return Preferences.FirstOrDefault(pref => pref.ShopCategory == shopCategory);
		}

		public bool AddPreference(IShopCategoryPreference preference)
		{
			var existingPref = Preferences.FirstOrDefault(pref => pref.ShopCategory == preference.ShopCategory);
			if (existingPref != null)
				return false;

			// The cast requires the concrete ShopCategoryPreference type; any other implementation
			// of the interface throws InvalidCastException here, after the duplicate check has
			// already passed.
			var configuredPref = (ShopCategoryPreference) preference;
			Preferences.Add(configuredPref);
			return true;
		}

		public void RemovePreference(ShopCategory shopCategory)
		{
			// Removes every entry with that category, not just the first, so duplicates supplied
			// through the constructor are cleared too.
			Preferences.RemoveAll(pref => pref.ShopCategory == shopCategory);
		}

		public void Clear()
		{
			Preferences.Clear();
		}


		public int Count
		{
			get { return Preferences.Count; }
		}

		#endregion
	}
}
