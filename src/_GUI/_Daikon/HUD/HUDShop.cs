/*
 * Runs the in-game item shop panel. At start it collects the weapon, garment and talisman slot
 * widgets from the tab hierarchy, and once the game starts it binds them to the team's base shop
 * items. From then on it keeps each slot's bought, affordable and locked state in step with the
 * local hero's inventory and wallet. Data flows from the shop into the slots through SetupSlots,
 * from the inventory into slot state through ResetSlots and the tree-lock pass, and out again when
 * BuyItem sends a purchase request through the input dispatcher. Most refreshes act only on the
 * currently selected category, and pad input gets its own selection, wrap-around navigation and
 * tab cycling.
 */
using Assets._GUI.HUD.Shop;
using Assets._Common;
using Assets._Manager;
using Assets._Shop;
using Assets._Inventory.New;
using Assets._Debug;
using Assets.game;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System;
using New = Assets._Inventory.New;

namespace _GUI._Daikon.HUD
{
    public class HUDShop : HUDElement
    {
        public string YellowButtonName = string.Empty;
        public string GreenButtonName = string.Empty;
        public string RedButtonName = string.Empty;
        public string GrayButtonName = string.Empty;
        public string ResourcesIconsDir = "StatsIcons";

        /// <summary>
        /// Raised at the end of Show and Hide. Hide runs from Start, so subscribers also receive
        /// onHideShop during startup.
        /// </summary>
        public static event Action onShowShop;
        public static event Action onHideShop;

        /// <summary>
        /// Static flag set only through LockCameraForShop and UnlockCameraForShop in this class,
        /// and shared by every HUDShop instance.
        /// </summary>
        public static bool LockCamera { get; set; }

        /// <summary>
        /// All-zero statistics, initialized in Start and passed as the "new" side of
        /// RichTextStatsList, so the equipped summary lists current totals without comparison
        /// colouring.
        /// </summary>
        private Statistics emptyStats = new Statistics();

        public dfControl Container;
        public dfRichTextLabel CurrentlyEquipedDescription;
        public dfRichTextLabel UpgradeToDescription;
        public dfLabel CurrentMoney;
        public HUDItemTooltip ItemTooltip;
        /// <summary>
        /// Category of the shown tab. Most refreshes (slot reset, affordability, descriptions,
        /// highlights) act only on this category.
        /// </summary>
        public ShopCategory CurrentSelectedCategory;

        /// <summary>
        /// Filled once in Start from the tab hierarchy, in hierarchy order. That order decides
        /// which slot receives which shop item and the order of pad navigation.
        /// </summary>
        private List<HUDShopSlot> _weaponHUDSlots = null;
        private List<HUDShopSlot> _armorHUDSlots = null;
        private List<HUDShopSlot> _talismanHUDSlots = null;
        [HideInInspector]
        public HUDShopSlot CurrentSelectedSlot = null;
        private BaseShop _supportedShop = null;
        private IHeroControllable _localHero = null;
        private New.Inventory _localHeroInventory = null;
        /// <summary>
        /// Set by the players-unlocked event; BuyItem refuses every purchase until then.
        /// </summary>
        private bool _playerUnlocked = false;
        private dfTabstrip _tabStrip = null;
        public dfControl ASprite;
        public dfControl BSPrite;
        public dfTextureSprite tutorialShopSupport;
        public static bool Debug = false;

        protected override void Start()
        {
            GameModes = AllVisibleGameModes();

            emptyStats.Initialize();
            // The lists must exist before GetHUDTabs, because AddSlotsToList appends the found
            // slots into them and would throw on a null list.
            InitializeLists();
            GetHUDTabs();
            // Slots are bound to items only when the game start event fires, since binding needs
            // loaded init data, the shop manager and the local hero.
            GameManager.instance.onGameStartEvent += new System.Action(InitializeSlots);
            GameManager.instance.onPlayersUnlockedEvent += new System.Action(OnPlayerUnlock);
            _tabStrip = GetComponentInChildren<dfTabstrip>();
            ASprite.Hide();

            base.Start();
            // Hide clears any highlight and raises onHideShop, so the panel starts closed.
            Hide();
        }

        protected void OnDestroy()
        {
            // The Unity object check skips GameManager when it has already been destroyed during
            // teardown. Removing a newly created delegate still detaches the handler, because
            // delegate equality compares target and method.
            if (GameManager.instance)
            {
                GameManager.instance.onGameStartEvent -= new System.Action(InitializeSlots);
                GameManager.instance.onPlayersUnlockedEvent -= new System.Action(OnPlayerUnlock);
            }
            if (_localHeroInventory != null)
            {
                _localHeroInventory.OnInventoryChanged -= new New.InventoryChangeHandler(UpdateHUDShopItemsAvailability);
            }
        }

