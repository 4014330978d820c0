/*
 * Shows leaderboards in four tabs: solo rank, team rank, hero kills and hero wins. Each tab fills
 * one scroll panel of reused TopRankListItem controls. Tab changes and the
 * First/Previous/Next/Last buttons go through DisplayTab, DisplayRank or DisplayCharacterRank.
 * Each of these either reuses a cached RankData page or asks the scoreboard service, whose reply
 * arrives in OnTopRankUserProfilesRecieve. Each tab keeps its own dictionary, keyed by rank number
 * or hero index, and a cached page is reused until a coroutine marks it ready to update.
 * IsGettingData is the shared lock: while a request is pending it disables the other tabs and the
 * arrows, and the rank handlers and display methods return early. A friends view builds its list
 * locally from XMPP contacts once they arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LinqTools;
using Assets._Manager;
using Assets._OutGame;
using Galmetec.ServerEngine.Client;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using UnityEngine;

public class UIRankMenu : UIMenu
{
    /// <summary>
    /// Set in Awake, so the last-awoken menu is the one other code reaches through it.
    /// </summary>
    public static UIRankMenu instance;
    /// <summary>
    /// Hero list for the character tabs. Awake creates it empty and Start replaces it with the
    /// available heroes only, so hero indexes refer to positions in this filtered list.
    /// </summary>
    private List<Assets._OutGame.Hero> outGameHeroesList;

    public TopRankListItem TopRankListItemPrefab;
    public GameObject Preloader;
    public dfLabel MessageLabel;
    public dfScrollPanel TopRankScrollPanel;
    public dfControl First;
    public dfControl Previous;
    public dfControl Last;
    public dfControl Next;
    public dfControl Exit;
    public dfLabel DescriptionLabel;
    public dfTextureSprite NavigationHeaderAvatarSprite;
    public dfTextureSprite NavigationHeaderLegendaryAvatarSprite;
    public dfControl NavigationHeaderAvatarCircleBackground;
    public dfButton DefaultTopRanksButton;
    public dfButton PositionWithFriendsButton;
    public dfTabstrip FriendsDisplayPanel;
    public dfTabstrip RankDisplayTypePanel;

    private UIRankMenuSectionNavigation sectionNavigation;
    private bool _isGettingData;
    /// <summary>
    /// Page caches, one per tab. GetCurrentRankData picks one by currentTabType. Rank tabs key it
    /// by rank number and character tabs by hero index.
    /// </summary>
    private Dictionary<int, RankData> allRankData;
    private Dictionary<int, RankData> allTeamRankData;
    private Dictionary<int, RankData> allCharacterKillRankData;
    private Dictionary<int, RankData> allCharacterWinRankData;
    private bool _contactsDownloaded;
    private int visibleElementsNumber;
    private bool _charDataDownloaded;
    /// <summary>
    /// TimeToUpdateRankInSeconds is amount of time that needs to pass 
    /// after last time we got data from server to show 
    /// data that we received last time without sending request again
    /// 
    /// After TimeToUpdateRankInSeconds it's okay to get data from server again
    /// </summary>
    public float TimeToUpdateRankInSeconds = 80; // Seconds 

    public float TimeToUpdateCharacterRanksInSeconds = 360;

    public int RankScrollListItemLimit = XmppClient.MaxNumberOfContacts;

    /// <summary>
    /// Starts at -1 and is set to UserProfile.MaxRank in InitializeRanksTabs before any page is
    /// shown.
    /// </summary>
    int currentlySelectedRank = -1;
    int currentHeroKillsIndex = 0;
    int currentHeroWinsIndex = 0;

    RankMenuTabType currentTabType = RankMenuTabType.Rank;

    /// <summary>
    /// Holds the last list shown by a normal rank or character page. The friends view deliberately
    /// does not overwrite it.
    /// </summary>
    List<UserProfileDTO> _currentUsersList = new List<UserProfileDTO>();

    /// <summary>
    /// Values match the tab strip indexes, so TabNumberToTabType and DisableRankTabStrip cast
    /// between them directly.
    /// </summary>
    public enum RankMenuTabType
    {
        Rank = 0,
        TeamRank = 1,
        CharactersByKill = 2,
        CharactersByWin = 3,
    }

    /// <summary>
    /// Setting this also locks or unlocks the UI: true disables every other tab and all four
    /// arrows, and false re-enables them. Set it only after the state a pending reply needs (tab,
    /// rank, hero index) has been fixed.
    /// </summary>
    public bool IsGettingData
    {
        get { return _isGettingData; }
        set
        {
            _isGettingData = value;
            if (_isGettingData)
            {
                DisableRankTabStrip();
                DisableButtons();
            }
            else
            {
                EnableRankTabStrip();
                EnableButtons();
            }
        }
    }


    private void EnableRankTabStrip()
    {
        // Re-enables every tab, including the current one, because DisableRankTabStrip left that
        // one enabled.
        for (int i = 0; i < RankDisplayTypePanel.Controls.Count; i++)
        {
            RankDisplayTypePanel.Controls[i].Enable();
        }
    }

    private void DisableRankTabStrip()
    {
        for (int i = 0; i < RankDisplayTypePanel.Controls.Count; i++)
        {
            // The active tab stays enabled so the strip does not look blank while loading. Its
            // index is compared to the enum value, which relies on the tab order matching
            // RankMenuTabType.
            if (i != (int)currentTabType)
            {
                RankDisplayTypePanel.Controls[i].Disable();
            }
        }
    }

    private void DisableButtons()
    {
        First.Disable();
        Last.Disable();
        Previous.Disable();
        Next.Disable();
    }

    private void EnableButtons()
    {
        First.Enable();
        Last.Enable();
        Previous.Enable();
        Next.Enable();
    }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        // Reads the sibling section navigator so SetSelectedChildForTopRankSection can check which
        // section has focus.
        sectionNavigation = GetComponent<UIRankMenuSectionNavigation>();
        this.InitializeRanksTabs();
    }

    private void InitializeRanksTabs()
    {
        Exit.Click += OnExitRankClick;
        RankDisplayTypePanel.SelectedIndexChanged += SelectedTabStripIndexChanged;
        this.currentTabType = RankMenuTabType.Rank;
        // Binds the rank handlers for the starting Rank tab. Show rebinds them later for whichever
        // tab is current.
        SetupNavigationButtonsBindings(currentTabType);

        // The caches must exist before the first Show, because DisplayRank reads them straight
        // away.
        allRankData = new Dictionary<int, RankData>();
        allTeamRankData = new Dictionary<int, RankData>();
        allCharacterKillRankData = new Dictionary<int, RankData>();
        allCharacterWinRankData = new Dictionary<int, RankData>();
        outGameHeroesList = new List<Assets._OutGame.Hero>();

        // The preloader starts visible and is hidden only when a page is filled from cache or a
        // reply arrives.
        Preloader.SetActive(true);
        CurrentlySelectedRank = UserProfile.MaxRank;
        CurrentHeroWinsIndex = 0;
        // Only the rank description is built here, because the hero list is still empty until
        // Start runs.
        SetupDescription(RankMenuTabType.Rank);
    }

    private void SelectedTabStripIndexChanged(dfControl dfControl, int value)
    {
        // Ignores tab switches while loading so the pending reply is still stored under the tab
        // that asked for it.
        if (IsGettingData)
        {
            return;
        }

        currentTabType = TabNumberToTabType(value);
        DisplayTab(currentTabType);
        SetupNavigationButtonsBindings(currentTabType);
    }

    private void SetupNavigationButtonsBindings(RankMenuTabType rankMenuTabType)
    {
        // Removes both handler sets first. Removing a delegate that was never added does nothing
        // in C#, so repeated calls never stack duplicate handlers.
        UnbindRankNavigation();
        UnbindCharacterWinNavigation();

        switch (rankMenuTabType)
        {
            case RankMenuTabType.Rank:
            case RankMenuTabType.TeamRank:
                BindRankNavigation();
                break;
            case RankMenuTabType.CharactersByKill:
            case RankMenuTabType.CharactersByWin:
                BindCharacterWinNavigation();
                break;
        }
    }

    private void HideFriendsCompareTabStrip()
    {
        this.FriendsDisplayPanel.Hide();
    }

    private void ShowRankCompareTabStrip()
    {
        this.FriendsDisplayPanel.Show();
    }

    private void BindRankNavigation()
    {
        First.Click += OnFirstRankClick;
        Previous.Click += OnPreviousRankClick;
        Last.Click += OnLastRankClick;
        Next.Click += OnNextRankClick;
    }

    private void UnbindRankNavigation()
    {
        First.Click -= OnFirstRankClick;
        Previous.Click -= OnPreviousRankClick;
        Last.Click -= OnLastRankClick;
        Next.Click -= OnNextRankClick;
    }

    private void BindCharacterWinNavigation()
    {
        First.Click += OnFirstCharacterWinClick;
        Previous.Click += OnPreviousCharacterWinClick;
        Last.Click += OnLastCharacterWinClick;
        Next.Click += OnNextCharacterWinClick;
    }

    private void UnbindCharacterWinNavigation()
    {
        First.Click -= OnFirstCharacterWinClick;
        Previous.Click -= OnPreviousCharacterWinClick;
        Last.Click -= OnLastCharacterWinClick;
        Next.Click -= OnNextCharacterWinClick;
    }

    /// <summary>
    /// These three methods have empty bodies. The character tabs use BindCharacterWinNavigation and
    /// UnbindCharacterWinNavigation for both kills and wins.
    /// </summary>
    private void UnbindCharWinNavigation()
    {
    }

    private void BindCharKillNavigation()
    {
    }

    private void UnbindCharKillNavigation()
    {
    }
       
    private RankMenuTabType TabNumberToTabType(int value)
    {
        return (RankMenuTabType)value;
    }

    private int CurrentHeroWinsIndex
    {
        get { return currentHeroWinsIndex; }
        // Clamps into the list bounds. Setting -1 gives 0, and a value past the end gives the last
        // index. With an empty hero list the upper bound is -1, so any non-negative value stores
        // -1.
        set
        {
            if (value < 0)
            {
                currentHeroWinsIndex = 0;
            }
            else if (value > outGameHeroesList.Count - 1)
            {
                currentHeroWinsIndex = outGameHeroesList.Count - 1;
            }
            else
            {
                currentHeroWinsIndex = value;
            }
        }
    }

    private int CurrentlySelectedRank
    {
        get { return currentlySelectedRank; }
        set { currentlySelectedRank = value; }
    }

    protected override void Start()
    {
        base.Start();

        XmppClient.instance.OnUserProfilesSetup += OnAllUserProfilesSetup;

        // Only heroes with IsAvilable set become pages, so the character tabs page through this
        // filtered list.
        outGameHeroesList = InitDataManager.instance.OutGameHeroes.Where(hero => hero.IsAvilable).ToList();
        currentHeroKillsIndex = 0;
        // Resets the hero page to the first hero. The property clamps it if no hero is available.
        this.CurrentHeroWinsIndex = currentHeroKillsIndex;
    }

    void OnDestroy()
    {
        if (XmppClient.instance != null)
        {
            // The XMPP client can be destroyed first, so the handler is only removed when the
            // instance still exists.
            XmppClient.instance.OnUserProfilesSetup -= OnAllUserProfilesSetup;
        }

        UnbindRankNavigation();
        RankDisplayTypePanel.SelectedIndexChanged -= SelectedTabStripIndexChanged;
    }

    void OnAllUserProfilesSetup(List<XmppContact> contacts)
    {
        // Records that contacts have arrived. If the friends tab (index 1) is already open, its
        // list is rebuilt now, because OnCompareWithFriends returned early while waiting.
        _contactsDownloaded = true;
        if (this.FriendsDisplayPanel.SelectedIndex == 1)
        {
            OnCompareWithFriends(null, null);
        }
    }

    public void OnDefaultTopRank(dfControl control, dfMouseEventArgs mouseEvent)
    {
        // Arrows are shown here without being hidden first. DisplayRank then reloads the current
        // rank as a solo page.
        DisplayNavigationArrows(CurrentlySelectedRank);
        DisplayRank(CurrentlySelectedRank, true);
    }

    /// <summary>
    /// Rank numbers run from MaxRank (top) up to MinRank (bottom). Above the top the left arrows
    /// appear, and below the bottom the right arrows appear.
    /// </summary>
    private void DisplayNavigationArrows(int rank)
    {
        if (rank > UserProfile.MaxRank)
        {
            ShowLeftArrows();
        }

        if (rank < UserProfile.MinRank)
        {
            ShowRightArrows();
        }
    }

    public void OnCompareWithFriends(dfControl control, dfMouseEventArgs mouseEvent)
    {
        // Clears the panel and shows the preloader before the contact check. If contacts are not
        // downloaded yet, the preloader stays until OnAllUserProfilesSetup calls this again.
        ShowPreloader();
        HideNavigationArrows();
        HideCurrentItemsOnScrollList();
        SetDescription(LanguageManager.GetLocalizedString(LocalizationKey.YOUR_RANK_WITH_FRIENDS));
        // The friends list has no single rank, so the header shows the default avatar.
        this.SetupNavigationAvatar(AvatarManager.instance.DefaultAvatar.Texture);
        if (!_contactsDownloaded)
        {
            return;
        }
        TopRankScrollPanel.ScrollPosition = UnityEngine.Vector2.zero;
        SetupRankPositionListWithFriends(XmppClient.instance.Contacts.Values.ToList());
    }

    private void HideNavigationArrows()
    {
        HideLeftArrows();
        HideRightArrows();
    }


    private void SetDescription(string text)
    {
        DescriptionLabel.Text = text;
    }

    IEnumerator AllowUpdateRankData(RankData rankDataListToUpdate)
    {
        // Cache lifetime: a page fetched now is reused, without a new request, until this wait
        // ends.
        yield return new WaitForSeconds(TimeToUpdateRankInSeconds);
        rankDataListToUpdate.ReadyToUpdate = true;
    }

    private void SetupDescription(RankMenuTabType rankDisplayType)
    {
        switch (rankDisplayType)
        {
            case RankMenuTabType.Rank:
            case RankMenuTabType.TeamRank:
                SetupRankDescription(CurrentlySelectedRank, rankDisplayType);
                break;
            case RankMenuTabType.CharactersByKill:
            case RankMenuTabType.CharactersByWin:
                SetupCharacterRankDescription(CurrentHeroWinsIndex, rankDisplayType);
                break;
        }
    }

    private void SetupRankDescription(int rank, RankMenuTabType displayType)
    {
        // The top rank uses its own legendary text without a number. Other ranks get the localized
        // label plus the number, for example "Rank 5".
        if (rank == UserProfile.MaxRank)
        {
            DescriptionLabel.Text = LanguageManager.GetLocalizedString
                (displayType == RankMenuTabType.TeamRank ? LocalizationKey.LEGENDARY_TEAM_RANK : LocalizationKey.LEGENDARY_RANK);
        }
        else
        {
            DescriptionLabel.Text = LanguageManager.GetLocalizedString
                (displayType == RankMenuTabType.TeamRank ? LocalizationKey.TEAM_RANK : LocalizationKey.RANK) + " " + rank;
        }
    }

    private void SetupCharacterRankDescription(int heroIx, RankMenuTabType displayType)
    {
        // Builds the header from the kill or win label plus the localized name of the hero at
        // heroIx. heroIx must be a valid index into outGameHeroesList.
        DescriptionLabel.Text = LanguageManager.GetLocalizedString
            (displayType == RankMenuTabType.CharactersByWin ? LocalizationKey.CHARACTER_WIN_RANK : LocalizationKey.CHARACTER_KILL_RANK) + " " + outGameHeroesList[heroIx].HeroInitDataValues.LocalizedEntityName;
    }

    void OnExitRankClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        UIMainMenu.instance.Navigation.GoBack();
    }
    
    public override void Show()
    {
        // Each time the menu opens it re-displays the current tab, which uses the cache if it is
        // still fresh, and rebinds the arrows for that tab.
        base.Show();
        DisplayTab(currentTabType);
        SetupNavigationButtonsBindings(currentTabType);
    }

    void OnNextRankClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        if (IsGettingData)
        {
            return;
        }
        // Next moves one rank number up, toward MinRank. CorrectRank clamps it back into range
        // before the page is requested.
        CurrentlySelectedRank = ++CurrentlySelectedRank;
        CorrectRank(CurrentlySelectedRank);
        DisplayNavigationButtonsForRankPage(CurrentlySelectedRank);
        DisplayRank(CurrentlySelectedRank, currentTabType == RankMenuTabType.Rank);
        this.FriendsDisplayPanel.SelectedIndex = 0;
    }

    void OnLastRankClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        if (IsGettingData)
        {
            return;
        }
        // Last jumps to MinRank. DisplayRank updates CurrentlySelectedRank first, so the arrow
        // check afterwards sees the new rank.
        DisplayRank(UserProfile.MinRank, currentTabType == RankMenuTabType.Rank);
        DisplayNavigationButtonsForRankPage(CurrentlySelectedRank);
        this.FriendsDisplayPanel.SelectedIndex = 0;
    }

    void OnPreviousRankClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        if (IsGettingData)
        {
            return;
        }
        // Previous moves one rank number down, toward MaxRank. Going past the top is clamped back
        // to MaxRank.
        CurrentlySelectedRank = --CurrentlySelectedRank;
        CorrectRank(CurrentlySelectedRank);
        DisplayRank(CurrentlySelectedRank, currentTabType == RankMenuTabType.Rank);
        DisplayNavigationButtonsForRankPage(CurrentlySelectedRank);
        this.FriendsDisplayPanel.SelectedIndex = 0;
    }

    void OnFirstRankClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        if (IsGettingData)
        {
            return;
        }
        // First jumps to the top rank, MaxRank.
        DisplayRank(UserProfile.MaxRank, currentTabType == RankMenuTabType.Rank);
        DisplayNavigationButtonsForRankPage(CurrentlySelectedRank);
        this.FriendsDisplayPanel.SelectedIndex = 0;
    }

    void OnFirstCharacterWinClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        // The character handlers set the index through the clamping property, so stepping past
        // either end of the hero list stays at that end.
        CurrentHeroWinsIndex = 0;
        DisplayCharacterWinsPage(CurrentHeroWinsIndex);
        DisplayNavigationButtonsForCharactersPage(CurrentHeroWinsIndex);
    }

    void OnPreviousCharacterWinClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        CurrentHeroWinsIndex--;
        DisplayCharacterWinsPage(CurrentHeroWinsIndex);
        DisplayNavigationButtonsForCharactersPage(CurrentHeroWinsIndex);
    }

    void OnLastCharacterWinClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        CurrentHeroWinsIndex = outGameHeroesList.Count - 1;
        DisplayCharacterWinsPage(CurrentHeroWinsIndex);
        DisplayNavigationButtonsForCharactersPage(CurrentHeroWinsIndex);
    }

    void OnNextCharacterWinClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        CurrentHeroWinsIndex++;
        DisplayCharacterWinsPage(CurrentHeroWinsIndex);
        DisplayNavigationButtonsForCharactersPage(CurrentHeroWinsIndex);
    }

    /// <summary>
    /// Hides both arrow pairs, then shows left arrows unless on the first hero and right arrows
    /// unless on the last. With one hero neither pair appears.
    /// </summary>
    private void DisplayNavigationButtonsForCharactersPage(int index)
    {
        HideLeftArrows();
        HideRightArrows();

        if (index > 0)
        {
            ShowLeftArrows();
        }

        if (index < outGameHeroesList.Count - 1)
        {
            ShowRightArrows();
        }
    }

    /// <summary>
    /// Uses the same rank range as DisplayNavigationArrows, but clears both pairs first so arrows
    /// from the previous page do not linger.
    /// </summary>
    private void DisplayNavigationButtonsForRankPage(int index)
    {
        HideLeftArrows();
        HideRightArrows();

        if (index > UserProfile.MaxRank)
        {
            ShowLeftArrows();
        }

        if (index < UserProfile.MinRank)
        {
            ShowRightArrows();
        }
    }

    void DisplayCharacterWinsPage(int page)
    {
        if (IsGettingData)
        {
            return;
        }
        // These arrow changes are temporary. DisplayTab hides both pairs again and sets them from
        // the current hero index.
        HideLeftArrows();
        ShowRightArrows();
        DisplayTab(currentTabType);
    }

    void ShowLeftArrows()
    {
        First.Show();
        Previous.Show();
    }

    void ShowRightArrows()
    {
        Last.Show();
        Next.Show();
    }

    void HideRightArrows()
    {
        Last.Hide();
        Next.Hide();
    }

    void HideLeftArrows()
    {
        First.Hide();
        Previous.Hide();
    }

    public bool IsAnyArrowVisible()
    {
        return First.IsVisible || Last.IsVisible || Previous.IsVisible || Next.IsVisible;
    }

    int CorrectRank(int rank)
    {
        // Clamps rank into [MaxRank, MinRank], stores the result in CurrentlySelectedRank and
        // returns it. A rank one below MaxRank comes back as MaxRank.
        return CurrentlySelectedRank = Mathf.Max(Mathf.Min(rank, UserProfile.MinRank), UserProfile.MaxRank);
    }

    void DisplayRank(int rank, bool isSolo)
    {
        if (IsGettingData)
        {
            return;
        }

        ResetItemsList();

        // Stored before any cache check or request, because OnTopRankUserProfilesRecieve reads
        // CurrentlySelectedRank to pick its cache key.
        CurrentlySelectedRank = rank;
        SetupDescription((isSolo ? RankMenuTabType.Rank : RankMenuTabType.TeamRank));
        // Rank 0 shows the legendary sprite in place of the per-rank avatar.
        if (rank == 0)
        {
            ShowLegendaryAvatar();
        }
        else
        {
            HideLegendaryAvatar();
            SetupNavigationAvatar(AvatarManager.instance.GetAvatarByRank(rank).Texture);
        }

        // The friends comparison exists only for the solo Rank tab, so team pages hide it.
        if (isSolo)
        {
            ShowRankCompareTabStrip();
        }
        else
        {
            HideFriendsCompareTabStrip();
        }

        var displayRanksData = GetCurrentRankData(currentTabType);
        if (displayRanksData.ContainsKey(rank))
        {
            // A cached page still inside its wait time is shown directly. A missing or expired
            // page falls through to a new request.
            if (!displayRanksData[rank].ReadyToUpdate)
            {
                InitializeRankDataItems(displayRanksData[rank].Profiles, isSolo ? RankMenuTabType.Rank : RankMenuTabType.TeamRank);
                IsGettingData = false;
                HidePreloader();
                return;
            }
        }

        // Optimal runs the scoreboard call and hands the result to OnTopRankUserProfilesRecieve.
        // The lock is set right after dispatch, so further clicks are ignored until the reply.
        ServiceManager.instance.Optimal(
                () => ServiceManager.instance.ScoreBoardService.GetScoreboardTopByRank(rank, isSolo),
                OnTopRankUserProfilesRecieve);
        IsGettingData = true;
    }

    void DisplayCharacterRank()
    {
        if (IsGettingData)
        {
            return;
        }

        ResetItemsList();

        SetupDescription(currentTabType);
        HideLegendaryAvatar();
        // The header shows the current hero's icon, looked up by its codeName, in place of a rank
        // avatar.
        SetupNavigationAvatar(TextureManager.instance.GetIconForEntity(outGameHeroesList[CurrentHeroWinsIndex].HeroInitDataValues.codeName));

        HideFriendsCompareTabStrip();

        var displayRanksData = GetCurrentRankData(currentTabType);
        // Same cache rule as DisplayRank, but keyed by hero index in the kill or win dictionary.
        if (displayRanksData.ContainsKey(CurrentHeroWinsIndex))
        {
            if (!displayRanksData[CurrentHeroWinsIndex].ReadyToUpdate)
            {
                InitializeRankDataItems(displayRanksData[CurrentHeroWinsIndex].Profiles, currentTabType);
                IsGettingData = false;
                HidePreloader();
                return;
            }
        }

        // Locks before dispatch. The request goes to the win or kill scoreboard for the current
        // hero's entity name.
        IsGettingData = true;
        if (currentTabType == RankMenuTabType.CharactersByWin)
        {
            ServiceManager.instance.Optimal(
                    () => ServiceManager.instance.ScoreBoardService.GetCharacterWinsScoreboardTop(outGameHeroesList[CurrentHeroWinsIndex].GetEntityName()),
                    OnTopRankUserProfilesRecieve);
        }
        else if (currentTabType == RankMenuTabType.CharactersByKill)
        {
            ServiceManager.instance.Optimal(
                    () => ServiceManager.instance.ScoreBoardService.GetCharacterKillsScoreboardTop(outGameHeroesList[CurrentHeroWinsIndex].GetEntityName()),
                    OnTopRankUserProfilesRecieve);
        }
    }

    private void HideLegendaryAvatar()
    {
        // Switches only when the legendary sprite is visible, so repeated calls do not toggle the
        // plain avatar and its circle.
        if (this.NavigationHeaderLegendaryAvatarSprite.IsVisible)
        {
            this.NavigationHeaderAvatarSprite.Show();
            this.NavigationHeaderAvatarCircleBackground.Show();
            this.NavigationHeaderLegendaryAvatarSprite.Hide();
        }
    }

    private void ShowLegendaryAvatar()
    {
        if (!this.NavigationHeaderLegendaryAvatarSprite.IsVisible)
        {
            this.NavigationHeaderLegendaryAvatarSprite.Show();
            this.NavigationHeaderAvatarSprite.Hide();
            this.NavigationHeaderAvatarCircleBackground.Hide();
        }
    }

    private Dictionary<int, RankData> GetCurrentRankData(RankMenuTabType type)
    {
        switch (type)
        {
            case RankMenuTabType.Rank:
                return this.allRankData;
            case RankMenuTabType.TeamRank:
                return this.allTeamRankData;
            case RankMenuTabType.CharactersByKill:
                return this.allCharacterKillRankData;
            case RankMenuTabType.CharactersByWin:
                return this.allCharacterWinRankData;
        }

        // Reached only for values outside the enum's four members.
        return null;
    }

	private void ResetItemsList()
	{
		// Scrolls back to the top, hides the old rows and shows the preloader, so a new page never
		// shows stale rows while loading.
		TopRankScrollPanel.ScrollPosition = Vector2.zero;
		HideCurrentItemsOnScrollList();
		ShowPreloader();
	}

    private void DisplayTab(RankMenuTabType tabType)
    {
        HideLeftArrows();
        HideRightArrows();
        switch (tabType)
        {
            // The default branch covers Rank and TeamRank. DisplayRank receives true only for
            // Rank, and the friends strip is reset to its first tab.
            default:
                DisplayRank(CurrentlySelectedRank, RankMenuTabType.Rank == tabType);
                this.FriendsDisplayPanel.SelectedIndex = 0;
                DisplayNavigationButtonsForRankPage(CurrentlySelectedRank);
                break;
            case RankMenuTabType.CharactersByKill:
            case RankMenuTabType.CharactersByWin:
                DisplayCharacterRank();
                DisplayNavigationButtonsForCharactersPage(CurrentHeroWinsIndex);
                break;
        }
    }

    void OnTopRankUserProfilesRecieve(object retObject, AsyncTask task)
    {

        // The cache key comes from the current state, not from the request. This stays correct
        // because tab and rank changes are blocked while IsGettingData is true.
        var currentItemIndex = currentTabType == RankMenuTabType.Rank || currentTabType == RankMenuTabType.TeamRank ? CurrentlySelectedRank : CurrentHeroWinsIndex;
        var rankData = GetCurrentRankData(currentTabType);
        // A null reply still stores an empty page, or refreshes an existing one, and starts its
        // timer. The same key is then not requested again until TimeToUpdateRankInSeconds has
        // passed.
        if (retObject == null)
        {
            if (!rankData.ContainsKey(currentItemIndex))
            {
                rankData.Add(currentItemIndex, new RankData(new List<UserProfileDTO>()));
            }
            else
            {
                rankData[currentItemIndex].ReadyToUpdate = false;
            }
            StartCoroutine(AllowUpdateRankData(rankData[currentItemIndex]));
            HidePreloader();
            IsGettingData = false;
            return;
        }

        HideErrorMessage();
        HidePreloader();

        var usersList = (List<UserProfileDTO>)retObject;

        if (!rankData.ContainsKey(currentItemIndex))
        {
            rankData.Add(currentItemIndex, new RankData(usersList));
        }
        else
        {
            // An existing entry is reused, so its list is swapped and its timer restarted.
            rankData[currentItemIndex].Profiles = usersList;
            rankData[currentItemIndex].ReadyToUpdate = false;
        }

        StartCoroutine(AllowUpdateRankData(rankData[currentItemIndex]));

        // Grows the panel to fit the list, up to RankScrollListItemLimit, before rows are filled.
        // Rows past the panel size are not shown.
        AddEmptyRankItems(usersList.Count);
        InitializeRankDataItems(usersList, currentTabType);
        IsGettingData = false;
    }

    void SetupRankPositionListWithFriends(List<XmppContact> contacts)
    {
        var usersList = new List<UserProfileDTO>();
        // Builds an entry for the local player from the out-game profile, so the player appears
        // among their friends.
        var userContactProfile = new UserProfileDTO
        {
            UserId = ServiceManager.OutGameUserProfile.UserId,
            AccountLevel = ServiceManager.OutGameUserProfile.AccountLevel,
            Avatar = ServiceManager.OutGameUserProfile.Avatar,
            MatchCount = ServiceManager.OutGameUserProfile.MatchCount,
            Rank = ServiceManager.OutGameUserProfile.Rank,
            TotalWins = ServiceManager.OutGameUserProfile.OverallMatchStatistics.TotalWins,
            Username = PlayerAccount.PlayerName
        };

        HideErrorMessage();
        HidePreloader();

        usersList.Add(userContactProfile);

        // Contacts without a profile are skipped. Sorting by Rank == -1 puts unranked players
        // last, then by rank ascending: ranks [5, -1, 2] become [2, 5, -1].
        if (contacts != null && contacts.Count > 0)
        {
            usersList.AddRange(contacts.Where(users => users.UserProfileDTO != null).Select(users => users.UserProfileDTO).ToList());
            usersList = usersList.OrderBy(users => users.Rank == -1L).ThenBy(users => users.Rank).ToList();
        }

        AddEmptyRankItems(usersList.Count);
        // Passing true makes each row show the user's own rank instead of the list position.
        InitializeRankDataItems(usersList, RankMenuTabType.Rank, true);
    }
	
	void HideCurrentItemsOnScrollList()
	{
		for (int i = 0; i < TopRankScrollPanel.Controls.Count; i++)
		{
			TopRankScrollPanel.Controls[i].Hide();
		}
		
		// Asks the panel to redraw after its rows were hidden.
		TopRankScrollPanel.Invalidate();
	}

    void InitializeRankDataItems(List<UserProfileDTO> usersList, RankMenuTabType displayType, bool ranksAsItemPositions = false)
    {
        if (!ranksAsItemPositions)
        {
            _currentUsersList = usersList;
        }
        TopRankListItem item = null;
        UISectionControl prevSectionControl = null;
        // Stops at the shorter of the list and the panel. Each row is set up from one profile and
        // marked when it belongs to the local player.
        for (var i = 0; i < usersList.Count && i < TopRankScrollPanel.Controls.Count; i++)
        {
            item = TopRankScrollPanel.Controls[i].GetComponent<TopRankListItem>();
            // Legendary styling applies only on the rank tabs while the top rank is selected.
            var isMaxRank = (currentTabType != RankMenuTabType.Rank && currentTabType != RankMenuTabType.TeamRank) ? false : CurrentlySelectedRank == UserProfile.MaxRank;
            // The shown number is the list position (i + 1) unless ranksAsItemPositions asks for
            // the user's own rank.
            item.Setup(usersList[i], displayType, ranksAsItemPositions ? (int)usersList[i].Rank : i + 1, usersList[i].UserId == ServiceManager.OutGameUserProfile.UserId, isMaxRank);
            if (prevSectionControl == null)
            {
                prevSectionControl = item.gameObject.GetComponent<UISectionControl>();
            }
            else
            {
                // Links each row to the one before it through SelectOnUp/SelectOnDown, so
                // directional navigation moves through the rows in list order.
                var newSectionControl = item.gameObject.GetComponent<UISectionControl>();
                prevSectionControl.SelectOnDown = newSectionControl.gameObject.GetComponent<dfControl>();
                newSectionControl.SelectOnUp = prevSectionControl.gameObject.GetComponent<dfControl>();
                prevSectionControl = newSectionControl;
            }
        }

        SetSelectedChildForTopRankSection();
    }

    private void SetSelectedChildForTopRankSection()
    {
        var section = TopRankScrollPanel.gameObject.GetComponent<UISection>();
        if (section == null)
        {
            return;
        }

        if (TopRankScrollPanel.Controls.Count < 1)
        {
            return;
        }

        // Makes the first row the section's selected child. The selection is dropped if that row
        // is hidden, and the row gets focus only while the navigator's current section is 1.
        section.selectedChild = TopRankScrollPanel.Controls[0].GetComponent<UISectionControl>();
        if (section.selectedChild == null)
        {
            return;
        }

        if (!section.selectedChild.Control.IsVisible)
        {
            section.selectedChild = null;
        }
        else if (this.sectionNavigation.CurrentSection == 1)
        {
            section.selectedChild.Control.Focus();
        }
    }

    /// <summary>
    /// Adds empty_ Rank_ items to visualize background scrollbar
    /// and distinguish empty and non empty sections
    /// </summary>
    /// <param name="itemsCount">Items count.</param>
    void AddEmptyRankItems(int itemsCount)
    {
        // Counts only the rows still missing. For 30 users, a limit of 50 and 10 existing rows it
        // adds 20. A zero or negative count adds nothing, so the panel never shrinks.
        var controlsToAdd = Mathf.Min(itemsCount, RankScrollListItemLimit) - TopRankScrollPanel.Controls.Count;
        for (int i = 0; i < controlsToAdd; i++)
        {
            AddEmptyRankItem();
        }
        SetSelectedChildForTopRankSection();
    }

    void AddEmptyRankItem()
    {
        TopRankScrollPanel.AddPrefab(TopRankListItemPrefab.gameObject);
    }

    void DisplayErrorMessage()
    {
        HidePreloader();
        MessageLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.COULDNT_FIND_PLAYERS_WITH_RANK);
        MessageLabel.Show();
    }

    void HideErrorMessage()
    {
        MessageLabel.Hide();
    }

    void HidePreloader()
    {
        Preloader.SetActive(false);
    }

    void ShowPreloader()
    {
        Preloader.SetActive(true);
    }

    private void SetupNavigationAvatar(Texture2D texture)
    {
        NavigationHeaderAvatarSprite.Texture = texture;
    }

    public void ScrollToControl(dfControl control)
    {
        TopRankScrollPanel.ScrollIntoView(control);
    }

    /// <summary>
    /// Cached page: the profiles from one request plus a flag that stays false until the refresh
    /// timer from AllowUpdateRankData sets it.
    /// </summary>
    private class RankData
    {
        public bool ReadyToUpdate;
        public List<UserProfileDTO> Profiles;

        public RankData(List<UserProfileDTO> profiles)
        {
            ReadyToUpdate = false;
            Profiles = profiles;
        }
    }
}
