/*
 * Runs the main menu's front screen: two news panels (top and bottom), the free-rotation hero
 * buttons, the offline notice and gamepad focus on the Play button. Each panel shows one instance
 * spawned from its prefab list, and the overlay's news1/news2 labels are filled from that
 * instance's NewsPrefabSettings. The panels change in three ways: Show loads a random pair,
 * NewsCounter advances both on a random timer, and vertical flicks advance one side. All three
 * share firstNewsCurrentNews, secondNewsCurrentNews and rotateCoroutineTimer. The overlay is only
 * created in Start, and every news load and rotation goes through it.
 */
#define DEBUG_CONSOLE

using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Assets._GUI._Daikon;
using Assets._GUI._Daikon.Menu;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using Assets._Manager;
using _GUI._Daikon.Core;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu.Champion;
using _GUI._Daikon.Menu.Profile;

namespace _GUI._Daikon.Menu
{
	using Item = Galmetec.ServerEngine.Client.Model.Item;
	public class UINewsMenu : UIMenu
	{
        /// <summary>
        /// Set in Start and cleared in OnDestroy, so the static EnableShop console command only
        /// works between those two calls.
        /// </summary>
        public static UINewsMenu instance;

		public dfControl PlayButton;
		public dfControl ProfileButton;
		public dfControl LeaderboardsButton;
		public dfControl ShopButton;
		public dfControl SettingsButton;
		public dfControl buttonsContainer;
		public dfControl newsImagesContainer;

		public _GUI._Daikon.Menu.Profile.UICharacterMenu CharacterMenu;
		public List<dfButton> HeroButtons;

		public Camera news1Camera;
		public Camera news2Camera;
		/// <summary>
		/// Becomes true only when the offline popup's close callback runs, so the popup comes back
		/// on each Show until the player closes it once.
		/// </summary>
		private bool displayedOfflinePopup;
		private bool displayedOverflowPopup;

		/// <summary>
		/// Spawned once in Start and parented to the common layout; OnDestroy destroys the copy
		/// stored in newsOverlay.
		/// </summary>
		public NewsOverlay newsOverlayPrefab;
		private NewsOverlay newsOverlay;

		public List<GameObject> newsTopPrefabs;
		public List<GameObject> newsBottomPrefabs;
		public RenderTexture renderTextureTop;
		public RenderTexture renderTextureBottom;
		/// <summary>
		/// Bounds in seconds for each automatic rotation interval; NewsCounter draws a new value
		/// from this range after every rotation.
		/// </summary>
		public float minRandomTime = 5;
		public float maxRandomTime = 8;
		/// <summary>
		/// Indexes into newsTopPrefabs and newsBottomPrefabs for the news currently shown, or about
		/// to be loaded once a rotation tween calls back.
		/// </summary>
		private int firstNewsCurrentNews = 0;
		private int secondNewsCurrentNews = 0;

		/// <summary>
		/// Built once by InitRotationCharacters from the server rotation list, in rotation order,
		/// so entry i matches HeroButtons[i].
		/// </summary>
		private List<HeroInitValues> heroesInRotation;
		private bool rotationInited = false;

		private GameObject currentTopNews = null;
		private GameObject currentBottomNews = null;

		public Transform news1TransformParent;
		public Transform news2TransformParent;
		/// <summary>
		/// Seconds of visible time since the last rotation; Show and both flick handlers reset it,
		/// which postpones the next automatic rotation.
		/// </summary>
		private float rotateCoroutineTimer;


		/// <summary>
		/// Each opening reactivates the preview cameras and the overlay, rechecks offline state and
		/// focus, re-lays out for the current aspect ratio and loads a random news pair.
		/// </summary>
		public override void Show()
		{
			base.Show();
			InitRotationCharacters();
			OfflineNotification();
			FocusPlayButton();

			if (newsOverlay != null)
				newsOverlay.Show();

			if (news1Camera != null)
				news1Camera.gameObject.SetActive(true);

			if (news2Camera != null)
				news2Camera.gameObject.SetActive(true);

			OnAspectRatioChange();

			// Random.Range with int arguments excludes the maximum, so both picks are valid
			// indexes; LoadNews still changes the top pick if its name matches the bottom one.
			LoadNews(UnityEngine.Random.Range(0, newsTopPrefabs.Count), UnityEngine.Random.Range(0, newsBottomPrefabs.Count));
			rotateCoroutineTimer = 0;
		}



