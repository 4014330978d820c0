/*
 * Keeps the game's shops and vendors. Shops are built per vendor and filed into one list per team
 * (East or West), with chest shops kept in a separate list; vendors sit in one flat list and are
 * looked up by number, type and team. Every lookup returns the first match or null. It also builds
 * a hero's bound consumable slots from item preferences, falling back to default potion and bomb
 * ids. A remote debug command restocks consumables from the first chest shop. Awake must run
 * before any shop is added, because the shop lists are created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets._Inventory;
using Assets._Inventory.New;
using Assets._Network.Codes;
using Assets._Shop;
using Assets._Common;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Network.Photon;

public class ShopManager : Singleton<ShopManager>
{
	public const Single SellItemRatio = 1f;

    public List<VendorEntity> VendorList { get { return vendorList; } set { vendorList = value; } }
    public bool EnteredShop { get { return enteredShop; } set { enteredShop = value; } }
    private VendorEntity selectedVendor;
    private List<VendorEntity> vendorList = new List<VendorEntity>();
    private bool enteredShop = false;

    //East Shops
    private List<IShop> _eastShops;
    //West Shops
    private List<IShop> _westShops;
    //Chest Shops
    private List<IShop> _chestShops;

    protected override void Awake()
	{
        _eastShops = new List<IShop>();
        _westShops = new List<IShop>();
        _chestShops = new List<IShop>();

	    // Registers the "consumables" remote command. OnDestroy removes the same name, so the
	    // handler does not outlive this instance.
	    DebugConsole.RegisterRemoteCommand("consumables", RestoreConsumables);

        base.Awake();
		
	}

    protected override void OnDestroy()
    {
        DebugConsole.UnRegisterRemoteCommand("consumables");
        base.OnDestroy();
    }

    private object RestoreConsumables(string[] args, HeroMasterController heroMasterController)
    {
        var hero = heroMasterController.Hero;
        // Needs at least one chest shop and a hero. It buys the hero's preferred bomb and potion
        // from the first chest shop, paid from the hero's wallet into the consumable inventory.
        // The Buy results are not checked, so the success text is returned either way.
        if (_chestShops.Count > 0 && hero != null)
        {
            _chestShops[0].Buy(hero.HeroItemPreferences.GetItem(ShopCategory.Bombs), hero.Wallet, hero.ConsumableInventory);
            _chestShops[0].Buy(hero.HeroItemPreferences.GetItem(ShopCategory.Potions), hero.Wallet, hero.ConsumableInventory);
            return "Restored Consumables";
        }
        else
            return "Couldn't restore consumables";
    }

    public IShop AddChestShop(ChestVendor chest)
    {
        ChestShop shop = new ChestShop(chest, new ShopCategoryPreferences());
        _chestShops.Add(shop);
        return shop;
    }

    public IShop AddShop(ShopType shopType, VendorEntity vendor)
    {
        switch (shopType)
        {
            // Only ShopType.Base is handled; any other type returns null and no shop is created.
            case ShopType.Base: return AddShop(new BaseShop(vendor, null), vendor.EntityTeam);
        }

        return null;
    }


    private IShop AddShop(IShop shop, Team team)
    {
        // A shop whose team is neither East nor West is not stored, and null is returned.
        switch (team)
        {
            case Team.East:
                this._eastShops.Add(shop);
                return shop;
            case Team.West:
                this._westShops.Add(shop);
                return shop;
        }
        return null;
    }

    public List<ISlot<IBaseItem>> GenerateBindedItemSlots(HeroItemPreferences heroItemPreferences, IAttackerControllable buyer)
    {
        var bindedItems = new List<BindedItemSlot>();
        IBaseItem item;
        var currentType = ItemType.ConsumableItem;
        var currentTier = ItemTier.None;
        var category = ShopCategory.None;

        int i = 0;
        foreach (Id itemId in heroItemPreferences.Values)
        {
            Id slotId = itemId;
            // An empty preference falls back to a default id: the first slot (i == 0) gets the
            // default potion and every later slot the default bomb. Example: values [empty, empty]
            // give a potion slot at 0 and a bomb slot at 1.
            if (slotId == null || String.IsNullOrEmpty(slotId.Value))
            {
                slotId = HeroItemPreferences.GetDefaultItemIdForCategory(i == 0 ? ShopCategory.Potions : ShopCategory.Bombs);
            }

            item = PersistentSingleton<InitDataManager>.instance.GetItemById(slotId);
            // If the item is not found, type and category keep the previous slot's values
            // (ConsumableItem and None for the first slot). The tier stays None for every slot.
            if (item != null)
            {
                currentType = item.ItemType;
                category = item.ShopCategory;
            }

            // i++ numbers the slots in the order the preference values are enumerated.
            var binded = new BindedItemSlot(i++, InventorySettings.currentInstance.bindedItemSlotCapacity, slotId, currentType, currentTier, category);

            bindedItems.Add(binded);
        }
        return bindedItems.Cast<ISlot<IBaseItem>>().ToList();
    }

    public VendorEntity GetVendorByID(int id)
    {
        foreach (var vendor in this.vendorList)
        {
            // Linear scan; the first vendor whose shopNumber matches wins.
            if (vendor.shopNumber == id)
                return vendor;
        }
        return null;
    }

    public IShop GetShop(ShopType shopType, Team entityTeam)
    {
        switch (entityTeam)
        {
            case Team.East: return this._eastShops.FirstOrDefault(shop => shop.ShopType == shopType);
            case Team.West: return this._westShops.FirstOrDefault(shop => shop.ShopType == shopType);
        }
        return null;
    }

    public VendorEntity GetBaseVendor(Team entityTeam)
    {
        return VendorList.FirstOrDefault(vendor => vendor.ShopType == ShopType.Base && vendor.EntityTeam == entityTeam);
    }


    public void AddVendor(VendorEntity vendorEntity)
    {
        vendorList.Add(vendorEntity);
    }
}
