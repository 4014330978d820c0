/*
 * Builds and pages the profile menu's hero grid. GetAllHeroes fills the scroll panel with one tile
 * per available hero, plus placeholder tiles for unused slots on a short first page. Show resets
 * to the first page, refreshes each tile's availability and asks the filter panel to update.
 * HandlefilterChanged reacts to the panel's role toggles by picking the matching tiles, fixing
 * VisibleHeroes and the page, and then showing only the current page's slice; the paging methods
 * change actualPage and rerun the filter panel update. Clicking a tile opens the character menu
 * for an available hero or offers the shop for a locked one, remembering the hero for GoToShop.
 */
using System.Collections.Generic;
using System.Linq;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu.Champion;
using _GUI._Daikon.Popup;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

namespace _GUI._Daikon.Menu.Profile
{
    using Hero = Assets._OutGame.Hero;
    public class UIProfileMenu : UIMenu
    {
        /// <summary>
        /// Set in Start and cleared in OnDestroy only when it still points to this menu.
        /// </summary>
        public static UIProfileMenu instance;
        [HideInInspector]
        public List<Hero> AllHeroes;
        public int ColumnsCount;
        public int maxHeroesOnPage;
        public int actualPage;
        public PageChanger PagesChanger;
        public List<dfControl> DisableWhenTurningPage;
        public CameraScreenGrabber screenGrabber;
        public UIProfileMenuSectionNavigation SectionNavigation;
        public float offsetOffset;
        public System.Action<UICharacterMenu> onCharacterClick;
        public dfScrollPanel CharactersList;
        public GameObject profileCharacterListItem;
        public GameObject profileCharacterListPlaceholder;
        public FilterPanel filterPanel;
        public int VisibleHeroes;
        private int lastSelectedHeroIndex;
        public UICharacterMenu onCharacterClickMenu;
        public ParticleSystem ambientSparks;
        private List<ProfileCharacterListItem> profileCharacterListItems = new List<ProfileCharacterListItem>();
        private List<ProfileCharacterListPlaceholder> profileCharacterListPlaceholders = new List<ProfileCharacterListPlaceholder>();
        private HeroInitValues[] AllAvailableHeroes;
        public List<string> placeholderChars;

        public List<ProfileCharacterListItem> ProfileCharacterListItems
        {
            get { return profileCharacterListItems; }
        }

        /// <summary>
        /// Wraps around the tile list: with 10 tiles, setting 10 gives 0 and setting -1 gives 9. A
        /// negative value on an empty list logs an error and leaves the index unchanged.
        /// </summary>
        public int LastSelectedHeroIndex
        {
            get { return lastSelectedHeroIndex; }
            set
            {
                if (value >= profileCharacterListItems.Count)
                {
                    lastSelectedHeroIndex = 0;
                    return;
                }

                if (value < 0)
                {
                    if (profileCharacterListItems.Count > 0)
                    {
                        lastSelectedHeroIndex = profileCharacterListItems.Count - 1;
                        return;
                    }
                    else
                    {
                        Debug.LogError("Character list is empty. Can't set LastSelectedHeroIndex.");
                        return;
                    }
                }
                lastSelectedHeroIndex = value;
            }
        }

        protected override void Start()
        {
            // The page size is fixed at eight here, overriding whatever the Inspector holds.
            maxHeroesOnPage = 8;
            base.Start();
            filterPanel.filterChanged += HandlefilterChanged;
            instance = this;
            // v prvotni inicializaci, si zhasne particly... po updatu prislo na to, ze je nemam zhasly?
            ambientSparks.gameObject.SetActive(false);
        }
        
        protected void OnDestroy() {
            // Unsubscribes only while the panel still exists.
            if (filterPanel != null) {
                filterPanel.filterChanged -= HandlefilterChanged;
            }
            if (instance == this) {
                instance = null;
            }
        }