        private void OnPlayerUnlock()
        {
            _playerUnlocked = true;
        }


        /// <summary>
        /// Returns quietly while any required manager or data is missing, and logs an error only if
        /// the local hero already exists at that point. The order matters: SetupLocals supplies
        /// _localHero, SetupBaseShop uses it to pick the team's shop, and SetupSlots reads items
        /// from that shop.
        /// </summary>
        private void InitializeSlots()
        {
            if (PersistentSingleton<InitDataManager>.instance == null || !PersistentSingleton<InitDataManager>.instance.DataLoaded || ShopManager.instance == null || PlayerManager.instance == null || PlayerManager.instance.LocalHero == null)
            {
                if (PlayerManager.instance != null && PlayerManager.instance.LocalHero != null) UnityEngine.Debug.LogError("Can't initialize HUDShop");
                return;
            }
            CurrentSelectedCategory = ShopCategory.Weapon;
            SetupLocals();
            SetupBaseShop();
            SetupSlots();
            Hide();
        }

        public void HideTooltip()
        {
            ItemTooltip.Hide();
        }

        public void OnTabStripSelect(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (control != null)
            {
                if (_localHero != null && _localHeroInventory != null)
                {
                    if (_localHeroInventory != null)
                    {
                        // Controls without a HUDShopTab component are ignored.
                        HUDShopTab tab = control.gameObject.GetComponent<HUDShopTab>();
                        if (tab == null)
                        {
                            return;
                        }
                        // Work happens only when the category actually changes, so reselecting the
                        // current tab does nothing. The old selection and preview are cleared
                        // before the new category's summary and slot states are rebuilt.
                        if (CurrentSelectedCategory != tab.ShopCategory)
                        {
                            DisableHighlight();
                            ClearUpgradeToDescription();
                            CurrentSelectedCategory = tab.ShopCategory;
                            UpdateCollectedItemsDescription();
                            UpdateSlots();
                        }
                    }
                }
            }
        }

        private void SetupLocals()
        {
            _localHero = PlayerManager.instance.LocalHero;
            if (_localHero != null)
            {
                _localHeroInventory = _localHero.Inventory as New.Inventory;
                // After this, every wallet cash change refreshes affordability and every inventory
                // change rebuilds slot states.
                _localHero.Wallet.AddCashChangedDelegate(UpdateHUDShopItemsPurchasability);
            }
            if (_localHeroInventory != null)
            {
                _localHeroInventory.OnInventoryChanged += new New.InventoryChangeHandler(UpdateHUDShopItemsAvailability);
            }
        }

        private void SetupBaseShop()
        {
            if (_localHero == null)
            {
                return;
            }
            // The shop is chosen by the hero's team. The cast yields null for a shop that is not a
            // BaseShop, and SetupSlots then logs "No shop found".
            _supportedShop = ShopManager.instance.GetShop(ShopType.Base, _localHero.EntityTeam) as BaseShop;
        }

        private void SetupSlots()
        {
            SetupSlots(ShopCategory.Weapon);
            SetupSlots(ShopCategory.Garment);
            SetupSlots(ShopCategory.Talisman);
            UpdateSlots();
        }

        /// <summary>
        /// Rebuilds one category's bought state from scratch. Every slot is reset first. Then each
        /// inventory item whose Id matches a slot's item marks that slot bought and lights its
        /// highlight chain. Finally all bought slots get the full-slot highlight. Inventory items
        /// from other categories find no match and are skipped.
        /// </summary>
        private void ResetSlots(ShopCategory shopCategory)
        {
            if (_localHeroInventory == null)
            {
                return;
            }
            List<HUDShopSlot> hudSlots = GetSlots(shopCategory);
            List<IBaseItem> inventoryItems = _localHeroInventory.Items;
            foreach (HUDShopSlot slot in hudSlots)
            {
                slot.Reset();
            }
            IBaseItem inventoryItem;
            for (int j = 0; j < inventoryItems.Count; j++)
            {
                inventoryItem = inventoryItems[j];
                HUDShopSlot slot = hudSlots.FirstOrDefault(delegate(HUDShopSlot slot7 ) { return slot7.Item != null && slot7.Item.Id == inventoryItem.Id; });
                if (slot != null)
                {
                    slot.ItemBought = true;
                    slot.DisplayHighlightChainToChildren();
                }
            }
            DisplayFullSlotsHighlight(shopCategory);
        }

