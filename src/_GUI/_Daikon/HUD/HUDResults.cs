/*
 * Drives the in-match results bar: the clock, plus either kill scores or ticket counts depending
 * on the game mode. When the game starts, OnLoadMapFInished resets the labels and picks their
 * source. That is the TicketCaptureQuest for ConquestPoint, the DeathMatchQuest for DeathMatch, or
 * the EntityManager's death and score callbacks for any other mode. West values go to the blue
 * labels and East values to the red ones. Update redraws the clock only when its seconds change,
 * and OnDestroy removes every subscription made here.
 */
using System;

namespace _GUI._Daikon.HUD
{
    public class HUDResults : HUDElement
    {
        public dfSprite BackgroundSprite;
        public dfTextureSprite TutorialBackgroundSprite;
        public dfLabel labelScoreTeamRed;
        public dfLabel labelScoreTeamBlue;
        public dfLabel timeSpriteText;
        public dfLabel labelTicketsTeamRed;
        public dfLabel labelTicketsTeamBlue;
        public dfSprite SelectedBackground;
        public dfButton ToggleSummaryButton;
        /// <summary>
        /// Raised when the shown count of that team goes down; a rise only updates the label.
        /// </summary>
        public event Action OnRedTeamTicketDrop;
        public event Action OnBlueTeamTicketDrop;

        public static HUDResults instance;

        /// <summary>
        /// Subscribes to game start, hides the pressed highlight, and makes it follow the toggle
        /// button's press and release.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Singleton<Assets.game.GameManager>.instance.onGameStartEvent += OnLoadMapFInished;
            SelectedBackground.Hide();
            ToggleSummaryButton.MouseDown += OnToggleMouseDown;
            ToggleSummaryButton.MouseUp += OnToggleMouseUp;
        }

        private void OnToggleMouseUp(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            SelectedBackground.Hide();
        }

        private void OnToggleMouseDown(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            SelectedBackground.Show();
        }

        void OnLoadMapFInished()
        {
            // InitStats runs first so every label holds a number before any source updates it;
            // OnScore parses these labels.
            var gameMode = InGameSettings.currentInstance.gameMode;
            InitStats();
            if (gameMode == GameMode.ConquestPoint)
            {
                ticketQuest = Singleton<QuestManager>.instance.GetQuest<TicketCaptureQuest>();
                ticketQuest.OnWestTeamTicketDrop += BlueTeamTicketDrop;
                ticketQuest.OnEastTeamTicketDrop += RedTeamTicketDrop;

                labelTicketsTeamBlue.gameObject.SetActive(true);
                labelTicketsTeamRed.gameObject.SetActive(true);

                labelScoreTeamBlue.gameObject.SetActive(false);
                labelScoreTeamRed.gameObject.SetActive(false);

                // Fills both ticket labels at once instead of waiting for the first change event.
                BlueTeamTicketDrop();
                RedTeamTicketDrop();
            }
            else if (gameMode == GameMode.DeathMatch)
            {
                dmQuest = Singleton<QuestManager>.instance.GetQuest<DeathMatchQuest>();
                dmQuest.onWestTeamKillPointsGet += BlueTeamKill;
                dmQuest.onEastTeamKillPointsGet += RedTeamKill;

                labelScoreTeamBlue.gameObject.SetActive(true);
                labelScoreTeamRed.gameObject.SetActive(true);

                labelTicketsTeamBlue.gameObject.SetActive(false);
                labelTicketsTeamRed.gameObject.SetActive(false);
            }
            else
            {
                labelScoreTeamBlue.gameObject.SetActive(true);
                labelScoreTeamRed.gameObject.SetActive(true);

                labelTicketsTeamBlue.gameObject.SetActive(false);
                labelTicketsTeamRed.gameObject.SetActive(false);

                StartCoroutine(InitCallbacks());
            }
            
            // The background art is mirrored when the local hero is on East.
            if (Singleton<Assets._Manager.PlayerManager>.instance.LocalHero != null 

                &&  Singleton<Assets._Manager.PlayerManager>.instance.LocalHeroTeam == Assets._Client.Team.East)
            {
                BackgroundSprite.Flip = dfSpriteFlip.FlipHorizontal;
                SelectedBackground.Flip = dfSpriteFlip.FlipHorizontal;
            }
        }

        /// <summary>
        /// Polls at each end of frame until the EntityManager exists, then routes both its death
        /// and score callbacks to OnScore.
        /// </summary>
        System.Collections.IEnumerator InitCallbacks()
        {
            while (EntityManager.instance == null)
            {
                yield return new UnityEngine.WaitForEndOfFrame();
            }
            EntityManager.instance.NotifyAboutDeathCallback += OnScore;
            EntityManager.instance.ScoreChangeCallback += OnScore;
            yield return null;
        }

        protected void 
            InitStats()
        {
            labelScoreTeamRed.Text = "0";
            labelScoreTeamBlue.Text = "0";
            labelTicketsTeamBlue.Text = "0";
            labelTicketsTeamRed.Text = "0";
            timeSpriteText.Text = "00:00";
        }

        TimeSpan timeSpan;

