/*
 * Shows one champion portrait in the room lobby. Setup picks the texture, greys out unowned
 * champions with a material, and shows the rotation badge. The two chosen-by flags either tint the
 * portrait or show a selection marker. CanBeChoose and the teammate setter both read the ownership
 * stored by Setup, so Setup should run before these flags are set.
 */
using Assets;
using _GUI._Daikon.Core;
using UnityEngine;
using Assets._Debug;
using Assets.game;

namespace _GUI._Daikon.Menu.RoomLobby
{
	public class UIRoomLobbyChampionCard : MonoBehaviour
	{
	    #region Controls

		public dfTextureSprite heroPortraitSprite;

		public dfSprite rotationBadge;

		#endregion

	    #region Variables

        private HeroInitValues _heroData;
        public HeroInitValues HeroInitValues
        {
            get { return _heroData; }
        }

        private bool _isChampionOwned;

        private bool _isSelected;

        private bool _isSkinSetListDisplayed;

        public string championCodeName;


        private bool ischosenByTeamMate;

        public bool IsChosenByTeamMate
        {
            get { return ischosenByTeamMate; }
            set
            {
                ischosenByTeamMate = value;
                if (ischosenByTeamMate)
                {
                    // Setting true always tints with disabledColor; setting false restores
                    // enabledColor only for owned champions, so an unowned portrait keeps its
                    // previous tint.
                    heroPortraitSprite.Color = disabledColor;
                }
                else
                {
                    if (_isChampionOwned)
                    {
                        heroPortraitSprite.Color = enabledColor;
                    }
                }
            }
        }

        private bool ischosenByPlayer;

        public bool IsChosenByPlayer
        {
            get { return ischosenByPlayer; }
            set
            {
                ischosenByPlayer = value;
                      
                if (ischosenByPlayer )
                {
                    selection.Show();
                }
                else
                {
                    selection.Hide();
                }
                       
            }
        }
        

        public bool CanBeChoose
        {
            // True only when the champion is owned and no teammate has picked it.
            get { return !ischosenByTeamMate && _isChampionOwned; }
        }

	    #endregion

        public dfControl selection;

        public Color32 enabledColor, disabledColor;

        public Material grayScaleMaterial;
	    public void Setup(HeroInitValues heroData, bool isChampionOwned, bool isInRotation, Texture2D randomPortrait = null)
        {
            _isChampionOwned = isChampionOwned;

            if (isChampionOwned)
            {
                // Owned portraits clear the material; unowned ones get grayScaleMaterial.
                heroPortraitSprite.Material = null;
            }
            else
            {
                heroPortraitSprite.Material = grayScaleMaterial;
            }

            // With null heroData, randomPortrait is shown, the code name becomes empty, and
            // _heroData keeps whatever it held before.
            if (heroData != null)
            {
                _heroData = heroData;

                SetupIcon(GUIManager.GetEntityPortrait(_heroData.lobbyDataPackage));
                championCodeName = heroData.codeName;
            }
            else
            {
                championCodeName = string.Empty;
                SetupIcon(randomPortrait);
            }

            rotationBadge.IsVisible = isInRotation;

            if (InputManager.InputType == InputType.Pad)
            {
                // Each Setup call in pad mode adds a new UISectionControl that focuses on mouse
                // enter and clicks on select.
                UISectionControl sectionControl = gameObject.AddComponent<UISectionControl>();
                sectionControl.FocusOnMouseEnter = true;
                sectionControl.selectAction = ControlAction.Click;
                sectionControl.confirmAction = ControlAction.None;
            }
        }

        private void SetupIcon(Texture2D icon)
        {
            heroPortraitSprite.Texture = icon;
        }
    }
}
