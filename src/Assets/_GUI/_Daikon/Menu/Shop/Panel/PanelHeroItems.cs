/*
 * Shows a hero's buyable items for the selected ribbon category as pooled accessory pages laid out
 * in two columns. ShowPageAndRibbons gives every ribbon LoadItems as its callback and clicks the
 * first ribbon. LoadItems hides the old pages, fills pages for items that have reagents, links
 * them for pad navigation and marks the ribbon as selected. Update handles pad input: LB and RB
 * cycle through the ribbons with wrap-around, and holding the BUTY button shows the focused item's
 * tooltip until it is released.
 */
using System.Collections.Generic;
using _GUI._Daikon.Menu.Champion;
using Assets._GUI._Daikon.Menu.Shop.Page;
using Assets._OutGame;
using UnityEngine;
using System.Linq;

namespace Assets._GUI._Daikon.Menu.Shop.Panel
{
    using Hero = Assets._OutGame.Hero;
    public class PanelHeroItems : Panel
    {
        enum SelectDirection
        {
            Up,
            Down
        }
        
        public dfScrollPanel ItmesContainer;
        public GameObject ItemPrefab;

        public GameObject Preloader;
        public dfScrollPanel RibbonsScrollPanel;
        protected UIShopItemsRibbon selectedRibbon;
        /// <summary>
        /// Index into RibbonsScrollPanel.Controls, used by the LB and RB cycling in Update.
        /// </summary>
        private int _currentRibbonIndex;

        public InventoryItemTooltip ItemTooltip;
        public UIShopMenu ShopMenu;
        public Transform PagesContainer;

        /// <summary>
        /// Pool of pages, reused by position across ribbon loads so prefabs are not created again.
        /// </summary>
        private List<PageBuyHeroItemAccesory> itemsList = new List<PageBuyHeroItemAccesory>();

        private Hero _hero;
        private UIShopSectionNavigation sectionNavigation;

        private UISection section;

        void Start()
        {
            Control.ControlShown += OnShow;
            Control.ControlHidden += OnHide;

            if(ShopMenu!=null)
                sectionNavigation = ShopMenu.GetComponent<UIShopSectionNavigation>();

            section = GetComponent<UISection>();
        }

        void OnDestroy()
        {
            Control.ControlShown -= OnShow;
        }

        private void OnShow(dfControl control, bool value)
        {
            // Runs only when the control becomes visible. It fires the shop menu's PageChanged
            // only if a handler exists and DontSelectHeroOnStart is off.
            if (value)
                InvokePageChanged();
        }

        void OnHide(dfControl dfControl, bool value)
        {
            // Hides the turning-page overlays and any open tooltip.
            ClearPages();
            ItemTooltip.Hide();
        }

        protected void InvokePageChanged()
        {
            if (ShopMenu.PageChanged != null && !UIShopMenu.DontSelectHeroOnStart)
                ShopMenu.PageChanged(ShopMenu.PageChangingEnded);
        }

        public void ShowPageAndRibbons(Hero hero)
        {
            Preloader.SetActive(true);
            _hero = hero;

            // Every ribbon gets LoadItems as its callback before the first ribbon is clicked.
            RibbonsScrollPanel.Controls.ForEach(obj => obj.GetComponent<UIShopItemsRibbon>().Init(LoadItems));
            SelectFirstRibbon();
        }

        private void SelectFirstRibbon()
        {
            var b = RibbonsScrollPanel.Controls.First().GetComponent<UIShopItemsRibbon>();
            if (b == null)
            {
                Debug.LogError("No UIShopSkinRibbon component!");
                return;
            }
            b.Click();
            // Resets the pad cycling index to match the clicked ribbon.
            _currentRibbonIndex = 0;
        }

        public void HidePageAndRibbons()
        {
            // Plays the page-turn animation only at normal quality and while the panel is visible.
            // The page controls are hidden either way.
            if (!PageChanger.IsLowQuality && Control.IsVisible)
            {
                StartAnimation();
            }
            var pagesBuy = ItmesContainer.Controls;
            for (var i = 0; i < pagesBuy.Count; i++)
                pagesBuy[i].Hide();
        }

        private void StartAnimation()
        {
            ClearPages();
            foreach (var itemsPage in itemsList)
            {
                itemsPage.turningPage.Init();
            }
        }

        void ClearPages()
        {
            foreach (var itemBuyHero in itemsList)
            {
                itemBuyHero.turningPage.Hide();
            }
        }

        public void OnTooltip(EquipmentItem item, Vector3? position = null)
        {
            ItemTooltip.Show(item, position, _hero.HeroInitDataValues.energyType);
        }


        private void LoadItems(UIShopItemsRibbon ribbon)
        {
            Preloader.SetActive(true);
            HidePageAndRibbons();

            var controls = new List<dfControl>();

            // Keeps items whose HeroDefId equals the hero's entityName and whose type matches the
            // ribbon.
            var items = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems
                .Where(invitem => invitem.HeroDefId == _hero.HeroInitDataValues.entityName && invitem.ItemType == ribbon.Type)
                .ToList();

            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Items with no reagents string are not shown.
                if(string.IsNullOrEmpty(PersistentSingleton<InAppPurchaseManager>.instance.GetReagents(item.GetProductDefID())))
                    continue;
                PageBuyHeroItemAccesory child;
                // Pages are matched by item index: item i reuses itemsList[i] when it exists,
                // otherwise a new prefab is added to the container and the pool. Pooled pages left
                // over were hidden by HidePageAndRibbons.
                if (itemsList.Count > i)
                {
                    child = itemsList[i];
                }
                else
                {
                    var itemObject = ItmesContainer.AddPrefab(ItemPrefab);
                    child = itemObject.GetComponent<PageBuyHeroItemAccesory>();
                    itemsList.Add(child);
                }

                child.Initialize(item, this);

                child.Control.Show();
                controls.Add(child.Control);
            }

