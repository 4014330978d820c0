/*
 * Shows the end-of-match results screen. On BringIn it reads the match data cached in
 * PlayerManager and fills the score and time labels. It then gives the winning team the panel
 * position with the larger y and fills the per-slot player items. After each player is placed it
 * rebuilds the pad navigation links between the add-friend buttons and the exit button. The exit
 * button's parent appears three seconds after Show or when the reward dialog closes. Close clears
 * the cached player data, and the reward and progress-bar calls are passed straight to
 * RewardDialog.
 */
using System.Collections.Generic;
using UnityEngine;
using _GUI._Daikon.Core;
using _GUI._Daikon.Item;
using _GUI._Daikon.Popup;
using Assets._GUI._Daikon.Popup;
using Assets._Client;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using Assets.Daikon_Forge.Tweening.Scripts;


namespace Assets._GUI._Daikon.Menu.Summary
{
    public class UISummary : UIMenu
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null whenever no summary object exists.
        /// </summary>
        public static UISummary instance;

        public dfButton exitButton;
        /// <summary>
        /// Player items are indexed by each player's slot value, because SetupPlayer writes
        /// westTeam[slot] or eastTeam[slot]. Every slot number in the cached teams must therefore
        /// be below the matching list's count.
        /// </summary>
        public List<HUDSummaryPlayerItem> westTeam;
        public List<HUDSummaryPlayerItem> eastTeam;
        public dfPanel westTeamPanel;
        public dfPanel eastTeamPanel;
        public dfSprite eastTeamWinnerIcon;
        public dfSprite eastTeamLoserIcon;
        public dfSprite westTeamWinnerIcon;
        public dfSprite westTeamLoserIcon;

        public UIRewardDialog RewardDialog;
        public dfSprite resultsBG;
        public dfLabel westTeamScoreLabel;
        public dfLabel eastTeamScoreLabel;
        public dfLabel timerLabel;

        /// <summary>
        /// Working copies of the cached teams, cleared and refilled on each Initialize.
        /// </summary>
        private readonly List<HeroSummaryContainer> enemyTeam = new List<HeroSummaryContainer>(); 
        private readonly List<HeroSummaryContainer> playerTeam = new List<HeroSummaryContainer>(); 

        /// <summary>
        /// Read straight from the reward dialog's progress-bar fill time.
        /// </summary>
        public float ProgressBarUpdateTime
        {
            get { return this.RewardDialog.ProgressBarsFillupTime; }
        }