        /// <summary>
        /// Marks bought the slots whose item Id is held in the inventory slots of this category,
        /// skipping empty inventory slots (null ItemId). Unlike ResetSlots, it sets no highlights.
        /// </summary>
        private void SetupBoughtSlots(ShopCategory shopCategory)
        {
            if (_localHeroInventory == null)
            {
                return;
            }
            List<ISlot<IBaseItem>> inventorySlots = _localHeroInventory.GetSlotsByCategory(shopCategory);
            List<HUDShopSlot> hudSlots = GetSlots(shopCategory);
            HUDShopSlot slot = null;
            for (int i = 0; i < inventorySlots.Count; i++)
            {
                if (inventorySlots[i].ItemId != null)
                {
                    slot = hudSlots.FirstOrDefault(delegate(HUDShopSlot slot8) { return slot8.Item != null && slot8.Item.Id == inventorySlots[i].ItemId; });
                    if (slot != null)
                    {
                        slot.ItemBought = true;
                    }
                }
            }
        }

        /// <summary>
        /// Tiers are bound in order Basic, Advanced, Peak, and then items the hero already owns are
        /// marked bought.
        /// </summary>
        private void SetupSlots(ShopCategory shopCategory)
        {
            SetupSlots(shopCategory, ItemTier.Basic);
            SetupSlots(shopCategory, ItemTier.Advanced);
            SetupSlots(shopCategory, ItemTier.Peak);
            SetupBoughtSlots(shopCategory);
        }

        /// <summary>
        /// Matches shop items to one tier's HUD slots greedily. For each slot in list order it
        /// takes the first item that has parent or child links, has not gone to an earlier slot,
        /// and passes SameParents. Items with no links are never placed, and a slot with no
        /// candidate is left unbound. Each slot receives a ShallowCopy. Example: slots S1 and S2,
        /// items X and Y that both fit both slots: S1 gets X and S2 gets Y.
        /// </summary>
        private void SetupSlots(ShopCategory shopCategory, ItemTier itemTier)
        {
            if (_supportedShop == null)
            {
                DebugManager.LogWarning("[HUDShop] No shop found!");
                return;
            }

            List<IItem> items = _supportedShop.GetItems(shopCategory, itemTier).ToList<IItem>();
            List<HUDShopSlot> hudItems = GetSlots(shopCategory, itemTier);
            List<IItem> usedItems = new List<IItem>();

            for (int i = 0; i < hudItems.Count; i++)
            {
                for (int j = 0; j < items.Count(); j++)
                {
                    if ((items[j].ParentIds != null && items[j].ParentIds.Count > 0) || (items[j].ChildrenIds != null && items[j].ChildrenIds.Count > 0))
                    {
                        if (usedItems.Find(delegate(IItem itemek) { return itemek.Id == items[j].Id; }) == null && hudItems[i].SameParents(items[j]))
                        {
                            hudItems[i].Initialize(items[j].ShallowCopy(), this);
                            usedItems.Add(items[j]);
                            break;
                        }
                    }


                }
            }
        }

        /// <summary>
        /// An unknown category gets a fresh empty list, so callers see no slots.
        /// </summary>
        private List<HUDShopSlot> GetSlots(ShopCategory shopCategory)
        {
            switch (shopCategory)
            {
                case ShopCategory.Weapon:
                    return _weaponHUDSlots;
                case ShopCategory.Garment:
                    return _armorHUDSlots;
                case ShopCategory.Talisman:
                    return _talismanHUDSlots;
                default:
                    return new List<HUDShopSlot>();
            }
        }

        /// <summary>
        /// The first Basic slot acts as the root of the category's upgrade tree; the lock pass and
        /// Peak purchases start from it.
        /// </summary>
        private HUDShopSlot GetRootSlot(ShopCategory shopCategory)
        {
            return GetSlots(shopCategory).FirstOrDefault(delegate(HUDShopSlot slot) { return slot.ItemTier == ItemTier.Basic; });
        }

        /// <summary>
        /// Also filters on each slot's own ShopCategory, so a slot placed under the wrong tab is
        /// left out.
        /// </summary>
        private List<HUDShopSlot> GetSlots(ShopCategory shopCategory, ItemTier itemTier)
        {
            return GetSlots(shopCategory).Where(delegate(HUDShopSlot hudSlot) { return hudSlot.ShopCategory == shopCategory && hudSlot.ItemTier == itemTier; }).ToList();
        }

        private HUDShopSlot GetSlot(ShopCategory shopCategory, ItemTier itemTier, Id itemId)
        {
            return GetSlots(shopCategory, itemTier).FirstOrDefault(delegate(HUDShopSlot slot) { return slot.Item != null && slot.Item.Id == itemId; });
        }

        private void InitializeLists()
        {
            _weaponHUDSlots = new List<HUDShopSlot>();
            _armorHUDSlots = new List<HUDShopSlot>();
            _talismanHUDSlots = new List<HUDShopSlot>();
        }

