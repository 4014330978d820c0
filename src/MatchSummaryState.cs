/*
 * Shows the end-of-match summary and applies that match's rewards to the locally cached user
 * profile. Entering the logic fetches the summary menu and, when services pass their check, waits
 * for one user profile to report kills, wins and summed hero experience to leaderboards. Entering
 * the GUI shows the menu, refreshes the inventory and, if the last match id is known, requests
 * rewards. The reward callback adds items to the inventory, sets avatars and builds tween lists
 * for the character, rank and account progress bars, even if the state has changed in the
 * meantime, but opens the reward dialog only while this state is current.
 */
using Assets;
using Assets._Manager;
using Assets._OutGame;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Daikon_Forge.Tweening.Scripts;
using _GUI._Daikon.Menu;
using Assets._GUI._Daikon.Menu.Summary;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using UnityEngine;

public class MatchSummaryState : GameState
{
    public const int ShareReagents = 1;
    public const int AdReagents = 5;

    private UISummary _uiSummary;
    /// <summary>
    /// Result of the service check taken in EnterLogic. When it is false, EnterGUI shows the exit
    /// button and skips the reward request.
    /// </summary>
    private bool _serviceCheck;

    public MatchSummaryState() {}

    /// <summary>
    /// Raised at the end of UpdatePlayerRank with the reward and the rank and streak values held
    /// before the update; the rank passed may be the adjusted value 16.
    /// </summary>
    public static event OnPlayerRankUpdate onPlayerRankUpdate;

    public override void EnterLogic()
    {
        base.EnterLogic();

        _uiSummary = UIMenuManager.GetMenu(_GUI._Daikon.Core.UIMenuType.MatchSummary) as UISummary;
        _serviceCheck = ServiceManager.ServiceManagerCheck();

        if (_serviceCheck)
        {
            PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve += OnUserProfileRecieve;

        }

    }

    private void OnUserProfileRecieve(Galmetec.ServerEngine.Client.Model.UserProfile profile)
    {
        // Unsubscribes on the first call, so one profile arrival produces one round of leaderboard
        // reports.
        PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve -= OnUserProfileRecieve;
        var socialManager = PersistentSingleton<SocialManager>.instance;


        socialManager.ReportScore(LeaderboardType.TotalKills, profile.OverallMatchStatistics.TotalKills);
        socialManager.ReportScore(LeaderboardType.MatchesWon, profile.OverallMatchStatistics.TotalWins);

        int expEarned = 0;
        // Experience earned is the sum of Exp across every hero in the profile; for example,
        // heroes with 120 and 80 report 200.
        foreach (HeroUserData hero in profile.Characters)
        {
            expEarned += hero.Exp;
        }

        socialManager.ReportScore(LeaderboardType.ExperienceEarned, expEarned);
    }

    public override void EnterGUI()
    {
        base.EnterGUI();

        _uiSummary.DisplayExitButton(!_serviceCheck);

        UIMenuManager.GoToMenu(_GUI._Daikon.Core.UIMenuType.MatchSummary);

        // The inventory refresh runs before the early return, so it happens even when services
        // failed or the match id is unknown.
        ServiceManager.OutGameUserProfile.Inventory.RefreshInventory(true, true);

        // A match id of -1 means no finished match is known.
        if (ServiceManager.lastFinishedMatchID == -1 || !_serviceCheck)
        {
            Debug.LogWarning("Couldn't get last match id or services are crashed!");
            return;
        }

        PersistentSingleton<ServiceManager>.instance.GetAfterMatchRewards(ServiceManager.lastFinishedMatchID,
            OnRewardsRecieve);
    }

    private void OnRewardsRecieve(object databaseObject, AsyncTask arg2)
    {
        // A null result logs an error and stops, leaving the profile and the UI untouched.
        if (databaseObject == null)
        {
            Debug.LogError("Error: Couldn't download rewards from database!");
            return;
        }

        var temp = (Reward) databaseObject;

        UpdateInventory(temp);

        UpdateAccount(temp);

        // Inventory and account changes are applied regardless of state; only the dialog is
        // skipped once the current state is no longer the match summary.
        if (GameStateManager.Current.Type != GameStateType.MatchSummary)
            return;

        _uiSummary.ShowRewardDialog(temp);
    }

    private void UpdateInventory(Reward reward)
    {
        if (reward.Plunder != null)
        {
            // An item with PageNo -1 goes to OverflowItems instead of Items; the chest item below
            // follows the same rule.
            if (reward.Plunder.PageNo != -1)
            {
                ServiceManager.OutGameUserProfile.Inventory.Items.Add(reward.Plunder);
            }
            else
            {
                ServiceManager.OutGameUserProfile.Inventory.OverflowItems.Add(reward.Plunder);
            }
        }
        if (reward.MysteriousChestRolled != null)
        {
            // A chest roll adds either its item or, when no item was rolled and the expander flag
            // is set, one new inventory page.
            if (reward.MysteriousChestRolled.ItemRolled != null)
            {
                if (reward.MysteriousChestRolled.ItemRolled.PageNo != -1)
                {
                    ServiceManager.OutGameUserProfile.Inventory.Items.Add(reward.MysteriousChestRolled.ItemRolled);
                }
                else
                {
                    ServiceManager.OutGameUserProfile.Inventory.OverflowItems.Add(reward.MysteriousChestRolled.
                        ItemRolled);
                }
            }
            else if (reward.MysteriousChestRolled.InventoryExpanderRolled)
            {
                ServiceManager.OutGameUserProfile.Inventory.AddNewPage();
            }
        }
    }