        /// <summary>
        /// Tiles that fail the role check are hidden, and matching ones are gathered in list order,
        /// so pages are cut from the filtered sequence rather than from all tiles.
        /// </summary>
        void HandlefilterChanged(bool power, bool range, bool melee)
        {
            List<ProfileCharacterListItem> visibleCharacters = new List<ProfileCharacterListItem>();

            for (int i = 0; i < profileCharacterListItems.Count; i++)
            {
                ProfileCharacterListItem avatarItem = profileCharacterListItems[i];
                if (HeroMatchRoles(power, range, melee, avatarItem))
                {
                    visibleCharacters.Add(avatarItem);
                }
                else
                {
                    avatarItem.Hide();
                }
            }
            // Placeholders appear only when the filter is neutral, that is with all three roles on
            // or all off, since both states match every hero.
            if(power && melee && range || !power && !melee && !range)
            {
                foreach (var placeholder in profileCharacterListPlaceholders)
                {
                    placeholder.Show();
                }
            }
            else
            {
                foreach (var placeholder in profileCharacterListPlaceholders)
                {
                    placeholder.Hide();
                }
            }

            VisibleHeroes = visibleCharacters.Count;
            CheckActualPageIsVisible();
            // Every tile is hidden before the page's slice is shown, so tiles from the previous
            // page do not stay visible.
            foreach (var avatarItem in profileCharacterListItems)
            {
                avatarItem.Hide();
            }
            // With page 1, eight per page and 11 matching heroes, j runs from 8 to 10 and shows
            // three tiles; the count check stops the loop early on a short last page.
            for (int j = actualPage * maxHeroesOnPage; j < actualPage * maxHeroesOnPage + maxHeroesOnPage && visibleCharacters.Count > j; ++j)
            {
                visibleCharacters[j].Show();
            }
            PagesChanger.SetChangePageButtons();
            if (InputManager.InputType == InputType.Pad)
            {
                this.SectionNavigation.RefreshAll();
            }
        }

        bool HeroMatchRoles(bool power, bool range, bool melee, ProfileCharacterListItem character)
        {
            // With no role selected every hero matches, the same result as selecting all three.
            return (power && character.IsHeroUsingPower()) || (range && character.IsHeroRange()) || (melee && character.IsHeroMelee()) || (!power && !range && !melee);
        }

        public void RefreshNeighbors() {
            this.gameObject.GetComponent<UIProfileMenuSectionNavigation>().RefreshNeighbors();
        }

        public override void Show() {
            
            // Each opening starts on the first page; the hero list itself is built only on the
            // first Show, while AllHeroes is still null.
            actualPage = 0;

            if (AllHeroes == null) {
                GetAllHeroes();
            }

            InitCharactersAvailbility();
            filterPanel.UpdateCharacters();
            PagesChanger.SetChangePageButtons();
            base.Show();
        }

        void InitCharactersAvailbility() {
            var heroesItem = CharactersList.Controls;
            // Children without a ProfileCharacterListItem component are skipped.
            for (int i = 0; i < CharactersList.Controls.Count; i++) {

                dfControl control = heroesItem[i];
                ProfileCharacterListItem item = control.GetComponent<ProfileCharacterListItem>();
                if (item != null) {
                    item.UpdateAvailbility();
                }
            }
        }
        public void GetAllHeroes()
        {
            CharactersList.Clear();
            profileCharacterListItems.Clear();
            // Only heroes flagged IsAvilable get a tile, and tile order follows InitDataManager's
            // hero order.
            AllHeroes = InitDataManager.instance.OutGameHeroes.Where(h => h.IsAvilable).ToList();
            
            for (int i = 0; i < AllHeroes.Count; ++i)
            {
                var hero = AllHeroes[i];
                var control = CharactersList.AddPrefab(profileCharacterListItem);
                var item = control.GetComponent<ProfileCharacterListItem>();
                profileCharacterListItems.Add(item);
                item.Init(hero);
                item.name = hero.GetEntityName();
                // Mouse input reaches the tile through its inner character button; under pad
                // input, the tile's own button click is routed to the same handler through
                // OnCharacterParentClick.
                item.characterButton.MouseDown += OnCharacterClick;
                if (InputManager.InputType == InputType.Pad)
                {
                    item.GetComponent<dfButton>().Click += OnCharacterParentClick;
                }
            }

            // Placeholders fill free slots on the single page only up to the number of placeholder
            // names: 5 heroes and 8 slots ask for 3, but with 2 names only 2 are added.
            if (AllHeroes.Count < maxHeroesOnPage)
            {
                for (int i = 0; i < maxHeroesOnPage - AllHeroes.Count; ++i)
                {
                    if (i >= placeholderChars.Count)
                    {
                        break;
                    }
                    var control = CharactersList.AddPrefab(profileCharacterListPlaceholder);
                    var item = control.GetComponent<ProfileCharacterListPlaceholder>();
                    profileCharacterListPlaceholders.Add(item);
                    item.Init(placeholderChars[i]);
                }
            }
        }

