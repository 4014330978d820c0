/*
 * Runs a shop panel that lists one hero's products as a scrollable column of ribbons next to a
 * product page. The Initialize coroutine waits until InitDataManager reports its data loaded, then
 * forwards the control's visibility changes to the Show and Hide hooks. ShowPageAndRibbons returns
 * the old ribbons to the shop menu's pool, lets the subclass build new ones through ShowRibbons,
 * then selects the first ribbon and opens SkinPage for it. A ribbon click goes through
 * ShowSkinPage, which raises the menu's PageChanged event, moves the selection and fills the page.
 * When the menu reports that the page change has ended, ShowSkinPreview starts a preview load, and
 * OnLoadSkin turns the preview camera on only if this panel is still visible and current.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using Assets._GUI._Daikon.Menu.Shop.Page;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;
using _GUI._Daikon.Menu.Champion;

namespace Assets._GUI._Daikon.Menu.Shop.Panel
{
    using Hero = Assets._OutGame.Hero;
    public abstract class PanelHero : Panel
    {
        /// <summary>
        /// Sprite names for the ribbon background, chosen per proficiency tier by
        /// GetRibbonTierSpriteName.
        /// </summary>
        public string ribbonGold;
        public string ribbonSilver;
        public string ribbonSteel;
        
        public dfScrollPanel RibbonsScrollPanel;
        /// <summary>
        /// Ribbons now on screen, in the order LoadRibbons added them; ClearRibbons gives each back
        /// to the pool and swaps in a new empty list.
        /// </summary>
        public List<UIShopSkinRibbon> RibbonsList;
        /// <summary>
        /// Ribbon last marked selected; ChangeRibbonSelection deselects it before it marks the next
        /// one.
        /// </summary>
        protected UIShopSkinRibbon selectedRibbon;
        public PageBuyHero SkinPage;

        /// <summary>
        /// Sprite names passed to SkinPage to match the product's tier, chosen by
        /// GetCircleTierSpriteName.
        /// </summary>
        public string circleGold;
        public string circleSilver;
        public string circleSteel;

        public UIShopMenu ShopMenu;
        /// <summary>
        /// Set at the start of Initialize, so Start does not start the coroutine a second time.
        /// </summary>
        private bool _isIinited = false;
        public GameObject SkinPreloader;

        /// <summary>
        /// Position used by pad navigation through SelectPreviousRibbon and SelectNextRibbon;
        /// ClearRibbons resets it to 0.
        /// </summary>
        private int _currentRibbonIndex = 0;

        /// <summary>
        /// The PageChangingEnd subscription is what triggers the preview load after a page
        /// transition.
        /// </summary>
        private void Start()
        {
          if (!_isIinited)
            StartCoroutine(Initialize());
          ShopMenu.PageChangingEnd += OnPageChangingEnd;
        }

        /// <summary>
        /// Removes the handler that Start added to the shop menu.
        /// </summary>
        private void Destroy()
        {
            ShopMenu.PageChangingEnd -= OnPageChangingEnd;
        }

        /// <summary>
        /// Polls once per frame until the data manager exists and has loaded, so Show and Hide are
        /// never wired up before the data is ready.
        /// </summary>
        protected IEnumerator Initialize()
        {
            _isIinited = true;
            while (InitDataManager.instance == null || !InitDataManager.instance.DataLoaded)
            {
                yield return new WaitForEndOfFrame();
            }

            GetComponent<dfControl>().IsVisibleChanged += SkinsPanelVisibleChanged;
            this.Initialize2();
        }

        /// <summary>
        /// Sends the dfControl visibility change to the virtual Show or Hide hook that subclasses
        /// override.
        /// </summary>
        protected void SkinsPanelVisibleChanged(dfControl control, bool value)
        {
            if (value)
            {
                this.Show();
            }
            else
            {
                this.Hide();
            }
        }

        public virtual void Show()
        {
        }

        public virtual void Hide()
        {
        }

        protected void Initialize2()
        {
            SkinPage.Control.Hide();
        }

        /// <summary>
        /// Subclasses fill RibbonsList for the hero here, normally by calling LoadRibbons.
        /// </summary>
        protected abstract void ShowRibbons(Hero hero);

        /// <summary>
        /// Clearing first returns the previous hero's ribbons to the pool and resets the pad index
        /// before the new ribbons are built and the first one is selected.
        /// </summary>
        public void ShowPageAndRibbons(Hero hero, bool turnPage = true)
        {
            ClearRibbons();

            this.ShowRibbons(hero);

            HandlePage(turnPage);
        }

        /// <summary>
        /// With turnPage true the first ribbon is opened through ShowSkinPage, which raises
        /// PageChanged; with false the page opens without the event. An empty list hides the page.
        /// In every case the preview camera is turned off and the preloader is shown until
        /// OnLoadSkin runs.
        /// </summary>
        protected void HandlePage(bool turnPage = true)
        {
          UIShopSkinRibbon firstRibbon = GetFirstRibbon();

            if (firstRibbon != null)
            {
                firstRibbon.Select();

                if (turnPage)
                {
                    ShowSkinPage(firstRibbon.RibbonItem);
                }
                else
                {
                    ShowSkinPageWithoutPageChanging(firstRibbon.RibbonItem);
                }
            }
            else
            {
                HideSkinPage();
            }

            OutGameCharacterPreview.instance.DisableCamera(false);
            SkinPreloader.gameObject.SetActive(true);
        }

        private void HideSkinPage()
        {
            SkinPage.Control.Hide();
        }

        public void HidePageAndRibbons()
        {
            ClearRibbons();
            HideSkinPage();
        }

        /// <summary>
        /// Every pooled ribbon goes back to the shop menu before the list reference is replaced.
        /// </summary>
        private void ClearRibbons()
        {
            _currentRibbonIndex = 0;
            foreach (var ribbon in RibbonsList)
            {
                this.ShopMenu.PoolRibbon(ribbon);
            }

            RibbonsList = new List<UIShopSkinRibbon>();
        }

        protected UIShopSkinRibbon GetFirstRibbon()
        {
            return RibbonsList.Count > 0 ? RibbonsList[0] : null;
        }

        /// <summary>
        /// Adds ribbons tier by tier from Tier3 down to Tier0, keeping input order within each
        /// tier. Items whose tier is none of these four get no ribbon. Each ribbon sends its clicks
        /// to ShowSkinPage.
        /// </summary>
        protected virtual void LoadRibbons(List<UIShopSkinsRibbonItem> equipmentItems)
        {
            EquipmentItemProficiencyTier[] loadOrder = new[]
                                                          {
                                                              EquipmentItemProficiencyTier.Tier3, 
                                                              EquipmentItemProficiencyTier.Tier2, 
                                                              EquipmentItemProficiencyTier.Tier1,
                                                              EquipmentItemProficiencyTier.Tier0
                                                          };
            int counter = 0;


            foreach (EquipmentItemProficiencyTier tier in loadOrder)
            {
                foreach (var equipmentItem in equipmentItems.Where(item => item.Product.GetProficiencyTier() == tier))
                {
                    UIShopSkinRibbon ribbon = this.ShopMenu.GetRibbon();
                    ribbon.transform.localScale = Vector3.one;
                    RibbonsScrollPanel.AddControl(ribbon.Control);
                    RibbonsList.Add(ribbon);
                    ribbon.Control.Show();
                    // The post-increment gives ZOrder the old value and Init the new one, so with
                    // three items the ZOrders are 0, 1, 2 and the labels are 1, 2, 3.
                    ribbon.Control.ZOrder = counter++;
                    string ribbonTierSpriteName = GetRibbonTierSpriteName(equipmentItem.Product.GetProficiencyTier());
                    ribbon.Init(ribbonTierSpriteName, equipmentItem, ShowSkinPage, counter);
                }
            }
        }

        /// <summary>
        /// Raises PageChanged first, then opens the page, then hides the preview until the new
        /// model loads.
        /// </summary>
        protected virtual void ShowSkinPage(UIShopSkinsRibbonItem ribbonItem)
        {
            InvokePageChanged();
            OpenNewPage(ribbonItem);
            OutGameCharacterPreview.instance.DisableCamera(false);
            SkinPreloader.SetActive(true);
        }

        public virtual void ShowSkinPageWithoutPageChanging(UIShopSkinsRibbonItem ribbonItem)
        {
            OpenNewPage(ribbonItem);

            OutGameCharacterPreview.instance.DisableCamera(false);
            SkinPreloader.SetActive(true);
        }

        /// <summary>
        /// Selects the ribbon, shows the page, then fills it with the product and its tier circle.
        /// </summary>
        protected void OpenNewPage(UIShopSkinsRibbonItem ribbonItem)
        {
            ChangeRibbonSelection(ribbonItem);

            LoadPage();

            InitPage(ribbonItem.Product);
        }

        /// <summary>
        /// Starts the preview only when this panel is the menu's current one and a hero button with
        /// a hero is selected; it uses the product that the page currently holds.
        /// </summary>
        protected virtual void OnPageChangingEnd()
        {
            if (this.ShopMenu.CurrentSkinPanel == this
                   && SkinPage != null
                   && ShopMenu.CurrentChampionButton != null
                   && ShopMenu.CurrentChampionButton.hero != null)
            {
                this.ShowSkinPreview(SkinPage.CurrentProduct.Product, ShopMenu.CurrentChampionButton.hero);
            }
        }

        /// <summary>
        /// Passes the menu's PageChangingEnded callback to subscribers; it does nothing when there
        /// is no subscriber or while UIShopMenu.DontSelectHeroOnStart is set.
        /// </summary>
        protected void InvokePageChanged()
        {
          if (ShopMenu.PageChanged != null)
          {
            if (!UIShopMenu.DontSelectHeroOnStart) {
              ShopMenu.PageChanged(this.ShopMenu.PageChangingEnded);
            }
          }
        }

        /// <summary>
        /// Показывает страницу внутри панели
        /// </summary>
        protected void LoadPage()
        {
            SkinPage.Control.Show();
        }

        /// <summary>
        /// Конфигурирует страницу для показа
        /// </summary>
        protected void InitPage(IOutGameShopProduct product)
        {
            string circleTierSpriteName = GetCircleTierSpriteName(product.GetProficiencyTier());
            SkinPage.Initialize(product, circleTierSpriteName);
        }

        protected void ChangeRibbonSelection(UIShopSkinsRibbonItem product)
        {
            if (selectedRibbon != null)
            {
                selectedRibbon.Deselect();
            }

            // First throws InvalidOperationException if no ribbon in RibbonsList holds this item.
            selectedRibbon = RibbonsList.First(a => a.RibbonItem == product);
            selectedRibbon.Select();
        }

        /// <summary>
        /// The base version only shows the preloader; subclasses also start the model download.
        /// </summary>
        protected virtual void ShowSkinPreview(IOutGameShopProduct product, Hero hero)
        {
            SkinPreloader.SetActive(true);
        }

        /// <summary>
        /// Download callback: if the panel is hidden or another panel is current, the camera stays
        /// off and the preloader stays up; otherwise the preloader hides and the camera turns on.
        /// </summary>
        protected virtual void OnLoadSkin(GameObject skin, GameObject weapon, object objInfo)
        {
            if (Control.IsVisible == false || ShopMenu.CurrentSkinPanel != this )
            {
                OutGameCharacterPreview.instance.DisableCamera(false);
            }
            else
            {
                SkinPreloader.SetActive(false);
                OutGameCharacterPreview.instance.EnableCamera();
            }
        }

        /// <summary>
        /// Tier3 and Tier2 both map to gold. Any other tier returns an empty string, which
        /// UIShopSkinRibbon.Init treats as "keep the current sprite".
        /// </summary>
        protected string GetRibbonTierSpriteName(EquipmentItemProficiencyTier proficiencyTier)
        {
            switch (proficiencyTier)
            {
                case EquipmentItemProficiencyTier.Tier3:
                    return ribbonGold;
                case EquipmentItemProficiencyTier.Tier2:
                    return ribbonGold;
                case EquipmentItemProficiencyTier.Tier1:
                    return ribbonSilver;
                case EquipmentItemProficiencyTier.Tier0:
                    return ribbonSteel;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Steps back and wraps around: from index 0 with four ribbons it goes to 3. It reads the
        /// ribbon from the scroll panel's Controls, so that list must be in the same order as
        /// RibbonsList. The click is ignored if that ribbon is already selected.
        /// </summary>
        public void SelectPreviousRibbon()
        {
            _currentRibbonIndex--;
            if (_currentRibbonIndex < 0)
            {
                _currentRibbonIndex = RibbonsList.Count - 1;
            }
            var cButton = RibbonsScrollPanel.Controls[_currentRibbonIndex].GetComponent<UIShopSkinRibbon>();
            if (cButton == null)
            {
                Debug.LogError("No UIShopSkinRibbon component!");
                return;
            }
            cButton.Click();
            RibbonsScrollPanel.MoveToIndex(_currentRibbonIndex);
        }

        /// <summary>
        /// Steps forward and wraps around: from the last index it returns to 0, then clicks and
        /// scrolls the same way as SelectPreviousRibbon.
        /// </summary>
        public void SelectNextRibbon()
        {
            _currentRibbonIndex++;
            if (_currentRibbonIndex > RibbonsList.Count - 1)
            {
                _currentRibbonIndex = 0;
            }
            var cButton = RibbonsScrollPanel.Controls[_currentRibbonIndex].GetComponent<UIShopSkinRibbon>();
            if (cButton == null)
            {
                Debug.LogError("No UIShopSkinRibbon component!");
                return;
            }
            cButton.Click();
            RibbonsScrollPanel.MoveToIndex(_currentRibbonIndex);
        }

        /// <summary>
        /// Pad purchase actions that forward to the page currently shown.
        /// </summary>
        public void BuyForInGameCash()
        {
            SkinPage.BuyForInGameCash();
        }

        public void BuyForMoney()
        {
            SkinPage.BuyForMoney();
        }

        /// <summary>
        /// Unlike the ribbon mapping, the default here returns steel, which covers Tier0 and any
        /// unlisted tier.
        /// </summary>
        protected virtual string GetCircleTierSpriteName(EquipmentItemProficiencyTier proficiencyTier)
        {
            switch (proficiencyTier)
            {
                case EquipmentItemProficiencyTier.Tier3:
                    return circleGold;
                case EquipmentItemProficiencyTier.Tier2:
                    return circleGold;
                case EquipmentItemProficiencyTier.Tier1:
                    return circleSilver;
                default:
                    return circleSteel;
            }
        }
    }
}
