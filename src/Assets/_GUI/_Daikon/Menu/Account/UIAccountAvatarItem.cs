/*
 * Displays one avatar choice in the account menu: Initialise binds it to the menu and an
 * AvatarModel, then UpdateData applies the selected, selectable and enabled flags. Selecting an
 * item shows its marker and reports it to the menu through SelectAvatar, while a click on a
 * disabled or unselectable item asks the menu for a tooltip instead. Avatars that are not enabled
 * are greyed by tint and material and lose their owned background.
 */
using UnityEngine;
using _GUI._Daikon.Core;

namespace Assets._GUI._Daikon.Menu.Account
{
    public class UIAccountAvatarItem : UIPanel
    {
        public dfSprite selected;
        public dfTextureSprite avatar;
        public Material grayMaterial;
        public dfSprite OwnedItemBackground;



        [HideInInspector]
        public AvatarModel avatarModel;
        private UIAccountMenu accountMenu;
        
        private bool isSelectable;
        private bool isEnabled;
        private dfControl _mainControl;
        

        public bool IsEnabled { get { return isEnabled; } }

        public void Awake()
        {
            _mainControl = GetComponent<dfControl>();
        }

        public void Initialise(UIAccountMenu accountMenu, AvatarModel avatarModel, bool isSelected, bool isSelectable, bool isEnabled)
        {
            this.accountMenu = accountMenu;
            this.avatarModel = avatarModel;
            // Reading Texture loads it from TextureManager on first use; the GameObject is then
            // renamed to the avatar id.
            this.avatar.Texture = avatarModel.Texture;
            name = avatarModel.AvatarId;

            OwnedItemBackground.Hide();

            // accountMenu must already be assigned at this point, because a selected item calls
            // back into it.
            UpdateData(isSelected, isSelectable, isEnabled);
        }

        public void UpdateData(bool isSelected, bool isSelectable, bool isEnabled)
        {
            // Flags are stored before Select runs, so IsEnabled already holds the new value during
            // the menu callback.
            this.isEnabled = isEnabled;
            this.isSelectable = isSelectable;
            if (isSelected)
            {
                Select();                
            }
            else
            {
                Deselect();                
            }

            if (isEnabled)
            {
                avatar.Color = Color.white;
                avatar.Material = null;
                OwnedItemBackground.Show();
            }
            else
            {
                // A half-grey tint plus grayMaterial marks an avatar that is not enabled;
                // Color.white and a null material undo both.
                avatar.Color = new Color32(128, 128, 128, 255);
                avatar.Material = grayMaterial;
                OwnedItemBackground.Hide();
            }
        }

        public void Disable()
        {
            // Only the control and the marker change here; isEnabled keeps its value, so OnClick
            // still follows the last UpdateData flags.
            _mainControl.Disable();
            Deselect();
        }

        public void Enable()
        {
            _mainControl.Enable();
        }

        public void Deselect()
        {
            this.selected.Hide();
        }

        public void Select()
        {
            this.selected.Show();
            this.accountMenu.SelectAvatar(this);                     
        }       

        /// <summary> 
        /// Called when UIAccountAvatarItem's gameObject is clicked.
        /// </summary> 
        public void OnClick()
        {
            // Disabled or unselectable items never become selected by clicking; the menu is asked
            // for a tooltip instead.
            if(!IsEnabled || !isSelectable) {
                OnTooltip();
            } else {
                Select();
            }
        }

        /// <summary> 
        /// Called when player hovers over UIAccountAvatarItem's gameObject for a while.
        /// </summary> 
        public void OnTooltip()
        {
            accountMenu.OnAvatarTooltip(this);
        }       
    }
}