            // With no shown pages, the section links are left unchanged.
            if (!controls.IsEmptyOrNull())
                SetSectionControlReferences(controls);

            ChangeRibbonSelection(ribbon);
            Preloader.SetActive(false);
        }


        /// <summary>
        /// Makes the first page the section's selected child and links the pages as a two-column
        /// grid. Even indices form the left column and odd indices the right. Each page gets up and
        /// down neighbours from GetIndex, odd pages link left to i-1, and even pages link right to
        /// i+1 when it exists. In pad mode the section is rebuilt so it picks up the new links.
        /// </summary>
        private void SetSectionControlReferences(List<dfControl> dfControls)
        {
            var controls = dfControls.Select(c => c.GetComponent<UISectionControl>()).ToList();
            GetComponent<UISection>().selectedChild = dfControls.First().GetComponent<UISectionControl>();
            if(sectionNavigation != null && sectionNavigation.CurrentSection == 3)
                section.selectedChild.GetComponent<dfControl>().Focus();

            for (var i = 0; i < dfControls.Count; i++)
            {
                controls[i].SelectOnUp = dfControls[GetIndex(dfControls, i, SelectDirection.Up)];
                controls[i].SelectOnDown = dfControls[GetIndex(dfControls, i, SelectDirection.Down)];

                if (i%2 != 0 && i - 1 >= 0)
                    controls[i].SelectOnLeft = dfControls[i - 1];
                if (i%2 == 0 && i + 1 < dfControls.Count)
                    controls[i].SelectOnRight = dfControls[i + 1];
            }

            if (InputManager.InputType == InputType.Pad) {
                section.Deinitialize();
                section.Initialize();
            }
        }


        /// <summary>
        /// Returns the vertical neighbour in the two-column grid, wrapping at the edges. Moving up
        /// from the top row: an odd count goes to the last item, while an even count goes to the
        /// last item in the same column. With 4 items, up from 0 goes to 2 and up from 1 goes to 3;
        /// with 5 items, up from 1 goes to 4. Moving down past the end returns to row 0 in the same
        /// column, so with 5 items, down from 3 gives 1 and down from 4 gives 0.
        /// </summary>
        private int GetIndex(List<dfControl> list, int startIx, SelectDirection direction)
        {
            var index = -1;
            switch (direction)
            {
                case SelectDirection.Up:
                    if (startIx - 2 >= 0) {
                        index = startIx - 2;
                    }
                    else {
                        if (list.Count % 2 != 0)
                            index = list.Count - 1;
                        else if (startIx % 2 == 0) {
                            index = list.Count - 2;
                        } else {
                            index = list.Count - 1;
                        }
                    }
                    break;
                case SelectDirection.Down:
                    if (startIx + 2 < list.Count)
                        index = startIx + 2;
                    else 
                        index = startIx % 2 == 0 ? 0 : 1;
                    break;
            }

            return index;
        }

        /// <summary>
        /// Deselects the previous ribbon so that only one ribbon is shown as selected.
        /// </summary>
        protected void ChangeRibbonSelection(UIShopItemsRibbon ribbon)
        {
            if (selectedRibbon != null)
                selectedRibbon.Deselect();
            selectedRibbon = ribbon;
            selectedRibbon.Select();
        }

        void Update()
        {
            if (UIShopMenu.instance == null ||
                (UIShopMenu.instance != null && !UIShopMenu.instance.IsVisible))
                return;
            if (!IsVisible)
                return;

            if (InputManager.InputType == InputType.Pad) {

                if (Singleton<InputManager>.instance.padController.isDown(PadController.ControllerButtons.BUTY)) {
                    // The tooltip opens only if none is open and the section's selected page holds
                    // focus.
                    if (!ItemTooltip.IsVisible && ((section.selectedChild).GetComponent<dfControl>()).ContainsFocus) {
                        ((section.selectedChild).GetComponent<PageBuyHeroItemAccesory>()).OnTooltip();
                    }
                }
                else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.LB)) {
                    _currentRibbonIndex--;
                    // Moving left from the first ribbon wraps to the last one. RB does the
                    // reverse.
                    if (_currentRibbonIndex < 0)
                        _currentRibbonIndex = RibbonsScrollPanel.Controls.Count - 1;
                    RibbonsScrollPanel.Controls[_currentRibbonIndex].DoClick();
                }
                else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RB)) {
                    _currentRibbonIndex++;
                    if (_currentRibbonIndex > RibbonsScrollPanel.Controls.Count - 1) {
                        _currentRibbonIndex = 0;
                    }
                    RibbonsScrollPanel.Controls[_currentRibbonIndex].DoClick();
                }


                // Releasing BUTY closes the tooltip that was opened by pressing it.
                if (Singleton<InputManager>.instance.padController.isReleased(PadController.ControllerButtons.BUTY) &&
                    ItemTooltip.IsVisible) {
                    ItemTooltip.Hide();
                }
            }
        }
    }
}
