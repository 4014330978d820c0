/*
 * Drives gamepad navigation of an equipment screen: a cursor that moves over a paged inventory
 * grid, and a set of equipment slot controls reached by moving left off the grid. Each frame
 * Update reads the pad. While the grid has focus, the triggers turn pages, the directions move the
 * cursor, A equips, Y toggles a tooltip and X salvages; while the slot controls have focus, A
 * unequips from the focused control. Holding A picks up the item under the cursor, the directions
 * then drag it through MoveItem, and releasing A drops it or puts it back where it came from. The
 * cursor cell, page, highlighted item and held item are shared fields that the navigation methods
 * update before RefreshSelection redraws the highlight.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIEquipmentMenuSectionNavigation : UISectionNavigation
{
    /// <summary>
    /// Cached by the EquipmentMenu property on first access; most methods here read this field
    /// directly rather than going through the property.
    /// </summary>
    private Assets._OutGame.EquipmentMenu equipmentMenu;
    private List<dfControl> pageList;
    private int currentPage;
    /// <summary>
    /// Cursor cell on the current page as (column, row), with (0,0) as the default; x is set to -1
    /// at the moment focus leaves the grid for the slot controls.
    /// </summary>
    private Vector2 currentPosition = Vector2.zero;
    /// <summary>
    /// Item the cursor highlights. While an item is held it stays equal to the held item, because
    /// RefreshSelection only re-reads the grid when nothing is held.
    /// </summary>
    private Assets._OutGame.InventoryDragableItem CurrentItem;
    /// <summary>
    /// True while focus is on the equipment slot controls rather than the grid; it suppresses every
    /// grid highlight and selects which of Update's two branches runs.
    /// </summary>
    private bool _dontFocusInventory;
    /// <summary>
    /// Item picked up by holding A, non-null from hold start to hold release. While it is set,
    /// movement steps one cell at a time and is clamped so the whole item stays on the grid.
    /// </summary>
    private Assets._OutGame.InventoryDragableItem _holdItem;
    /// <summary>
    /// Page and cell the held item came from, kept so a refused drop can put it back.
    /// </summary>
    private int _holdItemPage;
    private Vector3 _holdItemPosition;

    public Assets._OutGame.EquipmentMenu EquipmentMenu
    {
        get
        {
            // GetComponent runs on first access, or again whenever the cached reference reads as
            // null.
            if (equipmentMenu == null)
                equipmentMenu = GetComponent<Assets._OutGame.EquipmentMenu>();

            return equipmentMenu;
        }
    }

    protected override void Initialize()
    {
        base.Initialize();

        // Hold events come from the pad controller's callbacks rather than from Update's per-frame
        // polling; Deinitialize detaches both again.
        InputManager.instance.padController.OnHoldRelease += OnHoldRelease;
        InputManager.instance.padController.OnHoldStart += OnHoldStart;
    }

    protected override void Deinitialize()
    {
        base.Deinitialize();

        // During teardown the input manager or its pad controller may already be gone, so the
        // handlers are only detached when both still exist.
        if (InputManager.instance && InputManager.instance.padController)
        {
            InputManager.instance.padController.OnHoldRelease -= OnHoldRelease;
            InputManager.instance.padController.OnHoldStart -= OnHoldStart;
        }
    }

    private void OnHoldStart(PadController.ControllerButtons button)
    {
        if (button == PadController.ControllerButtons.BUTA)
        {
            Debug.Log("Start hold but A!");
            // The cursor is then moved to the item's own Position, so later moves and the drop use
            // that cell as the item's anchor rather than wherever inside a larger item the cursor
            // was.
            _holdItem = equipmentMenu.GetItemOnPosition(currentPage, currentPosition);
            CurrentItem = _holdItem;
            if (_holdItem != null)
            {
                // Page and Position are recorded before PickUpItem so that a refused drop can
                // restore them.
                _holdItemPosition = _holdItem.Item.Position;
                currentPosition = _holdItemPosition;
                _holdItemPage = _holdItem.Item.PageNo;
                equipmentMenu.PickUpItem(_holdItem);
            }

            // With an item held, RefreshSelection keeps CurrentItem as the held item and simply
            // selects it again.
            RefreshSelection();
        }
    }

    private void OnHoldRelease(PadController.ControllerButtons button)
    {
        if (button == PadController.ControllerButtons.BUTA)
        {
            Debug.Log("Hold realese BUT A!");
            if (_holdItem != null)
            {
                // PutOffItem tries to drop the item at the cursor on the current page; when it
                // returns false, the item goes back to its recorded page and cell.
                if (!equipmentMenu.PutOffItem(_holdItem, currentPosition, currentPage))
                {
                    currentPosition = _holdItemPosition;
                    equipmentMenu.PutDraggableItemOnPage(_holdItem, _holdItemPage, _holdItemPosition);
                    _holdItem.Deselect();
                    // SelectPage runs while _holdItem is still set, so SetPointerOnDefaultPosition
                    // leaves the cursor on the restored cell instead of moving it to (0,0).
                    SelectPage(_holdItemPage);
                    _holdItemPosition = Vector3.zero;
                    _holdItemPage = 0;
                }

                // Marks the A input as consumed, so Update's A-release equip branch, which
                // requires ControlFocusUsed to be false, skips this release.
                InputController.ControlFocusUsed = true;
            }

            // Clearing the hold before RefreshSelection makes it look up whatever item now lies
            // under the cursor.
            _holdItem = null;
            CurrentItem = null;
            RefreshSelection();
        }
    }

    protected override void ShowSection()
    {
        base.ShowSection();
        // Each time the section opens, focus returns to the grid, page 0 and the top-left cell.
        _dontFocusInventory = false;
        currentPage = 0;
        SetPointerOnDefaultPosition();
    }

    private void SetPointerOnDefaultPosition()
    {
        // While an item is held, the cursor and highlight stay on it, so a page change during a
        // drag keeps the drag position.
        if (_holdItem == null)
        {
            currentPosition = new Vector2(0, 0);
            CurrentItem = equipmentMenu.GetDragalbeItemByPosition(currentPage, currentPosition);
        }

        DisplayCurrentHighlight();
    }

    private void DisplayCurrentHighlight()
    {
        // Nothing is highlighted while the slot controls have focus. Otherwise an item gets its
        // own selection and the empty-slot marker is hidden, while an empty cell gets the marker
        // at the cursor instead.
        if (!_dontFocusInventory)
        {
            if (CurrentItem != null)
            {
                CurrentItem.Select();
                equipmentMenu.HideInventorySlotHighlight();
            }
            else
            {
                DisplayPointer();
            }
        }
    }

    private void DisplayPointer()
    {
        equipmentMenu.DisplayEmptyInventorySlotHighlight(currentPosition);
    }

    public void PreviousPage()
    {
        // The old highlight is cleared before the page changes, because
        // SetPointerOnDefaultPosition only selects the new item.
        if (CurrentItem != null)
        {
            CurrentItem.Deselect();
        }

        // Wraps around: with PagesCount 3, page 0 goes to page 2.
        currentPage--;
        if (currentPage < 0)
        {
            currentPage = ServiceManager.OutGameUserProfile.Inventory.PagesCount - 1;
        }

        EquipmentMenu.DisplayInventoryPage(currentPage);
        SetPointerOnDefaultPosition();
    }

    /// <summary>
    /// Returns to the held item's original page after a refused drop; unlike PreviousPage and
    /// NextPage, it does not deselect the current item first.
    /// </summary>
    private void SelectPage(int page)
    {
        currentPage = page;
        EquipmentMenu.DisplayInventoryPage(currentPage);
        SetPointerOnDefaultPosition();
    }

    public void NextPage()
    {
        if (CurrentItem != null)
        {
            CurrentItem.Deselect();
        }

        // Wraps around: with PagesCount 3, page 2 goes to page 0.
        currentPage++;
        if (currentPage > ServiceManager.OutGameUserProfile.Inventory.PagesCount - 1)
        {
            currentPage = 0;
        }

        EquipmentMenu.DisplayInventoryPage(currentPage);
        SetPointerOnDefaultPosition();
    }

    public void LeftSlot()
    {
        // With an item highlighted and nothing held, the cursor jumps from the item's left edge,
        // so a wide item is crossed in one press; the row stays the cursor's own, not the item's.
        // Otherwise the cursor steps one cell.
        if (CurrentItem != null && _holdItem == null)
        {
            currentPosition = new Vector2(CurrentItem.Item.PosX - 1, currentPosition.y);
        }
        else
        {
            currentPosition = new Vector2(currentPosition.x - 1, currentPosition.y);
        }

        // Leaving column 0 with nothing held hands focus to the slot controls and returns early,
        // so no grid highlight is redrawn; a held item is instead clamped to column 0.
        if (currentPosition.x < 0)
        {
            if (_holdItem == null)
            {
                currentPosition = new Vector2(-1, currentPosition.y);
                SwitchToSlotsSelection();
                return;
            }
            else
            {
                currentPosition = new Vector2(0, currentPosition.y);
            }
        }

        RefreshSelection();
    }
    
    /// <summary>
    /// Order matters: the old item is deselected before CurrentItem is replaced, otherwise its
    /// highlight would stay on screen.
    /// </summary>
    private void RefreshSelection()
    {
		HideItemHighlight();
        if (_holdItem == null)
        {
            CurrentItem = equipmentMenu.GetItemOnPosition(currentPage, currentPosition);
        }

	    DisplayCurrentHighlight();
    }

    private void HideItemHighlight()
    {
        if (CurrentItem != null)
        {
            CurrentItem.Deselect();
        }
    }

	private void SwitchToSlotsSelection()
	{
		// Focus always lands on the gloves control, whichever row the cursor was on.
		equipmentMenu.GlovesSelectionControl.State = dfButton.ButtonState.Focus; 
        dfGUIManager.SetFocus(equipmentMenu.GlovesSelectionControl);
		if(CurrentItem != null)
		{
			CurrentItem.Deselect();
		}

		 // From here Update runs its slot-control branch until right is pressed on the gloves,
		 // belt or boots control.
		 _dontFocusInventory = true;

         equipmentMenu.HideInventorySlotHighlight();
	}

    /// <summary>
    /// The neighbour lookups below return null while the slot controls have focus; otherwise they
    /// read CurrentItem.Item, so they need a highlighted item.
    /// </summary>
    private Assets._OutGame.InventoryDragableItem GetItemOnLeft()
    {
        if (_dontFocusInventory)
        {
            return null;
        }

        // FirstLefItem searches from the cell just left of the item, on its top row, using the
        // item's size, and the resulting cell is then turned into an item.
        return equipmentMenu.GetDragalbeItemByPosition(currentPage, equipmentMenu.FirstLefItem(currentPage, new Vector2(CurrentItem.Item.PosX - 1, CurrentItem.Item.PosY), CurrentItem.Item.Size));
    }

    public void RightSlot()
    {
        if (CurrentItem != null && _holdItem == null)
        {
            // From a highlighted item the cursor goes to the first column past its right edge: an
            // item at column 2 with SizeX 3 moves the cursor to column 5.
            currentPosition = new Vector2(CurrentItem.Item.PosX + CurrentItem.Item.SizeX, currentPosition.y);
        }
        else
        {
            currentPosition = new Vector2(currentPosition.x + 1, currentPosition.y);
        }

        // The right limit keeps the whole held item on the grid. With 8 columns and a held item 2
        // wide, any x of 6 or more becomes 6, so the item covers columns 6 and 7; with nothing
        // held, x is clamped to 7.
        if (currentPosition.x >= (Assets._OutGame.EquipmentMenu.InventorySlotsHorizontal - (_holdItem == null ? 0 : _holdItem.Item.SizeX)))
        {
            currentPosition = new Vector2(Assets._OutGame.EquipmentMenu.InventorySlotsHorizontal - (_holdItem == null ? 1 : _holdItem.Item.SizeX), currentPosition.y);
        }

        RefreshSelection();
    }

    private Assets._OutGame.InventoryDragableItem GetItemOnRight()
    {
        if (_dontFocusInventory)
        {
            return null;
        }

        // The search starts at the first column past the item's right edge, on its top row.
        return equipmentMenu.GetDragalbeItemByPosition(currentPage, equipmentMenu.FirstRightItem(currentPage, new Vector2(CurrentItem.Item.PosX + CurrentItem.Item.SizeX, CurrentItem.Item.PosY)));
    }

    public void LowerSlot()
    {
        if (CurrentItem != null && _holdItem == null)
        {
            // Jumps to the row just below the highlighted item, keeping the cursor's column.
            currentPosition = new Vector2(currentPosition.x, CurrentItem.Item.PosY + CurrentItem.Item.SizeY);
        }
        else
        {
            currentPosition = new Vector2(currentPosition.x, currentPosition.y + 1);
        }

        // Same clamp as RightSlot, applied to rows: the bottom limit is InventorySlotsVertical
        // minus the held item's height, or the last row when nothing is held.
        if (currentPosition.y >= (Assets._OutGame.EquipmentMenu.InventorySlotsVertical - (_holdItem == null ? 0 : _holdItem.Item.SizeY)))
        {
            currentPosition = new Vector2(currentPosition.x, Assets._OutGame.EquipmentMenu.InventorySlotsVertical - (_holdItem == null ? 1 : _holdItem.Item.SizeY));
        }

        RefreshSelection();
    }

    private Assets._OutGame.InventoryDragableItem GetItemOnDown()
    {
        if (_dontFocusInventory)
        {
            return null;
        }

        // This lookup returns FirstBottomItem's result directly, starting from the row just below
        // the item.
        return equipmentMenu.FirstBottomItem(currentPage, new Vector2(CurrentItem.Item.PosX, CurrentItem.Item.PosY + CurrentItem.Item.SizeY), CurrentItem.Item.Size);
    }

    public void UpperSlot()
    {
        if (CurrentItem != null && _holdItem == null)
        {
            // Up from a highlighted item goes to the row above its top edge.
            currentPosition = new Vector2(currentPosition.x, CurrentItem.Item.PosY - 1);
        }
        else
        {
            currentPosition = new Vector2(currentPosition.x, currentPosition.y - 1);
        }

        // Row 0 is a hard stop, with no switch of focus as in LeftSlot.
        if (currentPosition.y < 0)
        {
            currentPosition = new Vector2(currentPosition.x, 0);
        }

        RefreshSelection();
    }

    private Assets._OutGame.InventoryDragableItem GetItemOnUp()
    {
        if (_dontFocusInventory)
        {
            return null;
        }

        // The start row is the item's top row minus its height: an item at row 3 with height 2
        // starts the search at row 1.
        return equipmentMenu.GetDragalbeItemByPosition(currentPage, equipmentMenu.FirstTopItem(currentPage, new Vector2(CurrentItem.Item.PosX, CurrentItem.Item.PosY - CurrentItem.Item.SizeY), CurrentItem.Item.Size));
    }

    /// <summary>
    /// Tries the right, left, up and down neighbours in that order, then falls back to the first
    /// item on the page; only the fallback still returns an item while the slot controls have
    /// focus.
    /// </summary>
    private Assets._OutGame.InventoryDragableItem GetItemAround()
    {
        var item = GetItemOnRight();
        if (item == null)
        {
            item = GetItemOnLeft();
        }

        if (item == null)
        {
            item = GetItemOnUp();
        }

        if (item == null)
        {
            item = GetItemOnDown();
        }

        if (item == null)
        {
            item = equipmentMenu.GetFirstInventoryDragableItemFromPage(currentPage);
        }

        return item;
    }


    public override void Update()
    {
        // Pad input is ignored while the menu is hidden, while another input type is active, or
        // while the tutorial dialog is shown.
        if (!EquipmentMenu.IsVisible)
            return;

        if (InputManager.InputType != InputType.Pad || _GUI._Daikon.Popup.UITutorialDialog.instance.IsVisible)
        {
            return;
        }

        // At most one page turn per frame: the left trigger wins if both triggers are pressed.
        if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.LTRIGGER))
        {
            PreviousPage();
        }
        else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.RTRIGGER))
        {
            NextPage();
        }

        if (!_dontFocusInventory)
        {
            // Only a tap of A equips: a hold in progress sets _holdItem, and a finished hold sets
            // ControlFocusUsed, so either one makes this branch skip.
            if (InputManager.instance.padController.isReleased(PadController.ControllerButtons.BUTA) &&
                _holdItem == null &&
                !InputController.ControlFocusUsed && 
                !_GUI._Daikon.Popup.UITutorialDialog.instance.IsVisible)
            {
                if (CurrentItem)
                {
                    if (EquipmentMenu.InventoryItemTooltip.IsVisible)
                    {
                        EquipmentMenu.InventoryItemTooltip.Hide();
                    }

                    Assets._OutGame.InventoryDragableItem temp = CurrentItem;
                    // ForceEquip returns the slot it used, or null when nothing was equipped, in
                    // which case the highlight is left alone.
                    Assets._OutGame.EquipmentSlot targetSlot = temp.ForceEquip();
                    if (targetSlot != null)
                    {
                        temp.Deselect();
                        // The cursor takes the equipped item's recorded Position before
                        // CurrentItem is cleared, and RefreshSelection then highlights whatever
                        // now sits on that cell.
                        currentPosition = CurrentItem.Item.Position;
                        CurrentItem = null;
                        RefreshSelection();
                    }
                }

                // Set even when no item was highlighted, so the press still counts as used.
                InputController.ControlFocusUsed = true;
            }

            // Y toggles: a visible tooltip is hidden, otherwise the highlighted item's tooltip is
            // shown.
            if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.BUTY) &&
                !InputController.ControlFocusUsed &&
                !_GUI._Daikon.Popup.UITutorialDialog.instance.IsVisible)
            {
                if (EquipmentMenu.InventoryItemTooltip.IsVisible)
                {
                    EquipmentMenu.InventoryItemTooltip.Hide();
                }
                else if (CurrentItem)
                {
                    CurrentItem.ShowTooltip();
                }

                InputController.ControlFocusUsed = true;
            }

            if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.BUTX) &&
                !InputController.ControlFocusUsed && 
                !_GUI._Daikon.Popup.UITutorialDialog.instance.IsVisible)
            {
                if (CurrentItem)
                {
                    if (EquipmentMenu.InventoryItemTooltip.IsVisible)
                    {
                        EquipmentMenu.InventoryItemTooltip.Hide();
                    }

                    Assets._OutGame.InventoryDragableItem temp = CurrentItem;
                    // ForceSalvage reports success; only then is the item removed from the
                    // highlight and the cell re-read.
                    if (temp.ForceSalvage())
                    {
                        temp.Deselect();
                        CurrentItem = null;
                        RefreshSelection();
                    }
                }
                InputController.ControlFocusUsed = true;
            }

            if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.RIGHTSTICK_UP))
            {
            }
            else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.RIGHTSTICK_DOWN))
            {
            }

            // The directions form an else-if chain, so the cursor moves at most one step per
            // frame; while an item is held, MoveItem drags it to the clamped cursor cell.
            if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFT) || InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_LEFT))
            {
                LeftSlot();
                if (_holdItem != null)
                {
                    equipmentMenu.MoveItem(_holdItem, currentPosition);
                }
            }
            else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.RIGHT) || InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_RIGHT))
            {
                RightSlot();
                if (_holdItem != null)
                {
                    equipmentMenu.MoveItem(_holdItem, currentPosition);
                }
            }
            else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.UP) || InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_UP))
            {
                UpperSlot();
                if (_holdItem != null)
                {
                    equipmentMenu.MoveItem(_holdItem, currentPosition);
                }
            }
            else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.DOWN) || InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_DOWN))
            {
                LowerSlot();
                if (_holdItem != null)
                {
                    equipmentMenu.MoveItem(_holdItem, currentPosition);
                }
            }
        }
        else
        {
            // A acts on whichever slot control has focus: it unequips the hero's item of that type
            // if there is one, or, for the view button, cycles the character view.
            if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.BUTA))
            {
                SelectedControl selectedControl = GetSelectedControl();

                switch (selectedControl)
                {
                    case SelectedControl.Armor:
                        {
                            Galmetec.ServerEngine.Client.Model.Item item = equipmentMenu.CurrentHero.GetItem(Galmetec.ServerEngine.Client.Model.EquipmentItemType.Armor);
                            if (item != null)
                            {
                                UnequipItem(item, Galmetec.ServerEngine.Client.Model.EquipmentItemType.Armor);
                            }
                        }
                        break;


                    case SelectedControl.Belt:
                        {
                            Galmetec.ServerEngine.Client.Model.Item item = equipmentMenu.CurrentHero.GetItem(Galmetec.ServerEngine.Client.Model.EquipmentItemType.Belt);
                            if (item != null)
                            {
                                UnequipItem(item, Galmetec.ServerEngine.Client.Model.EquipmentItemType.Belt);
                            }
                        }
                        break;


                    case SelectedControl.Bomb:
                        {
                            Galmetec.ServerEngine.Client.Model.Item item = equipmentMenu.CurrentHero.GetItem(Galmetec.ServerEngine.Client.Model.EquipmentItemType.Bomb);
                            if (item != null)
                            {
                                UnequipItem(item, Galmetec.ServerEngine.Client.Model.EquipmentItemType.Bomb);
                            }
                        }
                        break;


                    case SelectedControl.Boots:
                        {
                            Galmetec.ServerEngine.Client.Model.Item item = equipmentMenu.CurrentHero.GetItem(Galmetec.ServerEngine.Client.Model.EquipmentItemType.Boots);
                            if (item != null)
                            {
                                UnequipItem(item, Galmetec.ServerEngine.Client.Model.EquipmentItemType.Boots);
                            }
                        }
                        break;


                    case SelectedControl.Gloves: 
                        {
                            Galmetec.ServerEngine.Client.Model.Item item = equipmentMenu.CurrentHero.GetItem(Galmetec.ServerEngine.Client.Model.EquipmentItemType.Gloves);
                            if (item != null)
                            {
                                UnequipItem(item, Galmetec.ServerEngine.Client.Model.EquipmentItemType.Gloves);
                            }
                        }
                        break;


                    case SelectedControl.Potion:
                        {
                            Galmetec.ServerEngine.Client.Model.Item item = equipmentMenu.CurrentHero.GetItem(Galmetec.ServerEngine.Client.Model.EquipmentItemType.Potion);
                            if (item != null)
                            {
                                UnequipItem(item, Galmetec.ServerEngine.Client.Model.EquipmentItemType.Potion);
                            }
                        }
                        break;


                    case SelectedControl.ViewButton:
                        equipmentMenu.CharacterMenu.SelectNextView();
                        break;


                    case SelectedControl.Weapon:
                        {
                            Galmetec.ServerEngine.Client.Model.Item item = equipmentMenu.CurrentHero.GetItem(Galmetec.ServerEngine.Client.Model.EquipmentItemType.Weapon);
                            if (item != null)
                            {
                                UnequipItem(item, Galmetec.ServerEngine.Client.Model.EquipmentItemType.Weapon);
                            }
                        }
                        break;
                }
            }

            // Right returns focus to the grid only from the gloves, belt or boots control. The
            // three states are reset, and SetPointerOnDefaultPosition puts the cursor back on
            // (0,0) unless an item is held.
            if (equipmentMenu.GlovesSelectionControl.State == dfButton.ButtonState.Focus ||
                equipmentMenu.BeltSelectionControl.State == dfButton.ButtonState.Focus ||
                equipmentMenu.BootsSelectionControl.State == dfButton.ButtonState.Focus)
            {
                if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.RIGHT) || InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_RIGHT))
                {
                    if (!InputController.ControlFocusUsed)
                    {
                        _dontFocusInventory = false;
                        CurrentItem = equipmentMenu.GetFirstInventoryDragableItemFromPage(currentPage);
                        equipmentMenu.GlovesSelectionControl.State = dfButton.ButtonState.Default;
                        equipmentMenu.BeltSelectionControl.State = dfButton.ButtonState.Default;
                        equipmentMenu.BootsSelectionControl.State = dfButton.ButtonState.Default;
                        // Clearing the GUI focus leaves no slot control focused after the return
                        // to the grid.
                        dfGUIManager.SetFocus(null);
                        SetPointerOnDefaultPosition();
                        InputController.ControlFocusUsed = true;
                    }
                }
            }
        }
    }

    private void UnequipItem(Galmetec.ServerEngine.Client.Model.Item item, Galmetec.ServerEngine.Client.Model.EquipmentItemType type)
    {
        // The target page comes packed into z, so (3, 1, 2) means cell (3,1) on page 2; z is then
        // zeroed so that only the cell is passed on.
        Vector3 position = equipmentMenu.GetPositionInInventoryForItem(item);

        int page = (int)position.z;

        position = new Vector3(position.x, position.y, 0);

        // A negative x leaves the item equipped and does nothing else.
        if (position.x >= 0)
        {
            Assets._OutGame.InventoryDragableItem equipedItem = equipmentMenu.GetEquippedDragableItem(type);
            if (equipedItem != null)
            {
                // The grid switches to the target page first, and currentPage follows, so the
                // cursor stays on the page being shown.
                if (page != equipmentMenu.CurrentPage)
                {
                    equipmentMenu.DisplayInventoryPage(page);
                    currentPage = page;
                }
                Assets._OutGame.EquipmentSlot toSlot;
                // The last argument is read when the call is made, so it carries the cell computed
                // above even though position is also an out target.
                equipedItem.TryPlaceItem(out toSlot, out position, out page, true, position);
            }
        }
    }

    /// <summary>
    /// Checks the controls in a fixed order (gloves, belt, boots, potion, bomb, armor, weapon, view
    /// button) and returns the first one in Focus. It returns None when no control has focus, which
    /// makes the A switch in Update do nothing.
    /// </summary>
    private SelectedControl GetSelectedControl()
    {
        if (equipmentMenu.GlovesSelectionControl.State == dfButton.ButtonState.Focus)
        {
            return SelectedControl.Gloves;
        }
        else
        {
            if (equipmentMenu.BeltSelectionControl.State == dfButton.ButtonState.Focus)
            {
                return SelectedControl.Belt;
            }
            else
            {
                if (equipmentMenu.BootsSelectionControl.State == dfButton.ButtonState.Focus)
                {
                    return SelectedControl.Boots;
                }
                else
                {
                    if (equipmentMenu.PotionSelectionControl.State == dfButton.ButtonState.Focus)
                    {
                        return SelectedControl.Potion;
                    }
                    else
                    {
                        if (equipmentMenu.BombSelectionControl.State == dfButton.ButtonState.Focus)
                        {
                            return SelectedControl.Bomb;
                        }
                        else
                        {
                            if (equipmentMenu.ArmorSelectionControl.State == dfButton.ButtonState.Focus)
                            {
                                return SelectedControl.Armor;
                            }
                            else
                            {
                                if (equipmentMenu.WeaponSelectionControl.State == dfButton.ButtonState.Focus)
                                {
                                    return SelectedControl.Weapon;
                                }
                                else
                                {
                                    if (equipmentMenu.ViewButtonSelectionControl.State == dfButton.ButtonState.Focus)
                                    {
                                        return SelectedControl.ViewButton;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return SelectedControl.None;
    }

    private enum SelectedControl
    {
        None,
        ViewButton, 
        Armor,
        Weapon,
        Gloves,
        Belt,
        Boots,
        Bomb,
        Potion
    }
}