        /// <summary>
        /// Looks at the direct children of the first tab container and takes the first HUDShopTab
        /// under each. Tabs whose category is not one of the three known ones add nothing.
        /// </summary>
        private void GetHUDTabs()
        {
            HUDShopTab hudShopTab;
            dfTabContainer tabContainer = GetComponentInChildren<dfTabContainer>();
            if (tabContainer == null)
            {
                return;
            }
            foreach (Transform item in tabContainer.transform)
            {
                hudShopTab = item.gameObject.GetComponentInChildren<HUDShopTab>();
                if (hudShopTab != null)
                {
                    AddSlots(hudShopTab);
                }
            }
        }

        public void OnBottomIconClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (CurrentSelectedSlot != null)
            {
                CurrentSelectedSlot.BuyItem();
            }
        }

        private void AddSlots(HUDShopTab tab)
        {
            switch (tab.ShopCategory)
            {
                case ShopCategory.Weapon:
                    AddSlotsToList(tab, _weaponHUDSlots);
                    break;
                case ShopCategory.Garment:
                    AddSlotsToList(tab, _armorHUDSlots);
                    break;
                case ShopCategory.Talisman:
                    AddSlotsToList(tab, _talismanHUDSlots);
                    break;
            }
        }

        /// <summary>
        /// Each direct child of the tab contributes at most one slot: the first HUDShopSlot found
        /// under it.
        /// </summary>
        private void AddSlotsToList(HUDShopTab tab, List<HUDShopSlot> slotList)
        {
            foreach (Transform item in tab.transform)
            {
                HUDShopSlot hudShopSlot = item.gameObject.GetComponentInChildren<HUDShopSlot>();
                if (hudShopSlot != null)
                {
                    slotList.Add(hudShopSlot);
                }
            }
        }

        /// <summary>
        /// Returns false while the shop, item or hero is missing, or before players are unlocked.
        /// The slot is marked bought and its tier disabled before the request is dispatched, so the
        /// panel shows the purchase at once. When the inventory changes,
        /// UpdateHUDShopItemsAvailability rebuilds the state from the inventory.
        /// </summary>
        public bool BuyItem(IItem item)
        {
            if (_supportedShop == null || item == null || _localHero == null || !_playerUnlocked)
            {
                return false;
            }

            HUDShopSlot hudSlot = GetSlot(item.ShopCategory, item.ItemTier, item.Id);

            hudSlot.ItemBought = true;

            ClearUpgradeToDescription();
            // Buying one item disables every slot of that tier in the category, including the slot
            // just bought.
            DisableSlotsInTier(hudSlot.ShopCategory, hudSlot.ItemTier);
            // A Peak purchase turns off the root's arrow and shows the full highlight on all
            // bought slots. If the category has no Basic root, the method returns false here,
            // before the request is dispatched.
            if (hudSlot.ItemTier == ItemTier.Peak)
            {
                HUDShopSlot baseSlot = GetRootSlot(hudSlot.ShopCategory);
                if (baseSlot == null)
                {
                    return false;
                }
                baseSlot.DisableArrow();
                DisplayFullSlotsHighlight(hudSlot.ShopCategory);
            }
            DisableHighlight();
            PlayerManager.InputDispatcher.BuyItem(item.Id, (VendorEntity)_supportedShop.Vendor);
            UpdateHUDShopItemsPurchasability();
            UpdateShopCategoryLockState(CurrentSelectedCategory);
            return true;
        }

