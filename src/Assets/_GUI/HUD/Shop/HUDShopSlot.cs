/*
 * A shop slot shows one IItem from a HUDShop and keeps that item's buy state on screen. Initialize
 * binds the item, its price text and its icon. Later property setters such as ItemBought,
 * IsUnabledToBuy, IsUnabledToBuyYet, IsLocked and CanAfford recolor, hide or disable the button
 * and sprite. Slots link to each other through the Parents list, and the chain highlight methods
 * walk up through bought parents, lighting the link sprite that matches each one. Selection and
 * buying go through the parent shop, which holds CurrentSelectedSlot, answers CanBuyItem and
 * performs BuyItem. Awake must run before anything else, because it fetches the button and sprite
 * and sets _isInited.
 */
using System.Collections.Generic;

using Assets._Inventory.New;
using Assets._Shop;
using Assets._Debug;
using Assets._Common;
using _GUI._Daikon.Core;
using _GUI._Daikon.HUD;
using System;

using UnityEngine;

namespace Assets._GUI.HUD.Shop {
    [Serializable]
    public class HUDShopSlot : UIElement {
        #region members

        /// <summary>
        /// These colors are static, so changing one at runtime changes it for every slot.
        /// GrayOutSlot tints both ItemSprite and orenIcon with NotAvilableCashColor.
        /// </summary>
        public static Color32 StandardFontColor = new Color32(255, 255, 255, 255);
        public static Color32 NotEnoughCashFontColor = new Color32(224, 25, 18, 255);
        public static Color32 NotAvilableCashColor = new Color32(100, 100, 100, 255);
        /// <summary>
        /// This offset is added to the button's world position to place the pad A prompt, in both
        /// ShowItemDescription and Select.
        /// </summary>
        public static Vector3 APadSpriteOffset = new Vector3(0.2f, -0.03f, 0);

        #region private

        /// <summary>
        /// Once this is true, GrayOutSlot returns without changing anything and ShowItemDescription
        /// ignores the slot.
        /// </summary>
        private bool _itemBought;
        private bool _isUnabledToBuy;
        /// <summary>
        /// It starts true, so a new slot counts as not yet buyable until a caller clears it.
        /// </summary>
        private bool _isUnabledToBuyYet = true;
        private bool _canAfford;
        private IItem _item;
        private HUDShop _parentHudShop;
        /// <summary>
        /// The setters only touch visuals when both this and _isSetup are true. Awake sets this
        /// one, and Initialize or ResetSlot sets _isSetup.
        /// </summary>
        private bool _isInited;
        private bool _isSetup;

        private ParticleSystem buyParticles;

        /// <summary>
        /// Awake caches this control. The SlotEnabled setter uses it without a null check, so
        /// SlotEnabled must not be set before Awake.
        /// </summary>
        private dfControl Container;

        private bool _isLocked;
        private bool _isSLotEnabled;

        /// <summary>
        /// Start spawns the buy effect only when this flag is true and VfxBuyPrefab is assigned.
        /// </summary>
        private bool useVFX;

        /// <summary>
        /// This is true while the chain highlight is shown. CanAfford uses it so that it only
        /// updates bottomButtonHighlight on a highlighted slot.
        /// </summary>
        private bool _highlighted;

        #region private properites
        #endregion

        #endregion

        #region internal

        public bool AutoSetupChildrenObjects = true;
        public Assets._Inventory.New.ItemTier ItemTier;
        public dfSprite SlotHighlight;
        public dfSprite FullSlotHighlight;
        public dfSprite GoldBG;
        public dfSprite orenIcon;


        public dfSprite arrow;
        public dfControl GoldenArrowsControl;

        public ShopCategory ShopCategory;

        public Material grayMaterial;

        public dfTextureSprite ItemSprite;
        public dfButton Button;
        // Optional
        public GameObject VfxBuyPrefab;

