/*
 * Adds pad controls to the shop's section navigation. Each frame, when the shop is visible and the
 * pad is active, Update sends shoulder buttons and right-stick presses to the current hero panel's
 * ribbon navigation and face buttons to the purchase, inventory expansion, code redeem or restore
 * page, whichever applies first. The first time the shop opens on pad, OnShopOpen attaches
 * UISectionControl components to the champion buttons, linking them in a vertical loop, and then
 * highlights the selected one. The scroll-list border is shown only on pad while section 1 and the
 * champion list are both active; after a section move it is rechecked with a delay.
 */
using System;
using System.Collections;
using _GUI._Daikon.Menu.Champion;
using UnityEngine;

public class UIShopSectionNavigation : UISectionNavigation
{
    public UIShopMenu shopMenu;

    public dfControl ScrollListBorder;

    private bool _isInited = false;
    private UISection _mainSection;
    private dfList<dfControl> _controls;

    protected override void Initialize()
    {
        base.Initialize();
        
        // The menu this navigation belongs to is expected to be a UIShopMenu; the cast throws if
        // it is not.
        shopMenu = (UIShopMenu) this.Menu;

        shopMenu.OnCategoryChanged += OnShopOpen;
        onMoveToPreviousSection += SelectHeroButton;

        UpdateScrollListBorderVisibility();
    }

    /// <summary>
    /// Unhooks the handlers added in Initialize; the menu is fetched again and null-checked before
    /// it is used.
    /// </summary>
    protected override void Deinitialize()
    {
        base.Deinitialize();
        shopMenu = (UIShopMenu) this.Menu;
        if (shopMenu != null)
        {
            shopMenu.OnCategoryChanged -= OnShopOpen;
        }
        onMoveToPreviousSection -= SelectHeroButton;

        UpdateScrollListBorderVisibility();
    }

    /// <summary>
    /// Acts only when the runtime type is exactly dfButton, so subclasses are skipped. Setting
    /// Pressed marks the button as the current champion.
    /// </summary>
    private void SelectHeroButton(dfControl obj)
    {
        if(typeof(dfButton)!= obj.GetType())
        {
            return;
        }
        dfButton btn = (dfButton)obj;
        btn.State = dfButton.ButtonState.Pressed;
    }

    /// <summary>
    /// Only the first matching branch runs each frame: a hero panel takes priority, then inventory
    /// expansion, then code redeem, then restore.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (!shopMenu.IsVisible)
        {
            return;
        }

