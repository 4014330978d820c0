/*
 * Represents one champion avatar in the shop's champion scroll list. Init stores the hero, the
 * click delegate, the menu and section references, and the button's index in the list. Mouse
 * clicks and pad focus both call the delegate. Select and Deselect then behave differently by
 * input type: a pad scrolls the list and selects the champion in the menu, while a mouse disables
 * or re-enables the avatar button.
 */
using Assets._OutGame;
using UnityEngine;
using _GUI._Daikon.Menu.Champion;

namespace Assets._GUI._Daikon.Menu.Shop
{
    using Hero = Assets._OutGame.Hero;
    public class UIShopButtonChampion : UIShopButton
    {
        public dfTextureSprite AvatarIcon;
        public Hero hero;
        public dfButton AvatarButon;
        private ShopButtonChampionClicked delegateClicked = null;
        private dfScrollPanel _scrollPanelParentList;
        private UIShopMenu _shopMenu;
        private UIShopSection _shopSection;
        private int _index;
        private dfPanel _container = null;

        /// <summary>
        /// Must run before any Select or Deselect call, because those read the menu, section,
        /// scroll panel and container set here; it also hides the Blood element.
        /// </summary>
        public void Init(Hero hero, ShopButtonChampionClicked delegateClicked, UIShopMenu shopMenu, UIShopSection shopSection, int index)
        {
            this.hero = hero;
            this.delegateClicked = delegateClicked;
            AvatarIcon.Texture = TextureManager.instance.GetIconForEntity(hero.HeroInitDataValues.codeName);
            Blood.IsVisible = false;
            _shopMenu = shopMenu;
            _index = index;
            _scrollPanelParentList = shopMenu.ChampionScrollPanel;
            _shopSection = shopSection;
            _container = this.gameObject.GetComponent<dfPanel>();
        }

        /// <summary>
        /// The delegate runs only if Init supplied one.
        /// </summary>
        public override void Select(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (delegateClicked != null)
            {
                delegateClicked.Invoke(this);
            }
        }

        /// <summary>
        /// Focus counts as a click only when the pad is the active input, so keyboard or mouse
        /// focus does not select a champion.
        /// </summary>
        public void OnGotFocus(dfControl control, dfFocusEventArgs args)
        {
          if (delegateClicked != null && InputManager.InputType == InputType.Pad)
            {
                this.delegateClicked(this);
            }
        }

        /// <summary>
        /// On pad it scrolls to this button's index, selects the hero in the menu and lifts the
        /// avatar icon above its siblings. Otherwise it disables the button so the selected
        /// champion cannot be clicked again. Both paths tell the section that the champion changed.
        /// </summary>
        public void Select()
        {
            if (InputManager.InputType == InputType.Pad)
            {
                _scrollPanelParentList.MoveToIndex(_index);
                _shopMenu.SelectChampion(hero, true);
                // Setting zindex to the container's child count minus one puts the icon last in
                // draw order.
                AvatarIcon.zindex = _container.Controls.Count - 1;
                _container.PerformLayout();
            }
            else
            {
                AvatarButon.Disable();
            }
            _shopSection.ChampionChanged(this.gameObject.GetComponent<dfControl>());
        }

        /// <summary>
        /// Re-enables the button only for non-pad input, matching the Disable in Select.
        /// </summary>
        public void Deselect()
        {
            if (InputManager.InputType != InputType.Pad)
            {
                AvatarButon.Enable();
            }
        }
    }
}
