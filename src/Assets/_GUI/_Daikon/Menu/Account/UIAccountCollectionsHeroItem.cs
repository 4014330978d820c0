/*
 * Shows one hero as a tile in the account collection. Initialise stores the owning menu and the
 * hero, names the game object after the hero, loads the hero's icon and applies the owned look.
 * There is no separate ownership field: IsOwned reads and writes the icon's tint and material.
 * OnTooltip hands the tile back to the menu so it can show a tooltip.
 */
using _GUI._Daikon.Core;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Account
{
    using Hero = Assets._OutGame.Hero;
    using Assets._OutGame;

    public class UIAccountCollectionsHeroItem : UIPanel
    {
        public dfTextureSprite iconTexture;
        public Material grayMaterial;
        [HideInInspector]
        public Hero hero;
        private UIAccountMenu accountMenu;

        public bool IsOwned
        {
            get
            {
                // Only a pure white tint counts as owned, so any other colour put on the icon
                // reads back as not owned.
                return (Color)this.iconTexture.Color == Color.white;
            }
            set
            {
                if (value)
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

        public void Initialise(UIAccountMenu accountMenu, Hero hero, bool isOwned)
        {
            this.accountMenu = accountMenu;
            this.hero = hero;
            this.name = hero.GetEntityName();
            this.iconTexture.Texture = Singleton<TextureManager>.instance.GetIconForEntity(hero.HeroInitDataValues.codeName);
            this.IsOwned = isOwned;
        }

        public void OnTooltip()
        {
            this.accountMenu.OnItemTooltip(this);
        }
    }
}