        /// <summary>
        /// Only shows the full-slot highlight on bought slots; it never hides it on the others.
        /// </summary>
        private void DisplayFullSlotsHighlight(ShopCategory shopCategory)
        {
            List<HUDShopSlot> slots = GetSlots(shopCategory);
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].ItemBought)
                {
                    slots[i].FullSlotHighlight.Show();
                }
            }
        }


        public void ClearUpgradeToDescription()
        {
            UpgradeToDescription.Text = " ";
        }

        /// <summary>
        /// Inventory change callback. Bought states are rebuilt for the shown category, but the
        /// lock tree is updated for the changed slot's category, which may belong to another tab.
        /// </summary>
        private void UpdateHUDShopItemsAvailability(ISlot<IBaseItem> slot, InventoryAction action)
        {
            ResetSlots(CurrentSelectedCategory);
            if (_localHero != null)
            {
                UpdateShopCategoryLockState(slot.ShopCategory);
            }
            UpdateHUDShopItemsPurchasability();
            UpdateCollectedItemsDescription();
        }

        /// <summary>
        /// Fills the equipped panel. It lists the current category's stat totals uncoloured (the
        /// new side is all zero), then the description of each equipped item in that category, one
        /// per line.
        /// </summary>
        private void UpdateCollectedItemsDescription()
        {
            if (_localHeroInventory == null)
            {
                return;
            }
            Statistics combinedStatistics = GetInventoryStatsFromCategory(CurrentSelectedCategory);
            StringBuilder itemDescription = RichTextStatsList(combinedStatistics, emptyStats, false, StatisticDisplayType.Increase);
            foreach (ISlot<IBaseItem> slotik in _localHeroInventory.Slots)
            {
                if (slotik.Item != null && slotik.ShopCategory == CurrentSelectedCategory)
                {
                    itemDescription.Append("\n").Append(slotik.Item.Description);
                }
            }
            CurrentlyEquipedDescription.Text = itemDescription.ToString();
            CurrentlyEquipedDescription.PerformLayout();
        }

        /// <summary>
        /// Sums the statistics of all occupied inventory slots in the category, starting from an
        /// initialized zero set, so an empty category yields all zeros.
        /// </summary>
        private Statistics GetInventoryStatsFromCategory(ShopCategory shopCategory)
        {
            List<ISlot<IBaseItem>> slots = _localHeroInventory.GetSlotsByCategory(shopCategory);
            Statistics overallStats = new Statistics();
            overallStats.Initialize();
            foreach (ISlot<IBaseItem> slotik in slots)
            {
                if (slotik.Item != null)
                {
                    overallStats = Statistics.SumStats(overallStats, slotik.Item.Statistics);
                }
            }
            return overallStats;
        }

        /// <summary>
        /// Writes at most one rich-text line per StatisticType: an icon, the display name and a
        /// value. Magnitudes up to 0.0001 count as zero. With isColorised and a nonzero new value,
        /// the line compares old with new, in red for negative-valued statistics and green
        /// otherwise. Failing that, a nonzero old value is shown alone against 0. Example:
        /// colourised, old attack 10, new 0: the new value is zero, so the uncoloured old line is
        /// written.
        /// </summary>
        public static StringBuilder RichTextStatsList(Statistics oldStatistics, Statistics newStatistics, bool isColorised, StatisticDisplayType displayType)
        {
            StringBuilder stringBuiler = new StringBuilder();
            Statistics emptyStats = new Statistics();
            emptyStats.Initialize();
            oldStatistics = Statistics.SumStats(emptyStats, oldStatistics);
            Array values = Enum.GetValues(typeof(StatisticType));
            foreach (StatisticType type in values)
            {
                Statistic newStat = newStatistics.GetStatistic(type);
                Statistic oldStat = oldStatistics.GetStatistic(type);
                if (Mathf.Abs(newStat.Value) > 0.0001f && isColorised)
                {
                    stringBuiler.Append("<img src=\"").Append(GetIconForStatistic(type, PlayerManager.instance.LocalHero.SkillEnergyType)).Append("\"/> ").Append(newStat.TypeToString(PlayerManager.instance.LocalHero.SkillEnergyType)).Append(": ").Append(
                        newStat.IsNegativeValued ? "<font color=red>" : "<font color=green>").Append(
                        Statistic.ValueToString(oldStat.Value, newStat.Value, type, displayType, newStat.GivesPercent)).Append("</font>").Append("<br/>");
                }
                else if (Mathf.Abs(oldStat.Value) > 0.0001f)
                {
                    // The percent flag is taken from newStat even in this old-value branch.
                    stringBuiler.Append("<img src=\"").Append(GetIconForStatistic(type, PlayerManager.instance.LocalHero.SkillEnergyType)).Append("\"/> ").Append(oldStat.TypeToString(PlayerManager.instance.LocalHero.SkillEnergyType)).Append(": ").Append(
                        Statistic.ValueToString(oldStat.Value, 0.0f, type, displayType, newStat.GivesPercent)).Append("<br/>");
                }
            }
            return stringBuiler;
        }

        /// <summary>
        /// Mana and ManaRegen icons depend on the hero's energy type and fall back to the mana
        /// icons for any other energy type. Every other statistic uses its enum name.
        /// </summary>
        private static string GetIconForStatistic(StatisticType type, EnergyType energyType)
        {
            if (type == StatisticType.Mana)
            {
                switch (energyType)
                {
                    case EnergyType.Mana:
                        return "Mana";
                    case EnergyType.Stamina:
                        return "stamina";
                    case EnergyType.Focus:
                        return "focus";
                }
                return "Mana";
            }
            if (type == StatisticType.ManaRegen)
            {
                switch (energyType)
                {
                    case EnergyType.Mana:
                        return "ManaRegen";
                    case EnergyType.Stamina:
                        return "stamina-regen";
                    case EnergyType.Focus:
                        return "focus-regen";
                }
                return "ManaRegen";
            }
            return "" + type;
        }

        /// <summary>
        /// Preview of a candidate purchase. It shows the current category totals compared in colour
        /// against the item's stats, then the equipped items' descriptions, then the candidate's
        /// description in green. It reads _localHeroInventory directly, so InitializeSlots must
        /// have succeeded first.
        /// </summary>
        public void ShowSelectedItemDescription(IItem item)
        {
            StringBuilder allDescription = RichTextStatsList(GetInventoryStatsFromCategory(CurrentSelectedCategory), item.Statistics, true, StatisticDisplayType.Increase);
            foreach (ISlot<IBaseItem> slotik in _localHeroInventory.Slots)
            {
                if (slotik.Item != null && slotik.ShopCategory == CurrentSelectedCategory)
                {
                    allDescription.Append("<br/>").Append(slotik.Item.Description);
                }
            }
            allDescription.Append("<br/>").Append("<font color=green>").Append(item.Description).Append("</font>");
            UpgradeToDescription.Text = allDescription.ToString();
        }

        /// <summary>
        /// Does nothing while IsVisible is false. Otherwise it updates the cash label and the
        /// current category's affordability, and on pad input it keeps an item selected.
        /// </summary>
        private void UpdateHUDShopItemsPurchasability()
        {
            if (!IsVisible)
                return;
            UpdateCash();
            UpdateHUDShopItemsPurchasability(CurrentSelectedCategory);
            SelectItemOnPadControll();
        }

        private void UpdateSelectedSlot()
        {
            if (CurrentSelectedSlot != null)
            {
                CurrentSelectedSlot.ShowChainHighlight();
            }
        }

        private void UpdateCash()
        {
            if (_localHero == null)
            {
                return;
            }
            // Cash is floored for display: 149.9 shows as "149".
            CurrentMoney.Text = Mathf.FloorToInt(_localHero.Wallet.Cash).ToString();
        }

        /// <summary>
        /// Bought slots are not rechecked. Every other bound slot gets CanAfford from the shop,
        /// which is given both the wallet and the inventory.
        /// </summary>
        private void UpdateHUDShopItemsPurchasability(ShopCategory shopCategory)
        {
            if (_localHero == null)
            {
                return;
            }
            List<HUDShopSlot> slots = GetSlots(shopCategory);
            foreach (HUDShopSlot slot in slots)
            {
                if (slot != null && slot.Item != null)
                {
                    if (slot.ItemBought)
                    {
                        slot.ItemBought = true;
                    }
                    else
                    {
                        slot.CanAfford = _supportedShop.CanAffordItem(slot.Item.Id, _localHero.Wallet, _localHeroInventory);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the upgrade tree depth-first, so each parent's flags are set before its children
        /// read them. A Basic slot only has IsUnabledToBuyYet cleared. A higher slot is
        /// IsUnabledToBuy when all of its parents are (also true with no parents, since All is true
        /// on empty) or when a tier sibling is bought and it is not. Otherwise it stays
        /// IsUnabledToBuyYet until a parent is bought, and again once any slot in its tier is
        /// bought.
        /// </summary>
        private void UpdateShopCategoryTreeLock(HUDShopSlot slot)
        {
            if (slot.ItemTier == ItemTier.Basic)
            {
                slot.IsUnabledToBuyYet = false;
            }
            else
            {
                // Example, with a bought Basic root whose IsUnabledToBuy is false and Advanced
                // children A and B: before either is bought, both are open. After A is bought, B
                // becomes IsUnabledToBuy, and A stays unlocked but IsUnabledToBuyYet because its
                // own tier now has a bought slot.
                slot.IsUnabledToBuy = slot.Parents.All(delegate(HUDShopSlot slotek) { return slotek.IsUnabledToBuy; }) || !slot.ItemBought && GetSlots(slot.ShopCategory, slot.ItemTier).Exists(delegate(HUDShopSlot slotunio) { return slotunio.ItemBought; });
                if (!slot.IsUnabledToBuy)
                {
                    slot.IsUnabledToBuyYet = !slot.Parents.Any(delegate(HUDShopSlot slotek) { return slotek.ItemBought; }) || GetSlots(slot.ShopCategory, slot.ItemTier).Exists(delegate(HUDShopSlot slotunio) { return slotunio.ItemBought; });
                }
            }
            foreach (HUDShopSlot slot7 in slot.Children)
            {
                UpdateShopCategoryTreeLock(slot7);
            }
        }

        /// <summary>
        /// Does nothing until InitializeSlots has set the hero and inventory. The current tab is
        /// refreshed before onShowShop is raised, and on pad input the first selectable slot is
        /// selected.
        /// </summary>
        public override void Show()
        {
            if (_localHero == null || _localHeroInventory == null)
            {
                return;
            }
            Container.Show();
            UpdateSlots();
            ClearUpgradeToDescription();
            UpdateCollectedItemsDescription();

            if (HUDShop.onShowShop != null)
            {
                HUDShop.onShowShop();
            }


            if (InputManager.InputType == InputType.Pad)
            {
                SelectFirstSelectableItem();
            }
        }

        private void SelectItemOnPadControll()
        {
            if (InputManager.InputType == InputType.Pad)
            {
                SelectFirstPossibleItem(CurrentSelectedCategory);
            }
        }

        /// <summary>
        /// Tries tiers in ascending order of their enum values. Within a tier the current selection
        /// wins if it belongs there; otherwise the first slot that is neither locked nor bought is
        /// taken. The first tier with a result ends the search, and that slot's description is
        /// shown.
        /// </summary>
        private void SelectFirstPossibleItem(ShopCategory shopCategory)
        {
            Array values = Enum.GetValues(typeof(ItemTier));
            HUDShopSlot firstPossibleSlot = null;
            foreach (int value in values)
            {
                firstPossibleSlot = SelectFirstPossibleItem(shopCategory, (ItemTier)value);
                if (firstPossibleSlot != null)
                {
                    break;
                }
            }
            if (firstPossibleSlot != null)
            {
                firstPossibleSlot.ShowItemDescription();
            }
        }

        private HUDShopSlot SelectFirstPossibleItem(ShopCategory shopCategory, ItemTier itemTier)
        {
            List<HUDShopSlot> slots = GetSlots(shopCategory, itemTier);
            if (slots.Find(delegate(HUDShopSlot slot) { return slot == CurrentSelectedSlot; }) != null)
            {
                return CurrentSelectedSlot;
            }
            return slots.FirstOrDefault(delegate(HUDShopSlot sl) { return !sl.IsUnabledToBuy && !sl.ItemBought; });
        }

        /// <summary>
        /// Clears the selection and the highlights of the current category only, and hides the pad
        /// A prompt. Hide, tab switches and purchases all pass through here.
        /// </summary>
        public void DisableHighlight()
        {
            CurrentSelectedSlot = null;
            List<HUDShopSlot> slots = GetSlots(CurrentSelectedCategory);
            foreach (HUDShopSlot slot in slots)
            {
                slot.DisableHighlight();
            }
            ASprite.Hide();
        }

        private void UpdateSlots()
        {
            // Order matters: bought states first, then the lock tree that reads them, then
            // affordability.
            ResetSlots(CurrentSelectedCategory);
            UpdateShopCategoryLockState(CurrentSelectedCategory);
            UpdateHUDShopItemsPurchasability();
        }

        private void UpdateShopCategoryLockState(ShopCategory shopCategory)
        {
            HUDShopSlot slot = GetRootSlot(shopCategory);
            if (slot == null)
            {
                return;
            }
            UpdateShopCategoryTreeLock(slot);
        }

        public override void Hide()
        {
            DisableHighlight();
            Container.Hide();

            if (HUDShop.onHideShop != null)
            {
                HUDShop.onHideShop();
            }
        }

        public void DisableSlotsInTier(ShopCategory shopCategory, ItemTier itemTier)
        {
            // The enabled flag set false here is what pad selection and left/right navigation
            // check.
            List<HUDShopSlot> slots = GetSlots(shopCategory, itemTier);
            foreach (HUDShopSlot slot in slots)
            {
                slot.SlotEnabled = false;
            }
        }

        public void ToggleShop()
        {
            if (IsVisible)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public void LockCameraForShop()
        {
            LockCamera = true;
        }

        public void UnlockCameraForShop()
        {
            LockCamera = false;
        }

        public bool CanBuyItem(IItem item)
        {
            // Only a missing shop or item short-circuits; everything else is decided by the shop's
            // CanBuyItem with the hero's wallet and inventory.
            return _supportedShop != null && item != null && _supportedShop.CanBuyItem(item.Id, _localHero.Wallet, _localHeroInventory);
        }

        /// <summary>
        /// Picks the first enabled, unlocked slot in Basic, then Advanced, then Peak. Unlike
        /// SelectFirstPossibleItem, it does not skip bought slots.
        /// </summary>
        public void SelectFirstSelectableItem()
        {
            List<HUDShopSlot> slots = GetSlots(CurrentSelectedCategory);
            HUDShopSlot newSlot = GetFirstNotLockedSlot(slots, ItemTier.Basic);
            if (newSlot == null)
            {
                newSlot = GetFirstNotLockedSlot(slots, ItemTier.Advanced);
            }
            if (newSlot == null)
            {
                newSlot = GetFirstNotLockedSlot(slots, ItemTier.Peak);
            }
            if (newSlot != null)
            {
                newSlot.Select();
            }
        }

        private HUDShopSlot GetFirstNotLockedSlot(List<HUDShopSlot> slots, ItemTier tier)
        {
            return slots.FirstOrDefault(delegate(HUDShopSlot hudSlot) { return hudSlot.SlotEnabled && !hudSlot.IsUnabledToBuy && tier == hudSlot.ItemTier; });
        }

        public void BuySelectedItem()
        {
            if (CurrentSelectedSlot != null)
            {
                CurrentSelectedSlot.BuyItem();
            }
        }

        /// <summary>
        /// Moves left among enabled, unlocked slots of the selected slot's tier, wrapping from the
        /// first slot to the last. If the current slot is not in that list, FindIndex gives -1,
        /// which drops to -2 and wraps to the last slot.
        /// </summary>
        public void SelectItemOnLeft()
        {
            if (CurrentSelectedSlot == null)
            {
                return;
            }
            List<HUDShopSlot> slots = Enumerable.ToList<HUDShopSlot>(Enumerable.Where<HUDShopSlot>(GetSlots(CurrentSelectedCategory, CurrentSelectedSlot.ItemTier), delegate(HUDShopSlot slotunio) { return slotunio.SlotEnabled && !slotunio.IsUnabledToBuy; }));
            if (slots.Count > 0)
            {
                int indexOfCurrentSlot = slots.FindIndex(delegate(HUDShopSlot slotek) { return slotek == CurrentSelectedSlot; });
                indexOfCurrentSlot--;
                if (indexOfCurrentSlot < 0)
                {
                    indexOfCurrentSlot = slots.Count - 1;
                }
                slots[indexOfCurrentSlot].Select();
            }
        }

        /// <summary>
        /// Mirror of SelectItemOnLeft. A current slot missing from the list gives -1 and then 0, so
        /// the first slot is chosen; moving past the last slot wraps to index 0.
        /// </summary>
        public void SelectItemOnRight()
        {
            if (CurrentSelectedSlot == null)
            {
                return;
            }
            List<HUDShopSlot> slots = Enumerable.ToList<HUDShopSlot>(Enumerable.Where<HUDShopSlot>(GetSlots(CurrentSelectedCategory, CurrentSelectedSlot.ItemTier), delegate(HUDShopSlot slotunio) { return slotunio.SlotEnabled && !slotunio.IsUnabledToBuy; }));
            if (slots.Count > 0)
            {
                int indexOfCurrentSlot = slots.FindIndex(delegate(HUDShopSlot slotek) { return slotek == CurrentSelectedSlot; });
                indexOfCurrentSlot++;
                if (indexOfCurrentSlot > slots.Count - 1)
                {
                    indexOfCurrentSlot = 0;
                }
                slots[indexOfCurrentSlot].Select();
            }
        }

        /// <summary>
        /// Cycles tabs backwards with wrap-around; with three tabs, index 0 goes to 2. The tab
        /// handler is then called directly with a null mouse event so the category change takes
        /// effect.
        /// </summary>
        public void SelectPreviousTab()
        {
            int newIndex = _tabStrip.SelectedIndex;
            newIndex--;
            if (newIndex < 0)
            {
                newIndex = _tabStrip.Controls.Count - 1;
            }
            _tabStrip.SelectedIndex = newIndex;
            OnTabStripSelect(_tabStrip.Controls[newIndex], null);
            if (InputManager.InputType == InputType.Pad)
            {
                SelectFirstSelectableItem();
            }
        }

        /// <summary>
        /// Forward counterpart of SelectPreviousTab: with three tabs, index 2 wraps to 0.
        /// </summary>
        public void SelectNextTab()
        {
            int newIndex = _tabStrip.SelectedIndex;
            newIndex++;
            if (newIndex > _tabStrip.Controls.Count - 1)
            {
                newIndex = 0;
            }
            _tabStrip.SelectedIndex = newIndex;
            OnTabStripSelect(_tabStrip.Controls[newIndex], null);

            if (InputManager.InputType == InputType.Pad)
            {
                SelectFirstSelectableItem();
            }
        }

        /// <summary>
        /// On pad input the A prompt is moved to the given world position; for any other input it
        /// is hidden.
        /// </summary>
        public void ShowPadAButton(Vector3 newPosition)
        {
            if (InputManager.InputType == InputType.Pad)
            {
                ASprite.Show();
                ASprite.gameObject.transform.position = newPosition;
            }
            else
            {
                ASprite.Hide();
            }
        }
    }
}