		/// <summary>
		/// Called through SwitchUp once the top tween wants new content; the index is wrapped with
		/// a modulo, so a count of 3 turns a request for 3 into 0.
		/// </summary>
		private void LoadNewsTop(int news)
		{
			// set news
			firstNewsCurrentNews = news % newsTopPrefabs.Count;

            // Skips forward past any top prefab that shares its name with the current bottom one,
            // so both panels never show the same news; for example, if top[1] and bottom[1] are
            // both named alike, top moves to 2.
            while (newsTopPrefabs[firstNewsCurrentNews].name == newsBottomPrefabs[secondNewsCurrentNews].name)
		        firstNewsCurrentNews = (firstNewsCurrentNews + 1) % newsTopPrefabs.Count;
			
			// destroy current one
			if (currentTopNews != null)
				Destroy(currentTopNews);

			// instantiate new one
            currentTopNews = Instantiate(newsTopPrefabs[firstNewsCurrentNews], new Vector3(1000, 1000, 1000) + news1TransformParent.position, Quaternion.identity) as GameObject;
			
			// The settings are read from the new instance, not the prefab, and supply the
			// localization keys for the overlay's two labels.
			NewsPrefabSettings settings = currentTopNews.GetComponent<NewsPrefabSettings>();

			newsOverlay.news1.Setup(settings.TopLabelLocalizationKey, settings.BottomLabelLocalizationKey);
		    // Assigning transform.parent keeps the world position picked at Instantiate, so the
		    // spawn offset survives parenting.
		    currentTopNews.transform.parent = news1TransformParent;
		}

		/// <summary>
		/// Mirror of LoadNewsTop for the bottom panel: it wraps the index, then skips only the
		/// bottom index past a name clash with the current top news.
		/// </summary>
		private void LoadNewsBottom(int news)
		{
			// set news
			secondNewsCurrentNews = news % newsBottomPrefabs.Count;

            while (newsTopPrefabs[firstNewsCurrentNews].name == newsBottomPrefabs[secondNewsCurrentNews].name)
		        secondNewsCurrentNews = (secondNewsCurrentNews + 1) % newsBottomPrefabs.Count;
			
			// destroy current one
			if (currentBottomNews != null)
				Destroy(currentBottomNews);

			// instantiate new one
            currentBottomNews = Instantiate(newsBottomPrefabs[secondNewsCurrentNews], new Vector3(-1000, 1000, 1000) + news2TransformParent.position, Quaternion.identity) as GameObject;
			
			NewsPrefabSettings settings = currentBottomNews.GetComponent<NewsPrefabSettings>();

			newsOverlay.news2.Setup(settings.TopLabelLocalizationKey, settings.BottomLabelLocalizationKey);
			currentBottomNews.transform.parent = news2TransformParent;
		}

