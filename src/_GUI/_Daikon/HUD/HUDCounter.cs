/*
 * Shows the pre-battle countdown and announces the start. It stays disabled until the game-start
 * event. It then counts either the minion warm-up in Classic or the player start lock in the other
 * supported modes. It deactivates its object when the count reaches zero or spawning begins.
 */
using UnityEngine;
using Assets.maps;
using Assets;
using Assets._Manager;
using Assets.game;

namespace _GUI._Daikon.HUD
{
    public class HUDCounter : HUDElement
    {
        dfLabel label;
        Map map;
        public dfLabel counter;

        protected override void Start()
        {
            label = GetComponent<dfLabel>();
            GameManager.instance.onGameStartEvent += onGameStartEvent;
            // Disabled so that Update does not run before a map and mode are known.
            enabled = false;
        }

        protected void OnDestroy()
        {
            if (GameManager.instance)
            {
                GameManager.instance.onGameStartEvent -= onGameStartEvent;
            }
        }
		
		void onGameStartEvent()
		{	
            AudioManager.instance.PlayGUI(GUIAudioEventCode.GAME_START);
            enabled = true;
			map = MapManager.instance.LastLoadedMap;
			// Modes other than these four have no countdown, so the object is turned off.
			if (map.gameMode != GameMode.Classic &&
				map.gameMode != GameMode.DeathMatch &&
				map.gameMode != GameMode.CaptureTheFlag &&
				map.gameMode != GameMode.ConquestPoint)
			{
				gameObject.SetActive(false);
			}
		}


        void Update()
        {
			if (!enabled)
                return;
			
			int count = 0;
			
			if (map.gameMode == GameMode.Classic)
			{
				// Rounded up, so 9.2 seconds left reads 10.
				count = Mathf.CeilToInt(EntitySpawner.instance.WarmUpTimeLeft);
				label.Text = LanguageManager.GetLocalizedString(LocalizationKey.HUD_MINIONS_SPAWNING);
				counter.Text = count.ToString();
			}
			else if (map.gameMode == GameMode.DeathMatch || 
			         map.gameMode == GameMode.ConquestPoint ||
				     map.gameMode == GameMode.CaptureTheFlag)
			{
				float time = GameManager.instance.GameCurrentTime;
				// Example: a 15 s lock at game time 5.3 gives ceil(9.7) = 10; the clamp keeps the
				// count between 0 and the lock time.
				count = Mathf.CeilToInt(InGameSettings.currentInstance.playersStartLockTime - time);
				count = Mathf.Clamp(count, 0, (int)InGameSettings.currentInstance.playersStartLockTime);
				label.Text = LanguageManager.GetLocalizedString(LocalizationKey.HUD_GAME_STARTS);
				counter.Text = count.ToString();
			}
			
			// The count stays at 10 for a whole second of frames, so the playing check keeps the
			// warning from restarting every frame.
			if (count == 10 && !AudioManager.instance.IsAnnouncerPlaying(AnnouncerAudioEventCode.BATTLE_10SEC) && !_GUI._Daikon.Popup.UITutorialDialog.instance.IsVisible)
            {
			    AudioManager.instance.PlayAnnouncer(AnnouncerAudioEventCode.BATTLE_10SEC);
            }
            if (EntitySpawner.instance.InState == EntitySpawner.State.Spawning)
            {
                gameObject.SetActive(false);
                AudioManager.instance.PlayAnnouncer(AnnouncerAudioEventCode.BATTLE_START);
            }

            // Deactivating the object stops Update, so the start announcement does not repeat on
            // later frames.
            if (count <= 0)
            {
                gameObject.SetActive(false);
				AudioManager.instance.PlayAnnouncer(AnnouncerAudioEventCode.BATTLE_START);
            }
        }
    }
}
