/*
 * Shows one equipment item as a tile in the account collection. Initialise stores the menu and the
 * item, names the object after the item's DefId, applies the owned tint, material and background,
 * and sizes the icon by item type. The icon texture is loaded lazily from the background's
 * clipping event. A clipped tile releases its texture through the shared texture manager, and a
 * tile that comes back into view reloads it from the item.
 */
using _GUI._Daikon.Core;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Account
{
    public class UIAccountCollectionsItem : UIPanel
    {
        public dfTextureSprite iconTexture;
        public dfSprite background;
        public dfSprite OwnedBackground;
        public Material grayMaterial;
        [HideInInspector]
        public EquipmentItem item;
        private UIAccountMenu accountMenu;

        public bool IsOwned
        {
            get
            {
                return (Color)this.iconTexture.Color == Color.white;
            }
            set {
                if(value)
                {
                    this.iconTexture.Color = (Color32)Color.white;
                    this.iconTexture.Material = null;
                }
                else
                {
                    this.iconTexture.Color = new Color32(128, 128, 128, 255);
                    this.iconTexture.Material = this.grayMaterial;
                }
            }
        }

        public void Initialise(UIAccountMenu accountMenu, EquipmentItem item, bool isOwned)
        {
            this.accountMenu = accountMenu;
            this.item = item;
            this.name = item.DefId;
            // IsOwned is set before the owned-background check below, because that check reads
            // ownership back from the icon tint.
            this.IsOwned = isOwned;
            switch(item.ItemType)
            {
                case EquipmentItemType.Weapon:
                    // Weapons get a narrow 70x108 box, armor gets 104x108 and every other type
                    // gets a square 108x108.
                    this.iconTexture.Size = new Vector2(70, 108);
                    break;

                case EquipmentItemType.Armor:
                    this.iconTexture.Size = new Vector2(104, 108);
                    break;

                default:
                    this.iconTexture.Size = new Vector2(108, 108);
                    break;
            }

            this.background.setClippingState(true);
            this.background.ControlClippingChanged += this.IconTextureOnControlClippingChanged;

            if(this.IsOwned)
            {
                this.OwnedBackground.Show();
            }
            else
            {
                this.OwnedBackground.Hide();
            }
        }

        /// <summary>
        /// A value of true means the background became clipped: the texture is removed from the
        /// texture manager and cleared. A value of false reloads item.Texture only when no texture
        /// is set, so repeated unclipped events do not reload it.
        /// </summary>
        void IconTextureOnControlClippingChanged(dfControl control, bool value)
        {
            if(value)
            {
                if(this.iconTexture.Texture != null)
                {
                    Singleton<TextureManager>.instance.RemoveTexture(this.iconTexture.Texture);
                    this.iconTexture.Texture = null;
                }
            }
            else if(this.iconTexture.Texture == null)
            {
                this.iconTexture.Texture = this.item.Texture;
            }
        }

        public void OnTooltip()
        {
            this.accountMenu.OnItemTooltip(this);
        }
    }
}