        void Update()
        {
            if (GameStateManager.Current.Type != GameStateType.PlayingGame || PersistentSingleton<GUIManager>.instance.GameLayout == null)
            {
                return;
            }
                

            if(NetworkManager.IsMultiplayer && !NetworkManager.IsConnected)
            {
                return;
            }
                
            TimeSpan timetemp = System.TimeSpan.FromSeconds(Singleton<Assets.game.GameManager>.instance.GameCurrentGuiTime);

            // The clock text changes only when the seconds part differs from the last drawn value.
            if (timeSpan.Seconds == timetemp.Seconds)
                return;

            timeSpan = timetemp;
            // Minutes include whole hours: 3725 seconds is 1 h 2 min 5 s and shows as 62:05.
            string timeString = string.Format("{0:#00}:{1:D2}",timeSpan.Minutes + timeSpan.Hours*60, timeSpan.Seconds);

            timeSpriteText.Text = timeString;
        }

        private TicketCaptureQuest ticketQuest;
        private DeathMatchQuest dmQuest;

        /// <summary>
        /// Last shown counts. The -1 start means the first call always passes the check and draws
        /// the label.
        /// </summary>
        private int ticketsBlue = -1;
        private int ticketsRed = -1;

        void BlueTeamTicketDrop()
        {
            // Redraws when the count rose or the red count shown is above zero; once red shows 0,
            // further blue drops are not drawn. Example: shown 600, quest 598, red 550 fires the
            // drop event and shows 598. A negative count is shown as 0.
            if (ticketsBlue < ticketQuest.WestTicketsCount || ticketsRed > 0)
            {
                if (ticketsBlue > ticketQuest.WestTicketsCount && OnBlueTeamTicketDrop != null)
                {
                    OnBlueTeamTicketDrop();
                }
                ticketsBlue = Math.Max(ticketQuest.WestTicketsCount, 0);
                labelTicketsTeamBlue.Text = ticketsBlue.ToString();
            }
        }

        void RedTeamTicketDrop()
        {
            
            // Same rule as BlueTeamTicketDrop, applied to the East count and the red label.
            if (ticketsRed < ticketQuest.EastTicketsCount || ticketsBlue > 0)
            {
                if (ticketsRed > ticketQuest.EastTicketsCount && OnRedTeamTicketDrop != null)
                {
                    OnRedTeamTicketDrop();
                }
                ticketsRed = Math.Max(ticketQuest.EastTicketsCount, 0);
                labelTicketsTeamRed.Text = ticketsRed.ToString();
            }
        }

        void BlueTeamKill()
        {
            labelScoreTeamBlue.Text = dmQuest.WestTeamKillPointsCount.ToString();
        }

        void RedTeamKill()
        {
            labelScoreTeamRed.Text = dmQuest.EastTeamKillPointsCount.ToString();
        }

        void OnScore(IHeroControllable hero)
        {
            OnScore();
        }

        void OnScore(Assets._Controllable.BasicEntity.IEntityControllable target, Assets._Controllable.BasicEntity.IAttackerControllable attacker, System.Collections.Generic.IEnumerable<Assets._Controllable.BasicEntity.HitInfo> assisters)
        {
            OnScore();
        }

        /// <summary>
        /// Refreshes scores in PlayerManager, then rewrites a label only when its parsed number
        /// differs from ScoreEast or ScoreWest.
        /// </summary>
        public void OnScore()
        {
            if (Singleton<Assets._Manager.PlayerManager>.instance == null)
                    return;

            Singleton<Assets._Manager.PlayerManager>.instance.UpdateScore();

            if (System.Int32.Parse(labelScoreTeamRed.Text) != Singleton<Assets._Manager.PlayerManager>.instance.ScoreEast)
            {
                labelScoreTeamRed.Text = Singleton<Assets._Manager.PlayerManager>.instance.ScoreEast.ToString();
            }

            if (System.Int32.Parse(labelScoreTeamBlue.Text) != Singleton<Assets._Manager.PlayerManager>.instance.ScoreWest)
            {
                labelScoreTeamBlue.Text = Singleton<Assets._Manager.PlayerManager>.instance.ScoreWest.ToString();
            }
        }

        /// <summary>
        /// Unhooks whatever OnLoadMapFInished and InitCallbacks wired, checking each manager exists
        /// first, then clears the static instance.
        /// </summary>
        void OnDestroy()
        {
            if (ticketQuest != null)
            {
                ticketQuest.OnWestTeamTicketDrop -= BlueTeamTicketDrop;
                ticketQuest.OnEastTeamTicketDrop -= RedTeamTicketDrop;
            }

            if (dmQuest != null)
            {
                dmQuest.onWestTeamKillPointsGet -= BlueTeamKill;
                dmQuest.onEastTeamKillPointsGet -= RedTeamKill;
            }
           
            if(EntityManager.instance)
            {
                EntityManager.instance.NotifyAboutDeathCallback -= OnScore;
                EntityManager.instance.ScoreChangeCallback -= OnScore;
            }
        
            if (Singleton<Assets.game.GameManager>.instance)
            {
                Singleton<Assets.game.GameManager>.instance.onGameStartEvent -= OnLoadMapFInished;
            }
            instance = null;
        }
    }
}
