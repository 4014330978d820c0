/*
 * Shows a popup tooltip for an equipment item or a hero over a full-screen shadow. Each Show
 * overload sets the owned indicators and then calls SetActive. SetActive shows the shadow, hooks
 * its click to Hide, runs a callback that fills the icon and name, moves the tooltip under the
 * shadow's parent and can position it. The tooltip hides when the shadow is clicked, when the mini
 * friends menu shows, or when the menu changes while it is visible. Hide also removes the shadow's
 * click hook.
 */
using System;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using Assets._OutGame;
using UnityEngine;

public class UIAccountItemTooltip : UIElement
{
    public dfControl ownedControl;
    public dfLabel labelName;
    public dfTextureSprite iconTexture;
    public dfSprite fullScreenShadow;
    public dfSprite OwnedBackground;

    protected override void Start()
    {
        base.Start();
        if(UIMiniFriendsMenu.instance != null)
        {
            UIMiniFriendsMenu.instance.OnMiniFriendsMenuShow += Hide;
        }

        if(PersistentSingleton<UIMenuManager>.instance != null)
        {
            PersistentSingleton<UIMenuManager>.instance.onMenuChanged += this.OnMenuChanged;
        }
    }

    private void OnMenuChanged(UIMenuType nextMenu)
    {
        if(Control.IsVisible)
        {
            this.Hide();
        }
    }

    public void Show(EquipmentItem item, bool isOwned, Vector3? posiiton = null)
    {
        if(isOwned)
        {
            this.OwnedBackground.Show();
            this.ownedControl.Show();
        }
        else
        {
            this.OwnedBackground.Hide();
            this.ownedControl.Hide();
        }

        // Icon and name are filled inside the callback, before the control is reparented and
        // shown.
        this.SetActive(
            () =>
            {
                this.SetUpTextureIcon(item);
                this.labelName.Text = item.LocalizedItemName;
            }, posiiton);

        this.Show();
    }

    public void Show(Assets._OutGame.Hero hero, bool isOwned, Vector3? posiiton = null)
    {
        if(isOwned)
        {
            this.ownedControl.Show();
        }
        else
        {
            this.ownedControl.Hide();
        }

        this.SetActive(
            () =>
            {
                this.iconTexture.Texture = Singleton<TextureManager>.instance.GetIconForEntity(hero.HeroInitDataValues.codeName);
                // Heroes get a fixed 256x256 icon and only the first word of their localized name.
                this.iconTexture.Size = new Vector2(256, 256);
                this.labelName.Text = hero.HeroInitDataValues.LocalizedEntityName.Split(' ')[0];
            }, posiiton);
    }

    private void SetUpTextureIcon(EquipmentItem item)
    {
        this.iconTexture.Texture = item.Texture;
        // Items are sized and offset by type: weapons are 160x250 at x 85, armor 240x250 at x 48,
        // and others 240x240 at x 39. The y and z positions are kept.
        switch (item.ItemType)
        {
            case Galmetec.ServerEngine.Client.Model.EquipmentItemType.Weapon:
                this.iconTexture.Size = new Vector2(160, 250);
                this.iconTexture.Position = new Vector3(85, this.iconTexture.Position.y, this.iconTexture.Position.z);
                break;

            case Galmetec.ServerEngine.Client.Model.EquipmentItemType.Armor:
                this.iconTexture.Size = new Vector2(240, 250);
                this.iconTexture.Position = new Vector3(48, this.iconTexture.Position.y, this.iconTexture.Position.z);
                break;

            default:
                this.iconTexture.Size = new Vector2(240, 240);
                this.iconTexture.Position = new Vector3(39, this.iconTexture.Position.y, this.iconTexture.Position.z);
                break;
        }
    }

    private void SetActive(Action setupTooltipCallback, Vector3? posiiton, EnergyType energyType = EnergyType.Mana)
    {
        this.fullScreenShadow.Show();
        // Hide removes this handler again, so a Show followed by a Hide leaves no handler behind.
        this.fullScreenShadow.Click += ShadowClick;
        setupTooltipCallback();

        var shadowParent = this.fullScreenShadow.Parent;
        var lastParent = this.Control.Parent;
        // Moving the tooltip under the shadow's parent and bringing it to the front puts it above
        // the shadow. Later calls find the same parent and skip this step.
        if(lastParent != shadowParent)
        {
            lastParent.RemoveControl(this.Control, false);
            shadowParent.AddControl(this.Control);
            this.Control.BringToFront();
        }
        if(posiiton != null)
        {
            this.Control.Position = posiiton.Value;
        }

        this.Control.Show();
    }

    private void ShadowClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        this.Hide();
    }

    void OnDestroy()
    {
        // Each event source is checked for null first, since it may already be gone at teardown.
        if(this.fullScreenShadow != null)
        {
            this.fullScreenShadow.Click -= this.ShadowClick;
        }

        if(UIMiniFriendsMenu.instance != null)
        {
            UIMiniFriendsMenu.instance.OnMiniFriendsMenuShow -= Hide;
        }

        if(PersistentSingleton<UIMenuManager>.instance != null)
        {
            PersistentSingleton<UIMenuManager>.instance.onMenuChanged -= this.OnMenuChanged;
        }
    }

    public override void Hide()
    {
        base.Hide();
        this.Control.Hide();
        this.fullScreenShadow.Hide();
        this.fullScreenShadow.Click -= ShadowClick;
    }
}
