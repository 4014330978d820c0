/*
 * Checkbox HUD element that switches the camera between character centering and free mode; checked
 * means centering is off. The choice is stored in PlayerPrefs under CenteringMode as the centering
 * flag and restored on Start. Checked also shows a short quick message, while SilenceChecked
 * applies and saves without it. Both setters do nothing before Start has run.
 */
using UnityEngine;

namespace _GUI._Daikon.HUD
{
    public class HUDToggleCamera : HUDElement
	{
		#region Public variables

		public static HUDToggleCamera instance;
		
		public dfSprite[]   checkSprites;
        public dfTextureSprite tutorialSupportSprite;
		public dfCheckbox checkBox;

		public event System.Action CheckChanged;
		#endregion

		#region Private variables

		private bool _checked;
        private bool gameStarted = false;

		#endregion

        protected override void Awake()
        {
            base.Awake();

            // The latest Awake owns the static instance; OnDestroy clears it only if it still
            // points here.
            instance = this;
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

		protected override void Start ()
		{
            base.Start();

			gameStarted = true;

			if (PlayerPrefs.HasKey("CenteringMode"))
			{
				(this.Control as dfCheckbox).IsChecked = !bool.Parse(PlayerPrefs.GetString("CenteringMode"));

				if (CheckChanged != null)
				{
					CheckChanged();
				}
			}

			if (checkBox == null)
			{
				checkBox = GetComponent<dfCheckbox>();
			}
		}
		
		#region Accessors and Setters
		
		public bool Checked
	    {
			get { return _checked; }
			set
			{
				if (!gameStarted)
				{
					return;
				}

				if (_checked == value)
				{
					return;
				}
				
				this.SilenceChecked = value;

                if (PersistentSingleton<GUIManager>.instance != null && PersistentSingleton<GUIManager>.instance.GameLayout != null && PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage != null && !TutorialManager.IsTutorialModeOn)
                {
                    // Read after SilenceChecked has updated centering, so the message reflects the
                    // new mode. It is skipped in tutorial mode or when any GUI piece is missing.
                    if (Singleton<CameraController>.instance.CharacterCentering)
                    {
                        PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.HUD_CAMERA_LOCKED));                        
                    }
                    else
                    {
                        PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.HUD_CAMERA_FREE));                        
                    }                              
                }
			}
	    }
		
		public bool SilenceChecked
		{
			get { return _checked; }
			set
			{
				if (!gameStarted)
				{
					return;
				}

				this._checked = value;
					
				Singleton<CameraController>.instance.CharacterCentering = !_checked;
					
				PlayerPrefs.SetString("CenteringMode", Singleton<CameraController>.instance.CharacterCentering.ToString());

				if (CheckChanged != null)
				{
					CheckChanged();
				}
			}
		}
		
		public dfCheckbox CheckBox
		{
			get
			{
                // Searched lazily in children when Start found none on this object.
                if (checkBox == null)
                {
                    checkBox = GetComponentInChildren<dfCheckbox>();
                }
				
				return checkBox;
			}
		}
		
		#endregion
	}
}
