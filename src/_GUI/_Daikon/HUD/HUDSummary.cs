/*
 * Keeps a HUD panel that lists the heroes of both teams. When the game start event fires, it
 * copies the room's players and the local player's ally and enemy heroes from PlayerManager. It
 * then gives the local team's panel the higher of the two panel y positions and binds each hero to
 * the row whose index is its player's slot number. If that event never reaches this component, the
 * first throttled Update while visible does the same setup. While visible, rows refresh at most
 * every half second, and Show also refreshes them at once.
 */
using System.Collections.Generic;
using _GUI._Daikon.Item;
using Assets;
using Assets._Client;
using Assets._Manager;
using Assets.game;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
   public class HUDSummary : HUDElement
    {
        // zeby nie odswierzal co klatke 
        private const float updateInterval = 0.5f;

        public dfButton exitButton;

        public List<HUDSummaryPlayerItem> westTeam; //wyswietlona lista graczy na zachodzie
        public List<HUDSummaryPlayerItem> eastTeam; //wyswietlona lista graczy we wschodzie

        public dfPanel westTeamPanel; //panel bohaterow wyswietlanych w zachodnim zespole
        public dfPanel eastTeamPanel; //panel bohaterow wyswietlanych we wschodnim zespole

        private bool isInited = false;  //wszyscy gracze w zespole zostali zainicjalizowani

        private List<IHeroControllable> enemyTeam;  //wszyscy wrogowie
        private List<IHeroControllable> playerTeam; //nasz zespol

        private List<IPlayer> playersInRoom;    //wszyscy gracze

        private float nextEntityListUpdate = 0f;

        /// <summary>
        /// The lists are created before subscribing, because onGameStart appends to them; the panel
        /// then starts hidden.
        /// </summary>
        protected override void Start()
        {
            enemyTeam = new List<IHeroControllable>();
            playerTeam = new List<IHeroControllable>();

            playersInRoom = new List<IPlayer>();

            GameManager.instance.onGameStartEvent += onGameStart;
			
            Hide();
        }

        /// <summary>
        /// Takes a team and a number, ignores both, and quits the game through GameManager.
        /// </summary>
        void QuitGame(Team arg1, float arg2)
        {
            GameManager.instance.QuitGame();
        }

        protected void OnDestroy()
        {
            // if the game manager is still alive, unsubscribe to avoid exceptions after the game scene
            // has been unloaded
            if (GameManager.instance)
                GameManager.instance.onGameStartEvent -= onGameStart;
        }

        //Inicjalizacja panelu do nowego zespolu
        private void onGameStart()
        {
            ICollection<IPlayer> players = PlayerManager.instance.PlayersInRoomOnStart;
            IEnumerable<IHeroControllable> enemyTeams = PlayerManager.instance.LocalPlayerEnemyTeam;
            IEnumerable<IHeroControllable> playerTeams = PlayerManager.instance.LocalPlayerTeam;

            // AddRange appends rather than replaces, so each list holds one copy of each team only
            // while this method runs once; isInited stops Update from calling it again after it
            // has completed.
            playersInRoom.AddRange(players);
            enemyTeam.AddRange(enemyTeams);
            playerTeam.AddRange(playerTeams);

            // Both positions are read before either is assigned, so the swap below uses the
            // original values.
            Vector3 westPanelPosition = westTeamPanel.Position;
            Vector3 eastPanelPosition = eastTeamPanel.Position;

            //przypisuje element teamu do odpowiedniego panelu
            if (playerTeam[0].EntityTeam == Team.West)
            {
                // This reads playerTeam[0], so the local team must have at least one hero. The
                // local team's panel takes the stored position with the greater y and the other
                // panel takes the smaller: with west y=40 and east y=120 and a West local team,
                // the west panel moves to 120 and the east panel to 40.
                westTeamPanel.Position = westPanelPosition.y > eastPanelPosition.y ? westPanelPosition : eastPanelPosition;
                eastTeamPanel.Position = westPanelPosition.y > eastPanelPosition.y ? eastPanelPosition : westPanelPosition;
            }
            else //Team.EAST
            {
                // Same rule for an East local team: with west y=40 and east y=120, the east panel
                // keeps 120 and the west panel keeps 40.
                eastTeamPanel.Position = westPanelPosition.y > eastPanelPosition.y ? westPanelPosition : eastPanelPosition;
                westTeamPanel.Position = westPanelPosition.y > eastPanelPosition.y ? eastPanelPosition : westPanelPosition;
            }

            SetupPlayersList(playerTeam, enemyTeam, playersInRoom);
            isInited = true;
        }
        
        /// <summary>
        /// Pairs each hero with the first player whose Name equals the hero's EntityName and passes
        /// that player's SlotNumber as the row index; a hero with no matching player gets no row.
        /// Allies are bound before enemies, and players is searched linearly for each hero.
        /// </summary>
        private void SetupPlayersList(List<IHeroControllable> playerTeam, List<IHeroControllable> enemyTeam, List<IPlayer> players)
        {
            for (int i = 0; i < playerTeam.Count; i++)
            {
                IHeroControllable player = playerTeam[i];
                for (int j = 0; j < players.Count; j++)
                {
                    if (players[j].Name == player.EntityName)
                    {
                        SetupPlayer(player, players[j].SlotNumber);
                        break;
                    }
                }
            }

            for (int i = 0; i < enemyTeam.Count; i++)
            {
                IHeroControllable player = enemyTeam[i];
                for (int j = 0; j < players.Count; j++)
                {
                    if (players[j].Name == player.EntityName)
                    {
                        SetupPlayer(player, players[j].SlotNumber);
                        break;
                    }
                }
            }
            }

        /// <summary>
        /// slot indexes the team's row list directly, so it must be below that list's count; a hero
        /// whose team is neither West nor East is not shown.
        /// </summary>
        private void SetupPlayer(IHeroControllable player, int slot)
        {
            if (player.EntityTeam == Team.West)
            {
                westTeam[slot].Init(player);
            }
            else if (player.EntityTeam == Team.East)
            {
                eastTeam[slot].Init(player);
            }
        }

        private void Update()
        {
            if (!IsVisible)
            {
                return;
            }

            // Throttle: with updateInterval 0.5, a refresh at Time.time 10.2 sets the next one to
            // 10.7, and every frame before that returns here.
            if(nextEntityListUpdate > Time.time)
            {
                return;
            }
            
            nextEntityListUpdate = Time.time + updateInterval;

            // Fallback for when the game start event did not reach this component; it runs on the
            // first throttled tick while visible.
            if (!isInited)
            {
                onGameStart();
            }

            RefreshPlayersList(); 
        }

        /// <summary>
        /// Refreshes every row in both lists, including rows that SetupPlayer never bound.
        /// </summary>
        public void RefreshPlayersList()
        {
            for(int i = 0; i < westTeam.Count; i++)
            {
                westTeam[i].Refresh();
            }

            for (int i = 0; i < eastTeam.Count; i++)
            {
                eastTeam[i].Refresh();
            }
        }

        public override void Show()
        {
			// In tutorial mode the summary never opens.
			if ( TutorialManager.IsTutorialModeOn )
				return;
			
			base.Show();

            // Refreshes right away so the rows are current without waiting for the next throttled
            // Update.
            RefreshPlayersList();
        }

        public void Toggle()
        {
            if (Control.IsVisible)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }
    }
}