		/// <summary>
		/// Loads both panels at once without rotation. Unlike the single-side loaders it does not
		/// wrap the indexes, so callers pass values already in range: random ones from Show, or the
		/// current ones from UpdateNews.
		/// </summary>
		private void LoadNews(int newsTop, int newsBottom) {    
			// set news
			firstNewsCurrentNews = newsTop;
			secondNewsCurrentNews = newsBottom;

			//check for name duplicity
			while (newsTopPrefabs[firstNewsCurrentNews].name == newsBottomPrefabs[secondNewsCurrentNews].name)
				firstNewsCurrentNews = (firstNewsCurrentNews + 1) % newsTopPrefabs.Count;

			while (newsTopPrefabs[firstNewsCurrentNews].name == newsBottomPrefabs[secondNewsCurrentNews].name)
				secondNewsCurrentNews = (secondNewsCurrentNews + 1) % newsBottomPrefabs.Count;
			
			// destroy current one
			if (currentTopNews != null)
				Destroy(currentTopNews);

			// Both old instances go before the new pair is spawned, so at most one instance per
			// panel exists after this call.
			if (currentBottomNews != null)
				Destroy(currentBottomNews);

			// instantiate new news prefabs off screen, then move them to current transform of the camera
            currentTopNews = Instantiate(newsTopPrefabs[firstNewsCurrentNews], new Vector3(1000, 1000, 1000) + news1TransformParent.position, Quaternion.identity) as GameObject;
            currentTopNews.transform.parent = news1TransformParent;
			
            currentBottomNews = Instantiate(newsBottomPrefabs[secondNewsCurrentNews], new Vector3(-1000, 1000, 1000) + news2TransformParent.position, Quaternion.identity) as GameObject;
			currentBottomNews.transform.parent = news2TransformParent;

			// setup news overlay items
			NewsPrefabSettings settingsTop = currentTopNews.GetComponent<NewsPrefabSettings>();
			NewsPrefabSettings settingsBottom = currentBottomNews.GetComponent<NewsPrefabSettings>();

			// Each label pair takes both keys from its own panel's settings.
			newsOverlay.news1.Setup(settingsTop.TopLabelLocalizationKey, settingsTop.BottomLabelLocalizationKey);
			newsOverlay.news2.Setup(settingsBottom.TopLabelLocalizationKey, settingsBottom.BottomLabelLocalizationKey);
		}
		
		/// <summary>
		/// Besides hiding the overlay and news cameras, this turns off the character preview and
		/// its dust, which InitRotationCharacters turns on.
		/// </summary>
		public override void Hide()
		{
			base.Hide();

			if (newsOverlay != null)
				newsOverlay.Hide();

			if (news1Camera != null)
				news1Camera.gameObject.SetActive(false);

			if (news2Camera != null)
				news2Camera.gameObject.SetActive(false);

			OutGameCharacterPreview.instance.gameObject.SetActive(false);
			OutGameCharacterPreview.instance.NewsDust.SetActive(false);
		}

		/// <summary>
		/// With a loaded profile and inventory, CheckInventory both enables Play and focuses it on
		/// a pad; without them only pad focus is set and Play's enabled state is left alone.
		/// </summary>
		public void FocusPlayButton()
        {
            if (ServiceManager.OutGameUserProfile != null && ServiceManager.OutGameUserProfile.Inventory != null)
            {
                CheckInventory();
            }
            else
            {
                if (InputManager.InputType == InputType.Pad)
                {
                    SetFocusOnPlayButton();
                }
            }
        }

	    private void SetFocusOnPlayButton()
	    {
            // An open daily reward window takes the pad focus first, so its claim button is
            // selected before Play.
            if (Assets._GUI._Daikon.Menu.DailyReward.DailyRewardMenu.instance != null && Assets._GUI._Daikon.Menu.DailyReward.DailyRewardMenu.instance.IsVisible)
            {
                Assets._GUI._Daikon.Menu.DailyReward.DailyRewardMenu.instance.FocusClaimButton();
            }
            else
            {
                PlayButton.Focus();
            }
	    }

