/*
 * Drives one item icon in the equipment menu. Init sizes and places it from the item's grid cells
 * and a base cell size. Drag start enlarges it and moves it under a shared drag parent, Update
 * makes it follow the mouse or a touch, and drag end equips or places it, salvages it, or returns
 * it to where it started. Placement decisions come from the menu's CanPlaceItem and
 * TrySalvageItem, and Equip keeps isEquipped and equippedSlot in step with where the control goes.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Galmetec.ServerEngine.Client;
using Galmetec.ServerEngine.Client.Model;

namespace Assets._OutGame
{

    public class InventoryDragableItem : MonoBehaviour
    {
        public EquipmentMenu equipmentMenu;

        public EquipmentItemType itemType;
        public Material TintMaterial;
        public dfControl Highlight;
        public Item item;

        [HideInInspector]
        public dfTextureSprite Control;
        /// <summary>
        /// Width and height are multiplied by this while dragging; the unscaled size is later
        /// rebuilt from the base cell sizes rather than divided back.
        /// </summary>
        private float draggingScale = 1.3f;
        private Vector2 offset;
        public bool isDragging;
        private bool isDraggingWithMouse;
        private int touchDragging;
        /// <summary>
        /// Where the control sat before a drag, used to put it back when it can't be placed or the
        /// menu hides mid-drag.
        /// </summary>
        private Vector3 startPosition;
        public EquipmentSlot equippedSlot;
        public bool isEquipped = false;
        Transform parent;
        dfControl parentControl;
        InventoryCommonDrag dragItemControlParent;
        public dfControl Border2On2;
        public dfControl Border2On3;

        public dfControl Border1On1;

        private uint widthBase;
        private uint heightBase;

        private bool isCompatible;

        private dfControl _mainControl;


        public Item Item
        {
            get
            {
                return item;
            }
        }

        /// <summary>
        /// Must run before any drag, since it wires the control, binding and events. With widthBase
        /// 64 and an item two cells wide at column 3, the width is 128 and x is 192; an item in a
        /// slot sits at the slot's origin instead.
        /// </summary>
        public void Init(Item item, uint widthBase, uint heightBase, EquipmentMenu equipmentMenu, EquipmentSlot slot, InventoryCommonDrag controlToParent)
        {
            Control = gameObject.GetComponent<dfTextureSprite>();

            dfPropertyBinding isNotDraggedBinding = GetComponent<dfPropertyBinding>();
            isNotDraggedBinding.DataSource = new dfComponentMemberInfo();
            isNotDraggedBinding.DataSource.Component = equipmentMenu.gameObject.GetComponent(typeof(EquipmentMenu));
            isNotDraggedBinding.DataSource.MemberName = "IsNotDraggingItem";
            // Unbinding and binding again makes the binding pick up its new data source, the
            // menu's IsNotDraggingItem member.
            isNotDraggedBinding.Unbind();
            isNotDraggedBinding.Bind();

            Control.setClippingState(true);
            Control.ControlClippingChanged += Control_IsEnableChanged;
            Control.IsVisibleChanged += Control_IsVisibleChanged;

            Control.Material = new Material(TintMaterial);
            this.isDragging = false;
            this.equipmentMenu = equipmentMenu;
            gameObject.name = item.ItemName;
            itemType = item.ItemType;
            this.widthBase = widthBase;
            this.heightBase = heightBase;
            Control.Size = new Vector2(widthBase * item.Size.x, heightBase * item.Size.y);
            this.dragItemControlParent = controlToParent;
            this.item = item;

            if (slot != null)
            {
                this.isEquipped = true;
                this.equippedSlot = slot;

                Control.RelativePosition = Vector3.zero;
            }
            else
            {


                Control.RelativePosition = new Vector3(widthBase * item.Position.x, heightBase * item.Position.y, 0);

            }
            this.IsCompatible = EquipmentMenu.IsItemCompatibleWithHero(equipmentMenu.CurrentHero, item);

            Control.Click += OnMouseClick;

            Highlight.Size = new Vector2(widthBase * item.Size.x, heightBase * item.Size.y);

            EquipmentMenu.instance.DraggingMask.Hide();

            // With a gamepad the highlight starts hidden; Select shows it later.
            if (InputManager.InputType == InputType.Pad)
                Deselect();
        }


        private void Control_IsEnableChanged(dfControl control, bool value)
        {
            if (!value)
                Control_IsVisibleChanged(control, control.IsVisible);
        }

        /// <summary>
        /// Loads the item texture lazily, only when the control becomes visible without one.
        /// </summary>
        private void Control_IsVisibleChanged(dfControl control, bool value)
        {
            if (value && Control.Texture == null)
                Control.Texture = item.Texture;
        }

        /// <summary>
        /// Bounds are inclusive: an item at PosX 2 with SizeX 3 covers columns 2, 3 and 4, so x 4
        /// is inside and x 5 is not.
        /// </summary>
        public bool IsItemOnPosition(Vector2 pos)
        {
            return pos.x >= item.PosX
                && pos.x <= item.PosX + item.SizeX - 1
                && pos.y >= item.PosY
                && pos.y <= item.PosY + item.SizeY - 1;
        }

        /// <summary>
        /// Setting this also retints the icon: the normal icon tint when compatible, the
        /// compatibility tint otherwise.
        /// </summary>
        public bool IsCompatible
        {
            get { return this.isCompatible; }
            set
            {
                isCompatible = value;
                if (isCompatible)
                    UIColors.instance.SetupIconTint(this.Item, Control);
                else
                    UIColors.instance.SetCompatibilityTint(this.Item, isCompatible, Control);
            }
        }

        public void Remove()
        {
            Control.Click -= OnMouseClick;

            Control.Parent.RemoveControl(Control);
            Destroy(gameObject);
        }

        /// <summary>
        /// Cancels the drag at once, ending it on the control, when the menu disallows dragging or
        /// another item is already being dragged.
        /// </summary>
        public void OnDragStart(dfControl source, dfDragEventArgs args)
        {
            if (Control == null)
            {
                Control = gameObject.GetComponent<dfTextureSprite>();
            }

            if (equipmentMenu.CanDrag == false || equipmentMenu.IsDraggingItem == true)
            {
                args.State = dfDragDropState.CancelledNoTarget;
                Control.OnDragEnd(args);
                args.Use();

                return;
            }

            EquipmentMenu.instance.DraggingMask.Show();
            AudioManager.instance.PlayGUI(GUIAudioEventCode.ITEM_PICKUP);
            Control.Size = new Vector2(Control.Size.x * draggingScale, Control.Size.y * draggingScale);
            equipmentMenu.SetCurrentItem(Item);
            isDragging = true;
            // Held mouse buttons mean a mouse drag; otherwise the first touch that hasn't ended or
            // been cancelled is followed, and if none qualifies touchDragging keeps its previous
            // value.
            if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
            {
                isDraggingWithMouse = true;
            }
            else
            {
                for (int i = 0; i < Input.touches.Count(); i++)
                {
                    Touch t = Input.touches[i];
                    if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                    {
                        touchDragging = i;
                        break;
                    }
                }
                isDraggingWithMouse = false;
            }

            HideTooltip();


            args.State = dfDragDropState.Dragging;
            args.Use();

            // Saved before reparenting, because every way of putting the item back relies on them.
            startPosition = Control.Position;
            parent = transform.parent;
            parentControl = Control.Parent;

            Control.Parent.RemoveControl(Control);
            dragItemControlParent.Control.AddControl(Control);

            // Size is already scaled here, so with Update's formula the control lands shifted by
            // half its growth, e.g. a scaled width of 130 moves it 0.3 × 130 / 2 = 19.5 on x. The
            // y term has the opposite sign because Update subtracts the GUI y.
            offset = new Vector2(Control.Position.x - Control.GetManager().ScreenToGui(Input.mousePosition).x - (draggingScale - 1) * Control.Size.x / 2,
                Control.Position.y + Control.GetManager().ScreenToGui(Input.mousePosition).y + (draggingScale - 1) * Control.Size.y / 2);

            StartCoroutine(BringToFront());
        }

        /// <summary>
        /// Waits one frame before raising the control and notifying it of the parent change made in
        /// OnDragStart.
        /// </summary>
        private IEnumerator BringToFront()
        {
            yield return null;
            Control.BringToFront();
            Control.OnParentChanged();
        }

        /// <summary>
        /// Does nothing unless a drag is active; restores the base size, hides the mask and hands
        /// placement to TryPlaceItem, whose out values are not used here.
        /// </summary>
        public void OnDragEnd(dfControl source, dfDragEventArgs args)
        {
            if (!isDragging)
                return;

            AudioManager.instance.PlayGUI(GUIAudioEventCode.ITEM_DROP);

            Control.Size = new Vector2(widthBase * Item.Size.x, heightBase * Item.Size.y);
            isDragging = false;
            isDraggingWithMouse = false;
            args.State = dfDragDropState.None;
            args.Use();


            EquipmentMenu.instance.DraggingMask.Hide();


            EquipmentSlot slotToPlace;
            Vector3 positionToPlace;
            int pageToPlace = 0;
            TryPlaceItem(out slotToPlace, out positionToPlace, out pageToPlace);

            StartCoroutine(Refresh(Control));
        }

        public void OnMouseClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (isDragging == false)
            {
                ShowTooltip();
            }
        }

        public void ShowTooltip()
        {
            equipmentMenu.InventoryItemTooltip.Show(item, this, equipmentMenu.CurrentHero.HeroInitDataValues.energyType);
        }

        public void HideTooltip()
        {
            equipmentMenu.InventoryItemTooltip.Hide();
        }

        /// <summary>
        /// Attaches the control to a page grid or a slot origin without touching slot marks,
        /// records the new page and grid position on the item, and marks it unequipped.
        /// </summary>
        public void SetPosition(EquipmentSlot slotToPlace, Vector3 positionToPlace, Vector2 itemPosition, int pageToPlace)
        {
            slotToPlace.Slot.Controls[pageToPlace].AddControl(Control);
            if (slotToPlace.ItemType == EquipmentItemType.None)
            {
                Control.RelativePosition = positionToPlace;
            }
            else
            {
                Control.RelativePosition = Vector3.zero;
            }
            this.isEquipped = false;
            this.equippedSlot = null;
            this.item.PageNo = pageToPlace;
            this.item.Position = itemPosition;
        }
        /// <summary>
        /// Tries placement first, then salvage, then a return to the saved parent and start
        /// position. Each path then raises the control, clears the menu's current item and lays it
        /// out again.
        /// </summary>
        public void TryPlaceItem(out EquipmentSlot slotToPlace, out Vector3 positionToPlace, out int pageToPlace, bool autoIntersects = false, Vector3 forcedPosition = new Vector3())
        {
            if (equipmentMenu.CanPlaceItem(Control, item, item.Size, isEquipped, out slotToPlace, out positionToPlace, out pageToPlace, false, autoIntersects, forcedPosition))
            {
                Equip(slotToPlace, positionToPlace, pageToPlace);
            }
            else if (equipmentMenu.TrySalvageItem(Control, this, this.item))
            {
                equipmentMenu.SalvageItem(this);
                this.Hide();
            }
            else
            {
                parentControl.AddControl(Control);
                Control.Position = startPosition;
            }
            Control.BringToFront();
            equipmentMenu.SetCurrentItem(null);
            equipmentMenu.PerformLayout();
            StartCoroutine(DelayedFullPerformLayout());        
        }

        IEnumerator DelayedFullPerformLayout()
        {
            yield return new WaitForEndOfFrame();
            this.Control.Invalidate();
        }

        /// <summary>
        /// Slot type None means a page grid: the control joins page pageToPlace at positionToPlace,
        /// and a slot it leaves gets its mark shown again. Any other type is an equipment slot: the
        /// control goes to the slot's parent at the origin, the mark is hidden and the slot becomes
        /// equippedSlot.
        /// </summary>
        public void Equip(EquipmentSlot slotToPlace, Vector3 positionToPlace, int pageToPlace)
        {
            if (slotToPlace.ItemType == EquipmentItemType.None)
            {
                slotToPlace.Slot.Controls[pageToPlace].AddControl(Control);
                Control.Position = positionToPlace;
                Control.ZOrder = Control.Parent.Controls.Count - 1;
                if (this.isEquipped)
                {
                    equippedSlot.Mark.Show();
                    isEquipped = false;
                    equippedSlot = null;
                }
                StartCoroutine(DelayedPerformLayout());
                Control.PerformLayout();
            }
            else
            {
                slotToPlace.Slot.Parent.AddControl(Control);
                slotToPlace.Mark.Hide();
                Control.Position = Vector3.zero;
                Control.ZOrder = Control.Parent.Controls.Count - 1;
                isEquipped = true;
                equippedSlot = slotToPlace;
                StartCoroutine(DelayedPerformLayout());
                Control.PerformLayout();
            }
        }
        IEnumerator DelayedPerformLayout()
        {
            yield return new WaitForEndOfFrame();
            Control.PerformLayout();
        }

        IEnumerator Refresh(dfControl button)
        {
            yield return new WaitForEndOfFrame();
            button.GUIManager.Render();
        }

        /// <summary>
        /// Equips without a drag by passing true to CanPlaceItem; returns the slot used, or null
        /// when nothing fits.
        /// </summary>
        public EquipmentSlot ForceEquip()
        {
            EquipmentSlot slotToPlace;
            Vector3 positionToPlace;
            int pageToPlace;

            if (equipmentMenu.CanPlaceItem(Control, item, item.Size, isEquipped, out slotToPlace, out positionToPlace, out pageToPlace, true))
            {
                Equip(slotToPlace, positionToPlace, pageToPlace);
                equipmentMenu.SetCurrentItem(null);
                equipmentMenu.PerformLayout();
                return slotToPlace;
            }
            return null;
        }

        /// <summary>
        /// Returns false and leaves the item alone when the menu refuses the salvage.
        /// </summary>
        public bool ForceSalvage()
        {
            if (equipmentMenu.TrySalvageItem(Control, this, this.item, true))
            {
                equipmentMenu.SalvageItem(this);
                equipmentMenu.SetCurrentItem(null);
                equipmentMenu.PerformLayout();
                return true;
            }
            else
                return false;
        }

        private void OnCloseSalvagePopup(bool dontshowagain)
        {
            if (dontshowagain)
            {
                Assets._Others.Tools.GalmetecPrefs.SetInt(PrefsKeys.ArmorSalvagePopup, 1, Assets._Others.Tools.ContainerType.Prefs);
                Assets._Others.Tools.GalmetecPrefs.Save();
            }
        }

        /// <summary>
        /// Only during a drag; each frame the control moves to the pointer plus offset. If the
        /// followed touch no longer exists, input stays at zero.
        /// </summary>
        void Update()
        {
            if (!isDragging)
                return;

            if (Control == null)
            {
                Control = gameObject.GetComponent<dfTextureSprite>();
            }

            Vector2 input = Vector2.zero;
            if (isDraggingWithMouse)
                input = Input.mousePosition;
            else if (Input.touchCount >= touchDragging + 1)
            {
                input = Input.GetTouch(touchDragging).position;
            }

            Vector2 inputGui = Control.GetManager().ScreenToGui(input);
                 
   

            Control.Position = new Vector2(inputGui.x + offset.x, offset.y - inputGui.y);
        }

        /// <summary>
        /// Cancels an active drag when the menu hides, restoring saved parent, position and base
        /// size without trying to place the item.
        /// </summary>
        public void EquipmentMenuHide()
        {
            if (this.isDragging)
            {
                EquipmentMenu.instance.DraggingMask.Hide();
                this.isDragging = false;
                parentControl.AddControl(Control);
                Control.Position = startPosition;
                Control.Size = new Vector2(widthBase * Item.Size.x, heightBase * Item.Size.y);
            }
        }
        public bool IsEquipped
        {
            get { return this.isEquipped; }
        }

        public void Select()
        {
            Highlight.Show();
        }

        public void Show()
        {
            this.Control.Show();
        }

        public void Deselect()
        {
            Highlight.Hide();
        }
        public void Hide()
        {
            this.Control.Hide();
        }

        /// <summary>
        /// Unequipped items return to the page control for item.PageNo, equipped ones to the parent
        /// saved at drag start; a missing parent is logged and nothing moves.
        /// </summary>
        public void SetToStartPosition()
        {
            if (!IsEquipped)
            {
                parentControl = GetParentControl(item);
            }
            if (parentControl == null)
            {
                Debug.LogError("Couldnt place item in old position after salvage!");
                return;
            }
            parentControl.AddControl(Control);
            if (IsEquipped)
            {
                transform.localPosition = new Vector3(0, 0, 0);
                Control.ZOrder = parentControl.Controls.Count - 1;
            }
            else
            {
                // A zero start position is applied as a relative position, any other as an
                // absolute one.
                if (startPosition == Vector3.zero)
                {
                    Control.RelativePosition = startPosition;
                }
                else
                {
                    Control.Position = startPosition;
                }
            }

        }

        private dfControl GetParentControl(Item tmpitem)
        {
            return equipmentMenu.GetPageControl(tmpitem.PageNo);
        }

        /// <summary>
        /// Plays the salvage sound and effect, clears the menu's dragging item, salvages and hides
        /// this item, then lays out again as TryPlaceItem does.
        /// </summary>
        internal void RefreshSalvage()
        {
            AudioManager.instance.PlayGUI(GUIAudioEventCode.SALVAGE_ITEM);
            equipmentMenu.CurrentDraggingItem = null;
            equipmentMenu.SalvageEffect.Play();
            equipmentMenu.SalvageItem(this);
            this.Hide();
            Control.BringToFront();
            equipmentMenu.SetCurrentItem(null);
            equipmentMenu.PerformLayout();
            StartCoroutine(DelayedFullPerformLayout());
        }

        
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public dfControl Slot;
        public dfSprite Mark;
        public EquipmentItemType ItemType;

        /// <summary>
        /// True when the current hero has an equipped item of this slot's type; false when no
        /// equipment menu instance exists.
        /// </summary>
        public bool IsEquipped
        {
            get
            {
                if (EquipmentMenu.instance != null)
                {
                    return EquipmentMenu.instance.CurrentHero.EquippedItems.FirstOrDefault(itemek => itemek.ItemType == this.ItemType) != null;
                }
                else
                {
                    return false;
                }
            }
        }
    }

}