        /// <summary>
        /// Each entry pairs with Parents by index: for a non-basic tier, sprite i lights only when
        /// Parents[i] is bought. Sprites past Parents.Count never light for those tiers.
        /// </summary>
        public List<dfSprite> ChildrenHighlight = new List<dfSprite>();
        public dfSprite bottomButtonHighlight;

        public List<HUDShopSlot> Children = new List<HUDShopSlot>();
        /// <summary>
        /// IsRoot is true when this list is empty, and SameParents compares its items' ids with an
        /// item's ParentIds.
        /// </summary>
        public List<HUDShopSlot> Parents = new List<HUDShopSlot>();

        #region internal properites

        #endregion

        #endregion

        #endregion

        #region ctor

        /// <summary>
        /// The slot starts locked. The button and icon are the first dfButton and dfTextureSprite
        /// found in the children. FullSlotHighlight and GoldenArrowsControl are hidden with no null
        /// check, so both must be assigned.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            _isLocked = true;
            ItemSprite = GetItemSpriteIcon();
            Button = GetButton();
            _isInited = true;
            Container = GetComponent<dfControl>();
            _isSLotEnabled = true;

            HideChainHighlight();
            FullSlotHighlight.Hide();
            GoldenArrowsControl.Hide();
        }

        /// <summary>
        /// This restores the fresh flags and then the fresh visuals. The flags are written
        /// directly, not through the setters, so ResetDisplay alone decides what changes on screen.
        /// Sprite color, material and button interactivity stay as they were.
        /// </summary>
        public void Reset() {
            ResetSlot();
            ResetDisplay();
        }

        private void ResetSlot() {
            _isLocked = true;
            _isInited = true;
            _isSLotEnabled = true;
            _itemBought = false;
            // _isSetup is set to true here, so later setter calls update visuals even without a
            // new Initialize.
            _isSetup = true;
            _isUnabledToBuyYet = true;
            _isUnabledToBuy = false;
            _canAfford = false;
        }

        private void ResetDisplay() {
            HideChainHighlight();
            FullSlotHighlight.Hide();
            GoldenArrowsControl.Hide();
            GoldBG.Hide();
            Button.Show();
        }

        #endregion

        #region unity interface