        private void OnCharacterClick(dfControl control, dfMouseEventArgs args)
        {
            // An event already used by another handler is ignored, and this handler marks the
            // event used once it has acted.
            if (args.Used) {
                return;
            }
            // The button is a child of the tile, so the tile component is looked up on its parent.
            var item = control.Parent.GetComponent<ProfileCharacterListItem>();
            // The hero is stored for GoToShop, which runs later from the popup without receiving
            // the hero.
            lastSelectedHero = item.OutGameHero;
            lastSelectedHeroIndex = profileCharacterListItems.IndexOf(item);
            if (item.IsAvailable) {
                onCharacterClickMenu.BringIn(item.OutGameHero);
            } else {
                // The popup's first callback opens the character menu anyway; the second sends the
                // player to the shop with this hero.
                var onButtonClicks = new UIDialog.OnButtonClick[] {
                    () => onCharacterClickMenu.BringIn(item.OutGameHero),
                    GoToShop
                };
                UIPopup.instance.Show(UIPopup.PopupType.DO_YOU_WANT_TO_GO_TO_SHOP, onButtonClicks, false, false);
            }
            args.Use();
            // The external click callback fires only for available heroes; opening a locked hero's
            // menu through the popup does not trigger it.
            if (onCharacterClick != null) {
                if (item.IsAvailable) {
                    onCharacterClick(onCharacterClickMenu);
                }
            }
        }

        void OnCharacterParentClick(dfControl control, dfMouseEventArgs args)
        {
            // Builds a synthetic single left click and passes the tile's character button, so
            // OnCharacterClick finds the tile on that button's parent, just as it does for a mouse
            // press.
            OnCharacterClick(control.GetComponent<ProfileCharacterListItem>().characterButton, new dfMouseEventArgs(control.GetComponent<ProfileCharacterListItem>().characterButton, dfMouseButtons.Left, 1, default(Ray), Vector2.zero, 0f));
        }

        Hero lastSelectedHero;
        void GoToShop() {
            // The flag is set before the shop is reached so that the shop does not pick its own
            // hero; ForceOpenHero then opens lastSelectedHero.
            UIShopMenu.DontSelectHeroOnStart = true;
            var menu = GUIManager.instance.MenuLayout.GetUIMenuItem(UIMenuType.ShopMenu).Menu;
            (menu as UIShopMenu).ForceOpenHero(lastSelectedHero);
            
        }

        /// <summary>
        /// Hides the sparks, the page changer and every hero tile along with the menu; placeholders
        /// are left as they are.
        /// </summary>
        public override void Hide() {
            base.Hide();
            ambientSparks.gameObject.SetActive(false);
            PagesChanger.Hide();
            foreach (var profileCharacterListItem in profileCharacterListItems) {
                profileCharacterListItem.Hide();
            }
        }
        
        /// <summary>
        /// With eight per page and 9 visible heroes, page 0 gives 8 &lt; 9, so a next page exists;
        /// page 1 gives 16 &lt; 9, so none does.
        /// </summary>
        public bool IsThereNextPage()
        {
            return actualPage * maxHeroesOnPage + maxHeroesOnPage < VisibleHeroes;
        }
        public bool IsTherePreviousPage()
        {
            return actualPage > 0;
        }
        /// <summary>
        /// With eight per page and 10 visible heroes, a current page of 2 starts at 16, past the
        /// end, so the page resets to 0.
        /// </summary>
        private void CheckActualPageIsVisible() {
            // pokud jsme pred odfiltrovanim postranek vetsi a po odfiltrovani the page by od zacatku vsechny postranky byly za actual page tak nastav na 0.
            if (actualPage * maxHeroesOnPage >= VisibleHeroes)
                actualPage = 0;
        }
        /// <summary>
        /// Both paging methods refuse to move past the first or last page. While the page changer
        /// is mid-turn they also refuse unless force is true. On success they rerun the filter
        /// panel update rather than showing tiles directly.
        /// </summary>
        public bool PreviousPage(bool force = false)
        {

            if (!IsTherePreviousPage()) { return false; }
            if (PagesChanger.IsTurningPage && !force) { return false; }

            actualPage--;
            filterPanel.UpdateCharacters();
            return true;
        }
        public bool NextPage(bool force = false)
        {
            if (!IsThereNextPage()) { return false; }
            if (PagesChanger.IsTurningPage && !force) { return false; }

            
           
            actualPage++;
            filterPanel.UpdateCharacters();

            return true;

        }

        /// <summary>
        /// Turns off interaction for the controls in DisableWhenTurningPage and for every button
        /// inside each hero tile; EnableButtons turns them back on.
        /// </summary>
        public void DisableButtons() {
            foreach (var button in DisableWhenTurningPage)
            {
                button.IsInteractive = false;
            }

            foreach (var item in profileCharacterListItems)
            {
                var buttons = item.GetComponentsInChildren<dfButton>();
                foreach (var button in buttons)
                {
                    button.IsInteractive = false;
                }
            }
        }

        public void EnableButtons() {
            foreach (var button in DisableWhenTurningPage)
            {
                button.IsInteractive = true;
            }

            foreach (var item in profileCharacterListItems)
            {
                var buttons = item.GetComponentsInChildren<dfButton>();
                foreach (var button in buttons)
                {
                    button.IsInteractive = true;
                    // Invalidate makes each re-enabled button redraw with its restored interactive
                    // state.
                    button.Invalidate(true);
                }
            }
        }
    }
}
