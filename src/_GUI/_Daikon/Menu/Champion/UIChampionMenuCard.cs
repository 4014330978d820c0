/*
 * Champion card that shows a hero portrait and two buy buttons. Setup stores the hero values and
 * sets the portrait from the hero's lobby data package.
 */
namespace _GUI._Daikon.Menu.Champion
{
    public class UIChampionMenuCard : UnityEngine.MonoBehaviour
    {
        #region Public

        public dfButton BuyFreePointsButton;
        public dfButton BuyPremiumPointsButton;
        public dfButton EyeButton;
        public dfTextureSprite PortraitTextureSprite;

        #endregion

        #region Private
        private HeroInitValues _heroValues;
        private bool _blockBuy;
        #endregion

        #region CODE

        #region Public

        public void Setup(HeroInitValues heroInitVals)
        {
            // Setup clears the buy block but does not change the buttons' visibility.
            _blockBuy = false;
            _heroValues = heroInitVals;
            SetupAvatar(GUIManager.GetEntityPortrait(heroInitVals.lobbyDataPackage));
        }

        #endregion

        #region Private

        private void SetupAvatar(UnityEngine.Texture2D getEntityPortrait)
        {
            PortraitTextureSprite.Texture = getEntityPortrait;
        }

        public void UnlockBuyButtons()
        {
            BuyFreePointsButton.IsVisible = true;
            BuyPremiumPointsButton.IsVisible = true;
            _blockBuy = false;
        }

        /// <summary>
        /// Hides both buy buttons but leaves _blockBuy as it is. UnlockBuyButtons shows them again
        /// and clears the block.
        /// </summary>
        public void BoughtChampion()
        {
            BuyFreePointsButton.IsVisible = false;
            BuyPremiumPointsButton.IsVisible = false;
        }
        #endregion

        #endregion
    }
}
