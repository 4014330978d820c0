/*
 * Base for HUD widgets that hide themselves when they don't fit the session. Start runs
 * UpdateElementDisplay, which waits one frame and then hides the element if it is marked for
 * spectator hiding while spectating, or if its GameModes don't cover the loaded map's mode. Show
 * and Hide also switch the GameObject on and off, and SetupHUDPlacement applies a position and,
 * for a Daikon control, anchor, sprite flip and layout.
 */
using Assets._GUI;
using Assets.game;
using Assets.maps;
using UnityEngine;
using System.Collections;
using _GUI._Daikon.Core;
using _GUI._Daikon.HUD;
using System;

namespace _GUI._Daikon.HUD
{
	[Serializable]
    public class HUDElement : UIElement
    {
        public string Id;

        int count;
        
        public bool HideInSpectatorMode;
        
        [HideInInspector]
		public HUDElementGameMode[] GameModes;
    
		protected override void Start()
		{
			base.Start();
			StartCoroutine(UpdateElementDisplay());
		}

        #region control events
        public void OnClick(dfControl sender, dfMouseEventArgs args)
        {

        }
		#endregion
		

		/// <summary>
		/// The GameObject is activated before base.Show runs; Hide deactivates it only after
		/// base.Hide.
		/// </summary>
		public override void Show()
		{
	        gameObject.SetActive(true);
		    base.Show();
		}
		
		public override void Hide()
		{
		    base.Hide();
	        gameObject.SetActive(false);
		}
		
		bool HideInSpectator()
		{
			return HideInSpectatorMode && NetworkManager.instance.Spectator;
		}
		
		/// <summary>
		/// Null GameModes means every mode; otherwise the shown entries' flags are OR'd and must
		/// cover the map's mode, e.g. shown 0b011 with map mode 0b010 gives 0b010 &amp; 0b011 =
		/// 0b010, a match. An array with nothing shown leaves 0, matching only mode 0, and no
		/// loaded map counts as no match.
		/// </summary>
		bool SameGameMode()
		{
			if(GameModes == null) {
				return true;
			}
			
			GameMode gm = 0;
			foreach(HUDElementGameMode ggm in GameModes) {
				if(ggm.Show) {
					gm = (GameMode)((byte)gm | (byte)ggm.GameMode);
				}
			}
		
	        if( (MapManager.instance == null) || (MapManager.instance.LastLoadedMap == null) ) {
			    return false;
	        }

			return ((byte)MapManager.instance.LastLoadedMap.gameMode & (byte)gm) == (byte)MapManager.instance.LastLoadedMap.gameMode;
		}
		
		public IEnumerator UpdateElementDisplay()
		{
			yield return null;

			if(HideInSpectator() || !SameGameMode()) {
				Hide();
			}
		}
        
        /// <summary>
        /// One entry per GameMode value, each with Show set true.
        /// </summary>
        public static HUDElementGameMode[] AllVisibleGameModes(){
            GameMode[] gms = (GameMode[])Enum.GetValues(typeof (GameMode));
            HUDElementGameMode[] gms_show = new HUDElementGameMode[gms.Length];
            for(int i =0; i < gms.Length; i++)
                gms_show[i] = new HUDElementGameMode(gms[i], true);
            return gms_show;
        }

        #region Position
		public void SetupHUDPlacement(HUDPlacement hudPlacement)
		{
			if(hudPlacement == null)
			{
				return;
			}

			//Set basic Position for sprites and gameObjects
			Debug.Log("Setting position for (gameObject):" + hudPlacement.Id + " x: " + hudPlacement.X + " y: " + hudPlacement.Y + " z: " + hudPlacement.Z);
			this.transform.localPosition = new Vector3(hudPlacement.X, hudPlacement.Y, hudPlacement.Z);

			//Set up specific features for daikon
			if(Control != null)
			{
                SetupDaikonControl(hudPlacement);
			}
		}
		
		void SetupDaikonControl(HUDPlacement hudPlacement)
		{
			Control.Anchor = hudPlacement.Anchor;
            // Exact type test: the flip goes only to a control whose type is dfSprite itself, not
            // to one of its subclasses.
            if(Control.GetType() == typeof(dfSprite))
			{
                dfSprite spriteControl = (dfSprite)Control;
				spriteControl.Flip = hudPlacement.SpriteFlip;
			}

			Control.PerformLayout();
		}
		#endregion
	}
}