        if (InputManager.InputType == InputType.Pad)
        {
            // LB or right-stick up moves back and RB or right-stick down moves forward; the buy
            // check below is separate, so a ribbon move and a purchase can both happen in one
            // frame.
            if (shopMenu.CurrentSkinPanel != null)
            {
                if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.LB))
                {
                    shopMenu.CurrentSkinPanel.SelectPreviousRibbon();
                }
                else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RB))
                {
                    shopMenu.CurrentSkinPanel.SelectNextRibbon();
                }
                else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RIGHTSTICK_UP))
                {
                    shopMenu.CurrentSkinPanel.SelectPreviousRibbon();
                }
                else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RIGHTSTICK_DOWN))
                {
                    shopMenu.CurrentSkinPanel.SelectNextRibbon();
                }

                if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTY))
                {
                    shopMenu.CurrentSkinPanel.BuyForInGameCash();
                }
                else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTX))
                {
                    shopMenu.CurrentSkinPanel.BuyForMoney();
                }
            }
            else if (shopMenu.ShopPageInventoryExpander.Control.IsVisible)
            {
                if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTY))
                {
                    shopMenu.ShopPageInventoryExpander.BuyForInGameCash();
                }
                else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTX))
                {
                    shopMenu.ShopPageInventoryExpander.BuyForMoney();
                }
            }
            else if (shopMenu.ShopPageReedemCode.Control.IsVisible)
            {
                if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTX)
                    && shopMenu.ShopPageReedemCode.Reedem.IsEnabled)
                {
                    // Redeem is clicked only when the button is enabled and no dialog is open or
                    // visible, so a pad press cannot go through a popup.
                    if (_GUI._Daikon.Popup.UIDialog.instance == null
                        || (_GUI._Daikon.Popup.UIDialog.instance != null && !_GUI._Daikon.Popup.UIDialog.instance.IsVisible))
                    {
                        shopMenu.ShopPageReedemCode.Reedem.DoClick();
                    }
                }
            }
            else if (shopMenu.ShopPageBuyRestore.Control.IsVisible && Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTX) && shopMenu.ShopPageBuyRestore.RestoreButton.IsEnabled)
            {
                if (_GUI._Daikon.Popup.UIDialog.instance == null ||
                    (_GUI._Daikon.Popup.UIDialog.instance != null && !_GUI._Daikon.Popup.UIDialog.instance.IsVisible))
                {
                    shopMenu.ShopPageBuyRestore.RestoreButton.DoClick();
                }
            }
        }
    }

    /// <summary>
    /// Base navigation runs first; the border is rechecked later by the coroutine.
    /// </summary>
    public override void Next(bool defaultButtonUsed)
    {
        base.Next(defaultButtonUsed);
        StartCoroutine(DelayedUpdateScrollListBorderVisibility());
    }

    public override void PreviousByKey(bool defaultButtonUsed)
    {
        base.PreviousByKey(defaultButtonUsed);
        StartCoroutine(DelayedUpdateScrollListBorderVisibility());
    }

    /// <summary>
    /// Waits for two frame ends, so the border check reads the section state after the move has
    /// been applied.
    /// </summary>
    private IEnumerator DelayedUpdateScrollListBorderVisibility()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        UpdateScrollListBorderVisibility();
    }

    /// <summary>
    /// After pad setup has run, this makes the tab strip's section remember its second tab control
    /// as selected.
    /// </summary>
    protected override void OnShow(dfControl control, bool value)
    {
        base.OnShow(control, value);
        if (this._isInited)
        {
            shopMenu.TabStrip.GetComponent<UISection>().selectedChild = this.shopMenu.TabStrip.Controls[1].gameObject.GetComponent<UISectionControl>();
        }
    }

    /// <summary>
    /// Does nothing for non-pad input. Later opens only refocus the remembered champion. The first
    /// open builds the links for every champion button.
    /// </summary>
    private void OnShopOpen()
    {
        if (InputManager.InputType != InputType.Pad)
        {
            return;
        }

        if (this._isInited)
        {
            FocusSelectedChild();
            return;
        }

        this._controls = this.shopMenu.ChampionScrollPanel.Controls;
        this._mainSection = this.shopMenu.ChampionScrollPanel.GetComponent<UISection>();

        // Links form a loop. For three buttons: 0 goes up to 2 and down to 1, 1 goes up to 0 and
        // down to 2, and 2 goes up to 1 and down to 0. With a single button, index 0 links up and
        // down to itself.
        for (int i = 0; i < this._controls.Count; i++)
        {
            dfButton button = this._controls[i].GetComponentInChildren<dfButton>();

            UISectionControl sectionControl = button.gameObject.AddComponent<UISectionControl>();
            // A select event clicks the button and a confirm event focuses it.
            sectionControl.selectAction = ControlAction.Click;
            sectionControl.confirmAction = ControlAction.Focus;

            if (i == 0)
            {
                // The first button becomes the section's default selection.
                this._mainSection.selectedChild = sectionControl;
                sectionControl.SelectOnUp = this._controls[this._controls.Count - 1].GetComponentInChildren<dfButton>();
                if (i + 1 >= this._controls.Count)
                {
                    sectionControl.SelectOnDown = this._controls[0].GetComponentInChildren<dfButton>();
                }
                else
                {
                    sectionControl.SelectOnDown = this._controls[i + 1].GetComponentInChildren<dfButton>();
                }
                continue;
            }

            if (i == this._controls.Count - 1)
            {
                sectionControl.SelectOnDown = this._controls[0].GetComponentInChildren<dfButton>();
                if (i - 1 < 0)
                {
                    sectionControl.SelectOnUp = this._controls[i].GetComponentInChildren<dfButton>();
                }
                else
                {
                    sectionControl.SelectOnUp = this._controls[i - 1].GetComponentInChildren<dfButton>();
                }
                continue;
            }

            sectionControl.SelectOnDown = this._controls[i + 1].GetComponentInChildren<dfButton>();
            sectionControl.SelectOnUp = this._controls[i - 1].GetComponentInChildren<dfButton>();
        }

        FocusSelectedChild();
        // Set after focusing, so later opens take the early-return path.
        this._isInited = true;
    }

    /// <summary>
    /// Prefers the section's remembered child; otherwise it falls back to the first control's
    /// UISectionControl, and it highlights only when one is found.
    /// </summary>
    private void FocusSelectedChild()
    {

        if(this._mainSection.selectedChild != null)
        {
            SelectHeroButton(this._mainSection.selectedChild.Control);
            return;
        }

        if (this._controls.Count > 0)
        {
            this._mainSection.selectedChild = this._controls[0].GetComponent<UISectionControl>();
        }

        if (this._mainSection.selectedChild != null)
        { 
            SelectHeroButton(this._mainSection.selectedChild.Control);
        }
    }
    
    /// <summary>
    /// The border is visible only on pad, only while section 1 is current and only while the
    /// champion list is visible; otherwise it is hidden.
    /// </summary>
    private void UpdateScrollListBorderVisibility()
    {
        if (InputManager.InputType == InputType.Pad)
        {
            if (CurrentSection == 1 && shopMenu.ChampionScrollPanel.IsVisible)
            {
                ScrollListBorder.Show();
            }
            else
            {
                ScrollListBorder.Hide();
            }
        }
        else
        {
            ScrollListBorder.Hide();
        }

    }
}
