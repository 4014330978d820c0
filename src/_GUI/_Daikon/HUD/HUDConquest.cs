/*
 * Shows a capture progress bar for the local hero during conquest play. SetProgress is fed
 * repeatedly with a point's progress and refreshes a timestamp. Update hides the panel once half a
 * second passes without a call. The game mode cached at game start decides whether the hero's
 * distance to the point matters.
 */
using Assets;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets.game;
using Assets.maps;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
    public class HUDConquest : HUDElement
    {
        private float lastUpdateTime = 0f;

        public dfProgressBar progressBarWest;
        public dfProgressBar progressBarEast;
        public dfLabel label;

        private GameMode gameMode;
		
		protected override void Start()
        {
            base.Start();
            GameManager.instance.onGameStartEvent += OnLoadMapFInished;
            Hide();
        }

        protected void OnDestroy()
        {
            if (GameManager.instance)
            {
                GameManager.instance.onGameStartEvent -= OnLoadMapFInished;
            }
        }
		
		void OnLoadMapFInished()
		{
			gameMode = MapManager.instance.LastLoadedMap.gameMode;
		}

		public void SetProgress(Team team, float progress, Vector3 conquestPosition, Team capturingTeam)
		{	
		
			// Only progress involving the local hero's team, either as owner or as capturer, is
			// shown, and only while that hero exists.
			if ((team != PlayerManager.instance.LocalHeroTeam && capturingTeam != PlayerManager.instance.LocalHeroTeam)
				|| PlayerManager.instance.LocalHero == null)
			{
				return;
			}

			if (PlayerManager.instance.LocalHero.State == EntityState.Dead)
            {
                return;
            }

			float dToPoint = Vector3.Distance(PlayerManager.instance.LocalHero.Position, conquestPosition);
			
			// In point-capture mode the bar appears only within 3 units of the point.
			if(gameMode == GameMode.ConquestPoint && dToPoint > 3f)
			{
				return;
			}
            
            // The label reads capturing when the team passed in is the local team, otherwise
            // neutralising.
            var message = team == PlayerManager.instance.LocalHeroTeam? LanguageManager.GetLocalizedString(LocalizationKey.HUD_CAPTURING) : LanguageManager.GetLocalizedString(LocalizationKey.HUD_NEUTRALISING);
            if (label.Text != message)
            {
                label.Text = message;
            }

			lastUpdateTime = Time.time;
			// Progress below 0.001 hides the panel, and so does progress at or above 0.999, so the
			// bar is visible only between those bounds; the east bar is hidden and only the west
			// bar is filled.
			if (progress < 0.001f)
			{
				Hide();
                
            }
			else
			{
				if(!IsVisible)
					Show();
				
				if (progressBarEast.IsVisible){
					progressBarEast.Hide();
				}
				if (!progressBarWest.IsVisible){
					progressBarWest.Show();
				}
				
				progressBarWest.Value = progress;
			}
			
			if (progress >= 0.999f)
			{
				Hide();
			}
		}

		void Update() 
		{
			if (lastUpdateTime + 0.5f < Time.time) {
				Hide();
            }
        }		
    }
}
