/*
 * Runs the out-of-game shop screen: a tab strip of panels for hero ownership, skins, items,
 * inventory, restore and redeem, sharing one scroll list of champion buttons and a character
 * preview. Start launches a coroutine that waits until InitDataManager has its data loaded, then
 * hides the skin ribbons, subscribes to panel visibility changes and hides the menu. Show builds
 * the champion buttons once, applies any hero and panel set by ForceOpenHero or ForceOpenSkin,
 * then raises PageChangingEnd, which clears those forced values. Visibility handlers pick the page
 * to initialise and decide whether the champion ribbon stays shown. Skin ribbons are pooled: a
 * hidden ribbon counts as free.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _GUI._Daikon.Core;
using Assets._GUI._Daikon.Menu.Shop;
using Assets._GUI._Daikon.Menu.Shop.Page;
using Assets._GUI._Daikon.Menu.Shop.Panel;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using MatchmakingClient;
using UnityEngine;

namespace _GUI._Daikon.Menu.Champion
{
	using Item = Galmetec.ServerEngine.Client.Model.Item;
	using CharacterRotation = Assets._OutGame.CharacterRotation;
	using Hero = Assets._OutGame.Hero;
	
	public class UIShopMenu : UIMenu
	{
		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so it is null outside this component's lifetime.
		/// </summary>
		public static UIShopMenu instance;

		/// <summary>
		/// When true, LoadChampions does not auto-select buttons and SelectChampion raises
		/// PageChangingEnd instead of PageChanged; UIShopMenu_PageChangingEnd resets it to false.
		/// </summary>
		public static bool DontSelectHeroOnStart;
		public dfPanel BookPanel;
		public dfTabstrip TabStrip;

		/// <summary>
		/// Set at the start of Initialzie so Start never launches the coroutine twice.
		/// </summary>
		private bool _isIinited;

		private int defaultStartTab;

		//CHAMPIONS
		[Header("CHAMPIONS/Initial")]
		public dfScrollPanel ChampionScrollPanel;
		public dfControl ChampionsVerticalRibbon;
		public PanelHero CurrentSkinPanel;
		public UIShopButtonChampion CurrentChampionButton;

        [Header("Bundles/Initial")]
        //BUNDLES
        public dfScrollPanel BundlesScrollPanel;

		//SKINS
		[Header("Skins/Initial")]
		public GameObject SkinRibbonPrefab;
		/// <summary>
		/// Grows through GetRibbon whenever every existing ribbon is visible.
		/// </summary>
		public List<UIShopSkinRibbon> SkinRibbons;

		/// <summary>
		/// Unlike SkinRibbons, this pool never grows; GetHeroRibbon returns null once all are
		/// visible.
		/// </summary>
		public List<UIShopSkinRibbon> HeroRibbons;

		public CharacterRotation characterRotation;

		[Header("PANELS/Initial")]
		public List<PanelHero> SkinsPanels;
		public PanelHeroItems PanelItems;
		public PanelInventory PanelInventory;
		public PanelRestore PanelRestore;
		public PanelReedem PanelReedem;

		[Header("PREFAB/Initial")]
		public GameObject ChampionButtonPrefab;
        public GameObject BundleButtonPrefab;


		private bool heroesLoaded;
		private bool buttonsBundlesLoaded;

		[Header("BUY INVENTORY/Initial")]
		public dfButton HeroesButton;
		public PageBuyInventory ShopPageInventoryExpander;
		public UIShopSection CharacterButtonsSection;

		[Header("BUY REEDEM CODE/Initial")]
		public PageReedemCode ShopPageReedemCode;

		[Header("BUY RESTORE/Initial")]
		public PageBuyRestore ShopPageBuyRestore;
		public dfControl ItemsButton;
		public dfControl RestoreButton;
		public dfControl RedeemButton;

		/// <summary>
		/// Starts as an empty delegate so it can be invoked without a null check.
		/// </summary>
		public Action OnCategoryChanged = () => { };
		public event Action PageChangingEnd;
		/// <summary>
		/// Receives the callback to run after the page turn; the handlers pass PageChangingEnd and
		/// SelectChampion passes PageChangingEnded.
		/// </summary>
		public Action<Action> PageChanged;

		/// <summary>
		/// True from TempHackForList until the next Hide; gates OnCategoryChanged when a hero panel
		/// becomes visible.
		/// </summary>
		private bool _categoriesInited;

		protected override void Awake()
		{
			base.Awake();
			instance = this;
		}

		private void OnDestroy()
		{
			// These two commands are registered by LoadChampions, which Show calls the first time
			// the shop opens.
			DebugConsole.UnRegisterCommand("IAPInit");
			DebugConsole.UnRegisterCommand("IAPFinish");

			if (Control != null)
			{
				Control.IsVisibleChanged -= ShopVisibleChanged;
			}

			// Mirrors the subscriptions made in AddEvents.
			foreach (PanelHero panelHero in SkinsPanels)
			{
				panelHero.Control.IsVisibleChanged -= ShopSkinsPanelVisibleChanged;
			}

			PanelItems.Control.IsVisibleChanged -= ShopSkinsPanelVisibleChanged;
			PanelInventory.Control.IsVisibleChanged -= ShopSkinsPanelVisibleChanged;
			PanelRestore.Control.IsVisibleChanged -= ShopSkinsPanelVisibleChanged;
			PanelReedem.Control.IsVisibleChanged -= ShopSkinsPanelVisibleChanged;

			PageChangingEnd -= UIShopMenu_PageChangingEnd;

			instance = null;
		}

		protected override void Start()
		{
			if (!_isIinited)
				StartCoroutine(Initialzie());

			// Show invokes PageChangingEnd without a null check, so it relies on this subscription
			// having been made.
			PageChangingEnd += UIShopMenu_PageChangingEnd;

			DebugConsole.RegisterCommand("AddReagents", AddReagents);
            DebugConsole.RegisterCommand("ShowProducts", ShowProducts);
		}

		/// <summary>
		/// Forced hero and panel are one-shot: any completed page change discards them.
		/// </summary>
		private void UIShopMenu_PageChangingEnd()
		{
			DontSelectHeroOnStart = false;

			ForcedHero = null;
			ForcedPanel = null;
		}

        public override void Show() {
            base.Show();

            InAppPurchaseManager.instance.RetryDownloading();

            // heroesLoaded is set inside LoadChampions, so buttons are built only on the first
            // Show.
            if (!heroesLoaded) {
                LoadChampions();
            }

            // Forced path: shows the forced hero on the forced panel, then selects the button
            // whose entity name matches that hero.
            if (ForcedPanel != null) {
                CurrentSkinPanel = ForcedPanel;
                CurrentSkinPanel.ShowPageAndRibbons(ForcedHero);
                
                var buttonsArray = ChampionScrollPanel.GetComponentsInChildren<UIShopButtonChampion>();
                HandleSelection(buttonsArray.FirstOrDefault(a => a.hero.GetEntityName() == ForcedHero.GetEntityName()));

            }

            DisableButtonsInOffline();

            // Clears ForcedPanel, ForcedHero and DontSelectHeroOnStart once they have been applied
            // above.
            PageChangingEnd();

            ChampionScrollPanel.Parent.Show();
            TempHackForList();
        }

	    private void DisableButtonsInOffline()
	    {
            // Either a service crash or offline mode disables the three server-backed tabs;
            // otherwise every Show re-enables them.
            if (ServiceManager.ServiceCrash || NetworkManager.isOfflineMode)
            {
                ItemsButton.Disable();
                RestoreButton.Disable();
                RedeemButton.Disable();
            }
            else
            {
                ItemsButton.Enable();
                RestoreButton.Enable();
                RedeemButton.Enable();
            }
	    }

	    public void TempHackForList()
		{
			// Hiding and re-showing the parent before firing OnCategoryChanged; also marks
			// categories as initialised.
			ChampionScrollPanel.Parent.Hide();
			ChampionScrollPanel.Parent.Show();

			OnCategoryChanged();
			_categoriesInited = true;
		}

		public override void Hide()
		{
			base.Hide();
			// Cleared so OnCategoryChanged is not raised by panel visibility until the next Show.
			_categoriesInited = false;

			ForcedPanel = null;
			ForcedHero = null;
		    OutGameCharacterPreview.instance.DisableCamera(true);
		}

		PanelHero ForcedPanel;
		Hero ForcedHero;

		private IEnumerator Initialzie()
		{
			_isIinited = true;

			// Polls once per frame until the data manager exists and reports its data loaded.
			while (PersistentSingleton<InitDataManager>.instance == null || !PersistentSingleton<InitDataManager>.instance.DataLoaded)
			{
				yield return new WaitForEndOfFrame();
			}

			HideRibbons();
			AddEvents();
			// Leaves the menu hidden until a later Show.
			Hide();
		}

		private void AddEvents()
		{
			Control.IsVisibleChanged += ShopVisibleChanged;

			foreach (PanelHero panelHero in SkinsPanels)
			{
				panelHero.Control.IsVisibleChanged += ShopSkinsPanelVisibleChanged;
			}

			PanelItems.Control.IsVisibleChanged += ShopSkinsPanelVisibleChanged;
			PanelInventory.Control.IsVisibleChanged += ShopSkinsPanelVisibleChanged;
			PanelRestore.Control.IsVisibleChanged += ShopSkinsPanelVisibleChanged;
			PanelReedem.Control.IsVisibleChanged += ShopSkinsPanelVisibleChanged;
		}

		void ShopVisibleChanged(dfControl control, bool value)
		{
			// Hiding the shop removes the previewed skin and closes the current panel's page and
			// ribbons.
			if (!value)
			{
				OutGameCharacterPreview.instance.RemoveSkin();
				if (CurrentSkinPanel != null)
					CurrentSkinPanel.HidePageAndRibbons();
			}
		}

		void BundlesVisibleChanged(dfControl control, bool value)
		{
			// On becoming visible, drops the current skin panel and swaps the champion list for
			// the bundle list.
			if (value)
			{
				OutGameCharacterPreview.instance.RemoveSkin();

				if (CurrentSkinPanel != null)
				{
					CurrentSkinPanel.HidePageAndRibbons();
					CurrentSkinPanel = null;
					ChampionScrollPanel.Parent.Hide();
				}

				BundlesScrollPanel.Parent.Show();
			}
		}

		void ShopSkinsPanelVisibleChanged(dfControl control, bool value)
		{
			if (value)
			{
				// While a forced panel is pending, only that panel's visibility counts; other
				// panels turning visible during the tab switch are ignored.
				if (ForcedPanel == null || control.GetComponentInChildren<PanelHero>() == ForcedPanel)
				{
					ChampionScrollPanel.Parent.Show();

					if (CurrentSkinPanel != null)
						CurrentSkinPanel.HidePageAndRibbons();

					PanelItems.HidePageAndRibbons();
					CurrentSkinPanel = control.GetComponent<PanelHero>();

					// Checked in order: inventory, restore and redeem pages hide the champion
					// ribbon; the items panel and hero panels keep it shown.
					if (control.gameObject.GetComponentInChildren<PageBuyInventory>() != null)
					{
						// PageChanged is optional here, so a null handler just skips the page
						// turn.
						if (PageChanged != null)
							PageChanged(PageChangingEnd);

						control.gameObject.GetComponentInChildren<PageBuyInventory>().Init();
						OutGameCharacterPreview.instance.DisableCamera(false);

						ChampionsVerticalRibbon.Hide();
					}
					else if (control.gameObject.GetComponentInChildren<PageBuyRestore>() != null)
					{
						if (PageChanged != null)
							PageChanged(PageChangingEnd);

						control.gameObject.GetComponentInChildren<PageBuyRestore>().Init();
						OutGameCharacterPreview.instance.DisableCamera(false);
						ChampionsVerticalRibbon.Hide();
					}
					else if (control.gameObject.GetComponentInChildren<PageReedemCode>() != null)
					{
						if (PageChanged != null)
							PageChanged(PageChangingEnd);

						OutGameCharacterPreview.instance.DisableCamera(false);
						ChampionsVerticalRibbon.Hide();
					}
					else if (control.GetComponent<PanelHeroItems>() != null)
					{
                        OutGameCharacterPreview.instance.DisableCamera(false);
						ChampionsVerticalRibbon.Show();
						// The items page is filled only once a champion button is selected; with
						// DontSelectHeroOnStart set and nothing chosen, CurrentChampionButton is
						// null here.
						if (CurrentChampionButton != null)
							PanelItems.ShowPageAndRibbons(CurrentChampionButton.hero);
					}
					else
					{
						// Any other panel is a hero panel: it shows the selected champion and,
						// once categories are initialised, refreshes categories.
						ChampionsVerticalRibbon.Show();

						if (CurrentChampionButton != null) 
						    CurrentSkinPanel.ShowPageAndRibbons(CurrentChampionButton.hero);
						if (_categoriesInited)
						{
							OnCategoryChanged();
						}
					}
				}
			}
		}

		private void LoadChampions()
		{
			heroesLoaded = true;
			// Only heroes with IsAvilable get a button; the loop index i is passed to each
			// button's Init.
			List<Hero> OutGameHeroes = PersistentSingleton<InitDataManager>.instance.OutGameHeroes.Where(h => h.IsAvilable).ToList();

			for (int i = 0; i < OutGameHeroes.Count; ++i)
			{
				dfControl control = ChampionScrollPanel.AddPrefab(ChampionButtonPrefab);
				control.gameObject.name = OutGameHeroes[i].GetEntityName();
				UIShopButtonChampion championButton = control.GetComponent<UIShopButtonChampion>();
				
				championButton.Init(OutGameHeroes[i], ChampionButtonSelected, this, CharacterButtonsSection, i);

				// Each button is selected in turn, deselecting the previous one; with heroes A, B
				// and C, C ends as CurrentChampionButton.
				if (!DontSelectHeroOnStart) ChampionButtonSelected(championButton);
			}

			// Layout runs once after all buttons are added rather than per button.
			ChampionScrollPanel.Parent.PerformLayout();
			ChampionScrollPanel.PerformLayout();

			DebugConsole.RegisterCommand("IAPInit", IAPInit);
			DebugConsole.RegisterCommand("IAPFinish", FinishTransaction);
		}

        static object AddReagents(string[] args)
        {
            // Requires exactly two arguments; the second is converted with Convert.ToInt32, which
            // throws on non-numeric text.
            if (args.Length == 2)
            {
                PersistentSingleton<ServiceManager>.instance.Test_AddReagents(Convert.ToInt32(args[1]), (a, t) =>
                {
                    Debug.Log("Reagents added: " + (bool)a);
                    // Reagent totals are refreshed from the callback, after the server responds.
                    ServiceManager.OutGameUserProfile.RefreshReagents();
                });

                return "Send!";
            }

            return "You need to write 1 parameter!";
        }

		object ShowProducts(string[] args)
		{
			foreach (var product in InAppPurchaseManager.instance.DownloadedProducts)
			{
				Debug.Log(product);
			}

			return "END OF PRODUCTS. Total - " +  InAppPurchaseManager.instance.DownloadedProducts.Count;
		}

        void BuyForReagentsCallback(object obj)
        {
            // A null result is treated as a failed purchase.
            if (obj == null)
            {
                Debug.LogError("Error when purchasing item!");
                return;
            }

            Item item = (Item)obj;
            Debug.Log("Purchased - " + item.ItemName);
        }

		public void ForceOpenHero(Hero hero)
		{
			// Forced values are set before switching menus so Show and
			// ShopSkinsPanelVisibleChanged see them.
			ForcedPanel = GetComponentInChildren<PanelHeroOwnership>();
			ForcedHero = hero;

			SelectHeroStrip();
			UIMenuManager.GoToMenu(UIMenuType.ShopMenu);

		    // Hiding and re-showing the tab strip fires visibility changes for the selected tab's
		    // panel.
		    TabStrip.Hide();
		    TabStrip.Show();

			dfGUIManager.SetFocus(TabStrip.Controls[1]);
		}

		public void ForceOpenSkin(Hero hero, string skinName)
		{
			ForcedPanel = GetComponentInChildren<PanelHeroArmors>();
			ForcedHero = hero;

			SelectSkinStrip();
			UIMenuManager.GoToMenu(UIMenuType.ShopMenu);

			TabStrip.Hide();
			TabStrip.Show();

			dfGUIManager.SetFocus(TabStrip.Controls[2]);

			// Matches a ribbon whose product def ID equals skinName, skipping ribbons with no item
			// or product.
			UIShopSkinRibbon ribbon = SkinRibbons.FirstOrDefault(sr => sr != null && sr.RibbonItem != null && sr.RibbonItem.Product != null && sr.RibbonItem.Product.GetProductDefID() == skinName);

			if (ribbon != null)
			{
				CurrentSkinPanel.ShowSkinPageWithoutPageChanging(ribbon.RibbonItem);

				// Raised here because the skin page was shown without a page turn, so no
				// PageChanged callback will clear the forced state.
				PageChangingEnd();
			}
			else
			{
				Debug.LogWarning("Couldn't find skin: " + skinName); 
			}
		}

		public void SelectHeroStrip()
		{
			TabStrip.SelectedIndex = 1;
		}

		public void SelectSkinStrip()
		{
			TabStrip.SelectedIndex = 2;
		}

		object IAPInit(string[] args)
		{
			Prime31.IAP.init("com.fuerogames.twba");
			return null;
		}

		object FinishTransaction(string[] args)
		{
			return "how to finish on adnroid!?";
		}

		public void ChampionButtonSelected(UIShopButtonChampion championButton)
		{
			// Reselecting the current button does nothing.
			if (HandleSelection(championButton))
				return;

			OutGameCharacterPreview.instance.ResetRotation();

			// With no current skin panel, the items panel shows the hero instead.
			if (CurrentSkinPanel == null)
				PanelItems.ShowPageAndRibbons(CurrentChampionButton.hero);
			else
				CurrentSkinPanel.ShowPageAndRibbons(CurrentChampionButton.hero);
		}

		public void SelectChampion(Hero hero, bool turnPage = true)
		{
			// Matches by HeroDefId; if no button matches, nothing is selected but the page event
			// below still fires.
			for (int i = 0; i < ChampionScrollPanel.Controls.Count; i++)
			{
				var control = ChampionScrollPanel.Controls[i];
				var champBtn = control.GetComponent<UIShopButtonChampion>();

				if (champBtn != null && champBtn.hero.HeroDefId == hero.HeroDefId)
				{
					ChampionButtonSelected(champBtn);
					break;
				}
			}

			if (turnPage && !DontSelectHeroOnStart)
				PageChanged(PageChangingEnded);
			else
				PageChangingEnd();
		}

		private bool HandleSelection(UIShopButtonChampion championButton)
		{
			// Returns true when the button is already current, telling callers to skip their work;
			// otherwise swaps the selection and returns false.
			if (CurrentChampionButton == championButton)
				return true;

			if (CurrentChampionButton != null) 
				CurrentChampionButton.Deselect();

			CurrentChampionButton = championButton;
			CurrentChampionButton.Select();
			return false;
		}

		private void LoadBundlesButtons()
		{
			// Runs once; later calls return without adding buttons.
			if (!buttonsBundlesLoaded)
			{
				buttonsBundlesLoaded = true;
				List<EquipmentItem> bundles = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems;

				foreach (EquipmentItem bundle in bundles)
				{
					dfControl control = BundlesScrollPanel.AddPrefab(BundleButtonPrefab);
					UIShopButtonBundle bundleButton = control.GetComponent<UIShopButtonBundle>();
					bundleButton.Init(bundle, BundleButtonSelected);
				}
			}
		}

		public void BundleButtonSelected(UIShopButtonBundle bundleButton)
		{
			if (HandleSelection(bundleButton))
				return;

			OutGameCharacterPreview.instance.ResetRotation();
		}

		/// <summary>
		/// Only compares with the current champion button and never changes the selection.
		/// </summary>
		private bool HandleSelection(UIShopButtonBundle bundleButton)
		{
			if (CurrentChampionButton == bundleButton)
				return true;

			return false;
		}

		public UIShopSkinRibbon GetRibbon()
		{
			// The first hidden ribbon is reused; a new one is instantiated only when none is
			// hidden.
			UIShopSkinRibbon ribbon = SkinRibbons.FirstOrDefault(a => !a.Control.IsVisible);

			if (ribbon == null)
			{
				ribbon = (Instantiate(SkinRibbonPrefab) as GameObject).GetComponent<UIShopSkinRibbon>();
				SkinRibbons.Add(ribbon);
			}

			return ribbon;
		}

		public UIShopSkinRibbon GetHeroRibbon()
		{
			UIShopSkinRibbon ribbon = HeroRibbons.FirstOrDefault(a => !a.Control.IsVisible);

			if (ribbon == null)
			{
				// Logs an error and returns null when every hero ribbon is visible.
				Debug.LogError("No enought Ribbons!");
			}

			return ribbon;
		}

		public void PoolRibbon(UIShopSkinRibbon ribbon)
		{
			// Returning a ribbon to the pool just hides it, which makes GetRibbon and
			// GetHeroRibbon treat it as free.
			ribbon.Control.Hide();
		}

		private void HideRibbons()
		{
			foreach (UIShopSkinRibbon ribbon in SkinRibbons)
			{
				ribbon.Control.Hide();
			}
		}

		public void PageChangingEnded()
		{
			// Null-safe way to raise PageChangingEnd, used as a callback for PageChanged.
			if (PageChangingEnd != null)
				PageChangingEnd();
		}
	}
}
