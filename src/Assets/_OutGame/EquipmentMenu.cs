/*
 * Runs the inventory and equipment page of the character menu. It keeps a boolean occupancy grid
 * per inventory page (gridList), one hidden dfPanel per page plus an overflow panel in
 * GridsControls, and one InventoryDragableItem widget for each shown inventory item and each
 * equipped item. OnItemsRefresh rebuilds pages, grids and panels from the server item lists.
 * SetPage fills a page with widgets only when it is first shown, and RefreshGridsOnPage recomputes
 * a page's occupancy from item data. A drop goes through CanPlaceItem, which tries the default
 * slot, then a matching equipment slot, then the inventory, and updates the hero's equipment and
 * skins. Page numbers passed to SetPage are 1-based, grid and panel indexes are 0-based, and index
 * PagesCount is the overflow page.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Menu.Profile;

using Galmetec.ServerEngine.Client;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;

using Assets._Manager;
using Assets._Others.Tools;
using Assets._OutGame;

namespace Assets._OutGame
{
	public partial class EquipmentMenu : UICharacterMenuPage
	{
		/// <summary>
		/// Set in Awake and reset to null in OnDestroy, so it is null before Awake runs and after
		/// the menu is destroyed.
		/// </summary>
		public static EquipmentMenu instance;
		[HideInInspector]
		public bool CanDrag = true;
		
		/// <summary>
		/// Slots are looked up by ItemType. The slot whose ItemType is None is where an equipped
		/// widget is sent when another item takes its place.
		/// </summary>
		public List<EquipmentSlot> Slots;

		/// <summary>
		/// Every page grid gets this many rows and InventorySlotsHorizontal columns, and Start
		/// divides the Grids size by both to get the cell size in pixels.
		/// </summary>
		public static uint InventorySlotsVertical = 7;
        public static uint InventorySlotsHorizontal = 8;

		/// <summary>
		/// Page panels are added as children of this control and are sized to it; its position
		/// offsets the empty-slot highlight.
		/// </summary>
		public dfControl Grids;
		public GameObject InventoryItemPrefab;
		public InventoryItemTooltip InventoryItemTooltip;
		public dfControl HeroViewPanel;

		public CraftingMenu CraftingMenu;
        public UICharacterMenu CharacterMenu;
		public dfPanel defaultSlot;

		/// <summary>
		/// Holds one panel per regular page at indexes 0 to PagesCount-1, then the overflow panel
		/// at index PagesCount. OnItemsRefresh rebuilds the list.
		/// </summary>
		private List<dfControl> GridsControls;
        /// <summary>
        /// 1-based number of the page on screen. It is 0 until the first SetPage, and PagesCount+1
        /// while the overflow page is shown.
        /// </summary>
        private int currentPage = 0;
		/// <summary>
		/// While an item is held, RefreshGridsOnPage skips it, so its cells count as free for the
		/// drop.
		/// </summary>
		private Item currentDraggingItem;
        /// <summary>
        /// Pixel width of one grid cell, truncated to an integer in Start. Widgets use it to turn
        /// PosX into screen coordinates.
        /// </summary>
        private uint baseWidth;
        private uint baseHeight;
        /// <summary>
        /// Set by every placement and by each salvage of an item the hero still has.
        /// SaveItemsPosition sends positions only while it is true, and InitWithHeroInitValues
        /// resets it.
        /// </summary>
        private bool inventoryChanged;
		public dfControl SalvageRibbon;
		public dfControl SalvageButton;
		public dfControl OverflowRibbon;

        public ParticleSystem SalvageEffect;

        /// <summary>
        /// Indexed as [page][row][column]. True marks a cell covered by an item. The entry at index
        /// PagesCount is the overflow page.
        /// </summary>
        private List<List<List<bool>>> gridList;
        /// <summary>
        /// Records whether GenerateItemsOnPage has already created the widgets for each page index.
        /// </summary>
        private List<bool> loadedPages;
		/// <summary>
		/// Stores, per page, the hero proficiency tier used at the last availability refresh. -1
		/// means the page was never refreshed.
		/// </summary>
		private List<int> refreshedLockedProficiencyTier;
		
		private string loadedSkinArmor = string.Empty;
		private string loadedSkinWeapon = string.Empty;
		
		public dfControl InventoryEmptySlotHighlight;
		/// <summary>
		/// The profile's inventory. It is fetched lazily by InitInventory and on later refreshes,
		/// because the profile may not exist when the menu starts.
		/// </summary>
		private Inventory inventory;
		private Hero hero;
		/// <summary>
		/// Holds widgets for both inventory items and equipped items. Their IsEquipped flag tells
		/// them apart in every lookup below.
		/// </summary>
		private List<InventoryDragableItem> dragableItems;
		private InventoryCommonDrag dragParentControl;

		/// <summary>
		/// True from SalvageItem until OnSalvageItemRecieve clears the pending widget.
		/// TrySalvageItem refuses a new salvage while it is true.
		/// </summary>
		public bool IsCurrentlySalvaging
		{
			get
			{
				return _currentlySalvagedItem != null;
			}
		}

        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
        }
        
        public Hero CurrentHero
        {
        	get
        	{
        		return hero;
        	}
        }
		
		public bool InventoryChanged
        {
            get
            {
                return inventoryChanged;
            }
            set
            {
                inventoryChanged = value;
            }
        }

        public bool IsDraggingItem
        {
            get
            {
                return currentDraggingItem != null;
            }
        }

        public bool IsNotDraggingItem
        {
            get
            {
                return currentDraggingItem == null;
            }
        }

        public Item CurrentDraggingItem
        {
            get
            {
                return currentDraggingItem;
            }
            set
            {
                currentDraggingItem = value;
            }
        }

        public List<dfControl> GridList
        {
            get
            {
                return GridsControls;
            }
        }

        /// <summary>
        /// Runs before Start, so the instance and button handlers exist before the cell size and
        /// item-refresh subscription set up in Start.
        /// </summary>
        void Awake()
		{
            instance = this;
			SalvageButton.Click += OnSalvageClick;
			SetupInventoryPaginationButtons();
        }

	    private bool isInventoryInited = false;
	    private bool _itemEquipmentBlocked;
		public dfButton GlovesSelectionControl;
		public dfButton BeltSelectionControl;
		public dfButton BootsSelectionControl;
		public dfButton PotionSelectionControl;
		public dfButton BombSelectionControl;
		public dfButton ArmorSelectionControl;
		public dfButton WeaponSelectionControl;

		private InventoryDragableItem _currentlySalvagedItem;
		private Hero _currentlySalvagedItemFromHero;
		public dfControl ArmorSlotControl;
		public dfControl WeaponSlotControl;
		public dfControl FirstInventoryPage;
		public dfControl PreviousInventoryPage;
		public dfControl LastInventoryPage;
		public dfControl NextInventoryPage;
		public dfLabel CurrentPageLagel;
		public dfLabel MaxiumPageLabel;
		public dfControl PageNumberPanel;
		public dfButton ViewButtonSelectionControl;

		/// <summary>
		/// These handlers are removed again in OnDestroy.
		/// </summary>
		private void SetupInventoryPaginationButtons()
		{
			FirstInventoryPage.Click += GoToFirstInventoryPage;
			PreviousInventoryPage.Click += GoToPreviousInventoryPage;
			LastInventoryPage.Click += GoToLastInventoryPage;
			NextInventoryPage.Click += GoToNextInventoryPage;
		}
		
		/// <summary>
		/// Goes through DisplayInventoryPage, so CheckPageIndex clamps the page. With 3 pages, Next
		/// on page 3 asks for 4 and stays on 3.
		/// </summary>
		private void GoToNextInventoryPage(dfControl dfControl, dfMouseEventArgs mouseevent)
		{
			DisplayInventoryPage(currentPage+1);
		}

		private void GoToLastInventoryPage(dfControl dfControl, dfMouseEventArgs mouseevent)
		{
			DisplayInventoryPage(inventory.PagesCount);	
		}

		private void GoToPreviousInventoryPage(dfControl dfControl, dfMouseEventArgs mouseevent)
		{
			DisplayInventoryPage(currentPage-1);	
		}

		private void GoToFirstInventoryPage(dfControl dfControl, dfMouseEventArgs mouseevent)
		{
			DisplayInventoryPage(1);	
		}
		
		/// <summary>
		/// Clamps a 1-based page into the range 1 to PagesCount. For example, 0 becomes 1, and 5
		/// with 4 pages becomes 4. The overflow page cannot be reached this way, so
		/// DisplayOverflowPage calls SetPage directly.
		/// </summary>
		private int CheckPageIndex(int i)
		{
			if(i < 1)
			{
				i = 1;
			}
			else if( i >= inventory.PagesCount)
			{
				i = inventory.PagesCount;
			}
			

			return i;
		}
		
		/// <summary>
		/// Passes the current page as the one to hide, and the clamped target as the one to show.
		/// </summary>
		public void DisplayInventoryPage(int nextPage)
		{
			SetPage(currentPage,CheckPageIndex(nextPage));
		}

        /// <summary>
        /// The button only shows a hint dialog. Salvage itself starts when an item is dropped on
        /// SalvageRibbon in TrySalvageItem.
        /// </summary>
        private void OnSalvageClick(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SALVAGE_BY_DRAGGING_ITEM), UIDialog.DialogType.OK, true);
        }

		/// <summary>
		/// Cell size comes from the Grids size. For example, a 560×490 grid with 8 columns and 7
		/// rows gives 70×70-pixel cells.
		/// </summary>
		void Start()
        {
            baseWidth = (uint) (Grids.Size.x/InventorySlotsHorizontal);
            baseHeight = (uint) (Grids.Size.y/InventorySlotsVertical);
            dragableItems = new List<InventoryDragableItem>();
            dragParentControl = FindObjectOfType<InventoryCommonDrag>();
            GridsControls = new List<dfControl>();
            // Subscribes to the static item-list event so server refreshes rebuild the pages.
            // OnDestroy removes the handler.
            Inventory.OnUserItemsRecieve += OnItemsRefresh;
			
			// The empty-slot highlight is only used with gamepad input.
			if(InputManager.InputType != InputType.Pad)
			{
				InventoryEmptySlotHighlight.Hide();
			}
			else
			{
				InventoryEmptySlotHighlight.Show();
			}
        }

        /// <summary>
        /// pageNr is a 0-based page index. Cells are scanned row by row, left to right. An occupied
        /// cell may belong to an item with no widget yet, so the scan goes on until a cell maps to
        /// a widget. It returns null for an index out of range or a page with no such widget.
        /// </summary>
        public InventoryDragableItem GetFirstInventoryDragableItemFromPage(int pageNr)
        {
            if (pageNr < 0 || pageNr > gridList.Count - 1)
            {
                return null;
            }
			
            InventoryDragableItem item = null;
            for (int y = 0; y < gridList[pageNr].Count; y++)
            {
                for (int x = 0; x < gridList[pageNr][y].Count; x++)
                {
                    if (gridList[pageNr][y][x])
                    {
                        item = GetDragalbeItemByPosition(pageNr, new Vector2(x, y));
                        if (item != null)
                        {
                            return item;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list when the index is out of range. Otherwise it picks the unequipped
        /// widgets whose item PageNo matches.
        /// </summary>
        private List<InventoryDragableItem> GetInventoryDragableItemsFromPage(int pageNr)
        {
            List<InventoryDragableItem> dragableItemsOnPage = new List<InventoryDragableItem>();
            if (pageNr < 0 || pageNr > gridList.Count - 1)
            {
                return dragableItemsOnPage;
            }

			return dragableItems.Where(dragableItem => dragableItem.Item.PageNo == pageNr && !dragableItem.IsEquipped).ToList();
        }

        /// <summary>
        /// Returns the first unequipped widget on the page whose area covers the given cell, or
        /// null.
        /// </summary>
        public InventoryDragableItem GetDragalbeItemByPosition(int pageNr, Vector2 pos)
        {
            List<InventoryDragableItem> dragableItems = GetInventoryDragableItemsFromPage(pageNr);

            foreach (InventoryDragableItem item in dragableItems)
            {
                if (item != null && item.IsItemOnPosition(pos) && !item.IsEquipped)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Returns the first occupied cell at or after startPos, or (-1,-1). Each row restarts at
        /// column startPos.x, so from start (3,1) it checks columns 3 to 7 of row 1, then columns 3
        /// to 7 of row 2, and so on.
        /// </summary>
        public Vector2 FirstRightItem(int pageNr, Vector2 startPos)
        {
            if (pageNr < 0 || pageNr > gridList.Count - 1)
            {
                return new Vector2(-1, -1);
            }
            for (int y = (int) startPos.y; y < gridList[pageNr].Count; y++)
            {
                for (int x = (int) startPos.x; x < gridList[pageNr][y].Count; x++)
                {
                    if (gridList[pageNr][y][x])
                    {
                        return new Vector2(x, y);
                    }
                }
            }
            return new Vector2(-1, -1);
        }

        /// <summary>
        /// Validates the page and position, then makes two passes starting at row startPos.y. The
        /// first pass only looks in the columns under the item. The second looks across the full
        /// width. For example, from start (2,3) with size (2,1), it first checks columns 2 and 3 of
        /// rows 3 to 6, then every column of rows 3 to 6. It returns the first widget found, or
        /// null.
        /// </summary>
        public InventoryDragableItem FirstBottomItem(int pageNr, Vector2 startPos, Vector2 itemSize)
        {
            // Holds the page width and height, or (-1,-1) if the page or start cell is invalid.
            Vector2 pageMaxPosition = CheckPositionOnPage(pageNr, startPos);
            if (pageMaxPosition.x <= -1 || pageMaxPosition.y <= -1)
            {
                return null;
            }
            InventoryDragableItem ddd = null;
            for (int y = (int) startPos.y; y < pageMaxPosition.y; y++)
            {
                for (int x = (int) startPos.x; x < startPos.x + itemSize.x && x < pageMaxPosition.x; x++)
                {
                    if (gridList[pageNr][y][x])
                    {
                        ddd = GetDragalbeItemByPosition(pageNr, new Vector2(x, y));
                        if (ddd != null)
                        {
                            return ddd;
                        }
                    }
                }
            }

            // Second pass: if nothing lies directly below, take the first widget in any column at
            // or below the start row.
            for (int y = (int) startPos.y; y < pageMaxPosition.y; y++)
            {
                for (int x = 0; x < pageMaxPosition.x; x++)
                {
                    if (gridList[pageNr][y][x])
                    {
                        ddd = GetDragalbeItemByPosition(pageNr, new Vector2(x, y));
                        if (ddd != null)
                        {
                            return ddd;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first occupied cell going left and up from startPos, or (-1,-1) when the
        /// page or position is invalid or nothing is found.
        /// </summary>
        public Vector2 FirstLefItem(int pageNr, Vector2 startPos, Vector2 size)
        {
            Vector2 pageMaxPosition = CheckPositionOnPage(pageNr, startPos);
            if (pageMaxPosition.x <= -1 || pageMaxPosition.y <= -1)
            {
                return new Vector2(-1, -1);
            }

            for (int y = Mathf.Max((int) startPos.y - (int) size.y, 0); y >= (int) startPos.y; y--)
            {
                for (int x = (int) startPos.x;
                    x >= 0;
                    x--)
                {
                    if (gridList[pageNr][y][x])
                    {
                        return new Vector2(x, y);
                    }
                }
            }

            // Scans rows from startPos.y upward. In each row it checks columns from startPos.x
            // leftward to 0 and returns the first occupied cell.
            for (int y = (int) startPos.y; y >= 0; y--)
            {
                for (int x = (int) startPos.x; x >= 0; x--)
                {
                    if (gridList[pageNr][y][x])
                    {
                        return new Vector2(x, y);
                    }
                }
            }

            return new Vector2(-1, -1);
        }

        /// <summary>
        /// Looks upward from startPos. The first pass only covers the item's own columns, clipped
        /// to the page width. For example, from start (2,4) with size (3,1) it checks columns 4, 3
        /// and 2 in rows 4 down to 0. The second pass checks every column at or left of startPos.x.
        /// </summary>
        public Vector2 FirstTopItem(int pageNr, Vector2 startPos, Vector2 size)
        {
            Vector2 pageMaxPosition = CheckPositionOnPage(pageNr, startPos);

            if (pageMaxPosition.x <= -1 || pageMaxPosition.y <= -1)
            {
                return new Vector2(-1, -1);
            }
            for (int y = (int) startPos.y; y >= 0; y--)
            {
                for (int x = Mathf.Min((int) startPos.x + (int) size.x - 1, (int) pageMaxPosition.x - 1);
                    x >= startPos.x;
                    x--)
                {
                    if (gridList[pageNr][y][x])
                    {
                        return new Vector2(x, y);
                    }
                }
            }

            for (int y = (int) startPos.y; y >= 0; y--)
            {
                for (int x = (int) startPos.x; x >= 0; x--)
                {
                    if (gridList[pageNr][y][x])
                    {
                        return new Vector2(x, y);
                    }
                }
            }

            return new Vector2(-1, -1);
        }

        /// <summary>
        /// Logs only page index 0, one line per row, with 1 for an occupied cell and 0 for a free
        /// one.
        /// </summary>
        public void PrintGrid()
        {
            string perka = string.Empty;
            Debug.Log("Size for grid: " + gridList[0].Count + " : " + gridList[0][0].Count);
            for (int y = 0; y < gridList[0].Count; y++)
            {
                for (int x = 0; x < gridList[0][y].Count; x++)
                {
                    if (gridList[0][y][x])
                    {
                        perka += "1";
                    }
                    else
                    {
                        perka += "0";
                    }
                }
                perka += "\n";
            }
            Debug.Log(perka);
        }

        /// <summary>
        /// Returns the page size as (columns, rows), with the width taken from the last row, when
        /// the start cell lies on the page. On a 7×8 page, start (2,3) gives (8,7), while start
        /// (8,0) gives (-1,-1).
        /// </summary>
        private Vector2 CheckPositionOnPage(int pageNr, Vector2 startPos)
        {
            if (pageNr < 0 || pageNr > gridList.Count - 1)
            {
                return new Vector2(-1, -1);
            }
            int sizeOfY = gridList[pageNr].Count;
            if (sizeOfY < 1)
            {
                return new Vector2(-1, -1);
            }
            int sizeOfX = gridList[pageNr][sizeOfY - 1].Count;
            if (startPos.y > sizeOfY - 1 || startPos.x > sizeOfX - 1 || startPos.x < 0 || startPos.y < 0)
            {
                return new Vector2(-1, -1);
            }
            return new Vector2(sizeOfX, sizeOfY);
        }
		
		private void OnUserProfileRecieve(UserProfile userProfile)
		{
			InitInventory();
		}
		
		/// <summary>
		/// One-shot setup. Each call retries until the profile has an inventory. The flag is set
		/// before OnItemsRefresh runs, because OnItemsRefresh calls InitInventory again, and the
		/// set flag makes that inner call return at once.
		/// </summary>
		public void InitInventory()
		{
			if(!isInventoryInited)
			{
				inventory = ServiceManager.OutGameUserProfile.Inventory;
				if(inventory != null)
				{
					isInventoryInited = true;
					OnItemsRefresh(inventory.Items,inventory.OverflowItems);
				}
			}
		}

        /// <summary>
        /// Undoes the subscriptions made in Awake and Start. The tooltip's GameObject is destroyed
        /// here as well.
        /// </summary>
        public void OnDestroy()
        {
            FirstInventoryPage.Click -= GoToFirstInventoryPage;
            PreviousInventoryPage.Click -= GoToPreviousInventoryPage;
            LastInventoryPage.Click -= GoToLastInventoryPage;
            NextInventoryPage.Click -= GoToNextInventoryPage;
            Destroy(InventoryItemTooltip.gameObject);
            if (Inventory.OnUserItemsRecieve != null)
            {
                Inventory.OnUserItemsRecieve -= OnItemsRefresh;
            }

            instance = null;
        }
        
		/// <summary>
		/// Returns to page 1 unless the character was switched from the character menu, in which
		/// case the current page is kept. Compatibility flags are then refreshed.
		/// </summary>
		public override void Show()
		{
			HeroViewPanel.Show();
			dragParentControl.Control.Show();
			this.CanDrag = true;
			base.Show();
			if(!CharacterMenu.isCharacterChangedFromCharacterMenu)
            { 
			    DisplayInventoryPage(1);
            }

			RefreshItemsAvailability(CurrentPage);

		}
		
		/// <summary>
		/// Rebuilds everything from the profile's current lists. It does nothing when there is no
		/// profile.
		/// </summary>
		public void ForceRefreshInventory()
		{
			if(ServiceManager.OutGameUserProfile != null)
			{
				OnItemsRefresh(ServiceManager.OutGameUserProfile.Inventory.Items,ServiceManager.OutGameUserProfile.Inventory.OverflowItems);
			}
		}

		/// <summary>
		/// Skips the clamp in DisplayInventoryPage. Page PagesCount+1 maps to index PagesCount, the
		/// overflow panel.
		/// </summary>
		public void DisplayOverflowPage()
		{
			SetPage(currentPage,ServiceManager.OutGameUserProfile.Inventory.PagesCount + 1);
		}

        /// <summary>
        /// Stores the new lists and splits them into pages first. If Start has not run yet
        /// (GridsControls is null), only this data is updated and no panels are built.
        /// </summary>
        public void OnItemsRefresh(List<Item> items, List<Item> overflowItems)
        {
	        InitInventory();
            inventory.OverflowItems = overflowItems;
	        inventory.Items = items;
            inventory.GeneratePages(items);
            if (GridsControls == null || Grids == null)
            {
                return;
            }
			
            GridsControls.Clear();
            Grids.Clear();
			if(inventory == null)
			{
				inventory = ServiceManager.OutGameUserProfile.Inventory;
			}
            if (gridList == null)
            {
                gridList = new List<List<List<bool>>>();
            }
			
            if (loadedPages == null)
            {
                loadedPages = new List<bool>();
            }

			if (refreshedLockedProficiencyTier == null)
			{
				refreshedLockedProficiencyTier = new List<int>();
			}

            // Grows gridList to PagesCount+1 entries, each an empty 7×8 grid, and keeps any
            // existing entries. With 3 pages it grows to 4, so index 3 is the overflow grid.
            while (gridList.Count < inventory.PagesCount + 1)
            {
				gridList.Add(new List<List<bool>>());
                loadedPages.Add(false);
                refreshedLockedProficiencyTier.Add(-1);
                for (int y = 0; y < InventorySlotsVertical; y++)
                {
                    gridList.Last().Add(new List<bool>());
                    for (int x = 0; x < InventorySlotsHorizontal; x++)
                    {
                        gridList.Last().Last().Add(false);
                    }
                }
            }

            // Empties the overflow grid, so the overflow items placed below find free cells from
            // scratch.
            for (int x = 0; x < InventorySlotsHorizontal; x++)
            {
                for (int y = 0; y < InventorySlotsVertical; y++)
                {
                    gridList[inventory.PagesCount][y][x] = false;
                }
            }

            SetupInventoryPagination();

            // Creates one hidden, non-interactive panel per regular page, named Grid1, Grid2 and
            // so on. Only the first is made visible.
            for (int i = 0; i < inventory.PagesCount; i++)
            {
                var grid = Grids.AddControl<dfPanel>();
                GridsControls.Add(grid);
                grid.IsInteractive = false;
                grid.IsVisible = false;
                grid.RelativePosition = Vector2.zero;
                grid.Size = Grids.Size;
                grid.gameObject.name = "Grid" + (i+1);
            }

			if(GridsControls.Count > 0)
			{
				GridsControls[0].IsVisible = true;
			}

            // The overflow panel is added last, so it lands at index PagesCount, matching the
            // overflow entry in gridList.
            var overflowGrid = Grids.AddControl<dfPanel>();
            GridsControls.Add(overflowGrid);
            overflowGrid.IsInteractive = false;
            overflowGrid.IsVisible = false;
            overflowGrid.RelativePosition = Vector2.zero;
            overflowGrid.Size = Grids.Size;
            overflowGrid.gameObject.name = "Overflow grid";
            // Overflow items get widgets here at once, unlike regular pages, which are filled when
            // first shown.
            if(overflowItems.Count > 0)
            {
                OverflowRibbon.Show();
                foreach (var item in overflowItems)
                {
                    InstantiateItemOnThePage(ServiceManager.OutGameUserProfile.Inventory.PagesCount, item);
                }
            }
            else
            {
                OverflowRibbon.Hide();
            }

			RefreshItemsAvailability(CurrentPage);
        }
        
		/// <summary>
		/// SetPage later overwrites the current-page label with the 1-based page number.
		/// </summary>
		private void SetupInventoryPagination()
		{
			MaxiumPageLabel.Text = inventory.PagesCount.ToString();
			CurrentPageLagel.Text = (currentPage+1).ToString();
		}
		
		/// <summary>
		/// pageNo is a 0-based index. It needs hero to be set, since it reads the hero's
		/// proficiency tier. On a page that is already loaded, it only refreshes availability, and
		/// only when that tier has changed.
		/// </summary>
		public void GenerateItemsOnPage(int pageNo)
        {
			if (loadedPages[pageNo])
			{
				if (refreshedLockedProficiencyTier[pageNo] != (int) hero.LockedEquipmentProficiencyTier)
				{
					refreshedLockedProficiencyTier[pageNo] = (int) hero.LockedEquipmentProficiencyTier;
					RefreshItemsAvailability(pageNo);
				}

				return;
			}
            loadedPages[pageNo] = true;
			refreshedLockedProficiencyTier[pageNo] = (int) hero.LockedEquipmentProficiencyTier;

			// Any index past the regular pages uses the overflow list.
			List<Item> items = pageNo < inventory.Pages.Count ? inventory.Pages[pageNo].Items : inventory.OverflowItems;
			foreach (var item in items)
            {
                if (item == null)
                {
                    Debug.LogWarning("Null Item in inventory");
                    continue;
                }

                if (item.ItemType == EquipmentItemType.None)
                {
                    Debug.LogWarning("Item of type None in inventory");
                    continue;
                }

                // An item that already has a widget is skipped, so calling this again never
                // creates a duplicate.
                if (dragableItems.FirstOrDefault(d => d.item.Id == item.Id) != null)
                {
                    continue;
                }

                // Any item with the same DefId as the item waiting on a salvage reply is skipped,
                // not only the item with the same Id.
                if (_currentlySalvagedItem != null)
                {
					if(_currentlySalvagedItem.Item.DefId == item.DefId)
					{
						continue;
                    }
				}
				
                // Cells are marked on the page given by item.PageNo, using the item's stored
                // position and size.
                for (int i = 0; i < item.SizeX; i++)
                {
                    for (int j = 0; j < item.SizeY; j++)
                    {
                        gridList[item.PageNo][item.PosY + j][item.PosX + i] = true;
                    }
                }

				// Overflow items get their widgets from InstantiateItemOnThePage in
				// OnItemsRefresh, so only regular items get one here.
				if (!item.IsInOverflow)
				{
                    var obj = GridsControls[pageNo].AddPrefab(InventoryItemPrefab);
                    InventoryDragableItem it = obj.GetComponent<InventoryDragableItem>();
                    it.Init(item, baseWidth, baseHeight, this, null, dragParentControl);
                    dragableItems.Add(it);
				}
            }
        }

		/// <summary>
		/// Updates IsCompatible on equipped widgets, widgets whose item is on pageNo or on page 0,
		/// and overflow widgets. Other widgets keep their last flag.
		/// </summary>
		private void RefreshItemsAvailability(int pageNo)
		{
			foreach (var it in InventoryDragableItems)
            {
                if (it.isEquipped || it.item.PageNo == pageNo || it.item.PageNo == 0 || it.item.IsInOverflow)
                {
                    it.IsCompatible = IsItemCompatibleWithHero(CurrentHero, it.item);
                }
            }
		}

		/// <summary>
		/// Takes 1-based pages and converts them to indexes. The order matters: widgets are
		/// created, then occupancy is recomputed from data, then panels are swapped. currentPage
		/// changes only after the old page has been hidden. For example, SetPage(1,3) fills index
		/// 2, hides panel 0 and shows panel 2.
		/// </summary>
		private void SetPage(int previousPage, int curPage)
		{
			this.InventoryItemTooltip.Hide();
			this.CraftingMenu.Hide();
			GenerateItemsOnPage(curPage - 1);
            RefreshGridsOnPage(curPage - 1);
			SetVisiblePage(previousPage - 1, curPage - 1);
			
			CurrentPageLagel.Text = curPage.ToString();
            currentPage = curPage;

			DisplayPageChangeNavigation();
		}
		
		/// <summary>
		/// On page 1, only Next and Last are shown. From the last page on, only First and Previous
		/// are shown. Past the last page, which is the overflow page, the page number panel is
		/// hidden too.
		/// </summary>
		private void DisplayPageChangeNavigation()
		{
			PageNumberPanel.Show();
			
			if( currentPage <= 1 )
			{
				HideLeftInventoryPageControls();
				ShowRightInventoryPageControls();
			}
			else if( currentPage >= inventory.PagesCount )
			{
				HideRightInventoryPageControls();
				ShowLeftInventoryPageControls();

				if( currentPage > inventory.PagesCount )
				{
					PageNumberPanel.Hide();
				}
			}
			else
			{
				ShowLeftInventoryPageControls();
				ShowRightInventoryPageControls();
			}
		}
		
		private void ShowRightInventoryPageControls()
		{
			NextInventoryPage.Show();
			LastInventoryPage.Show();
		}

		private void HideRightInventoryPageControls()
		{
			NextInventoryPage.Hide();
			LastInventoryPage.Hide();
		}
		
		private void ShowLeftInventoryPageControls()
		{
			PreviousInventoryPage.Show();
			FirstInventoryPage.Show();
		}

		private void HideLeftInventoryPageControls()
		{
			PreviousInventoryPage.Hide();
			FirstInventoryPage.Hide();
		}
		
		/// <summary>
		/// When nothing was held, picking up an item frees its cells on the current page, so it can
		/// be dropped partly over its old spot. When something was already held, the held item is
		/// replaced (or cleared with null) and the current page's grid is recomputed from data,
		/// which marks the previous item's cells again.
		/// </summary>
		public void SetCurrentItem(Item item)
        {
            CanDrag = (item == null);
            if (currentDraggingItem != null)
            {
                currentDraggingItem = item;
                RefreshGridsOnPage(currentPage - 1);
                return;
            }
            currentDraggingItem = item;
            if(item != null)
            {
                for (int i = 0; i < item.SizeX; i++)
                {
                    for (int j = 0; j < item.SizeY; j++)
                    {
                        gridList[currentPage - 1][item.PosY + j][item.PosX + i] = false;
                    }
                }
            }
        }
		
		/// <summary>
		/// Tries targets in a fixed order: the default slot, then a specific equipment slot, then
		/// the inventory. Only unequipped items can go into a slot. It returns false while there is
		/// no hero or the inventory's equipment is blocked. force only applies to the default slot,
		/// while autoIntersects and forcedPosition only apply to the inventory check.
		/// </summary>
		public bool CanPlaceItem(
			dfControl Control, 
			Item item, 
			Vector2 size, 
			bool isEquipped,
			out EquipmentSlot slotToPlace,
			out Vector3 positionToPlace,
			out int pageToPlace,
			bool force = false, 
			bool autoIntersects = false, 
			Vector3 forcedPosition = default(Vector3))
		{
			slotToPlace = null;
			pageToPlace = 0;
			positionToPlace = Vector3.zero;

		    if (CurrentHero == null || ServiceManager.OutGameUserProfile.Inventory.IsEquipmentBlocked)
		    {
		        return false;
		    }

			if(!isEquipped && CanPlaceItemInDefaultSlot(Control,item,size,isEquipped,out slotToPlace,out positionToPlace,out pageToPlace,force))
			{
			    // A new armor or weapon changes the hero's look. The item's own skin replaces its
			    // type, and the other type keeps its last loaded skin. For example, dropping armor
			    // calls SetupSkin(item.SkinName, LastLoadedSkinWeapon).
			    if (slotToPlace.ItemType == EquipmentItemType.Armor ||
			        slotToPlace.ItemType == EquipmentItemType.Weapon)
			    {
			        SetupSkin((item.ItemType == EquipmentItemType.Armor ? item.SkinName : CharacterMenu.LastLoadedSkinArmor),
			            (item.ItemType == EquipmentItemType.Weapon ? item.SkinName : CharacterMenu.LastLoadedSkinWeapon));
			    }
                CurrentHero.AddEquipmentItem(item);
				inventoryChanged = true;
				CharacterMenu.PlaceItem(item.ItemType);
				return true;
				
			}
			
			if(!isEquipped && CanPlaceItemToTheSlot(Control,item,size,isEquipped,out slotToPlace,out positionToPlace,out pageToPlace) )
            {
				
			    if (slotToPlace.ItemType == EquipmentItemType.Armor ||
			        slotToPlace.ItemType == EquipmentItemType.Weapon)
			    {
			        SetupSkin((item.ItemType == EquipmentItemType.Armor ? item.SkinName : CharacterMenu.LastLoadedSkinArmor),
			            (item.ItemType == EquipmentItemType.Weapon ? item.SkinName : CharacterMenu.LastLoadedSkinWeapon));
			    }
                CurrentHero.AddEquipmentItem(item);
				inventoryChanged = true;
				CharacterMenu.PlaceItem(item.ItemType);
				return true;
			}

			// The inventory check fills pageToPlace, which PutItemIntoInventory then uses as the
			// grid index to recompute.
			if (CanPlaceItemInTheInventory(
					Control, 
					item, 
					size, 
					isEquipped,
					out slotToPlace,
					out positionToPlace,
					out pageToPlace, 
					autoIntersects,
					forcedPosition))
			{
                PutItemIntoInventory(isEquipped, item, pageToPlace);
				return true;
				
			}
            
			return false;
		}

        /// <summary>
        /// An item coming out of a slot clears that type's skin and is removed from the hero first.
        /// Then the overflow page is hidden if it is now empty, and the target page's occupancy is
        /// recomputed.
        /// </summary>
        public void PutItemIntoInventory(bool isEquipped, Item item, int pageToPlace)
        {
            if (isEquipped)
            {
                SetupSkin(item.ItemType == EquipmentItemType.Armor ? string.Empty : CharacterMenu.LastLoadedSkinArmor, item.ItemType == EquipmentItemType.Weapon ? string.Empty : CharacterMenu.LastLoadedSkinWeapon);
                CurrentHero.RemoveEquipmentItem(item, true);
            }

            inventoryChanged = true;
            HideOverflowPage();
            RefreshGridsOnPage(pageToPlace);
        }

        /// <summary>
        /// Only logs. The result object is cast to string.
        /// </summary>
        private void OnBindItemRecieve(object obj)
        {
            if (obj != null)
            {
                Debug.Log("Bind item: " + (string) obj);
            }
        }

        private void OnUnbindItemRecieve(object obj)
        {
            if (obj != null)
            {
                Debug.Log("Unbinded item: " + (string) obj);
            }
        }

        /// <summary>
        /// Passes the hero's init data to CharacterMenu along with both skin names.
        /// PutItemIntoInventory passes an empty string for the type being removed.
        /// </summary>
        public void SetupSkin(string itemSkinName, string weaponName)
        {
            CharacterMenu.DownloadSkin(CurrentHero.HeroInitDataValues, itemSkinName, weaponName);
        }

	    /// <summary>
	    /// Fails for items bound to another hero, for incompatible items, and when the dragged
	    /// control neither overlaps defaultSlot nor is forced. On success, only slotToPlace is
	    /// filled; the position and page outputs stay at zero.
	    /// </summary>
	    public bool CanPlaceItemInDefaultSlot(
				dfControl Control, 
				Item item, 
				Vector2 size, 
				bool isEquipped,
	    		out EquipmentSlot slotToPlace,
				out Vector3 positionToPlace,
	    		out int pageToPlace,
				bool force = false)
        {
			slotToPlace = null;
			pageToPlace = 0;
			positionToPlace = Vector3.zero;

            if (CurrentHero == null || (item.HeroDefId.IsEmptyOrNull() == false && item.HeroDefId != CurrentHero.HeroDefId) ||
                !IsItemCompatibleWithHero(CurrentHero, item))
			{
				return false;
			}
	        EquipmentSlot slot = Slots.FirstOrDefault(s => s.ItemType == item.ItemType);
		    if (Control.GetScreenRect().Intersects(defaultSlot.GetScreenRect()) || force)
			{
				// If the slot is taken, an overflow item is refused. Otherwise the equipped widget
				// of that type is moved to the None slot at the new item's inventory cell,
				// swapping the two. For example, PosX 2 and PosY 1 with 70-pixel cells give
				// (140,70,0).
				if(slot.IsEquipped)
				{
				    if (item.IsInOverflow && slot.IsEquipped)
				    {
				        return false;
				    }
                    InventoryDragableItem dath = dragableItems.FirstOrDefault(i => i.IsEquipped && i.itemType == item.ItemType);
					if(dath != null)
                    {
						dath.SetPosition(Slots.FirstOrDefault(s => s.ItemType == EquipmentItemType.None),new Vector3(item.PosX * baseWidth, item.PosY * baseHeight, 0),item.Position,item.PageNo);
					}
					else
					{
						return false;
					}
					
				}
				
				slotToPlace = slot;
				
				return true;
			}
			
			return false;
        }
		
		
		/// <summary>
		/// Like CanPlaceItemInDefaultSlot, but the control must overlap one of the slots whose
		/// ItemType name equals item.Type. The first overlapping slot that accepts the item wins.
		/// </summary>
		public bool CanPlaceItemToTheSlot(
				dfControl Control, 
				Item item, 
				Vector2 size, 
				bool isEquipped,
	    		out EquipmentSlot slotToPlace,
				out Vector3 positionToPlace,
	    		out int pageToPlace)
        {
			slotToPlace = null;
			pageToPlace = 0;
			positionToPlace = Vector3.zero;
			
			if (CurrentHero == null || (item.HeroDefId.IsEmptyOrNull() == false && item.HeroDefId != CurrentHero.HeroDefId) ||
			    !IsItemCompatibleWithHero(CurrentHero, item))
			{
				return false;
			}

		    List<EquipmentSlot> filteredSlots = Slots.FindAll(s => s.ItemType.ToString() == item.Type);
            for (int i = 0; i < filteredSlots.Count; i++)
            {
                EquipmentSlot slot = filteredSlots[i];
                if (Control.GetScreenRect().Intersects(slot.Slot.GetScreenRect()))
                {
                    // An overflow item cannot replace an equipped one, so the loop tries the next
                    // overlapping slot instead of failing.
                    if (item.IsInOverflow && slot.IsEquipped)
                    {
                        continue;
                    }
                    if (slot.IsEquipped)
                    {
                        InventoryDragableItem dath = dragableItems.FirstOrDefault(itt => itt.IsEquipped && itt.itemType == item.ItemType);
                        if (dath != null)
                        {
                            dath.SetPosition(Slots.FirstOrDefault(s => s.ItemType == EquipmentItemType.None),
                                new Vector3(item.PosX*baseWidth, item.PosY*baseHeight, 0), item.Position, item.PageNo);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    slotToPlace = slot;

                    return true;
                }
            }
            

			return false;
        }

        /// <summary>
        /// Creates the widget for one item and marks its cells. Overflow items are ignored for
        /// regular page indexes, and items that already have a widget are ignored.
        /// </summary>
        public void InstantiateItemOnThePage(int pageToPlace, Item item)
        {
	        if (pageToPlace < inventory.PagesCount && item.IsInOverflow)
	        {
	            return;
	        }
	        Vector2 size = item.Size;
            int sizeOfItemX = (int)size.x;
            int sizeOfItemY = (int)size.y;

            if (dragableItems.FirstOrDefault(d => d.item.Id == item.Id) != null)
            {
                return;
            }

            // A stored position of (0,0) is treated as unplaced, and the item goes into the first
            // free area. An item really at (0,0) is placed back there if that area is free.
            if (item.PosX == 0 && item.PosY == 0)
            {
                // Only tries top-left cells where the item fits inside the grid. An item 2 wide
                // and 3 tall on 8×7 tries rows 0 to 4 and columns 0 to 6. If no spot is free, the
                // item gets no widget.
                for (int fy = 0; fy < InventorySlotsVertical - sizeOfItemY + 1; fy++)
                {
                    for (int fx = 0; fx < InventorySlotsHorizontal - sizeOfItemX + 1; fx++)
                    {
                        int startX = fx;
                        int startY = fy;
                        for (int i = 0; i < sizeOfItemX; i++)
                        {
							for (int j = 0; j < sizeOfItemY; j++)
							{
								if (gridList[pageToPlace][fy+j][fx+i])
								{
									startX = -1;
									startY = -1;
									// Setting i past its bound together with break leaves both
									// inner loops at the first occupied cell.
									i = sizeOfItemX;
									break;
								}
							}
                        }

                        if (startX >= 0 && startY >= 0)
                        {

	                        item.PageNo = pageToPlace;
	                        item.PosX = startX;
	                        item.PosY = startY;
	                        
							var obj = GridsControls[pageToPlace].AddPrefab(InventoryItemPrefab);
							InventoryDragableItem dragableItem = obj.GetComponent<InventoryDragableItem>();
							dragableItem.Init(item, baseWidth, baseHeight, this, null, dragParentControl);
							dragableItems.Add(dragableItem);
							for (int i = 0; i < item.SizeX; i++)
							{
								for (int j = 0; j < item.SizeY; j++)
								{
									gridList[pageToPlace][item.PosY + j][item.PosX + i] = true;
								}
							}
	                        
							return;
                        }

                    }

                }
            }
            else
            {
				// A stored position is trusted as it is, without checking for overlap.
				item.PageNo = pageToPlace;

				var obj2 = GridsControls[pageToPlace].AddPrefab(InventoryItemPrefab);
				InventoryDragableItem dragableItem2 = obj2.GetComponent<InventoryDragableItem>();
				dragableItem2.Init(item, baseWidth, baseHeight, this, null, dragParentControl);
				dragableItems.Add(dragableItem2);
				for (int i = 0; i < item.SizeX; i++)
				{
					for (int j = 0; j < item.SizeY; j++)
					{
						gridList[pageToPlace][item.PosY + j][item.PosX + i] = true;
					}
				}
				
				return;
            }
        }

		
		/// <summary>
		/// Takes 0-based indexes. An index above PagesCount, which is past the overflow panel, is
		/// ignored. A previous index of -1, as on the first SetPage, is clamped to 0. Layout is
		/// redone on both panels after the visibility swap.
		/// </summary>
		public void SetVisiblePage(int previousPage, int pageToDisplay)
		{	
			if(pageToDisplay > inventory.PagesCount)
			{
				if(pageToDisplay >= inventory.PagesCount)
				{
					if(pageToDisplay == 0)
					{
						Debug.LogError("Unable to show page 0");
					}
					
					return;
				}
			}

            if (previousPage < 0)
            {
                previousPage = 0;
            }
			GridsControls[previousPage].IsVisible = false;
		    GridsControls[pageToDisplay].IsVisible = true;
			
			GridsControls[previousPage].PerformLayout();
			GridsControls[pageToDisplay].PerformLayout();
		}

		/// <summary>
		/// The loop runs to Pages.Count inclusive, so the overflow grid is recomputed as well.
		/// </summary>
		public void RefreshGrids()
        {
            if (inventory == null || inventory.Pages == null || inventory.Pages.Count == 0)
            {
                return;
            }
			
            for (int i = 0; i <= inventory.Pages.Count; i++)
            {
                RefreshGridsOnPage(i);
            }
        }

        /// <summary>
        /// Rebuilds one page's occupancy from item data. Every cell is cleared, then the cells of
        /// every item are marked, except items of type None and the held item. Index Pages.Count
        /// reads the overflow list.
        /// </summary>
        public void RefreshGridsOnPage(int page)
        {
            if (inventory == null || inventory.Pages == null || inventory.Pages.Count == 0)
            {
                return;
            }
			
			for (int y = 0; y < InventorySlotsVertical; y++)
            {
                for (int x = 0; x < InventorySlotsHorizontal; x++)
                {
                    gridList[page][y][x] = false;
                }
            }
            var items = page == inventory.Pages.Count ? inventory.OverflowItems : inventory.Pages[page].Items;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.ItemType == EquipmentItemType.None)
                {
                    continue;
                }
                if (item == currentDraggingItem)
                {
                    continue;
                }
                for (int j = 0; j < item.Size.y; j++)
                {
                    for (int k = 0; k < item.Size.x; k++)
                    {
                        gridList[page][(int)item.Position.y + j][(int)item.Position.x + k] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows every slot mark and calls Remove on the equipped widgets. It then empties the
        /// widget list and drops the hero event handlers added in InitWithHeroInitValues, so hero
        /// must be set.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
			for (int i = 0; i < Slots.Count; i++)
            {
				if(Slots[i].Mark != null)
					Slots[i].Mark.Show();
            }
            for (int i = 0; i < dragableItems.Count; i++)
            {
                if (dragableItems[i].IsEquipped)
                {
                    dragableItems[i].Remove();
                }
            }
            dragableItems.Clear();
            hero.OnEquipemntItemAddRecieve -= OnBindDone;
            hero.OnEquipmentItemRemoveRecieve -= OnUnBindDone;
        }

        /// <summary>
        /// Runs after the hero reports an item equipped. The overflow page may now be empty, and
        /// the current page's occupancy is recomputed.
        /// </summary>
        private void OnBindDone(Item obj)
        {
            HideOverflowPage();
            RefreshGridsOnPage(currentPage - 1);
        }

        private void OnUnBindDone(Item obj)
        {
            RefreshGridsOnPage(currentPage - 1);
        }

        /// <summary>
        /// Prepares the page for a hero. The hero's equip events are hooked, and page and grid
        /// state is cleared so the refresh below rebuilds them from scratch. this.hero is set
        /// before ForceRefreshInventory because the availability refresh reads CurrentHero.
        /// </summary>
        public override void InitWithHeroInitValues(Hero hero)
        {
	        InitInventory();
	        base.InitWithHeroInitValues(hero);
            hero.OnEquipemntItemAddRecieve += OnBindDone;
            hero.OnEquipmentItemRemoveRecieve += OnUnBindDone;
			inventoryChanged = false;
			loadedPages.Clear();
			gridList.Clear();
			if(inventory == null)
			{
				inventory = ServiceManager.OutGameUserProfile.Inventory;
			}
			if (hero == null)
			{
				return;
			}
			this.hero = hero;

			// Each equipped item with a matching slot gets a widget in that slot's parent, and the
			// slot's placeholder mark is hidden.
			foreach (var equippedItem in hero.EquippedItems)
			{
				var slot = Slots.FirstOrDefault(s => s.ItemType == equippedItem.ItemType);
				if (slot != null)
				{
                    var obj = slot.Slot.Parent.AddPrefab(InventoryItemPrefab);
                    var it = obj.GetComponent<InventoryDragableItem>();
					
					it.Init(equippedItem, baseWidth, baseHeight, this, slot,dragParentControl);
                    dragableItems.Add(it);
					if (slot.Mark != null)
					{
						slot.Mark.Hide();
					}

				}
			}
			
			ForceRefreshInventory();

        }

		/// <summary>
		/// Recomputes compatibility for equipped widgets only, for example after the hero's
		/// proficiency tier changes.
		/// </summary>
		public void RefreshEquippedItems()
		{
            foreach (var it in dragableItems.Where(i => i.isEquipped))
            {
                it.IsCompatible = IsItemCompatibleWithHero(hero, it.item);
            }
		}
		
        /// <summary>
        /// Sends positions only after something changed. It does not reset InventoryChanged.
        /// </summary>
        public void SaveItemsPosition()
        {
            if (InventoryChanged && ServiceManager.OutGameUserProfile != null && ServiceManager.OutGameUserProfile.Inventory != null)
            {
                ServiceManager.OutGameUserProfile.Inventory.SaveItemsPosition(false);
            }
        }

        public override void Hide()
        {
            base.Hide();
            this.InventoryItemTooltip.Hide();
            this.CraftingMenu.Hide();

			for (int i = 0; i < dragableItems.Count; i++)
			{
				dragableItems[i].EquipmentMenuHide();
			}
        }

		/// <summary>
		/// Swaps the hero view and this page for the crafting menu, and toggles the hero model on
		/// the UICharacterMenu found on the parent control.
		/// </summary>
		public void OnCraftRibbonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			HeroViewPanel.Hide();
			Control.Hide();
			this.CraftingMenu.Show();

			UICharacterMenu charaMenu = Control.Parent.GetComponent<UICharacterMenu>();
			charaMenu.ToggleHeroModel();
		}

		/// <summary>
		/// Always returns false. A drop over SalvageRibbon, or a forced call, hands the widget to
		/// RefreshSalvagedItem. Armor and weapons do so only after the second (OK) dialog button;
		/// the first button does nothing. Only one salvage can be pending at a time.
		/// </summary>
		public bool TrySalvageItem(dfControl Control, InventoryDragableItem inventoryDraggableItem, Item item, bool force = false)
		{
			if(_currentlySalvagedItem != null)
			{
				//Notify user that last item was not recieved from server
				UITutorialPopup.instance.ShowPopupProportional(LanguageManager.GetLocalizedString(LocalizationKey.LAST_SALVAGE_NOT_RECIEVED), DialogSize.Medium, null, DialogType.OneOkButton, 0, true);
				
				return false;
			}
			if(Control.GetScreenRect().Intersects(SalvageRibbon.GetScreenRect()) || force)
			{
				if(item.ItemType == EquipmentItemType.Armor ||
				   item.ItemType == EquipmentItemType.Weapon)
				{
                    UIDialog.instance.Show(
						LanguageManager.GetLocalizedString(LocalizationKey.POPUP_CANT_SALVAGE),
						UIDialog.DialogType.CANCEL_OK, 
						new UIDialog.OnButtonClick[]{() => { return; }, () => { RefreshSalvagedItem(inventoryDraggableItem); return; } }, false);
					return false;
				}
				else
				{
					RefreshSalvagedItem(inventoryDraggableItem);
					return false;
				}
			}
			
			return false;
		}

        private void RefreshSalvagedItem(InventoryDragableItem inventoryDraggableItem)
        {
            inventoryDraggableItem.RefreshSalvage();
        }

		/// <summary>
		/// Stores the don't-show-again choice in preferences and saves right away.
		/// </summary>
		private void OnCloseSalvagePopup(bool dontshowagain)
		{
			if (dontshowagain)
			{
				GalmetecPrefs.SetInt(PrefsKeys.ArmorSalvagePopup, 1, ContainerType.Prefs);
				GalmetecPrefs.Save();
			}
		}

        /// <summary>
        /// Server callback for SalvageItem. A null result means failure: a popup is shown and the
        /// pending widget returns to its start position. On success, obj is the list of reagents to
        /// add to the profile.
        /// </summary>
        public void OnSalvageItemRecieve(object obj, AsyncTask task)
        {
            if (obj == null)
            {
                Debug.LogError("Couldn't salvage item");
            	UITutorialPopup.instance.ShowPopupProportional(LanguageManager.GetLocalizedString(LocalizationKey.RECIEVED_BACK_LAST_ITEM), DialogSize.Medium, null, DialogType.OneOkButton, 0, true);
				
				if(_currentlySalvagedItem == null)
				{
					return;
				}
				
				_currentlySalvagedItem.Show();
				_currentlySalvagedItem.SetToStartPosition();
				_currentlySalvagedItem = null;
                return;
            }
            //CHeck if it is equipped and destroy it directly
			
			if(_currentlySalvagedItemFromHero.HasItem(_currentlySalvagedItem.Item))
			{
                if (_currentlySalvagedItem.isEquipped)
                {
					_currentlySalvagedItem.equippedSlot.Mark.Show();
                    _currentlySalvagedItem.isEquipped = false;
                    _currentlySalvagedItem.equippedSlot = null;
                    CurrentHero.RemoveEquipmentItem(_currentlySalvagedItem.Item, false);
                    if (_currentlySalvagedItem.itemType == EquipmentItemType.Armor)
                    {
                        SetupSkin(String.Empty, CharacterMenu.LastLoadedSkinWeapon);
                        CharacterMenu.ArmorSlot.SpriteName = CharacterMenu.ArmorSlotNameSteel;
                    }
                    else if (_currentlySalvagedItem.itemType == EquipmentItemType.Weapon)
                    {
                        SetupSkin(CharacterMenu.LastLoadedSkinArmor, String.Empty);
                        CharacterMenu.WeaponSlot.SpriteName = CharacterMenu.WeaponSlotNameSteel;
						CharacterMenu.CharacterNameSlot.SpriteName = CharacterMenu.WeaponSlotNameSteel;
                    }
                }
				
				if (_currentlySalvagedItem.Item.IsInOverflow)
				{
					ServiceManager.OutGameUserProfile.Inventory.OverflowItems.RemoveAll(it => it.Id == _currentlySalvagedItem.Item.Id);
				}


                InventoryChanged = true;
            }
			else
			{
				ServiceManager.OutGameUserProfile.Inventory.RemoveItem(_currentlySalvagedItem.Item);
			}

            // After adding the reagents, the widget is destroyed and the pending state is cleared,
            // so another salvage can start. Grids are then recomputed.
            if (ServiceManager.OutGameUserProfile != null)
            {
				ServiceManager.OutGameUserProfile.SumReagents((List<Reagent>)obj);
				UIHeader.instance.CalculateExpStats();

				if(_currentlySalvagedItem != null)
				{
					Destroy(_currentlySalvagedItem.gameObject);
				}
				_currentlySalvagedItem = null;
				_currentlySalvagedItemFromHero = null;
                HideOverflowPage();
                RefreshGridsOnPage(currentPage - 1);
				inventory.RefreshGrids();
			}
		}

        /// <summary>
        /// Does nothing while overflow items remain. Otherwise, if the overflow page (PagesCount+1)
        /// is on screen, it moves to the last regular page, and the ribbon is hidden.
        /// </summary>
        public void HideOverflowPage()
        {
            if (inventory.IsOverflowEmpty)
            {
                if (currentPage == inventory.PagesCount + 1)
                {
                    DisplayInventoryPage(inventory.PagesCount);
                }

                OverflowRibbon.Hide();
            }
        }

		/// <summary>
		/// The checks run in order. A null hero fails. Items other than armor and weapons fail if
		/// their proficiency tier is above the hero's locked tier. A hero-bound item matches only
		/// its own hero. Everything else is decided by weight against the hero's style.
		/// </summary>
		public static bool IsItemCompatibleWithHero(Hero hero, Item item)
		{
			if (hero == null)
			{
				return false;
			}
			
			if ((item.ItemType == EquipmentItemType.Armor || item.ItemType == EquipmentItemType.Weapon) == false && (int) hero.LockedEquipmentProficiencyTier < (int) item.ProficiencyTier)
			{
			    return false;
			}
			
			if (item.HeroDefId.IsEmptyOrNull() == false)
			{
    			if (item.HeroDefId == hero.HeroDefId)
			        return true;
			    else
					return false;
			}

            // Weight None fits every style, and an unlisted style accepts everything. For example,
            // a Caster cannot take Medium, while a Warrior can take MediumNHard.
            switch (hero.HeroInitDataValues.style)
            {
                case HeroStyle.Caster:
					if(item.ItemWeight == EquipmentItemWeight.LightNMedium || 
					   item.ItemWeight == EquipmentItemWeight.Light ||
					   item.ItemWeight == EquipmentItemWeight.None)
					{
						return true;
					}
					return false;
               case HeroStyle.Ranger:
					if(item.ItemWeight == EquipmentItemWeight.LightNMedium || 
					   item.ItemWeight == EquipmentItemWeight.MediumNHard || 
					   item.ItemWeight == EquipmentItemWeight.Medium || 
					   item.ItemWeight == EquipmentItemWeight.None)
					{
						return true;
					}
					return false;
                case HeroStyle.Warrior:
					if(item.ItemWeight == EquipmentItemWeight.MediumNHard || 
					   item.ItemWeight == EquipmentItemWeight.Hard || 
					   item.ItemWeight == EquipmentItemWeight.None)
					{
						return true;
					}
					return false;
                case HeroStyle.RangerNCaster:
					if(item.ItemWeight == EquipmentItemWeight.LightNMedium || 
					   item.ItemWeight == EquipmentItemWeight.Light || 
					   item.ItemWeight == EquipmentItemWeight.Medium || 
					   item.ItemWeight == EquipmentItemWeight.None)
					{
						return true;
					}
					return false;
                case HeroStyle.WarriorNRanger:
					if(item.ItemWeight == EquipmentItemWeight.MediumNHard || 
					   item.ItemWeight == EquipmentItemWeight.Medium || 
					   item.ItemWeight == EquipmentItemWeight.Hard || 
					   item.ItemWeight == EquipmentItemWeight.None)
					{
						return true;
					}
					return false;
                case HeroStyle.WarriorNCaster:
					if(item.ItemWeight == EquipmentItemWeight.Light || 
					   item.ItemWeight == EquipmentItemWeight.LightNMedium || 
					   item.ItemWeight == EquipmentItemWeight.Hard || 
					   item.ItemWeight == EquipmentItemWeight.MediumNHard || 
					   item.ItemWeight == EquipmentItemWeight.None)
					{
						return true;
					}
					return false;
                default:
                    return true;
			}
		}


        /// <summary>
        /// Re-lays out the armor and weapon slots and every widget.
        /// </summary>
        public void PerformLayout()
        {
			ArmorSlotControl.PerformLayout();
			WeaponSlotControl.PerformLayout();
            foreach (var dragableItem in dragableItems)
            {
                dragableItem.Control.PerformLayout();
            }
        }

		/// <summary>
		/// Records the widget and the current hero before sending the request by item Id.
		/// OnSalvageItemRecieve later reads and clears both.
		/// </summary>
		public void SalvageItem(InventoryDragableItem inventoryDragableItem)
		{
			_currentlySalvagedItem = inventoryDragableItem;
			_currentlySalvagedItemFromHero = CurrentHero;
			ServiceManager.instance.SalvageItem(OnSalvageItemRecieve, inventoryDragableItem.Item.Id);
		}

		public List<InventoryDragableItem> InventoryDragableItems
        {
            get
            {
                return dragableItems;
            }
        }

        /// <summary>
        /// Returns the equipped widget of a type, or null, including when the widget list has not
        /// been created yet.
        /// </summary>
        public InventoryDragableItem GetEquippedDragableItem(EquipmentItemType type)
        {
            return dragableItems != null ? dragableItems.FirstOrDefault(equipItem => equipItem.IsEquipped && equipItem.itemType == type) : null;
        }
        
		/// <summary>
		/// Searches regular pages only, since the bound Count-1 leaves out the overflow grid. It
		/// returns the first free top-left cell where the item fits, as (column, row, page), or
		/// (-1,-1,-1).
		/// </summary>
		public Vector3 GetPositionInInventoryForItem(Item item)
		{
			Vector3 position = new Vector3(-1, -1, -1);
			for (int z = 0; z < gridList.Count - 1; z++)
			{
				for (int y = 0; y < gridList[z].Count; y++)
				{
                    for (int x = 0; x < gridList[z][y].Count; x++)
                    {
						if (!gridList[z][y][x])
                        {
                            if (CanFitItem(z, item.Size, new Vector2(x, y)))
                            {
                                return new Vector3(x, y, z);
                            }
                        }
                    }
				}
			}
			return position;
		}
		
		/// <summary>
		/// Bounds are checked first, then every covered cell must be free. For example, size (2,3)
		/// at start (7,0) on an 8-column grid gives 2+7=9&gt;8, so it returns false.
		/// </summary>
		private bool CanFitItem(int page, Vector2 size, Vector2 start)
		{
			if (page < 0 || page > gridList.Count - 1)
			{
				return false;
			}
			if ((size.x + start.x > gridList[page][0].Count) || (size.y + start.y > gridList[page].Count) || start.x < 0 || start.y < 0)
			{
				return false;
			}
			for (int y = (int) start.y; y <= size.y + start.y - 1; y++)
			{
				for (int x = (int) start.x; x <= size.x + start.x - 1; x++)
				{
                    if (gridList[page][y][x])
					{
						return false;
					}
				}
			}
			return true;
		}

        /// <summary>
        /// Uses item data rather than the occupancy grid, so it also finds widgets whose cells were
        /// freed, such as the held item.
        /// </summary>
        public InventoryDragableItem GetItemOnPosition(int pageNr, Vector2 position)
        {
            for (int i = 0; i < InventoryDragableItems.Count; i++)
            {
                if (InventoryDragableItems[i] != null && InventoryDragableItems[i].Item.PageNo == pageNr && !InventoryDragableItems[i].IsEquipped && IsItemOnPosition(position, InventoryDragableItems[i].Item))
                {
                    return InventoryDragableItems[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Both ranges are half-open. An item at (2,1) of size 2×2 covers columns 2 and 3 and rows
        /// 1 and 2.
        /// </summary>
        private bool IsItemOnPosition(Vector2 position, Item item)
        {
            return (position.x >= item.PosX && position.x < item.PosX + item.SizeX) &&
                   (position.y >= item.PosY && position.y < item.PosY + item.SizeY);
        }


		/// <summary>
		/// Converts a cell to a position. Each column adds the highlight width plus 2, and each row
		/// moves down by the highlight height minus 2, offset by the Grids position. With a 68×72
		/// highlight, slot (3,2) and Grids at (10,-20), this gives (220,-160).
		/// </summary>
		public void DisplayEmptyInventorySlotHighlight(Vector2 slotPosition)
		{
			InventoryEmptySlotHighlight.Show();
			try
			{
                InventoryEmptySlotHighlight.Position = new Vector2((slotPosition.x * (InventoryEmptySlotHighlight.Size.x + 2f) + Grids.Position.x),
                                                                (slotPosition.y * -1 * (InventoryEmptySlotHighlight.Size.y - 2f) + Grids.Position.y));
			}
			catch(Exception e)
			{
				Debug.LogWarning(e.ToString());
			}
		}

		/// <summary>
		/// Set by PickUpItem. MoveItem does nothing until it is set.
		/// </summary>
		private InventoryDragableItem _pickedUpDraggableItem;
		public dfPanel DraggingMask;
		public void HideInventorySlotHighlight()
		{
			InventoryEmptySlotHighlight.Hide();
		}

		/// <summary>
		/// The widget is reparented to its panel's parent, so it leaves the page panel while
		/// dragged. It also gets the top z-index, and its cells are freed through SetCurrentItem.
		/// </summary>
		public void PickUpItem(InventoryDragableItem item)
		{
			item.Control.zindex = item.Control.Parent.Controls.Count-1;

			_pickedUpDraggableItem = item;
			this.InventoryItemTooltip.Hide();
			dfControl oldParent = item.Control.Parent;
            dfControl newParent = oldParent.Parent;
			oldParent.RemoveControl(item.Control,false);
			newParent.AddControl(item.Control);
			SetCurrentItem(item.Item);
		}

		public void MoveItem(InventoryDragableItem item, Vector3 position)
		{
			if (_pickedUpDraggableItem == null)
            {
				return;
			}
			// Moves the picked-up widget, not the item argument, using the same cell spacing as
			// the highlight but without the Grids offset.
			_pickedUpDraggableItem.Control.Position = new Vector2(position.x * (InventoryEmptySlotHighlight.Size.x + 2), position.y * -1 * (InventoryEmptySlotHighlight.Size.y - 2));
		}

		/// <summary>
		/// The newPage argument is overwritten by the inventory check, and newPosition is passed as
		/// the forced position. On success, the widget moves into the chosen page panel on top,
		/// grids are recomputed, and the drag ends.
		/// </summary>
		public bool PutOffItem(InventoryDragableItem draggableItem, Vector3 newPosition, int newPage)
		{
			EquipmentSlot slotToPlace;
			Vector3 positionToPlace;
			
			if (CanPlaceItemInTheInventory(
					draggableItem.Control,
                    draggableItem.Item, 
                    draggableItem.Item.Size,
                    draggableItem.IsEquipped, 
					out slotToPlace,
					out positionToPlace,
					out newPage, 
					true,
					newPosition))
			{
				dfControl oldParent = draggableItem.Control.Parent;
				oldParent.RemoveControl(draggableItem.Control, false);
				GridsControls[newPage].AddControl(draggableItem.Control);
				draggableItem.Control.zindex = draggableItem.Control.Parent.Controls.Count - 1;
				PutItemIntoInventory(false, draggableItem.Item, newPage);
				
				currentDraggingItem = null;
				RefreshGridsOnPage(currentPage - 1);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Positions the held widget at the cell, puts its control into panel index Page, ends the
		/// drag and recomputes the current page.
		/// </summary>
		public void PutDraggableItemOnPage(InventoryDragableItem holdItem, int Page, Vector2 position)
		{
			MoveItem(holdItem,position);
			holdItem.Control.RemoveControl(holdItem.Control,false);
			GridsControls[Page].AddControl(holdItem.Control);
			
			currentDraggingItem = null;
			RefreshGridsOnPage(currentPage-1);
		}

		/// <summary>
		/// Returns null for an out-of-range index. Index PagesCount returns the overflow panel.
		/// </summary>
		public dfControl GetPageControl(int pageNo)
		{
			if(pageNo < 0 || pageNo > GridsControls.Count-1)
			{
				return null;
			}
			return GridsControls[pageNo];
		}



    }
}