    private void UpdateAccount(Reward reward)
    {
        // The rank avatar uses the higher of solo and team rank, read before UpdatePlayerRank
        // overwrites one of them.
        int rank = Mathf.Max(ServiceManager.OutGameUserProfile.Rank, ServiceManager.OutGameUserProfile.TeamRank);

        SetupRankAvatar(Singleton<AvatarManager>.instance.GetAvatarByRank(rank).Texture);

        // Finds this player's entry in the cached team by name. With no match, the default avatar
        // is shown and the character bar is skipped.
        HeroSummaryContainer cachedHero = Assets._Manager.PlayerManager.CachedLocalPlayerTeam.FirstOrDefault(na => PlayerAccount.PlayerName == na.PlayerName);

        SetupAccountAvatar(Singleton<AvatarManager>.instance.CurrentAvatar.Texture);

        SetupCharacterAvatar(cachedHero == null
            ? Singleton<AvatarManager>.instance.DefaultAvatar.Texture
            : Singleton<TextureManager>.instance.GetTexture(cachedHero.Icon));

        UpdateCharacterLevel(reward, cachedHero);

        // reward.IsTeam picks the team or solo rank and streak, which serve as the baseline before
        // the reward.
        UpdatePlayerRank(reward, 
            reward.IsTeam ? ServiceManager.OutGameUserProfile.TeamRank : ServiceManager.OutGameUserProfile.Rank,
            reward.IsTeam ? ServiceManager.OutGameUserProfile.TeamWinInRow : ServiceManager.OutGameUserProfile.WinInRow);

        UpdateAccountLevel(reward);
    }

    private void SetupAccountAvatar(Texture2D texture)
    {
        _uiSummary.SetupAccountAvatar(texture);
    }

    private void SetupRankAvatar(Texture2D texture)
    {
        _uiSummary.SetupRankAvatar(texture);
    }

    private void SetupCharacterAvatar(Texture2D texture)
    {
        _uiSummary.SetupCharacterAvatar(texture);
    }

    private void UpdateAccountLevel(Reward reward)
    {
        var progressBarTweens = new List<dfTweenComponentData<float>>();

        // Offset from the current level to the level whose experience threshold is the top of the
        // segment being built.
        int nextLvlParser = 1;
        int currentExpMin;
        int currentExpMax, currentExp, expDiff;

        float valueFrom = 0; 
        float valueTo = 0;
        float time;

        int currentLevel = ServiceManager.OutGameUserProfile.AccountLevel;
        _uiSummary.SetAccountLevel(currentLevel);

        // Each pass builds one bar segment for one level, and the loop stops at the first segment
        // that does not fill. Example: thresholds of 100 at the current level and 200 at the next,
        // with current exp 150 and a reward of 120. The first pass gives from 0.5 and to
        // (120+50)/100 = 1.7, clamped to 1. If the next threshold is 350, the second pass gives
        // (120+150-200)/150 ≈ 0.47, and from -50/150 is clamped to 0, so the loop ends.
        do
        {
            currentExpMax = UserProfile.GetAccountLevelExpRequired(currentLevel + nextLvlParser);
            currentExpMin = UserProfile.GetAccountLevelExpRequired(currentLevel + (nextLvlParser - 1));

            currentExp = ServiceManager.OutGameUserProfile.GetCurrentAccountExperience();

            expDiff = currentExpMax - currentExpMin;

            // The integer sum is cast to float before dividing, so the ratio keeps its fraction.
            valueTo = (float)(reward.Experience + (currentExp - currentExpMin)) / expDiff;
            valueFrom = (float) (currentExp - currentExpMin)/expDiff;
            valueFrom = valueFrom < 0 ? 0 : valueFrom;
            time = _uiSummary.ProgressBarUpdateTime;

            if (valueTo >= 1)
            {
                valueTo = 1;
            }

            // Duration scales with the part of the bar covered: a full bar takes
            // ProgressBarUpdateTime and half a bar takes half of it.
            progressBarTweens.Add(new dfTweenComponentData<float>(valueFrom, valueTo, time*(valueTo - valueFrom)));

            nextLvlParser++;
        } while (valueTo >= 1);

        _uiSummary.SetupAccountProgressBar(progressBarTweens);
    }

