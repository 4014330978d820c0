/*
 * Shows an account profile, either the local player's or a friend's, across summary stats, match
 * history, avatar and collection panels. NavigateToAccountMenu chooses the profile. With no usable
 * DTO or name it takes the local OutGameUserProfile; otherwise it downloads the friend's profile
 * and hands it to OnDownloadedUserProfile. Both paths end in Initialization, which fills basic
 * info, the most-played heroes preview and the avatar grid. Stats, match history and collections
 * are built when their tab checkbox is selected; last*UserID fields let a repeat visit for the
 * same user reuse the built rows. Row lists are reused by index: -1 appends new prefabs, while 0
 * and up overwrite existing rows in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Menu.Champion;
using _GUI._Daikon.Menu.Profile;
using Assets._Manager;
using Assets._OutGame;
using Assets.maps;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Account
{
    using Hero = Assets._OutGame.Hero;
    public class UIAccountMenu : UIMenu
    {
        /// <summary>
        /// Assigned in Awake, so it refers to the most recently awakened menu.
        /// </summary>
        public static UIAccountMenu instance;

        /// <summary>
        /// Their count caps how many top heroes InitMostPlayedChamps takes. Each button is renamed
        /// to a hero's entity name so that OnHeroClick can find the hero from the clicked control's
        /// name.
        /// </summary>
        public List<dfButton> MostPlayedHeroesButtons;

        public UICharacterMenu CharacterMenu;

        public dfScrollPanel SummaryPanel;
        public dfScrollPanel MatchHistoryPanel;
        public Vector2 MatchHistoryTopSpacer;
        public Vector2 MatchHistoryBottomSpacer;

        public dfControl AvatarPanel;

        public dfControl CollectionsPanel;
        /// <summary>
        /// Every checkbox here is unchecked when the collections tab opens.
        /// </summary>
        public List<dfCheckbox> chekboxesToUnchackOnCollection;
        public dfScrollPanel AvatarsScroll;
        public dfScrollPanel CollectionsScroll;
        public Vector2 CollectionsTopSpacer;
        public Vector2 CollectionsBottomSpacer;
        public GameObject statItemPrefab;
        public GameObject statItemSeparatorPrefab;
        public GameObject matchHistoryItemPrefab;
        public GameObject avatarItemPrefab;
        public GameObject collectionItemPrefab;
        public GameObject collectionItemSeparatorPrefab;

        public dfCheckbox defaultCheckbox;
        public dfCheckbox defaultFriendPanelCheckbox;
        public dfCheckbox itemsCheckbox;
        public dfSprite itemsIcon;

        public dfControl Preloader;
        public dfLabel PlayerLevelLabel;
        public dfLabel FriendLevelLabel;
        public dfTextureSprite PlayerAvatar;
        public dfTextureSprite FriendAvatar;
        public dfTextureSprite RankingAvatar;
        public UIAccountAvatarTooltip AvatarTooltip;
        public UIAccountItemTooltip ItemTooltip;

        public dfPanel FriendsFilterPanel;
        public dfPanel SharePanel;

        /// <summary>
        /// Filled by InitMostPlayedChamps in ascending pick order, so the last element is the
        /// favourite that InitStats reads. It is passed together with the armor and weapon skin
        /// lists to DownloadMostPlayedSkins.
        /// </summary>
        private List<HeroInitValues> mostPlayedChampions;
        /// <summary>
        /// Skin names are filled in only for the local user; other profiles get empty strings.
        /// </summary>
        private List<string> mostPlayedChampionsArmor;
        private List<string> mostPlayedChampionsWeapon;

        /// <summary>
        /// Remembered so that choosing another avatar can deselect the previous one.
        /// </summary>
        private UIAccountAvatarItem lastSelectedAvatarItem;
        /// <summary>
        /// Compared in Show; a change forces every panel to rebuild its localized texts.
        /// </summary>
        private dfLanguageCode lastLanguageCode;

        public dfLabel KillDeathRatio;
        public dfLabel Wins;
        public dfLabel Rank;

        public dfLabel Title;
        public dfLabel NoUserProfileLabel;

        /// <summary>
        /// Empty for the local user; for a friend SetupTitle shows this as the menu title.
        /// </summary>
        private string _cachedUserName;

        // Data

        private int _cachedUserId = -1;
        /// <summary>
        /// Null while a friend's profile downloads or after a failed download, which the tab
        /// handlers check. For the local user it is compared by reference with OutGameUserProfile
        /// to avoid rebuilding.
        /// </summary>
        private UserProfile cachedUserProfile;

        // Avatars

        private List<UIAccountAvatarItem> collectionAvatarItems;

        // Collections

        private Dictionary<string, UIAccountCollectionsItem> collectionItems = new Dictionary<string, UIAccountCollectionsItem>();
        /// <summary>
        /// The collection progress row, created by InitCollections and updated again by
        /// UpdateCollections.
        /// </summary>
        private UIAccountStatsItem statsItemProgress;

        /// <summary>
        /// Keyed by HeroDefId, as collectionItems is keyed by DefId. UpdateCollections indexes both
        /// dictionaries directly, so they must hold every key of the item list InitCollections
        /// built.
        /// </summary>
        private Dictionary<string, UIAccountCollectionsHeroItem> collectionHeroItems = new Dictionary<string, UIAccountCollectionsHeroItem>();
        /// <summary>
        /// Rows in the exact order InitStats visits them. statsHeroCount is the number of per-hero
        /// blocks they were built for.
        /// </summary>
        private List<UIAccountStatsItem> statsItems;
        private int statsHeroCount;

        // Match History

        private readonly List<UIAccountMatchHistoryItem> matchHistoryItems = new List<UIAccountMatchHistoryItem>(10);
        /// <summary>
        /// Removed before new match rows are appended and added back afterwards, so it stays the
        /// last control in the panel.
        /// </summary>
        private dfControl MatchHistoryBottomSpacerControl;

        // Cached User ID's

        private int lastAvatarsUserID;
        /// <summary>
        /// These ids record whose data each panel holds. They start at 0, and Show sets them to -1
        /// on a language change so the next visit rebuilds.
        /// </summary>
        private int lastItemsUserID;
        private int lastStatsUserID;
        private int lastMatchesUserID;
        
        /// <summary>
        /// True from the start of InitStats until one frame after its rows are filled;
        /// CheckIfCanSwitchPanel reads it.
        /// </summary>
        private bool _isInitializingStats;
        /// <summary>
        /// Set the first time SetCurrentAvatar runs and never cleared.
        /// </summary>
        private bool _avatarInitialized;

        public UIAccountMenu()
        {
        }
        protected override void Awake()
        {
            base.Awake();
            instance = this;
            mostPlayedChampions = new List<HeroInitValues>();
        }

        protected override void Start()
        {
            base.Start();
            Hide();
        }

        public void OnNavigateToAccountMenu()
        {
            NavigateToAccountMenu();
        }

        /// <summary>
        /// Example: a DTO with UserId 42 and a non-empty name, while the cached profile is another
        /// user, clears the cache, shows the preloader and requests profile 42. Calling again for
        /// 42 while the cache already holds 42 only switches menus.
        /// </summary>
        public void NavigateToAccountMenu(UserProfileDTO userProfileDTO = null, string username = "")
        {
            // No navigation while an item is being dragged in the equipment menu.
            if (EquipmentMenu.instance.IsDraggingItem)
            {
                return;
            }

            // A missing DTO, a negative id or an empty name all mean the local profile. It is only
            // re-initialised when the cached reference differs, so panels already built for the
            // local user are kept.
            if (userProfileDTO == null || userProfileDTO.UserId < 0 || username.IsEmptyOrNull())
            {
                if (cachedUserProfile != ServiceManager.OutGameUserProfile)
                {
                    cachedUserProfile = ServiceManager.OutGameUserProfile;

                    _cachedUserId = cachedUserProfile.UserId;
                    _cachedUserName = string.Empty;
                    Initialization(cachedUserProfile);
                }
            }
            else 
            {
                if (cachedUserProfile == null || cachedUserProfile.UserId != userProfileDTO.UserId)
                {
                    // Cleared so that tab handlers and Show treat the friend as not yet loaded
                    // until the download answers.
                    cachedUserProfile = null;
                    _cachedUserId = userProfileDTO.UserId;
                    _cachedUserName = username;
                    Preloader.Show();
                    AvatarsScroll.Hide();
                    // The friend's profile is fetched asynchronously, and its result arrives in
                    // OnDownloadedUserProfile.
                    ServiceManager.instance.Optimal(() => ServiceManager.instance.UserProfileService.GetFriendUserProfileByUserId(userProfileDTO.UserId), OnDownloadedUserProfile, null);
                }
            }
            // The menu switch happens right away, even while a friend's profile is still
            // downloading.
            UIMenuManager.GoToMenu(UIMenuType.Account);
        }

        private void InitBasicInfo(UserProfile userProfile)
        {
            var overallMatchStatistics = userProfile.OverallMatchStatistics;
            Wins.Text = overallMatchStatistics.TotalWins.ToString();
            Wins.PerformLayout();

            // Two decimals, for example 7 kills and 2 deaths gives "3.50".
            KillDeathRatio.Text = string.Format("{0:0.00}", CalculateRatio(overallMatchStatistics.TotalKills, overallMatchStatistics.TotalDeaths));
            KillDeathRatio.PerformLayout();

            // Mathf.Min picks the smaller rank. A negative (unset) rank is replaced by MinRank +
            // 1, so with both unset the result is MinRank + 1, which the check below shows as "?".
            int displayableRank = Mathf.Min(userProfile.Rank < 0 ? UserProfile.MinRank + 1 : userProfile.Rank, userProfile.TeamRank < 0 ? UserProfile.MinRank + 1 : userProfile.TeamRank);
            // The text shows displayableRank, or "?" when it is outside the valid rank range.
            Rank.Text = displayableRank < UserProfile.MaxRank || displayableRank > UserProfile.MinRank ? "?" : displayableRank.ToString();
            Rank.PerformLayout();
        }

        private IEnumerator InitStats(UserProfile userProfile)
        {
            _isInitializingStats = true;
            // Read before lastStatsUserID is overwritten below: a different or reset id (-1, set in
            // Show when the language changes) or a first build means the stat names must be
            // relabelled as well as the values.
            bool localizationHasCanged = lastStatsUserID != userProfile.UserId || statsItems == null;
            if (lastStatsUserID == userProfile.UserId)
            {
                _isInitializingStats = false;
                yield break;
            }
            lastStatsUserID = userProfile.UserId;
            var stats = userProfile.OverallMatchStatistics;

            // Losses are derived, not stored; for example 30 matches and 12 wins give 18.
            int totalLoses = userProfile.MatchCount - stats.TotalWins;
            // For example, 1505 minutes gives TotalHours 25.08, which is cast to 25, and Minutes
            // 5, both filled into the localized time format.
            TimeSpan timePlayed = TimeSpan.FromMinutes(userProfile.TimePlayedInMinutes);
            HeroInitValues[] allHeroes = InitDataManager.instance.GetAviableHeroes();

            int index = 0;
            // First build: index -1 makes every InitStat call append a new prefab. Later builds
            // for as many heroes start at 0 and overwrite the existing rows in the same order, so
            // the sequence of InitStat/InitEmptyStat calls below must never change between runs or
            // values land on the wrong rows. A profile with another number of heroes needs another
            // number of rows, so the rows and separators of the last build are removed first.
            if (statsItems != null && statsHeroCount != userProfile.Characters.Count)
            {
                for (int i = SummaryPanel.Controls.Count - 1; i >= 0; i--)
                {
                    SummaryPanel.RemoveControl(SummaryPanel.Controls[i], true);
                }
                statsItems = null;
            }
            statsHeroCount = userProfile.Characters.Count;
            if (statsItems == null)
            {
                statsItems = new List<UIAccountStatsItem>(15 + allHeroes.Length * 5);
                index = -1;
            }

            // The account creation date is known only for the signed-in user. A friend gets a
            // blank row in its place, so the number of rows, and with it every later index, stays
            // the same.
            if (ServiceManager.User.UserId == userProfile.UserId)
            {
                InitStat(LocalizationKey.ACCOUNT_STATS_ACCOUNT_CREATED, true, ref index, ServiceManager.User.CreatedAt.ToShortDateString(), true);
            }
            else
            {
                InitEmptyStat(ref index);
            }

            InitStat(LocalizationKey.ACCOUNT_STATS_TIME_PLAYED, localizationHasCanged, ref index, string.Format(LanguageManager.GetLocalizedString(LocalizationKey.ACCOUNT_STATS_TIME_PLAYED_VALUE), (int) timePlayed.TotalHours, timePlayed.Minutes));
            InitStat(LocalizationKey.ACCOUNT_STATS_TOTAL_MATCHES, localizationHasCanged, ref index, userProfile.MatchCount);
            InitStat(LocalizationKey.ACCOUNT_STATS_TOTAL_WINS, localizationHasCanged, ref index, stats.TotalWins);
            InitStat(LocalizationKey.ACCOUNT_STATS_TOTAL_LOSES, localizationHasCanged, ref index, totalLoses);
            InitStat(LocalizationKey.ACCOUNT_STATS_TOTAL_KILLS, localizationHasCanged, ref index, stats.TotalKills);
            InitStat(LocalizationKey.ACCOUNT_STATS_TOTAL_DEATHS, localizationHasCanged, ref index, stats.TotalDeaths);
            InitStatExp(userProfile, ref index, localizationHasCanged);
            InitStat(LocalizationKey.ACCOUNT_STATS_TOTAL_CROWNS_EARNED, localizationHasCanged, ref index, userProfile.TotalCrownsEarned);
            InitStat(LocalizationKey.ACCOUNT_STATS_TOTAL_CROWNS_SPENT, localizationHasCanged, ref index, userProfile.TotalCrownsSpent);
            InitStatMapPlayed(stats.GamesPlayedOnMap, ref index, localizationHasCanged);
            // With no played heroes the favorite rows stay blank. InitMostPlayedChamps reverses the
            // top picks, so the last element is the most-picked hero.
            bool hasFavorite = mostPlayedChampions.Count > 0;
            string characterClass = hasFavorite ? mostPlayedChampions.Last().style.ToString() : string.Empty;
            InitStat(LocalizationKey.ACCOUNT_STATS_FAVORITE_CLASS, localizationHasCanged, ref index, hasFavorite ? (LanguageManager.GetLocalizedString(characterClass) ?? characterClass) : string.Empty);
            InitStat(LocalizationKey.ACCOUNT_STATS_FAVORITE_CHARACTER, localizationHasCanged, ref index, hasFavorite ? mostPlayedChampions.Last().LocalizedEntityName : string.Empty);

            foreach (var character in userProfile.Characters)
            {
                // First throws InvalidOperationException if a played character's DefId is not
                // among the available heroes.
                var hero = allHeroes.First(h => h.entityName == character.DefId);
                // Separators are added only on a first build, because a rebuild overwrites the
                // existing rows in place.
                if (index < 0)
                {
                    AddStatItemSeparator();
                }
                InitStat(LocalizationKey.ACCOUNT_STATS_MATCHES_AS_CHARACTER, localizationHasCanged, ref index, character.PicksCount, hero.LocalizedEntityName);
                InitStat(LocalizationKey.ACCOUNT_STATS_WINS_AS_CHARACTER, localizationHasCanged, ref index, character.TotalWins, hero.LocalizedEntityName);
                // Per-hero losses are picks minus wins, for example 9 picks and 4 wins give 5.
                InitStat(LocalizationKey.ACCOUNT_STATS_LOSES_AS_CHARACTER, localizationHasCanged, ref index, character.PicksCount - character.TotalWins, hero.LocalizedEntityName);
                InitStat(LocalizationKey.ACCOUNT_STATS_KILLS_AS_CHARACTER, localizationHasCanged, ref index, character.TotalKills, hero.LocalizedEntityName);
                InitStat(LocalizationKey.ACCOUNT_STATS_DEATHS_AS_CHARACTER, localizationHasCanged, ref index, character.TotalDeaths, hero.LocalizedEntityName);
            }
            // A trailing blank row closes the list and counts in the reuse order like any other
            // row.
            InitEmptyStat(ref index);
            // All rows are filled synchronously before this point; the yield keeps the flag set
            // for one more frame.
            yield return null;
            _isInitializingStats = false;
        }

        private void InitStatExp(UserProfile userProfile, ref int index, bool localizationHasCanged)
        {
            // Total experience is the sum of every character's Exp; with no characters the row
            // shows 0.
            var totalExp = 0;
            foreach (var hero in userProfile.Characters)
            {
                totalExp += hero.Exp;
            }
            InitStat(LocalizationKey.ACCOUNT_STATS_TOTAL_EXPERIENCE, localizationHasCanged, ref index, totalExp);
        }

        /// <summary>
        /// A zero on either side is replaced by 1 to avoid dividing by zero. For example, 0 kills
        /// and 4 deaths give 0.25, 7 kills and 0 deaths give 7, and 0 and 0 give 1.
        /// </summary>
        private float CalculateRatio(int numerator, int denominator)
        {
            if (numerator == 0)
            {
                numerator = 1;
            }
            if (denominator == 0)
            {
                denominator = 1;
            }
            return (float)numerator / (float)denominator;
        }

        /// <summary>
        /// The profile is cached first because the tab handlers read it. InitMostPlayedChamps must
        /// run before ShowMostPlayedChamps, and before any InitStats, since both read
        /// mostPlayedChampions. ShowMostPlayedChamps without an argument only acts while the menu
        /// is visible.
        /// </summary>
        private void Initialization(UserProfile userProfile)
        {
            cachedUserProfile = userProfile;
            InitBasicInfo(userProfile);
            InitMostPlayedChamps(userProfile);
            ShowMostPlayedChamps();
            InitPlayerAvatar(userProfile);
            NoUserProfileLabel.Hide();
            StartCoroutine(InitAvatars(userProfile));
        }

        private void OnDownloadedUserProfile(object userProfile, AsyncTask arg2)
        {
            // A failed download leaves cachedUserProfile null and swaps the preloader for the
            // no-profile label.
            if (userProfile == null)
            {
                Debug.LogError("Couldn't download User Profile!");
                Preloader.Hide();
                NoUserProfileLabel.Show();
                return;
            }

            UserProfile user = userProfile as UserProfile;
            // Recording the current language lets the next Show keep the texts just built instead
            // of resetting every cached user id.
            lastLanguageCode = LanguageManager.instance.LanguageCode;
            Initialization(user);
        }

        /// <summary>
        /// On a language change, every last*UserID is reset to -1 so each panel rebuilds on its
        /// next visit. base.Show runs last, after the profile-specific setup.
        /// </summary>
        public override void Show()
        {
            var currentCode = LanguageManager.instance.LanguageCode;
            if (currentCode != lastLanguageCode)
            {
                lastLanguageCode = currentCode;
                lastAvatarsUserID = lastItemsUserID = lastMatchesUserID = lastStatsUserID = -1;
            }

            defaultCheckbox.IsChecked = true;
            defaultFriendPanelCheckbox.IsChecked = true;

            // For the local user, avatar changes update the header live; Hide removes this handler
            // under the same condition. The items tab is enabled only here.
            if (_cachedUserId == ServiceManager.OutGameUserProfile.UserId)
            {
                AvatarManager.onAvatarChange += SetLocalUserCurrentAvatar;
                ShowMostPlayedChamps(true);
                SetItemsTabActive(true);
                HideMenuForFriend();
            }
            else
            {
                SetItemsTabActive(false);
                // A friend's preview is turned on only if the profile has already arrived.
                // Otherwise Initialization starts it after the download, once the menu is visible.
                if (cachedUserProfile != null)
                {
                    OutGameCharacterPreview.instance.gameObject.SetActive(true);
                    OutGameCharacterPreview.instance.NewsDust.SetActive(true);
                    ShowMostPlayedChamps(true);
                }
                ShowMenuForFriend();
            }

            SetupTitle(LocalizationKey.ACCOUNT_TITLE_AVATARS);

            base.Show();
        }

        public override void Hide()
        {
            base.Hide();
            ItemTooltip.Hide();
            AvatarTooltip.Hide();
            OutGameCharacterPreview.instance.gameObject.SetActive(false);
            OutGameCharacterPreview.instance.NewsDust.SetActive(false);
            // Hide also runs from Start, before any profile may exist, so the local profile is
            // null-checked before the unsubscribe that mirrors Show.
            if (ServiceManager.OutGameUserProfile != null && _cachedUserId == ServiceManager.OutGameUserProfile.UserId)
            {
                AvatarManager.onAvatarChange -= SetLocalUserCurrentAvatar;
            }
        }

        private void ShowMenuForFriend()
        {
            FriendsFilterPanel.Show();
            SharePanel.Hide();
        }

        private void HideMenuForFriend()
        {
            FriendsFilterPanel.Hide();
            SharePanel.Show();
        }

        /// <summary>
        /// Example with picks A 10, B 7, C 3, D 1 and three buttons: sorting gives A,B,C,D, and
        /// reversing the first three gives C,B,A,D. The loop takes C,B,A, so button 0 shows C and
        /// the last entry, A, is the favourite.
        /// </summary>
        private void InitMostPlayedChamps(UserProfile userProfile)
        {
            var aviableHeroes = InitDataManager.instance.GetAviableHeroes();
            mostPlayedChampions = new List<HeroInitValues>();
            mostPlayedChampionsArmor = new List<string>();
            mostPlayedChampionsWeapon = new List<string>();

            var sortedPlayedCharacters =
                new List<HeroUserData>(userProfile.Characters).OrderByDescending(arg => arg.PicksCount).ToList();

            int avaiableSize = Mathf.Min(sortedPlayedCharacters.Count, MostPlayedHeroesButtons.Count);
            sortedPlayedCharacters.Reverse(0, avaiableSize);

            for (var i = 0; i < avaiableSize; i++)
            {
                var character = sortedPlayedCharacters[i];
                // First throws if a character's DefId is not among the available heroes; the
                // equipment lookup beneath it uses FirstOrDefault and tolerates a miss.
                var hero = aviableHeroes.First(h => h.entityName == character.DefId);
                var heroData =
                    InitDataManager.instance.OutGameHeroes.FirstOrDefault(heros => heros.HeroDefId == hero.entityName);
                if (heroData != null)
                {
                    var weaponData = heroData.EquippedItems.FirstOrDefault(itemek => itemek.ItemType == EquipmentItemType.Weapon);
                    var armorData = heroData.EquippedItems.FirstOrDefault(itemek => itemek.ItemType == EquipmentItemType.Armor);
                    mostPlayedChampionsArmor.Add(armorData != null && userProfile.UserId == ServiceManager.User.UserId ? armorData.SkinName : string.Empty);
                    mostPlayedChampionsWeapon.Add(weaponData != null && userProfile.UserId == ServiceManager.User.UserId ? weaponData.SkinName : string.Empty);
                }
                mostPlayedChampions.Add(hero);

                if (MostPlayedHeroesButtons.Count > i)
                {
                    MostPlayedHeroesButtons[i].name = hero.entityName;
                    MostPlayedHeroesButtons[i].Click += OnHeroClick;
                }
            }
        }

        /// <summary>
        /// Skins are downloaded only when forced by Show or while the menu is visible;
        /// EnableRotationCamera runs when they are ready.
        /// </summary>
        public void ShowMostPlayedChamps(bool isLoadingOnShow = false)
        {
            if (isLoadingOnShow || IsVisible)
            {
                OutGameCharacterPreview.instance.gameObject.SetActive(true);
                OutGameCharacterPreview.instance.NewsDust.SetActive(true);
                OutGameCharacterPreview.instance.DownloadMostPlayedSkins(mostPlayedChampions.ToArray(), mostPlayedChampionsArmor.ToArray(), mostPlayedChampionsWeapon.ToArray(), EnableRotationCamera);
            }
        }

        private void OnHeroClick(dfControl control, dfMouseEventArgs mouseevent)
        {
            CharacterMenu.BringIn(InitDataManager.instance.OutGameHeroes.First(a => a.GetEntityName() == control.name));
        }

        /// <summary>
        /// The skins may finish after the user has left this menu, so the callback goes to the
        /// first visible menu among account, news, shop and character, in that order.
        /// </summary>
        private void EnableRotationCamera(GameObject model, GameObject weapon, object data)
        {
            if (Control.IsVisible)
            {
                OutGameCharacterPreview.instance.EnableCamera();
            }
            else if (UINewsMenu.instance.IsVisible)
            {
                UINewsMenu.instance.InitRotationCharacters();
            }
            else if (UIShopMenu.instance.IsVisible)
            {
                UIShopMenu.instance.PageChangingEnded();
            }
            else if(UICharacterMenu.instance.IsVisible)
            {
                StartCoroutine(UICharacterMenu.instance.FirstDownloadSkin());
            }
        }

        private void SetTitle(LocalizationKey key)
        {
            Title.Text = LanguageManager.GetLocalizedString(key);
        }

        private void SetTitle(string userName)
        {
            Title.Text = userName;
        }

        /// <summary>
        /// A positive id other than the local user's means a friend, whose name becomes the title.
        /// The initial -1 and the local id fall back to the localized key.
        /// </summary>
        private void SetupTitle(LocalizationKey lockKey)
        {
            if (_cachedUserId > 0 && _cachedUserId != ServiceManager.OutGameUserProfile.UserId)
            {
                SetTitle(_cachedUserName);
            }
            else
            {
                SetTitle(lockKey);
            }
        }

        /// <summary>
        /// Each tab handler also fires on uncheck, which is ignored. Here the title is updated even
        /// when the summary panel is already showing.
        /// </summary>
        public void OnSelectSummaryChanged(dfControl control, bool value)
        {
            if (!value)
            {
                return;
            }
            
            SetupTitle(LocalizationKey.ACCOUNT_TITLE_SUMMARY);

            if (SummaryPanel.IsVisible)
            {
                return;
            }

            MatchHistoryPanel.Hide();
            AvatarPanel.Hide();
            CollectionsPanel.Hide();

            if (cachedUserProfile != null)
            {
                SummaryPanel.Show();
                // Runs on each switch to the summary tab; InitStats returns early when it already
                // holds this user's stats.
                StartCoroutine(InitStats(cachedUserProfile));
            }
            else
            {
                NoUserProfileLabel.Hide();
            }
        }

        public void OnSelectHeroesChanged(dfControl control, bool value)
        {
            if (!value)
            {
                return;
            }

            // Unlike the summary tab, the title is left unchanged when the panel is already
            // showing.
            if (MatchHistoryPanel.IsVisible)
            {
                return;
            }

            SetupTitle(LocalizationKey.ACCOUNT_TITLE_MATCH_HISTORY);
            SummaryPanel.Hide();
            AvatarPanel.Hide();
            CollectionsPanel.Hide();

            if (cachedUserProfile != null)
            {
                // InitMatchHistory shows the panel itself, either at once from cache or after the
                // download.
                InitMatchHistory();
            }
            else
            {
                NoUserProfileLabel.Hide();
            }
        }

        /// <summary>
        /// The avatar grid is built by Initialization, so this handler only switches panels and the
        /// title.
        /// </summary>
        public void OnSelectAvatarChanged(dfControl control, bool value)
        {
            if (!value)
            {
                return;
            }

            if (AvatarPanel.IsVisible)
            {
                return;
            }
            SetupTitle(LocalizationKey.ACCOUNT_TITLE_AVATARS);
            AvatarPanel.Show();
            MatchHistoryPanel.Hide();
            SummaryPanel.Hide();
            CollectionsPanel.Hide();

            if (cachedUserProfile != null)
            {
                AvatarPanel.Show();
            }
            else 
            {
                NoUserProfileLabel.Hide();
            }
        }

        public void OnSelectCollectionChanged(dfControl control, bool value)
        {
            if (!value)
            {
                return;
            }

            if (CollectionsPanel.IsVisible)
            {
                return;
            }
            foreach(var checkbox in chekboxesToUnchackOnCollection)
            {
                checkbox.IsChecked = false;
            }
            SetupTitle(LocalizationKey.ACCOUNT_TITLE_COLLECTIONS);
            CollectionsPanel.Show();
            AvatarPanel.Hide();
            MatchHistoryPanel.Hide();
            SummaryPanel.Hide();
            // Collections always use the local OutGameUserProfile rather than cachedUserProfile;
            // Show disables this tab for friends.
            UserProfile userProfile = ServiceManager.OutGameUserProfile;
            StartCoroutine(InitCollections(userProfile));
        }

        /// <summary>
        /// Refuses a switch, unchecking the box, while stats are being built or when the box is
        /// being unchecked.
        /// </summary>
        private bool CheckIfCanSwitchPanel(dfCheckbox dfCheckbox, bool value)
        {
            if (_isInitializingStats || value == false)
            {
                dfCheckbox.IsChecked = false;
                return false;
            }
            return true;
        }

        #region Stats

        private UIAccountStatsItem AddStatItem()
        {
            return SummaryPanel.AddPrefab(statItemPrefab).GetComponent<UIAccountStatsItem>();
        }

        private void AddStatItemSeparator()
        {
            SummaryPanel.AddPrefab(statItemSeparatorPrefab);
        }

        #endregion

        #region Collections

        /// <summary>
        /// An empty dfPanel of the given size, appended to the control to pad its layout.
        /// </summary>
        private dfPanel AddSpacer(Vector2 size, dfControl control)
        {
            var gob = new GameObject();
            gob.name = "spacer";
            var spacer = gob.AddComponent<dfPanel>();
            spacer.Size = size;
            control.AddControl(spacer);
            return spacer;
        }

        /// <summary>
        /// Index -1 appends and initialises a new item; otherwise the item at index is updated and
        /// index advances, so updates must visit avatars in the order of the first build.
        /// </summary>
        private void AddOrUpdateAvatartItem(AvatarModel avatar, bool isCurrent, bool isSelectable, bool isEnabled, ref int index)
        {
            if (index == -1)
            {
                var item = AvatarsScroll.AddPrefab(avatarItemPrefab).GetComponent<UIAccountAvatarItem>();
                item.Initialise(this, avatar, isCurrent, isSelectable, isEnabled);
                collectionAvatarItems.Add(item);
            }
            else
            {
                collectionAvatarItems[index++].UpdateData(isCurrent, isSelectable, isEnabled);
            }
        }

        /// <summary>
        /// Assigning by key keeps one control per DefId; a repeated DefId would point to the later
        /// control.
        /// </summary>
        private void AddCollectionsItem(EquipmentItem item, bool isOwned)
        {
            var itemControl = CollectionsScroll.AddPrefab(collectionItemPrefab).GetComponent<UIAccountCollectionsItem>();
            itemControl.Initialise(this, item, isOwned);
            collectionItems[item.DefId] = itemControl;
        }

        private void AddCollectionsItemSeparator(Hero hero, bool isOwned)
        {
            var itemControl = CollectionsScroll.AddPrefab(collectionItemSeparatorPrefab).GetComponent<UIAccountCollectionsHeroItem>();
            itemControl.Initialise(this, hero, isOwned);
            collectionHeroItems[hero.HeroDefId] = itemControl;
        }

        /// <summary>
        /// Uses the stats separator prefab as a plain divider in the collections list.
        /// </summary>
        private void AddCollectionsItemSeparator()
        {
            CollectionsScroll.AddPrefab(statItemSeparatorPrefab);
        }

        private UIAccountStatsItem AddCollectionStatItem()
        {
            return CollectionsScroll.AddPrefab(statItemPrefab).GetComponent<UIAccountStatsItem>();
        }
        #endregion

        #region Stats

        /// <summary>
        /// One row is added per distinct scene among matchmaking maps with a localization key. A
        /// map with no stats in the profile shows 0, and the scene name is used when no localized
        /// name is found. The row count depends on the map list, which must not change between
        /// builds.
        /// </summary>
        private void InitStatMapPlayed(List<MapStats> GamesPlayedOnMap, ref int index, bool localizationHasCanged)
        {
            var maps = Singleton<MapManager>.instance.maps.Where(s => s.isMatchMakingMap && s.localizationKey != string.Empty).Select(p => p.mapSceneName).Distinct();
            foreach (var map1 in maps)
            {
                var profileMap = GamesPlayedOnMap != null ? GamesPlayedOnMap.FirstOrDefault(d => d.MapName == map1) : null;
                var localizationKey = Singleton<MapManager>.instance.GetMapFromScene(map1).localizationKey;
                InitStat(LocalizationKey.ACCOUNT_STATS_TOTAL_MATCHES_IN_MAP, localizationHasCanged, ref index, profileMap != null ? profileMap.MatchesCount : 0, LanguageManager.GetLocalizedString(localizationKey) ?? map1);
            }
        }

        /// <summary>
        /// Example: with currentIndex 3, row 3 is reused and currentIndex becomes 4; with -1, a new
        /// row is appended and the index stays -1. The value is always written, while the name is
        /// written only when updateName is true.
        /// </summary>
        private void InitStat(LocalizationKey key, bool updateName, ref int currentIndex, object value, object extraNameParam = null)
        {
            UIAccountStatsItem item;
            if (currentIndex < 0)
            {
                item = AddStatItem();
                statsItems.Add(item);
            }
            else
            {
                item = statsItems[currentIndex++];
            }
            item.SetValue(value, "{0}");
            if (updateName)
            {
                if (extraNameParam != null)
                {
                    item.SetName(key, extraNameParam);
                }
                else
                {
                    item.SetName(key);
                }
            }
        }

        /// <summary>
        /// Takes a row slot exactly like InitStat and blanks both its name and value.
        /// </summary>
        private void InitEmptyStat(ref int currentIndex)
        {
            UIAccountStatsItem item;
            if (currentIndex < 0)
            {
                item = AddStatItem();
                statsItems.Add(item);
            }
            else
            {
                item = statsItems[currentIndex++];
            }
            item.SetName(string.Empty);
            item.SetValue(string.Empty, "{0}");
        }

        #endregion

        #region Matches

        /// <summary>
        /// Same user as last time: the existing rows are shown without a request. Otherwise the id
        /// travels as the task context so the answer can be matched to the user it was made for.
        /// </summary>
        private void InitMatchHistory()
        {
            if (_cachedUserId == lastMatchesUserID)
            {
                MatchHistoryPanel.Show();
                return;
            }
            Preloader.Show();
            ServiceManager.instance.Optimal(() => ServiceManager.instance.UserMatchService.ReturnLastUserMatches(_cachedUserId, 0), OnMatchesDownloaded, _cachedUserId);
        }

        private void OnMatchesDownloaded(object m, AsyncTask t)
        {
            var cachedMatches = (List<Match>)m;
            // Another tab became visible while the request ran, so the result is dropped.
            // lastMatchesUserID stays unchanged, so the next visit fetches again.
            if (SummaryPanel.IsVisible || CollectionsPanel.IsVisible || AvatarPanel.IsVisible)
            {
                Preloader.Hide();
                return;
            }
            if (cachedMatches != null)
            {
                // The context holds the id from request time, not the possibly newer
                // _cachedUserId.
                var userId = (int)t.Context;
                if (userId == lastMatchesUserID)
                {
                    MatchHistoryPanel.Show();
                    Preloader.Hide();
                    return;
                }

                // Old rows are hidden before the new batch fills them; AddMatches hides them again
                // before reusing them.
                foreach (var item in matchHistoryItems)
                {
                    item.Control.Hide();
                }

                MatchHistoryPanel.Show();
                lastMatchesUserID = userId;
                StartCoroutine(AddMatches(cachedMatches));
            }
            else
            {
                Preloader.Hide();
            }
        }

        private IEnumerator AddMatches(List<Match> cachedMatches)
        {
            Preloader.Show();

            // The top spacer is added only to an empty panel. After that, the bottom spacer is
            // detached so new rows are appended above it.
            if (MatchHistoryPanel.Controls.Count == 0)
            {
                AddSpacer(MatchHistoryTopSpacer, MatchHistoryPanel);
            }
            else if (MatchHistoryBottomSpacerControl != null)
            {
                MatchHistoryPanel.RemoveControl(MatchHistoryBottomSpacerControl, false);
            }

            for (int i = 0; i < matchHistoryItems.Count; i++)
            {
                matchHistoryItems[i].Control.Hide();
            }

            int index = 0;

            foreach (var match in cachedMatches)
            {
                // && binds tighter than ||, so a match is skipped when its winner is neither
                // "East" nor "West", or when it has fewer than two user stat entries.
                if (match.WinnerTeam != "East" && match.WinnerTeam != "West" || match.UserStats == null || match.UserStats.Count <= 1)
                {
                    continue;
                }

                UIAccountMatchHistoryItem item;

                // Rows are pooled: an existing row is reused by position, and a new prefab is
                // added only when the pool runs out.
                if (matchHistoryItems.Count <= index)
                {
                    var matchPrefab = MatchHistoryPanel.AddPrefab(matchHistoryItemPrefab);
                    item = matchPrefab.GetComponent<UIAccountMatchHistoryItem>();
                    matchHistoryItems.Add(item);
                }
                else
                {
                    item = matchHistoryItems[index];
                }
                index++;
                item.Control.Show();
                item.Initialise(match, _cachedUserId);

                // One frame per shown match spreads the work over frames.
                yield return 0;
            }

            if (MatchHistoryBottomSpacerControl != null)
            {
                MatchHistoryPanel.AddControl(MatchHistoryBottomSpacerControl);
            }
            else
            {
                MatchHistoryBottomSpacerControl = AddSpacer(MatchHistoryBottomSpacer, MatchHistoryPanel);
            }
            Preloader.Hide();
        }

        #endregion
        
        private IEnumerator InitAvatars(UserProfile userProfile)
        {
            // Same user: the grid already holds this user's state and is only shown again.
            if (lastAvatarsUserID == userProfile.UserId)
            {
                AvatarsScroll.Show();
                Preloader.Hide();
                yield break;
            }
            Preloader.Show();
            lastAvatarsUserID = userProfile.UserId;
            var avatars = Singleton<AvatarManager>.instance.AllAvailableAvatars;
            // The current avatar is known only for the signed-in user; null marks a friend's
            // profile.
            var current = lastAvatarsUserID == ServiceManager.User.UserId ? Singleton<AvatarManager>.instance.CurrentAvatar : null;

            int index = 0;
            if (collectionAvatarItems == null)
            {
                index = -1;
                collectionAvatarItems = new List<UIAccountAvatarItem>(Singleton<AvatarManager>.instance.AllAvailableAvatars.Count);
            }

            var araAvatarsSelectable = current != null; // If current is null, means that we are in friends profile
            foreach (var avatar in avatars)
            {
                // Example: requiredRank -1 is always enabled. A current-season avatar with
                // requiredRank 10 is enabled for Rank 4 (10 ≥ 4) but not for Rank -1. Anything
                // else is enabled only if the profile's AvatarList contains its id.
                bool isEnabled = avatar.requiredRank == -1 ||
                                    (avatar.IsCurrentSeason && (avatar.requiredRank >= userProfile.Rank && userProfile.Rank != -1 ||
                                                                avatar.requiredRank >= userProfile.TeamRank && userProfile.TeamRank != -1)) ||
                                    userProfile.AvatarList.Contains(avatar.AvatarId);
                AddOrUpdateAvatartItem(avatar, avatar == current, araAvatarsSelectable, isEnabled, ref index);
                // Only the first build (index still -1) yields per avatar; an update runs in one
                // frame.
                if (index == -1)
                {
                    yield return null;
                }
            }
            if (index == -1)
            {
                // Bottom padding is added once, on the first build.
                AddSpacer(new Vector2(600, 50), AvatarsScroll);
            }
            AvatarsScroll.Show();
            Preloader.Hide();
        }

        /// <summary>
        /// Only the local user can choose an avatar; selecting one deselects the previous one and
        /// sets it as the AvatarManager's current avatar.
        /// </summary>
        public void SelectAvatar(UIAccountAvatarItem avatarItem)
        {
            if (_cachedUserId != ServiceManager.User.UserId)
            {
                return;
            }
            if (avatarItem != lastSelectedAvatarItem && lastSelectedAvatarItem != null)
            {
                lastSelectedAvatarItem.Deselect();
            }

            lastSelectedAvatarItem = avatarItem;
            Singleton<AvatarManager>.instance.CurrentAvatar = avatarItem.avatarModel;
        }

        public void OnAvatarTooltip(UIAccountAvatarItem avatarItem)
        {
            AvatarTooltip.Show(avatarItem.avatarModel, null, avatarItem.IsEnabled);
        }

        public void OnItemTooltip(UIAccountCollectionsItem collectionsItem)
        {
            ItemTooltip.Show(collectionsItem.item, collectionsItem.IsOwned, null);
        }

        public void OnItemTooltip(UIAccountCollectionsHeroItem collectionsItem)
        {
            ItemTooltip.Show(collectionsItem.hero, collectionsItem.IsOwned, null);
        }

        private void InitPlayerAvatar(UserProfile userProfile)
        {
            PlayerLevelLabel.Text = userProfile.AccountLevel.ToString();
            // Same rank choice as InitBasicInfo, used here to pick the rank badge texture.
            int displayableRank = Mathf.Min(userProfile.Rank < 0 ? UserProfile.MinRank + 1 : userProfile.Rank, userProfile.TeamRank < 0 ? UserProfile.MinRank + 1 : userProfile.TeamRank);
            RankingAvatar.Texture = Singleton<AvatarManager>.instance.GetAvatarByRank(displayableRank).Texture;
            SetCurrentAvatar(userProfile);
        }

        private void SetItemsTabActive(bool active)
        {
            itemsIcon.IsVisible = active;
            itemsCheckbox.IsEnabled = active;
        }

        private void SetCurrentAvatar(UserProfile userProfile)
        {
            FriendLevelLabel.Text = userProfile.AccountLevel.ToString();
            FriendAvatar.Texture = Singleton<AvatarManager>.instance.GetAvatarByName(userProfile.Avatar).Texture;
            // Default avatars get ZOrder 2, others ZOrder 1.
            FriendAvatar.ZOrder = Singleton<AvatarManager>.instance.IsDefault(userProfile.Avatar) ? 2 : 1;
            // The player avatar is set only once for the lifetime of this menu; later profiles
            // update only the friend avatar and level here.
            if (_avatarInitialized)
            {
                return;
            }
            _avatarInitialized = true;
            PlayerAvatar.Texture = Singleton<AvatarManager>.instance.GetAvatarByName(userProfile.Avatar).Texture;
            PlayerAvatar.ZOrder = Singleton<AvatarManager>.instance.IsDefault(userProfile.Avatar) ? 2 : 1;
        }

        /// <summary>
        /// Handler for AvatarManager.onAvatarChange, added in Show for the local user.
        /// </summary>
        private void SetLocalUserCurrentAvatar()
        {
            PlayerAvatar.Texture = Singleton<AvatarManager>.instance.CurrentAvatar.Texture;
            PlayerAvatar.ZOrder = Singleton<AvatarManager>.instance.IsCurrentDefault() ? 2 : 1;
        }

        public void OnFacebookShareClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            SocialManager.instance.Share(SharingPlatform.Facebook, SharingSubject.Profile);
        }

        public void OnTwitterShareClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            SocialManager.instance.Share(SharingPlatform.Twitter, SharingSubject.Profile);
        }

        /// <summary>
        /// Items are sorted by hero, then type, then tier descending, so each hero's items are
        /// contiguous and a hero row is inserted whenever HeroDefId changes. Once the scroll has
        /// controls, later calls only refresh ownership through UpdateCollections.
        /// </summary>
        private IEnumerator InitCollections(UserProfile userProfile)
        {
            if (lastItemsUserID == userProfile.UserId)
            {
                yield break;
            }
            lastItemsUserID = userProfile.UserId;

            if (CollectionsScroll.Controls.Count > 0)
            {
                yield return StartCoroutine(UpdateCollections(userProfile));
                yield break;
            }

            Preloader.Show();
            yield return null;

            var items =
                from obj in InitDataManager.instance.OutGameInventoryItems.FindAll(obj => !obj.IsItemRandomized)
                orderby obj.HeroDefId, obj.ItemType, obj.ProficiencyTier descending
                select obj;
            int cnt = 0;
            int ownedCnt = 0;

            string lastHeroId = string.Empty;

            CollectionsScroll.AutoLayout = true;

            AddSpacer(CollectionsTopSpacer, CollectionsScroll);
            AddCollectionsItemSeparator();
            statsItemProgress = AddCollectionStatItem();
            statsItemProgress.SetName(LocalizationKey.ACCOUNT_COllECTION_PROGRESS);
            statsItemProgress.SetValue(0, "{0:0.0%}");
            AddCollectionsItemSeparator();

            foreach (var item in items)
            {
                if (lastHeroId != item.HeroDefId)
                {
                    lastHeroId = item.HeroDefId;
                    var isHeroOwned = userProfile.OwnsHero(lastHeroId);
                    AddCollectionsItemSeparator(InitDataManager.instance.OutGameHeroes.FirstOrDefault(heros => heros.HeroDefId == lastHeroId), isHeroOwned);
                    // Heroes count toward progress as well as items. For example, 2 heroes with 3
                    // items each give cnt 8; owning 1 hero and 2 items shows 3/8 as "37.5%".
                    cnt++;
                    if (isHeroOwned)
                    {
                        ownedCnt++;
                    }
                    // One frame per hero keeps the first build from stalling a single frame.
                    yield return null;
                }
                cnt++;
                var isOwned = userProfile.IsItemInUserProfile(item.GetProductDefID());
                AddCollectionsItem(item, isOwned);
                if (isOwned)
                {
                    ownedCnt++;
                }
            }

            // We need to add some space so that the last item is visible
            AddSpacer(CollectionsBottomSpacer, CollectionsScroll);

            // An empty item list shows 0% instead of dividing by zero.
            statsItemProgress.SetValue(cnt > 0 ? (float)ownedCnt / cnt : 0f, "{0:0.0%}");

            Preloader.Hide();
        }

        /// <summary>
        /// Walks the same sorted list as InitCollections and updates ownership in place through the
        /// two dictionaries, so any item or hero missing from them throws KeyNotFoundException.
        /// </summary>
        private IEnumerator UpdateCollections(UserProfile userProfile)
        {
            // Waits one frame when the scroll is hidden.
            if (!CollectionsScroll.IsVisible)
            {
                yield return 0;
            }
            var items =
                from obj in InitDataManager.instance.OutGameInventoryItems.FindAll(obj => !obj.IsItemRandomized)
                orderby obj.HeroDefId, obj.ItemType, obj.ProficiencyTier descending
                select obj;
            int cnt = 0;
            int ownedCnt = 0;

            string lastHeroId = string.Empty;

            statsItemProgress.SetName(LocalizationKey.ACCOUNT_COllECTION_PROGRESS);
            statsItemProgress.SetValue(0, "{0:0.0%}");

            foreach (var item in items)
            {
                if (lastHeroId != item.HeroDefId)
                {
                    lastHeroId = item.HeroDefId;
                    var isHeroOwned = userProfile.OwnsHero(lastHeroId);
                    collectionHeroItems[lastHeroId].IsOwned = isHeroOwned;
                    cnt++;
                    if (isHeroOwned)
                    {
                        ownedCnt++;
                    }
                }
                cnt++;
                var isOwned = userProfile.IsItemInUserProfile(item.GetProductDefID());
                collectionItems[item.DefId].IsOwned = isOwned;
                if (isOwned)
                {
                    ownedCnt++;
                }
            }

            statsItemProgress.SetValue((float)ownedCnt / cnt, "{0:0.0%}");
        }
    }
}