        /// <summary>
        /// The buy effect is created once per slot and only played later, in BuyItem.
        /// </summary>
        protected override void Start() {
            base.Start();
            if (useVFX) {
                if (VfxBuyPrefab != null) {
                    GameObject vfx = (GameObject)Instantiate(VfxBuyPrefab);

                    // Setting transform.parent keeps the world position. The prefab's local
                    // position is therefore saved and reapplied, so the effect sits at the
                    // prefab's offset relative to this slot.
                    Vector3 pos = vfx.transform.localPosition;
                    vfx.transform.parent = transform;
                    vfx.transform.localPosition = pos;

                    buyParticles = vfx.GetComponent<ParticleSystem>();
                }
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// A bought slot keeps its gold look. Otherwise the icon is tinted and switched to the gray
        /// material, and the button is disabled.
        /// </summary>
        private void GrayOutSlot() {
            if (_itemBought) {
                return;
            }
            ItemSprite.Color = NotAvilableCashColor;
            ItemSprite.Material = grayMaterial;
            Button.Disable();
            orenIcon.Color = NotAvilableCashColor;
            

        }

        /// <summary>
        /// This undoes GrayOutSlot. Unlike GrayOutSlot it has no guard for a bought slot.
        /// </summary>
        private void ColorizeSlot() {
            ItemSprite.Color = StandardFontColor;
            ItemSprite.Material = null;
            Button.Enable();
            orenIcon.Color = StandardFontColor;
        }

        private dfButton GetButton() {
            return GetComponentInChildren<dfButton>();
        }

        private dfLabel GetItemPriceLabel() {
            return GetComponentInChildren<dfLabel>();
        }

        private dfTextureSprite GetItemSpriteIcon() {
            return GetComponentInChildren<dfTextureSprite>();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Button comes from Awake, so this must run after it. Setting _isSetup is what lets the
        /// setters that check it start updating visuals.
        /// </summary>
        public void Initialize(IItem item, HUDShop parentHUDShop) {
            Item = item;
            ShopCategory = item.ShopCategory;

            _parentHudShop = parentHUDShop;
            _itemBought = false;
            Button.Text = Item.Price.ToString();
            ItemSprite.Texture = Item.Icon;

            _isSetup = true;
        }

        /// <summary>
        /// The shop clears its previous description and highlight before the early return, so even
        /// clicking a bought or unbuyable slot deselects the previous one.
        /// </summary>
        public void ShowItemDescription() {
            _parentHudShop.ClearUpgradeToDescription();
            _parentHudShop.DisableHighlight();
            if (_itemBought || _isUnabledToBuy) return;
            _parentHudShop.ShowSelectedItemDescription(_item);
            _parentHudShop.CurrentSelectedSlot = this;
            if (!_itemBought && !IsUnabledToBuy) {
                ShowChainHighlight();
                SlotHighlight.Show();
            }
            _parentHudShop.ShowPadAButton(Button.gameObject.transform.position + APadSpriteOffset);
  
        }

        /// <summary>
        /// Example: a slot of a higher tier with parents A (bought) and B (not bought) shows sprite
        /// 0 and recurses into A, while sprite 1 stays hidden. The recursion stops at a Basic slot,
        /// which shows all its sprites, or at a slot with no bought parent.
        /// </summary>
        public void ShowChainHighlight() {
            // Highlight all the way from the direct children up to us.
            _highlighted = true;
            // The buy button glow appears only when the slot is not bought and the shop reports
            // that the item can be bought.
            if (!_itemBought && _parentHudShop.CanBuyItem(Item) && bottomButtonHighlight != null) {
                bottomButtonHighlight.Show();
            }

            if(ItemTier == ItemTier.Basic){
				for(int i=0; i<ChildrenHighlight.Count; i++){
					ChildrenHighlight[i].Show();
				}
		    }else{
				for (int i = 0; i < ChildrenHighlight.Count; i++) {
					if (Parents.Count > i && Parents[i].ItemBought) {
						ChildrenHighlight[i].Show();
						Parents[i].ShowChainHighlight();
					}
				}
		    }
        }

        /// <summary>
        /// This hides everything ShowItemDescription and ShowChainHighlight turned on for this
        /// slot, but not for its parents.
        /// </summary>
        public void DisableHighlight() {
            _highlighted = false;
            if (bottomButtonHighlight != null) {
                bottomButtonHighlight.Hide();
            }

            SlotHighlight.Hide();
            HideChainHighlight();
        }
        
        public void DisableArrow() {
            if(arrow != null) { arrow.Hide(); }
        }

        public void HideChainHighlight() {
            // Loop through all parents and recursively deactivate highlighting, while not beyond any non-bought items.
            _highlighted = false;
            if (bottomButtonHighlight != null) {
                bottomButtonHighlight.Hide();
            }

            // A bought slot of a higher tier keeps its link sprites, so paths that were already
            // bought stay lit. A Basic slot always hides its own.
            if (ItemTier != ItemTier.Basic && ItemBought) {
                return;
            }

            for (int i = 0; i < ChildrenHighlight.Count; i++) {
                ChildrenHighlight[i].Hide();
            }

            if (bottomButtonHighlight != null) {
                bottomButtonHighlight.Hide();
            }
        }

        /// <summary>
        /// Both checks must pass: _canAfford, which the CanAfford setter sets, and the shop's
        /// BuyItem returning true. If either fails, nothing on the slot changes.
        /// </summary>
        public void BuyItem() {
            if (_canAfford) {
                if (_parentHudShop.BuyItem(Item)) {
                    // The selection is cleared so that, on pad input,
                    // DisplayHighlightChainToChildren can move it through
                    // SelectFirstSelectableItem.
                    _parentHudShop.CurrentSelectedSlot = null;
                    if (buyParticles != null) {
                        buyParticles.Play();
                    }
                    DisableHighlight();
                    // Highlight children
                    DisplayHighlightChainToChildren();
                }
            }
        }

        /// <summary>
        /// This lights the link sprite of each bought parent by index, without recursing further up
        /// the chain.
        /// </summary>
        public void DisplayHighlightChainToChildren() {
            for (int i = 0; i < ChildrenHighlight.Count; i++) {
                if (Parents.Count > i && Parents[i].ItemBought) {
                    ChildrenHighlight[i].Show();
                }
            }
            if (InputManager.InputType == InputType.Pad) {
                _parentHudShop.SelectFirstSelectableItem();
            }

        }

        #endregion
        #region public properites

        public IItem Item {
            get { return _item; }
            private set { _item = value;}
        }

        /// <summary>
        /// Setting false only stores the flag. Setting true also swaps the button for the gold
        /// background and arrows and makes the slot non-interactive.
        /// </summary>
        public bool ItemBought {
            get { return _itemBought; }
            set {
                _itemBought = value;

                if (_isInited && _isSetup && _itemBought) {
                    Button.Hide();

                    GoldBG.Show();

                    dfControl Container = GetComponent<dfControl>();
                    Container.IsInteractive = false;
                    GoldenArrowsControl.Show();
                    // In HUDShop.Debug mode the button stays interactive and the highlight stays,
                    // so a bought item can still be clicked.
                    if (!HUDShop.Debug) {
                        Button.IsInteractive = false;
                        SlotHighlight.Hide();
                    }
                }
            }
        }

        // Holds if the slot is from a legacy upgrade
        public bool SlotEnabled {
            get { return _isSLotEnabled; }
            // Disabling hides the button and grays the slot, although a bought slot keeps its
            // colors. Enabling shows the button and clears the material, but it does not restore
            // the tint or re-enable the button.
            set {
                _isSLotEnabled = value;
                if (!_isSLotEnabled) {
                    SlotHighlight.Hide();
                    Button.Hide();
                    GrayOutSlot();
                }
                else {
                    Button.Show();
                    ItemSprite.Material = null;
                }
                // The focus flags follow the enabled state, so a disabled slot cannot take focus
                // during navigation.
                Container.CanFocus = _isSLotEnabled;
                Container.AutoFocus = _isSLotEnabled;
            }
        }

        // Holds if the user meets the level requirement.. but doesnt have the money to buy it yet
        public bool IsUnabledToBuy {
            get { return _isUnabledToBuy; }
            set {
                _isUnabledToBuy = value;
                // When the flag is true and Debug is off, the slot grays out, loses its button and
                // becomes non-interactive. Clearing the flag recolors it, but it does not set
                // IsInteractive back.
                if (_isInited && _isSetup) {
                    if (!HUDShop.Debug) {
                        if (_isUnabledToBuy) {
                            GrayOutSlot();
                            Button.Hide();
                            dfControl mContainer = GetComponent<dfControl>();
                            mContainer.IsInteractive = false;
                        }
                        else {
                            ColorizeSlot();
                        }
                    }
                    // Unbuyable locks the slot and buyable unlocks it, as IsUnabledToBuyYet
                    // below does.
                    IsLocked = _isUnabledToBuy;
                }
            }
        }

        // Holds if the user meets the level requirement.. but doesnt have the money to buy it yet
        public bool IsUnabledToBuyYet {
            get { return _isUnabledToBuyYet; }
            set {
                _isUnabledToBuyYet = value;
                // The whole block is skipped in Debug mode, including the IsLocked update.
                // IsUnabledToBuy, by contrast, updates IsLocked there too.
                if (_isInited && _isSetup && !HUDShop.Debug) {
                    if (_isUnabledToBuyYet) {
                        GrayOutSlot();
                    }
                    else {
                        ColorizeSlot();
                    }
                    IsLocked = _isUnabledToBuyYet;
                    Button.IsInteractive = !_isUnabledToBuyYet;
                    
                }
            }
        }

        // Holds if the user has the level requirement to view this item.
        public bool IsLocked {
            get { return _isLocked; }
            // Only locking has a visual effect. Unlocking just stores the flag, and the
            // IsUnabledToBuy and IsUnabledToBuyYet setters call ColorizeSlot before clearing it.
            set {
                _isLocked = value;
                if (_isLocked) {
                    GrayOutSlot();
                }
            }
        }

        public bool CanAfford {
            get { return _canAfford; }
            set {
                _canAfford = value;

                // The glow shows when the shop can sell the item to a highlighted, unbought slot.
                // It hides when a highlighted, unbought slot cannot afford the item. In any other
                // case it is left as it was. This code reads _parentHudShop, so Initialize must
                // come first.
                if (bottomButtonHighlight != null) {
                    if (!_itemBought && _parentHudShop.CanBuyItem(Item) && _highlighted) {
                        bottomButtonHighlight.Show();
                    }
                    else if (!_itemBought && !_canAfford && _highlighted) {
                        bottomButtonHighlight.Hide();
                    }
                }
                // Example: CanAfford = true on an unlocked, buyable, enabled slot gives the button
                // GreenButtonName, a white icon and, outside Debug, an interactive button. On a
                // locked slot the button still turns green, but the icon keeps its gray tint.
                if (_isInited && _isSetup) {
                    Button.BackgroundSprite = _canAfford ?_parentHudShop.GreenButtonName : _parentHudShop.RedButtonName;
                    if (!_isUnabledToBuyYet && !_isLocked) {
                        ItemSprite.Color = StandardFontColor;
                    }
                    if (!_isSLotEnabled) {
                        GrayOutSlot();
                    }
                    if (!HUDShop.Debug) {
                        Button.IsInteractive = _canAfford;
                    }

                   

                }
                
            }
        }

        public int Price {
            set {
                // This writes the new price into the bound item itself, so Initialize must have
                // run, and then refreshes the button text.
                Item.Price = value;
                Button.Text = Item.Price.ToString();
            }
        }

        public bool IsRoot {
            get { return Parents.Count == 0; }
        }

        /// <summary>
        /// The counts must match, and then every parent slot's item id must appear in
        /// item.ParentIds, in any order. Parents X,Y match ids Y,X. A parent slot with no item
        /// never matches. Duplicates are not counted, so X,X also matches X,Y.
        /// </summary>
        public bool SameParents(IItem item) {
            if (Parents.Count != item.ParentIds.Count) {
                return false;
            }
            for (int i = 0; i < Parents.Count; i++) {
                if (item.ParentIds.Find(
                    delegate(Id id) {
                        return (Parents[i].Item != null && Parents[i].Item.Id == id);
                    }) == null) {
                        return false;
                    }
            }
            return true;
        }

        #endregion
        #region event handlers

        /// <summary>
        /// The shop selection and pad prompt are set here even for bought or unbuyable slots, where
        /// ShowItemDescription returns early.
        /// </summary>
        public void Select() {
            SlotHighlight.Show();
            ShowItemDescription();
            _parentHudShop.CurrentSelectedSlot = this;
            _parentHudShop.ShowPadAButton(Button.gameObject.transform.position + APadSpriteOffset);
        }

        /// <summary>
        /// This logs the slot's parent item ids beside the item's ParentIds, one per line, which
        /// are the two sets that SameParents compares.
        /// </summary>
        private void PrintParents(IItem item) {
            string res = transform.name + " parents:\n";
            foreach (HUDShopSlot hudShopSlot in Parents) {
                if (hudShopSlot.Item != null) {
                    res += "- " + hudShopSlot.Item.Id + "\n";
                }
            }

            res += "\n" + item.Id + " parents:\n";
            foreach (Id id in item.ParentIds) {
                res += "- " + id + "\n";
            }
            DebugManager.Log(res);
        }

        #endregion
        

        /// <summary>
        /// This drops the shop reference when the slot is destroyed.
        /// </summary>
        private void OnDestroy() {
            _parentHudShop = null;
        }
    }
}