    private void UpdateCharacterLevel(Reward reward, HeroSummaryContainer cachedHero)
    {
        var progressBarTweens = new List<dfTweenComponentData<float>>();

        if (cachedHero == null)
            return;

        // The hero's stored level and exp come from the init-data hero whose entity name matches
        // the cached hero; without such a hero, nothing is set up.
        Assets._OutGame.Hero hero = PersistentSingleton<InitDataManager>.instance.OutGameHeroes.FirstOrDefault(h => h.GetEntityName() == cachedHero.EntityName);

        if (hero == null)
            return;

        _uiSummary.SetCharacterLevel(hero.HeroDataBaseValues.Level);

        int nextLvlParser = 1;
        int currentExpMin, currentExpMax;

        float expMinMaxDiff;

        float valueTo;

        float valueFrom, time;

        int currentLevel = hero.HeroDataBaseValues.Level;

        do
        {
            currentExpMax = UserProfile.GetCharacterLevelExpRequired(currentLevel + nextLvlParser);
            currentExpMin = UserProfile.GetCharacterLevelExpRequired(currentLevel + (nextLvlParser - 1));

            expMinMaxDiff = currentExpMax - currentExpMin;

            // Uses the same per-level segment loop as UpdateAccountLevel, but with the hero's exp.
            // Because expMinMaxDiff is a float, this division keeps its fraction.
            valueTo = (hero.HeroDataBaseValues.Exp - currentExpMin + reward.Experience) / expMinMaxDiff;
            valueFrom = (hero.HeroDataBaseValues.Exp - currentExpMin)/expMinMaxDiff;
            valueFrom = valueFrom < 0 ? 0 : valueFrom;
            time = _uiSummary.ProgressBarUpdateTime;

            if (valueTo >= 1)
            {
                valueTo = 1;
            }

            progressBarTweens.Add(new dfTweenComponentData<float>(valueFrom, valueTo, time*(valueTo - valueFrom)));

            nextLvlParser++;

        } while (valueTo >= 1);

        _uiSummary.SetupCharacterProgressBar(progressBarTweens);
    }

    private void UpdatePlayerRank(Reward reward, int currentRank, int currentWinsInRow)
    {
        var progressBarTweens = new List<dfTweenComponentData<float>>();

        // At max rank, the bar is shown full through a zero-length tween, and the stored rank and
        // streak are left unchanged.
        if (UserProfile.MaxRank == reward.Rank)
        {
            _uiSummary.SetRankProgress(UserProfile.MaxRank);
            progressBarTweens.Add(new dfTweenComponentData<float>(1f, 1f, 0));
            _uiSummary.SetupRankProgressBar(progressBarTweens);
            return;
        }

        // A reward rank of zero or below leaves both the bar and the stored values untouched.
        if (reward.Rank <= 0)
            return;

        // An unchanged rank and streak only sets the rank label, with no tween.
        if (reward.Rank == currentRank  && reward.WinInRow == currentWinsInRow)
        {
            _uiSummary.SetRankProgress(currentRank);
            return;
        }

        int currentRankMaxWinsInRow = 0;

        float valueFrom = 0, valueTo = 0;

        currentRankMaxWinsInRow = ServiceManager.OutGameUserProfile.GetCurrentRankRequiredGameWins(reward.IsTeam);

        

        // Rank 15 is handled as a step to 16 that needs one win, so the test below sees 15 < 16
        // and fills the bar.
        if (reward.Rank == 15)
        {
            currentRank = 16;
            currentRankMaxWinsInRow = 1;
        }


        valueFrom = (float) currentWinsInRow/currentRankMaxWinsInRow;

        // A reward rank below the current rank fills the bar. Otherwise the bar moves to the new
        // streak over the wins required; for example, 2 of 4 gives 0.5.
        valueTo = reward.Rank < currentRank ?  1 : (float)reward.WinInRow / currentRankMaxWinsInRow;

        progressBarTweens.Add(new dfTweenComponentData<float>(valueFrom, valueTo, _uiSummary.ProgressBarUpdateTime));

        if (valueTo >= 1)
        {
            // A filled bar asks the UI to update the rank label when the tween ends, and appends a
            // short tween from 0 to 0.001 so the bar restarts near empty.
            _uiSummary.UpdateRankProgressValueOnTweenEnd();
            
            progressBarTweens.Add(new dfTweenComponentData<float>(0, 0.001f, 0.1f));
        }

        _uiSummary.SetRankProgress(reward.Rank <= 0 ? -1 : currentRank);
        _uiSummary.SetupRankProgressBar(progressBarTweens);

        // The cached profile gets the new rank and streak only after the bar has been built from
        // the old values.
        if (reward.IsTeam)
            ServiceManager.OutGameUserProfile.TeamRank = reward.Rank;
        else
            ServiceManager.OutGameUserProfile.Rank = reward.Rank;

        if (reward.IsTeam)
            ServiceManager.OutGameUserProfile.TeamWinInRow = reward.WinInRow;
        else
            ServiceManager.OutGameUserProfile.WinInRow = reward.WinInRow;

        if (onPlayerRankUpdate != null)
        {
            onPlayerRankUpdate.Invoke(reward, currentRank, currentWinsInRow);
        }
    }
}