        /// <summary>
        /// Registers this object as the static instance and subscribes to the dialog's close event.
        /// OnDestroy undoes both, checking RewardDialog for null before unsubscribing.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            instance = this;
            RewardDialog.onRewardsClosed += OnRewardsClosed;
        }

        void OnDestroy()
        {
            instance = null;
            if (RewardDialog != null)
            {
                RewardDialog.onRewardsClosed -= OnRewardsClosed;
            }
        }

        /// <summary>
        /// Shows the exit button's parent once the rewards close. With pad input, focus is set from
        /// a coroutine after the end of the current frame rather than immediately.
        /// </summary>
        void OnRewardsClosed()
        {
            exitButton.Parent.Show();
            if (InputManager.InputType == InputType.Pad)
            {
                StartCoroutine(FocusButton());
            } 
        }

        /// <summary>
        /// Waits for the end of the frame, then applies FocusExitButton's pad rules.
        /// </summary>
        private System.Collections.IEnumerator FocusButton()
        {
            yield return new WaitForEndOfFrame();
            FocusExitButton();
        }

        /// <summary>
        /// Initialize runs before base.BringIn, so the labels, icons and slots already hold the new
        /// match data when the menu comes in.
        /// </summary>
        public override void BringIn()
        {
            Initialize();
            base.BringIn();
        }

        /// <summary>
        /// Shows or hides the parent of exitButton rather than the button itself, so anything
        /// sharing that parent goes with it.
        /// </summary>
        public void DisplayExitButton(bool display)
        {
            if (display)
            {
                exitButton.Parent.Show();
            }
            else
            {
                exitButton.Parent.Hide();                
            }
        }

        /// <summary>
        /// Acts only with pad input. A visible watch-ad dialog takes the focus ahead of the exit
        /// button.
        /// </summary>
        private void FocusExitButton()
        {
            if (InputManager.InputType == InputType.Pad)
            {
                if (UIWatchAdDialog.instance != null && UIWatchAdDialog.instance.IsVisible)
                {
                    UIWatchAdDialog.instance.FocusWatchButton();
                }
                else
                {
                    exitButton.Focus();
                }
            }
        }

        /// <summary>
        /// The exit button's parent appears three seconds after Show. A DisplayExitButton(false)
        /// made within those seconds is undone when the delay ends.
        /// </summary>
        public override void Show()
        {
            base.Show();
            StartCoroutine(ShowButtonIn(3));
        }

        /// <summary>
        /// The int argument is the delay in seconds.
        /// </summary>
        System.Collections.IEnumerator ShowButtonIn(int i)
        {
            yield return new WaitForSeconds(i);
                exitButton.Parent.Show();            
        }

        /// <summary>
        /// All four result icons are hidden first, so only the pair chosen below ends up shown. The
        /// cached teams are then copied into the working lists.
        /// </summary>
        private void Initialize()
        {
            eastTeamWinnerIcon.Hide();
            eastTeamLoserIcon.Hide();
            westTeamWinnerIcon.Hide();
            westTeamLoserIcon.Hide();
            enemyTeam.Clear();
            playerTeam.Clear();
            enemyTeam.AddRange(PlayerManager.CachedLocalPlayerEnemyTeam);
            playerTeam.AddRange(PlayerManager.CachedLocalPlayerTeam);

            // Both positions are captured before any change, so the swap below reads the panels'
            // original places.
            Vector3 auxWest = westTeamPanel.Position;
            Vector3 auxEast = eastTeamPanel.Position;

            // In conquest-point mode the losing side's points are zeroed in the PlayerManager
            // cache itself, not only in the label. If the winner is neither West nor East, both
            // scores are left as they are.
            if (PlayerManager.CachedMode==GameMode.ConquestPoint)
            {
                if (PlayerManager.CachedWinnerTeam == Team.West)
                    PlayerManager.CachedEastTeamPoints = 0;
                else if (PlayerManager.CachedWinnerTeam == Team.East)
                    PlayerManager.CachedWestTeamPoints = 0;
            }

            // Points that are zero or negative display as 0.
            westTeamScoreLabel.Text = (PlayerManager.CachedWestTeamPoints <= 0 ? 0 : PlayerManager.CachedWestTeamPoints).ToString();
            eastTeamScoreLabel.Text = (PlayerManager.CachedEastTeamPoints <= 0 ? 0 : PlayerManager.CachedEastTeamPoints).ToString();
            // Game time is truncated to whole seconds and shown as mm:ss, so 125.7 becomes 125 and
            // shows as 02:05. Minutes are not capped, so 6000 seconds shows as 100:00.
            int sec = (int) PlayerManager.CachedGameTime;
            timerLabel.Text = ((int)sec / 60).ToString("00") + ":" + (sec - ((int)sec / 60) * 60).ToString("00");

            // Of the two starting positions, the one with the larger y goes to the winning team
            // and the other goes to the loser. Any result other than a West win, including no
            // winner at all, is handled as an East win, both here and for the icons.
            if (PlayerManager.CachedWinnerTeam == Team.West)
            {
                westTeamPanel.Position = auxWest.y > auxEast.y ? auxWest : auxEast;
                eastTeamPanel.Position = auxWest.y > auxEast.y ? auxEast : auxWest;
                westTeamWinnerIcon.Show();
                eastTeamLoserIcon.Show();
            }
            else
            {
                eastTeamPanel.Position = auxWest.y > auxEast.y ? auxWest : auxEast;
                westTeamPanel.Position = auxWest.y > auxEast.y ? auxEast : auxWest;
                eastTeamWinnerIcon.Show();
                westTeamLoserIcon.Show();
            }

            SetupPlayersList(playerTeam, enemyTeam);
        }

        /// <summary>
        /// UI event handler that closes the summary.
        /// </summary>
        public void OnExitButton(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Close();
        }

        /// <summary>
        /// Hides the menu, then clears PlayerManager's player data, checks the game version and
        /// shows the rate-app popup, in that order.
        /// </summary>
        public void Close()
        {
            Hide();
            Singleton<PlayerManager>.instance.ClearPlayersData();
            MainMenuState.instance.CheckGameVersionAndShowMessages();
            PersistentSingleton<SocialManager>.instance.ShowRateAppPopup();
        }

        /// <summary>
        /// Players on the local player's team are never marked as bots. Enemies are marked as bots
        /// only when the cached room tag is one of the three PvE tags.
        /// </summary>
        private void SetupPlayersList(List<HeroSummaryContainer> playerTeam, List<HeroSummaryContainer> enemyTeam)
        {
            QuickgameData.RoomTag lRoomTag = PlayerManager.CachedRoomTag;

            for (int i = 0; i < playerTeam.Count; i++)
            {
                SetupPlayer(playerTeam[i], false);
            }

            for (int i = 0; i < enemyTeam.Count; i++)
            {
                SetupPlayer(enemyTeam[i], (lRoomTag == QuickgameData.RoomTag.PvEEasy || lRoomTag == QuickgameData.RoomTag.PvEMedium || lRoomTag == QuickgameData.RoomTag.PvEHard));
            }
        }

        /// <summary>
        /// A player whose team is neither West nor East fills no slot. Navigation is rebuilt after
        /// every player, so it covers all filled slots once the last player has been set.
        /// </summary>
        private void SetupPlayer(HeroSummaryContainer player, bool isBot)
        {
            if (player.EntityTeam == Team.West)
            {
                westTeam[player.slot].Init(player, PlayerManager.CachedIsMultiplayer,isBot);
            }
            else if (player.EntityTeam == Team.East)
            {
                eastTeam[player.slot].Init(player, PlayerManager.CachedIsMultiplayer, isBot);
            }
            SetReferencesInAddFriendButtonControlNavigation();
        }

        /// <summary>
        /// The winner's list always comes before the loser's list, using the same rule as
        /// Initialize: anything other than a West win counts East as the winner.
        /// </summary>
        private void SetReferencesInAddFriendButtonControlNavigation()
        {
            if (PlayerManager.CachedWinnerTeam == Team.West)
            {
                SetReferencesInAddFriendButtonControlNavigationOnDown(westTeam, eastTeam);
                SetReferencesInAddFriendButtonControlNavigationOnUp(westTeam, eastTeam);
            }
            else
            {
                SetReferencesInAddFriendButtonControlNavigationOnDown(eastTeam, westTeam);
                SetReferencesInAddFriendButtonControlNavigationOnUp(eastTeam, westTeam);
            }
        }

        /// <summary>
        /// Builds the downward links: through the winner's add-friend buttons, then the loser's,
        /// then the exit button. Each SelectOnDown is the next button in that order. When
        /// alternative controls are on, SelectOnDownAlts lists every later target after the direct
        /// one, ending with the exit button. Example with three players per team: winner 0 gets
        /// winner 2, losers 0 to 2 and exit, while winner 2 points down to loser 0 and gets losers
        /// 1 and 2 and exit.
        /// </summary>
        private void SetReferencesInAddFriendButtonControlNavigationOnDown(List<HUDSummaryPlayerItem> winnerTeam, List<HUDSummaryPlayerItem> looserTeam)
        {
            ControlNavigation AddFriendButtonControlNavigation;
            int offset = 0;
            for (int i = 0; i < winnerTeam.Count; i++)
            {
                AddFriendButtonControlNavigation = winnerTeam[i].AddFriendButton.GetComponent<ControlNavigation>();
                AddFriendButtonControlNavigation.SelectOnDownAlts.Clear();
                if (i + 1 < winnerTeam.Count)
                {
                    AddFriendButtonControlNavigation.SelectOnDown = winnerTeam[i + 1].AddFriendButton;
                }
                else
                {
                    // This indexes looserTeam[0], so a non-empty winner list needs at least one
                    // loser.
                    AddFriendButtonControlNavigation.SelectOnDown = looserTeam[0].AddFriendButton;
                    // The offset skips loser 0 in the alternatives below, because loser 0 is
                    // already the direct target. It is set only on the last winner, so earlier
                    // winners list every loser.
                    offset = 1;
                }
                if (AddFriendButtonControlNavigation.UseAlternativeControls)
                {
                    for (int j = i + 2; j < winnerTeam.Count; j++)
                    {
                        AddFriendButtonControlNavigation.SelectOnDownAlts.Add(winnerTeam[j].AddFriendButton);
                    }
                    for (int j = 0+offset; j < looserTeam.Count; j++)
                    {
                        AddFriendButtonControlNavigation.SelectOnDownAlts.Add(looserTeam[j].AddFriendButton);
                    }
                    AddFriendButtonControlNavigation.SelectOnDownAlts.Add(exitButton);
                }
            }

            // Second pass: the loser buttons link down among themselves.
            for (int i = 0; i < looserTeam.Count; i++)
			{
                AddFriendButtonControlNavigation = looserTeam[i].AddFriendButton.GetComponent<ControlNavigation>();
                AddFriendButtonControlNavigation.SelectOnDownAlts.Clear();
                if (i + 1 < looserTeam.Count)
                {
                    AddFriendButtonControlNavigation.SelectOnDown = looserTeam[i + 1].AddFriendButton;
                    if (AddFriendButtonControlNavigation.UseAlternativeControls)
                    {
                        for (int j = i + 2; j < looserTeam.Count; j++)
                        {
                            AddFriendButtonControlNavigation.SelectOnDownAlts.Add(looserTeam[j].AddFriendButton);
                        }
                        AddFriendButtonControlNavigation.SelectOnDownAlts.Add(exitButton);
                    }
                }
                else
                {
                    // The last loser links down to the exit button. Its alternatives list was
                    // cleared above and nothing is added, so it stays empty.
                    AddFriendButtonControlNavigation.SelectOnDown = exitButton;
                }
			}
        }

        /// <summary>
        /// Calls Refresh on every slot of both teams, including any slot that SetupPlayer did not
        /// fill this match.
        /// </summary>
        public void RefreshPlayersList()
        {
            for (int i = 0; i < westTeam.Count; i++)
            {
                westTeam[i].Refresh();
            }

            for (int i = 0; i < eastTeam.Count; i++)
            {
                eastTeam[i].Refresh();
            }
        }

        /// <summary>
        /// Mirrors the downward pass by walking each list from its end. Each SelectOnUp is the
        /// previous button, the first loser points up to the last winner, and the first winner
        /// points to null. When a button uses alternative controls, its SelectOnUpAlts lists the
        /// buttons further up, beyond its direct target. That button is also added to the exit
        /// button's upward targets: the last loser becomes exit's SelectOnUp, and the other losers
        /// and the winners go into exit's SelectOnUpAlts.
        /// </summary>
        private void SetReferencesInAddFriendButtonControlNavigationOnUp(List<HUDSummaryPlayerItem> winnerTeam, List<HUDSummaryPlayerItem> looserTeam)
        {
            ControlNavigation AddFriendButtonControlNavigation, ExitButtonControlNavigation;
            int offset = 0;
            ExitButtonControlNavigation = exitButton.GetComponent<ControlNavigation>();
            ExitButtonControlNavigation.SelectOnDownAlts.Clear();
            for (int i = looserTeam.Count - 1; i >= 0; i--)
            {
                AddFriendButtonControlNavigation = looserTeam[i].AddFriendButton.GetComponent<ControlNavigation>();
                AddFriendButtonControlNavigation.SelectOnUpAlts.Clear();
                if (i - 1 >= 0)
                {
                    AddFriendButtonControlNavigation.SelectOnUp = looserTeam[i - 1].AddFriendButton;
                }
                else
                {
                    // This needs at least one winner whenever losers exist.
                    AddFriendButtonControlNavigation.SelectOnUp = winnerTeam[winnerTeam.Count - 1].AddFriendButton;
                    // An offset of -1 starts the winner alternatives at Count-2, leaving out the
                    // last winner because it is already the direct target. With three winners,
                    // loser 0's alternatives are winners 1 and 0, while loser 2 gets loser 0 and
                    // then winners 2, 1 and 0.
                    offset = -1;
                }
                if (AddFriendButtonControlNavigation.UseAlternativeControls)
                {
                    if (i == looserTeam.Count - 1)
                    {
                        ExitButtonControlNavigation.SelectOnUp = looserTeam[i].AddFriendButton;
                    }
                    else
                    {
                        ExitButtonControlNavigation.SelectOnUpAlts.Add(looserTeam[i].AddFriendButton);
                    }
                    for (int j = i - 2; j >= 0; j--)
                    {
                        AddFriendButtonControlNavigation.SelectOnUpAlts.Add(looserTeam[j].AddFriendButton);
                    }
                    for (int j = winnerTeam.Count - 1 + offset; j >= 0; j--)
                    {
                        AddFriendButtonControlNavigation.SelectOnUpAlts.Add(winnerTeam[j].AddFriendButton);
                    }
                }
            }

            for (int i = winnerTeam.Count - 1; i >= 0; i--)
            {
                AddFriendButtonControlNavigation = winnerTeam[i].AddFriendButton.GetComponent<ControlNavigation>();
                AddFriendButtonControlNavigation.SelectOnUpAlts.Clear();
                if (i - 1 >= 0)
                {
                    AddFriendButtonControlNavigation.SelectOnUp = winnerTeam[i - 1].AddFriendButton;
                }
                else
                {
                    // The top winner has no upward target.
                    AddFriendButtonControlNavigation.SelectOnUp = null;
                }
                
                if (AddFriendButtonControlNavigation.UseAlternativeControls)
                {
                    ExitButtonControlNavigation.SelectOnUpAlts.Add(winnerTeam[i].AddFriendButton);
                    for (int j = i - 2; j >= 0; j--)
                    {
                        AddFriendButtonControlNavigation.SelectOnUpAlts.Add(winnerTeam[j].AddFriendButton);
                    }
                }
            }
        }

        /// <summary>
        /// Both share buttons send the scores subject to SocialManager and differ only in the
        /// platform.
        /// </summary>
        public void OnFacebookShareClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PersistentSingleton<SocialManager>.instance.Share(SharingPlatform.Facebook, SharingSubject.Scores);
        }
        public void OnTwitterShareClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PersistentSingleton<SocialManager>.instance.Share(SharingPlatform.Twitter, SharingSubject.Scores);
        }

        /// <summary>
        /// This method and those below forward unchanged to RewardDialog. SetCharacterLevel and
        /// SetRankProgress map to SetCharaterLevel and SetRankLevel.
        /// </summary>
        public void ShowRewardDialog(Reward reward)
        {
            RewardDialog.Show(reward);
        }

        public void SetupAccountProgressBar(List<dfTweenComponentData<float>> tweenData)
        {
            RewardDialog.SetupAccountProgressBar(tweenData);
        }

        public void SetupCharacterProgressBar(List<dfTweenComponentData<float>> tweenData)
        {
            RewardDialog.SetupCharacterProgressBar(tweenData);
        }

        public void SetupCharacterAvatar(Texture2D avatar)
        {
            RewardDialog.SetupCharacterAvatar(avatar);
        }

        public void SetAccountLevel(int currentLevel)
        {
            RewardDialog.SetAccountLevel(currentLevel);
        }

        public void SetCharacterLevel(int level)
        {
            RewardDialog.SetCharaterLevel(level);
        }

        public void SetRankProgress(int rank)
        {
            RewardDialog.SetRankLevel(rank);
        }

        public void SetupRankProgressBar(List<dfTweenComponentData<float>> tweenData)
        {
            RewardDialog.SetupRankProgressBar(tweenData);
        }

        public void UpdateRankProgressValueOnTweenEnd()
        {
            RewardDialog.UpdateRankProgressValueOnTweenEnd();
        }

        public void SetupRankAvatar(Texture2D texture)
        {
            RewardDialog.SetupRankAvatar(texture);
        }

        public void SetupAccountAvatar(Texture2D texture)
        {
            RewardDialog.SetupAccountAvatar(texture);
        }
    }
}