		private void OfflineNotification()
		{
            // A service crash and offline mode are handled alike: leaderboards are disabled, and
            // enabled again on any later Show once neither holds.
            if (ServiceManager.ServiceCrash || NetworkManager.isOfflineMode)
            {
                LeaderboardsButton.Disable();

                if (!displayedOfflinePopup)
                {
                    UITutorialPopup.instance.ShowPopupProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_OFFLINE_TWEAK_PROFICIENCIES), DialogSize.Medium, OnCloseOfflinePopup, DialogType.OneOkButton);
                }
            }
            else
            {
                LeaderboardsButton.Enable();
            }

		}

		private void OnCloseOverflowPopup(bool dontshowagain)
		{
			displayedOverflowPopup = true;
		}

		private void OnCloseOfflinePopup(bool dontshowagain)
        {
            displayedOfflinePopup = true;
        }

		/// <summary>
		/// Subscribes to input-type changes and failed social logins; OnDestroy removes both
		/// handlers.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
		    InputManager.onInputTypeChanged += OnInputTypeChanged;

            if (PersistentSingleton<SocialManager>.instance != null)
            {
                PersistentSingleton<SocialManager>.instance.LoginFailedAction += OnLoginFailedAction;
            }
        }

	    /// <summary>
	    /// Switching to a pad refocuses Play (or the daily claim button); any other input type
	    /// drops the Play focus.
	    /// </summary>
	    private void OnInputTypeChanged(InputType type)
	    {
	        if (type == InputType.Pad)
	        {
	            FocusPlayButton();
	        }
	        else
	        {
	            PlayButton.Unfocus();
	        }
	    }

        private void OnLoginFailedAction()
        {
            FocusPlayButton();
        }

		/// <summary>
		/// Setup order matters here: the overlay must exist before OnAspectRatioChange positions it
		/// and before InitNews loads news into its labels.
		/// </summary>
		protected override void Start()
        {
			base.Start();

			newsOverlay = Instantiate(newsOverlayPrefab) as NewsOverlay;
			newsOverlay.transform.parent = PersistentSingleton<LayoutManager>.instance.currentCommonLayout.transform;
			// The prefab's world position is reused as the local position under the layout.
			newsOverlay.transform.localPosition = newsOverlayPrefab.transform.position;
			
			Control.SizeChanged += OnSizeChange;
			OnAspectRatioChange();

			// instance is assigned only here, after the overlay exists, so code reaching
			// UINewsMenu.instance can rely on the overlay being there.
			instance = this;

			InitNews();

            DebugConsole.RegisterCommand("enableshop", EnableShop);

			PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve += UserProfileReceived;

			// The news cameras stay off until Show turns them on.
			if (news1Camera != null)
				news1Camera.gameObject.SetActive(false);
			
			if (news2Camera != null)
				news2Camera.gameObject.SetActive(false);

			// Runs for the object's whole life but only counts time while the menu is visible.
			StartCoroutine(NewsCounter());

            // NEWS GESTURE HANDLERS
            news1TransformParent.gameObject.GetComponentInChildren<dfFlickGesture>().FlickGesture += delegate(dfFlickGesture gesture) {Flick1((gesture.CurrentPosition - gesture.StartPosition).normalized); };
            // Each gesture is reduced to a unit vector from start to current position; the flick
            // handlers look only at its y part.
            news2TransformParent.gameObject.GetComponentInChildren<dfFlickGesture>().FlickGesture += delegate(dfFlickGesture gesture) {Flick2((gesture.CurrentPosition - gesture.StartPosition).normalized); };
            StartCoroutine(DelayedUpdateForControlNavigationReferences());
        }

        /// <summary>
        /// Navigation links are set by polling: after the first frame it checks every 0.1 seconds
        /// until the header, the mini friends menu and all three ControlNavigation components
        /// exist, then wires them once.
        /// </summary>
        private IEnumerator DelayedUpdateForControlNavigationReferences()
        {
            yield return new WaitForEndOfFrame();
            ControlNavigation topNewsCN = null;
            ControlNavigation resourceCN = null;
            ControlNavigation miniFriendsCN = null;
            while (true)
            {
                if (UIHeader.instance != null && UIMiniFriendsMenu.instance != null)
                {
                    topNewsCN = news1TransformParent.GetComponentInChildren<ControlNavigation>();
                    resourceCN = UIHeader.instance.resourceMain.GetComponentInParent<ControlNavigation>();
                    miniFriendsCN = UIMiniFriendsMenu.instance.ShowMiniFriendsButton.GetComponent<ControlNavigation>();
                    if (topNewsCN != null && resourceCN != null && miniFriendsCN != null)
                        break;
                }
                yield return new WaitForSeconds(0.1f);
            }

            // Links top news, mini friends button and header resource control both ways, so a pad
            // can move up from the news to friends, left from friends to resources and down from
            // either onto the news.
            topNewsCN.SelectOnUp = miniFriendsCN.Control;
            miniFriendsCN.SelectOnDown = topNewsCN.Control;
            miniFriendsCN.SelectOnLeft = resourceCN.Control;
            resourceCN.SelectOnRight = miniFriendsCN.Control;
            resourceCN.SelectOnDown = topNewsCN.Control;
        }

        /// <summary>
        /// Only mostly vertical flicks count, meaning the normalized y must reach about 0.8 either
        /// way, and they are ignored while the top tween is still playing so a second swipe cannot
        /// stack a rotation.
        /// </summary>
        private void Flick1(Vector2 direction)
        {
            if ( (direction.y < 0.8 && direction.y > -0.8) || newsOverlay.news1.tweenComponent.IsPlaying)
				return;

			rotateCoroutineTimer = 0;

			// The index is advanced before Rotate, so when the tween calls SwitchUp it loads the
			// next news; with 4 prefabs, index 3 wraps to 0.
			firstNewsCurrentNews = (firstNewsCurrentNews + 1) % newsTopPrefabs.Count;
			// An upward flick passes true and a downward one false; the automatic rotation always
			// passes true.
			if (direction.y > 0.8)
				newsOverlay.news1.Rotate(SwitchUp, true);
			else if (direction.y < -0.8)
				newsOverlay.news1.Rotate(SwitchUp, false);
		}

		/// <summary>
		/// Same as Flick1, but for the bottom panel, its tween and SwitchDown.
		/// </summary>
		private void Flick2(Vector2 direction)
        {
            if ((direction.y < 0.8 && direction.y > -0.8) || newsOverlay.news2.tweenComponent.IsPlaying)
				return;
			rotateCoroutineTimer = 0;

			secondNewsCurrentNews = (secondNewsCurrentNews + 1) % newsBottomPrefabs.Count;
			if (direction.y > 0.8)
				newsOverlay.news2.Rotate(SwitchDown, true);
			else if (direction.y < -0.8)
				newsOverlay.news2.Rotate(SwitchDown, false);
		}
			
		/// <summary>
		/// Removes every handler this menu added to longer-lived objects, destroys the overlay it
		/// spawned and clears the static instance.
		/// </summary>
		void OnDestroy()
		{
            if (PersistentSingleton<ServiceManager>.instance != null)
			    PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve -= UserProfileReceived;

			Inventory.OnUserItemsRecieve -= UserItemsRecieve;
            InputManager.onInputTypeChanged -= OnInputTypeChanged;
            if (PersistentSingleton<SocialManager>.instance != null)
            {
                PersistentSingleton<SocialManager>.instance.LoginFailedAction -= OnLoginFailedAction;
            }
            // Both Click and MouseDown handlers are removed from the hero buttons;
            // InitRotationCharacters adds only MouseDown.
            foreach (var item in HeroButtons)
            {
                item.Click -= OnClickFreeRotation;
            }
            for (var i = 0; i < HeroButtons.Count; i++)
            {
                HeroButtons[i].MouseDown -= OnClickFreeRotation;
            }

			if (newsOverlay != null)
			{
				Destroy(newsOverlay.gameObject);
				newsOverlay = null;
			}

            if (Assets._GUI._Daikon.Menu.DailyReward.DailyRewardMenu.instance != null)
            {
                Assets._GUI._Daikon.Menu.DailyReward.DailyRewardMenu.instance.DestroyDaily();
            }

            instance = null;
		}

        /// <summary>
        /// Item updates are only listened for after a profile arrives; each later items event
        /// enables Play through CheckInventory.
        /// </summary>
        private void UserProfileReceived(UserProfile obj)
        {
            Inventory.OnUserItemsRecieve += UserItemsRecieve;
        }

        private void UserItemsRecieve(List<Item> items, List<Item> list)
        {
            CheckInventory();
        }

        /// <summary>
        /// Play is enabled here once inventory data is present, then focused when a pad is in use.
        /// </summary>
        private void CheckInventory()
        {
            PlayButton.IsEnabled = true;

            if (InputManager.InputType == InputType.Pad)
            {
                SetFocusOnPlayButton();
            }
        }

		/// <summary>
		/// Skipped outside play mode. Otherwise news is reloaded from the current indexes now and
		/// again on every Localized event, so label keys are resolved in the new language.
		/// </summary>
		private void InitNews()
        {
            if (!Application.isPlaying)
                return;
            
			Control.Localized += (dfControl control, dfMouseEventArgs mouseEvent) => {
				UpdateNews();
			};
				
			UpdateNews();
		}
			
		private void OnSizeChange(dfControl dfControl, Vector2 value)
		{
			OnAspectRatioChange();	
		}

		/// <summary>
		/// Moves the buttons and news containers horizontally by cubic fits of the camera aspect
		/// ratio; at 16:9 (ratio about 1.778) displ comes to about 225 and up to about 1025.
		/// </summary>
		private void OnAspectRatioChange()
		{
            float ratio;
            // current is null when called from editor
		    if (Camera.current != null)
		    {
		        ratio = Camera.current.aspect;
		    }
		    else
		    {
		        // Without a current camera, the render camera of the first active GUI manager
		        // supplies the ratio.
		        ratio = dfGUIManager.ActiveManagers.First().RenderCamera.aspect;
		    }

            float displ = -512.462f*ratio*ratio*ratio + 2919.87f*ratio*ratio - 4724.08f*ratio + 2274.7f;
            buttonsContainer.Position = new Vector3(displ, buttonsContainer.Position.y, buttonsContainer.Position.z);

			float up = -569.31f*ratio*ratio*ratio + 2158.82f*ratio*ratio - 1664.17f*ratio + 358.994f;
			newsImagesContainer.Position = new Vector3(up, newsImagesContainer.Position.y , newsImagesContainer.Position.z);
			
			// The overlay gets the same horizontal value as the news images so the labels stay
			// over them; it is skipped before Start has created the overlay.
			if (newsOverlay != null)
				newsOverlay.Control.RelativePosition = new Vector3(up, newsOverlay.Control.RelativePosition.y , newsOverlay.Control.RelativePosition.z);
		}

		/// <summary>
		/// Adds frame time only while the menu is visible. When the random interval runs out it
		/// draws a new one, resets the timer and rotates both panels together.
		/// </summary>
		private IEnumerator NewsCounter()
		{
			var rnd = new UnityEngine.Random();
			var newsCounter = UnityEngine.Random.Range(minRandomTime, maxRandomTime);
			while (true)
			{
				yield return null;

				if (!IsVisible)
					continue;

				rotateCoroutineTimer += Time.deltaTime;
				if (rotateCoroutineTimer > newsCounter)
				{
					newsCounter = UnityEngine.Random.Range(minRandomTime, maxRandomTime);
					rotateCoroutineTimer = 0;

					// Both indexes advance before the tweens start, so SwitchUp and SwitchDown
					// load the next prefab on each side when the tweens call back.
					firstNewsCurrentNews = (firstNewsCurrentNews + 1) % newsTopPrefabs.Count;
					secondNewsCurrentNews = (secondNewsCurrentNews + 1) % newsBottomPrefabs.Count;

					newsOverlay.news1.Rotate(SwitchUp, true);
					newsOverlay.news2.Rotate(SwitchDown, true);
				}
			}
		}

		/// <summary>
		/// Callback handed to the top tween; it loads whatever firstNewsCurrentNews points to at
		/// that moment.
		/// </summary>
		private void SwitchUp()
		{
			LoadNewsTop(firstNewsCurrentNews);
		}
		
		private void SwitchDown()
		{
			LoadNewsBottom(secondNewsCurrentNews);
		}

		/// <summary>
		/// The first call maps each name in the server's current rotation to its hero data and tags
		/// the matching hero button. Every call then asks the character preview to download skins
		/// for those heroes.
		/// </summary>
		public void InitRotationCharacters()
		{
			if (!rotationInited)
			{
				var heroes = PersistentSingleton<InitDataManager>.instance.GetAviableHeroes();

				heroesInRotation = new List<HeroInitValues>();
				
				var currentRotation = ServiceManager.CurrentRotation.Characters;
			    for (var index = 0; index < currentRotation.Count; index++)
			    {
			        var charName = currentRotation[index];
			        // First throws if a rotation name has no matching available hero.
			        var hero = heroes.First(h => h.entityName == charName);
			        heroesInRotation.Add(hero);
			        // Rotation entries beyond the number of buttons are still kept for the skin
			        // download but get no button.
			        if (HeroButtons.Count > index)
			        {
			            // The button's name becomes the hero's entity name, which
			            // OnClickFreeRotation uses to find the hero again.
			            HeroButtons[index].name = hero.entityName;
			            HeroButtons[index].MouseDown += OnClickFreeRotation;
			        }
			    }

				rotationInited = true;
			}

			if (heroesInRotation != null)
			{
				// Two string arrays of matching length are passed with all entries null.
				OutGameCharacterPreview.instance.DownloadRotationSkins(heroesInRotation.ToArray(), new string[heroesInRotation.Count], new string[heroesInRotation.Count], EnableRotationCamera);
			}

			OutGameCharacterPreview.instance.NewsDust.SetActive(true);
		}

		/// <summary>
		/// The download callback acts only for the first visible menu, checked in this order: this
		/// one, the account menu, the shop, then the character menu.
		/// </summary>
		private void EnableRotationCamera(GameObject model, GameObject weapon, System.Object data)
        {
			if (Control.IsVisible)
            {
                OutGameCharacterPreview.instance.EnableCamera();
            }
            else if (Assets._GUI._Daikon.Menu.Account.UIAccountMenu.instance.IsVisible)
            {
                Assets._GUI._Daikon.Menu.Account.UIAccountMenu.instance.ShowMostPlayedChamps(false);
            }
            else if (UIShopMenu.instance.IsVisible)
            {
                UIShopMenu.instance.PageChangingEnded();
            }
            else if (UICharacterMenu.instance.IsVisible)
            {
                StartCoroutine(UICharacterMenu.instance.FirstDownloadSkin());
            }
        }

		/// <summary>
		/// Opens the clicked rotation hero in the character menu and records that hero's place in
		/// the profile list as the last selected index.
		/// </summary>
		private void OnClickFreeRotation(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // The profile hero list is filled first when missing, because the index lookup below
            // searches ProfileCharacterListItems.
            if (UIProfileMenu.instance.AllHeroes == null)
            {
                UIProfileMenu.instance.GetAllHeroes();
            }
            var hero = PersistentSingleton<InitDataManager>.instance.OutGameHeroes.First(a =>  a.GetEntityName() == control.name);
		    UIProfileMenu.instance.LastSelectedHeroIndex = UIProfileMenu.instance.ProfileCharacterListItems.IndexOf(UIProfileMenu.instance.ProfileCharacterListItems.First(a => a.OutGameHero == hero));
		    CharacterMenu.BringIn(hero);
		}

		private void UpdateNews()
		{
			LoadNews(firstNewsCurrentNews, secondNewsCurrentNews);
		}

        /// <summary>
        /// Console command registered in Start; it only enables the shop button and returns an
        /// empty string as its result.
        /// </summary>
        public static object EnableShop(params string[] args)
        {
            instance.ShopButton.Enable();
            return string.Empty;
        }

	    public void ToggleQuitGame()
        {
            // The quit prompt opens only while this menu is visible and no other popup is showing.
            if (IsVisible && !UIPopup.instance.IsVisible)
            {
                // The first entry answers yes by quitting; the second has no handler.
                var buttons = new UIDialog.OnButtonClick[]
                {
                    OnYesClick,
                    null
                };
                UIPopup.instance.Show(UIPopup.PopupType.DO_YOU_WANT_TO_QUIT, buttons, FocusPlayButton);
            }
        }

		public void OnYesClick()
		{
			Application.Quit();
		}


		/// <summary>
		/// Ignored while an equipment item is being dragged or when the shop is already open.
		/// </summary>
		public void OnShopClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if (EquipmentMenu.instance.IsDraggingItem)
			{
				return;
			}

			if (UIShopMenu.instance.IsVisible)
				return;

			// Set before the shop opens, so the shop skips its own hero selection and
			// ForceOpenHero decides which hero is shown.
			UIShopMenu.DontSelectHeroOnStart = true;
            UIMenu shopMenu = PersistentSingleton<GUIManager>.instance.MenuLayout.GetUIMenuItem(UIMenuType.ShopMenu).Menu;
            (shopMenu as UIShopMenu).ForceOpenHero(PersistentSingleton<InitDataManager>.instance.OutGameHeroes.First(a => a.GetEntityName() == "Letho of Gulet"));
		}

		public void OnFirstNewsClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			// Clicks are ignored mid-rotation, so they never act on a news item that is about to
			// be replaced.
			if (newsOverlay.news1.tweenComponent.IsPlaying)
				return;

			NewsPrefabSettings topNews = currentTopNews.GetComponent<NewsPrefabSettings>();
			HandleNewsClick(topNews);
		}

		public void OnSecondNewsClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
            if (newsOverlay.news2.tweenComponent.IsPlaying)
				return;

			NewsPrefabSettings bottomNews = currentBottomNews.GetComponent<NewsPrefabSettings>();
			HandleNewsClick(bottomNews);
		}

		/// <summary>
		/// Each news instance's clickAction picks what a click does: open a localized address, open
		/// a hero or skin in the shop, or nothing.
		/// </summary>
		private void HandleNewsClick(NewsPrefabSettings settings)
		{
		    switch (settings.clickAction)
		    {
                case NewsPrefabSettings.NewsAction.LoadURL:
                    // The address comes through a localization key, so each language can open its
                    // own page.
                    Application.OpenURL(LanguageManager.GetLocalizedString(settings.URLocalizationKey));
                    break;
                    
                case NewsPrefabSettings.NewsAction.LoadShopSkin:
					UIShopMenu.DontSelectHeroOnStart = true;
                    UIMenu shopMenu = PersistentSingleton<GUIManager>.instance.MenuLayout.GetUIMenuItem(UIMenuType.ShopMenu).Menu;
                    (shopMenu as UIShopMenu).ForceOpenSkin(PersistentSingleton<InitDataManager>.instance.OutGameHeroes.First(a => a.GetEntityName() == settings.ShopCharacterName), settings.ShopCharacterSkin);
                    break;
                case NewsPrefabSettings.NewsAction.LoadShopHero:
					UIShopMenu.DontSelectHeroOnStart = true;
                    shopMenu = PersistentSingleton<GUIManager>.instance.MenuLayout.GetUIMenuItem(UIMenuType.ShopMenu).Menu;
                    (shopMenu as UIShopMenu).ForceOpenHero(PersistentSingleton<InitDataManager>.instance.OutGameHeroes.First(a => a.GetEntityName() == settings.ShopCharacterName));
                    break;
                case NewsPrefabSettings.NewsAction.DoNothing:
                    break;
                // These actions are accepted but do nothing in this menu.
                case NewsPrefabSettings.NewsAction.LoadShopWeapon:
                    break;
				case NewsPrefabSettings.NewsAction.LoadShopInventory:
					break;
				case NewsPrefabSettings.NewsAction.LoadShopRedeem:
					break;
		    }
		}
		
		/// <summary>
		/// Resolves the localized tutorial address, logs it and opens it.
		/// </summary>
		private void LoadTutorialVideo()
		{
		    Debug.Log("Opening tutorial: " + LanguageManager.GetLocalizedString(LocalizationKey.TUTORIAL_ADRESS));
            Application.OpenURL(LanguageManager.GetLocalizedString(LocalizationKey.TUTORIAL_ADRESS));
		}

	}
}
