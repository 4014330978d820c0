/*
 * Drives the hero profile screen: it binds one Hero to labels, portraits, four sub-panels, a stats
 * list and a 3D preview, and keeps them in step as that hero's equipment changes. BringIn or
 * ChangeCharacter set the hero, fill the panels, compute stats and start a skin download delayed
 * by one frame, whose callback decides whether the preview camera is on. Show and ChangeCharacter
 * hook equipment events so the slot frames and stats refresh. Hide unhooks those events, saves
 * inventory positions and skill upgrades, and clears the panels. A three-state left-panel view
 * (model, stats, art) decides across most methods whether the preview camera and gradient are
 * shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._OutGame;
using UnityEngine;
using Galmetec.ServerEngine.Client.Model;
using Assets._Manager;
using _GUI._Daikon.Core;

namespace _GUI._Daikon.Menu.Profile{
    using Item = Galmetec.ServerEngine.Client.Model.Item;
    using CharacterRotation = Assets._OutGame.CharacterRotation;
    using Hero = Assets._OutGame.Hero;
    
    public class UICharacterMenu : UIMenu {
        /// <summary>
        /// Set in Awake to the most recently woken menu, so other components reach this screen
        /// without holding a reference.
        /// </summary>
        public static UICharacterMenu instance;
        /// <summary>
        /// Raised from HandlefilterChanged only when the equipment filter wins; null means nobody
        /// listens and the call is skipped.
        /// </summary>
        public System.Action onEquipmentShow;
        public System.Action onSkillsShow;
        public dfTextureSprite avatarIcon;
        /// <summary>
        /// Indexed by the integer value of each StatisticType, so a stat's row is found without
        /// searching; slots with no matching list entry stay null.
        /// </summary>
        private CharacterStatsItem[] internalCharacterStats;
        /// <summary>
        /// Base hero stat values, indexed the same way as internalCharacterStats; RefreshStats adds
        /// them to flat item bonuses before applying percentages.
        /// </summary>
        private float[] internalCharacterStatsValues;
        private GameObject _currentCharacterGameObject;
        /// <summary>
        /// The hero every method reads from; Show, SetUpItemSlots and RefreshStats dereference it,
        /// so BringIn or ChangeCharacter must assign it first.
        /// </summary>
        private Hero hero;

        public CharacterFilterPanel filterPanel;
        public EquipmentMenu equipmentPanel;
        public SkillsMenu skillsPanel;
        public UICharacterMenuPage mutuationPanel;
        public UICharacterMenuPage proficienciesPanel;

        public dfTextureSprite characterArt;
        public dfLabel leftPanelLabel;
        public dfLabel characterNameLabel;
        public dfLabel characterDescriptionLabel;
        public dfControl characterNameContainer;

        public dfPanel characterStatsPanel;
        public List<CharacterStatsItem> characterStats;
        public dfSprite ManaIconSprite;
        public dfLabel ManaLabel;
        public dfSprite ManaRegenIconSprite;
        public dfLabel ManaRegenLabel;
        public dfPanel heroViewBackground;
        public dfLabel heroLevel;

        [HideInInspector]
        public bool isCharacterChangedFromCharacterMenu = false;

        /// <summary>
        /// Skin names handed to the preview download; BringIn and ChangeCharacter refill them from
        /// the hero's equipped items, and an empty string stands for no item of that type.
        /// </summary>
        public string LastLoadedSkinArmor { get; set; }
        public string LastLoadedSkinWeapon { get; set; }

        public CharacterRotation characterRotation;

        public UICharacterViewSettings magicHeroView;
        public UICharacterViewSettings rangeHeroView;
        public UICharacterViewSettings meleeHeroView;

        public dfSprite GradientTexture;

        public Color MagicHeroGradientColor;
        public Color RangeHeroGradientColor;
        public Color MeleeHeroGradientColor;

        public dfSlider statsLevelSlider;

        public ParticleSystem particles;
        public Light directionalLight;

        public Color MagicHeroParticlesColor;
        public Color RangeHeroParticlesColor;
        public Color MeleeHeroParticlesColor;

        public GameObject preloader;

        public dfSprite CharacterNameSlot;
        public dfSprite WeaponSlot;
        public dfSprite ArmorSlot;

        public string WeaponSlotNameSteel;
        public string WeaponSlotNameSilver;
        public string WeaponSlotNameGold;
        public string WeaponSlotNameSet;

        public string ArmorSlotNameSteel;
        public string ArmorSlotNameSilver;
        public string ArmorSlotNameGold;
        public string ArmorSlotNameSet;

        public dfButton PreviousCharacterButton;
        public dfButton NextCharacterButton;

        private enum LeftPanelView {
            Art,Model,Stats
        }

        /// <summary>
        /// Which left-panel content is showing; it starts as Model and the camera, the gradient and
        /// the panel label follow it.
        /// </summary>
        private LeftPanelView currentView;

        protected override void Awake() {
            base.Awake();
            UICharacterMenu.instance = this;
        }

        /// <summary>
        /// Starts hidden in the model view; both arrow buttons share one handler, which tells them
        /// apart by GameObject name.
        /// </summary>
        protected override void Start() {
            base.Start();
            Control.Hide();
            currentView = LeftPanelView.Model;
            characterArt.Hide();
            characterStatsPanel.Hide();
            leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_MODEL);
            filterPanel.filterChanged += HandlefilterChanged;
            PreviousCharacterButton.MouseUp += OnCharacterChangeClick;
            NextCharacterButton.MouseUp += OnCharacterChangeClick;
        }

        /// <summary>
        /// The null checks cover references Unity has already destroyed, which compare equal to
        /// null during teardown.
        /// </summary>
        protected void OnDestroy() {
            if (filterPanel != null) {
                filterPanel.filterChanged -= HandlefilterChanged;
            }
            if (PreviousCharacterButton != null) {
                PreviousCharacterButton.MouseUp -= OnCharacterChangeClick;
            }
            if (NextCharacterButton != null) {
                NextCharacterButton.MouseUp -= OnCharacterChangeClick;
            }
        }

		/// <summary>
		/// Resets the stats slider and refreshes the slot frames from the current hero's equipment;
		/// since hero is dereferenced here, a hero must already be assigned.
		/// </summary>
		public override void Show() {
			base.Show();
			statsLevelSlider.Value = 1;
			heroViewBackground.Show();
			characterNameContainer.Show();
			if (directionalLight == null) {
                directionalLight = FindObjectOfType<Light>();
            }
			// These four handlers are removed again in Hide and swapped to the new hero in
			// ChangeCharacter; without the removal, each Show would stack another copy on the same
			// hero.
			hero.OnEquipemntItemAddRecieve += SetUpItemSlots;
			hero.OnEquipemntItemAddSend += SetUpEquippedItem;
			hero.OnEquipmentItemRemoveRecieve += SetUpItemSlots;
			hero.OnEquipmentItemRemoveSend += SetUpRemovedItem;
            leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_MODEL);
            // Passing null is fine here because SetUpItemSlots ignores its argument and reads the
            // hero's equipped items directly.
            SetUpItemSlots(null);
			isCharacterChangedFromCharacterMenu = false;
		}

        /// <summary>
        /// Called when an item is sent for equipping: only the slot frame of that item's kind
        /// changes, chosen by its proficiency tier. A null item or one that is neither armor nor
        /// weapon changes nothing.
        /// </summary>
        public void SetUpEquippedItem(Item obj) {
            string weaponSlot = WeaponSlotNameSteel;
            string armorSlot = ArmorSlotNameSteel;

            // The nested conditional keeps the item only if it is armor, so at most one of armor
            // and weapon is non-null.
            Item armor = obj == null ? null : obj.ItemType == EquipmentItemType.Armor ? obj : null;
            Item weapon = obj == null ? null : obj.ItemType == EquipmentItemType.Weapon ? obj : null;

            if (armor != null) {
                // Tier0 to Tier3 map to steel, silver, gold and set frames; any other tier throws,
                // leaving the slot unchanged.
                switch (armor.ProficiencyTier) {
                    case EquipmentItemProficiencyTier.Tier0:
                        armorSlot = ArmorSlotNameSteel;
                        break;
                    case EquipmentItemProficiencyTier.Tier1:
                        armorSlot = ArmorSlotNameSilver;
                        break;
                    case EquipmentItemProficiencyTier.Tier2:
                        armorSlot = ArmorSlotNameGold;
                        break;
                    case EquipmentItemProficiencyTier.Tier3:
                        armorSlot = ArmorSlotNameSet;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }

                ArmorSlot.SpriteName = armorSlot;
            }

            if (weapon != null) {
                switch (weapon.ProficiencyTier) {
                    case EquipmentItemProficiencyTier.Tier0:
                        weaponSlot = WeaponSlotNameSteel;
                        break;
                    case EquipmentItemProficiencyTier.Tier1:
                        weaponSlot = WeaponSlotNameSilver;
                        break;
                    case EquipmentItemProficiencyTier.Tier2:
                        weaponSlot = WeaponSlotNameGold;
                        break;
                    case EquipmentItemProficiencyTier.Tier3:
                        weaponSlot = WeaponSlotNameSet;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }

                WeaponSlot.SpriteName = weaponSlot;
                // The character name plate uses the weapon frame, so it tracks the weapon's tier
                // rather than the armor's.
                CharacterNameSlot.SpriteName = weaponSlot;
            }
        }
        /// <summary>
        /// Resets the frame of the removed item's kind to steel; the item's tier is not read
        /// because the slot is now empty.
        /// </summary>
        public void SetUpRemovedItem(Item obj) {
            string weaponSlot = WeaponSlotNameSteel;
            string armorSlot = ArmorSlotNameSteel;

            Item armor = obj == null ? null : obj.ItemType == EquipmentItemType.Armor ? obj : null;
            Item weapon = obj == null ? null : obj.ItemType == EquipmentItemType.Weapon ? obj : null;

            if (armor != null) {
                ArmorSlot.SpriteName = armorSlot;
            }

            if (weapon != null) { 
                WeaponSlot.SpriteName = weaponSlot;
                CharacterNameSlot.SpriteName = weaponSlot;
            }
        }
        /// <summary>
        /// Rebuilds both frames from the hero's current equipment rather than from the item passed
        /// in, so one handler serves add and remove events. If EquippedItems is null, no frame
        /// changes.
        /// </summary>
        public void SetUpItemSlots(Item obj) {
            string weaponSlot = WeaponSlotNameSteel;
            string armorSlot = ArmorSlotNameSteel;

            if (hero.EquippedItems != null) {
                // The first armor and the first weapon found win; null entries in the list are
                // skipped.
                Item armor = hero.EquippedItems.FirstOrDefault(a => a != null && a.ItemType == EquipmentItemType.Armor);
                Item weapon = hero.EquippedItems.FirstOrDefault(a => a != null && a.ItemType == EquipmentItemType.Weapon);

                if (armor != null) {
                    switch (armor.ProficiencyTier) {
                        case EquipmentItemProficiencyTier.Tier0:
                            armorSlot = ArmorSlotNameSteel;
                            break;
                        case EquipmentItemProficiencyTier.Tier1:
                            armorSlot = ArmorSlotNameSilver;
                            break;
                        case EquipmentItemProficiencyTier.Tier2:
                            armorSlot = ArmorSlotNameGold;
                            break;
                        case EquipmentItemProficiencyTier.Tier3:
                            armorSlot = ArmorSlotNameSet;
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }
                }

                // Set even when no armor is found, so an empty slot falls back to the steel frame;
                // the weapon and name plate below work the same way.
                ArmorSlot.SpriteName = armorSlot;
                

                if (weapon != null) {
                    switch (weapon.ProficiencyTier) {
                        case EquipmentItemProficiencyTier.Tier0:
                            weaponSlot = WeaponSlotNameSteel;
                            break;
                        case EquipmentItemProficiencyTier.Tier1:
                            weaponSlot = WeaponSlotNameSilver;
                            break;
                        case EquipmentItemProficiencyTier.Tier2:
                            weaponSlot = WeaponSlotNameGold;
                            break;
                        case EquipmentItemProficiencyTier.Tier3:
                            weaponSlot = WeaponSlotNameSet;
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }
                }

                WeaponSlot.SpriteName = weaponSlot;
                CharacterNameSlot.SpriteName = weaponSlot;
            }
        }

        /// <summary>
        /// The three flags are checked in order (skills, then proficiencies, then equipment), so
        /// the first true flag wins. When all are false, the proficiencies page shows; Hide relies
        /// on that to reset.
        /// </summary>
        private void HandlefilterChanged(bool arg1, bool arg2, bool arg3) {
            if (arg1) {
                equipmentPanel.Hide();
                mutuationPanel.Hide();
                proficienciesPanel.Hide();
                skillsPanel.Show();
                characterNameContainer.Show();
                if (onSkillsShow != null) {
                    onSkillsShow();
                }
            }
            else if (arg2) {
                skillsPanel.Hide();
                mutuationPanel.Hide();
                equipmentPanel.Hide();
                characterNameContainer.Show();
                proficienciesPanel.Show();
            }
            else if (arg3) {
                skillsPanel.Hide();
                proficienciesPanel.Hide();
                mutuationPanel.Hide();
                equipmentPanel.Show();
                characterNameContainer.Hide();
                if (onEquipmentShow != null) {
                    onEquipmentShow();
                }
            } else {
                skillsPanel.Hide();
                equipmentPanel.Hide();
                mutuationPanel.Hide();
                proficienciesPanel.Show();
                characterNameContainer.Show();
            }
            // Runs after every filter change so the preview camera returns whenever the model view
            // is active.
            ShowHeroModelIfPossible();
        }

        /// <summary>
        /// Reuses the hero already held, so a plain BringIn needs an earlier BringIn(Hero) or
        /// ChangeCharacter.
        /// </summary>
        public override void BringIn() {
            BringIn(hero);
        }

        /// <summary>
        /// Assigns the hero before base.BringIn so anything that reads hero during that call sees
        /// the new one. Then fills labels, textures, sub-panels and stats, subscribes the stats
        /// refresh, and starts the skin download.
        /// </summary>
        public void BringIn(Hero hero) {
            this.hero = hero;
            base.BringIn();

            heroLevel.Text = hero.HeroDataBaseValues.Level.ToString();
            characterArt.Hide();
            characterStatsPanel.Hide();

            characterNameLabel.Text = hero.HeroInitDataValues.LocalizedEntityName;
            characterDescriptionLabel.Text = hero.HeroInitDataValues.LocalizedDescription;

            avatarIcon.Texture = TextureManager.instance.GetIconForEntity(hero.HeroInitDataValues.codeName);
            characterArt.Texture = TextureManager.instance.GetPortraitForEntity(hero.HeroInitDataValues.codeName);

            skillsPanel.InitWithHeroInitValues(hero);
            equipmentPanel.InitWithHeroInitValues(hero);
            mutuationPanel.InitWithHeroInitValues(hero);
            proficienciesPanel.InitWithHeroInitValues(hero);
            proficienciesPanel.Show();

            InitStatsForHero();

            SetHeroView(hero.HeroInitDataValues);

            // Only the receive-side add and remove events refresh stats; Hide removes these two
            // subscriptions.
            hero.OnEquipemntItemAddRecieve += OnEquipemntItemChange;
            hero.OnEquipmentItemRemoveRecieve += OnEquipemntItemChange;
            // Starts the inventory on page 1 for a freshly opened hero; switching heroes with the
            // arrows keeps the current page instead.
            equipmentPanel.DisplayInventoryPage(1);
            LastLoadedSkinArmor = string.Empty;
            LastLoadedSkinWeapon = string.Empty;
            
            // Skins come from the matching out-game hero, found by comparing its HeroDefId with
            // the init data's entityName. If none matches, both skin names stay empty.
            Hero _hero = PersistentSingleton<InitDataManager>.instance.OutGameHeroes.FirstOrDefault(heros => heros.HeroDefId == hero.HeroInitDataValues.entityName);
            if (_hero != null) {
                Item equippedItem = _hero.EquippedItems.FirstOrDefault(itemek => itemek.ItemType == EquipmentItemType.Armor);
                LastLoadedSkinArmor = equippedItem != null ? equippedItem.SkinName : string.Empty;

                Item equippedItem2 = _hero.EquippedItems.FirstOrDefault(itemek => itemek.ItemType == EquipmentItemType.Weapon);
                LastLoadedSkinWeapon = equippedItem2 != null ? equippedItem2.SkinName : string.Empty;
            }
            // The preloader stays up until OnLoadSkin runs for this download.
            preloader.SetActive(true);
            StartCoroutine(FirstDownloadSkin());

            skillsPanel.Hide();
            equipmentPanel.Hide();
            mutuationPanel.Hide();
            proficienciesPanel.Show();
            characterNameContainer.Show();
        }

        /// <summary>
        /// Waits one frame, then reads the skin names from the properties at resume time, so values
        /// set before then are the ones downloaded.
        /// </summary>
        public IEnumerator FirstDownloadSkin() {
            yield return null;
            DownloadSkin(hero.HeroInitDataValues, LastLoadedSkinArmor, LastLoadedSkinWeapon);
        }

        /// <summary>
        /// A null init-values object is logged and ignored, which leaves the preloader showing.
        /// Otherwise the names are stored as the last loaded skins before the preview request is
        /// made.
        /// </summary>
        public void DownloadSkin(HeroInitValues hero , string alterName , string weaponName) {
            if (hero == null) {
                Debug.LogError("Null hero in DownloadSkin");
                return;
            }
            LastLoadedSkinArmor = alterName;
            LastLoadedSkinWeapon = weaponName;
            OutGameCharacterPreview.instance.DownloadProfileSkin(hero, LastLoadedSkinArmor, LastLoadedSkinWeapon, OnLoadSkin);
        }

        /// <summary>
        /// Hides the preloader, then picks the camera state. Any non-model view turns the preview
        /// off and hides the gradient. A model view with the menu hidden calls DisableCamera(true),
        /// the same call Hide makes. A visible model view turns the preview and gradient on.
        /// </summary>
        private void OnLoadSkin(GameObject skin, GameObject weapon, object objInfo) {            
            preloader.SetActive(false);
            if (currentView != LeftPanelView.Model) {
                OutGameCharacterPreview.instance.DisableCamera(false);
                GradientTexture.Hide();
            } else if (!Control.IsVisible) {
                OutGameCharacterPreview.instance.DisableCamera(true);
            } else if (currentView == LeftPanelView.Model) {
                OutGameCharacterPreview.instance.EnableCamera();
                GradientTexture.Show();
            } else {
                OutGameCharacterPreview.instance.DisableCamera(false);
                GradientTexture.Hide();
            }
        }

        /// <summary>
        /// Only a magic-powered ranged hero gets the magic colours; any other ranged hero gets the
        /// ranged ones, and every melee hero, magic or not, gets the melee ones.
        /// </summary>
        private void SetHeroView(HeroInitValues hero) {
            GradientTexture.Show();
            if (hero.powerType == Assets._Controllable.BasicEntity.AttackPowerType.Magic && hero.fightStyle == HeroFightStyle.Range) { //Màgico
                SetViewSettings(magicHeroView);
            } else if (hero.fightStyle == HeroFightStyle.Range) { //Ranged
                SetViewSettings(rangeHeroView);
            } else {
                SetViewSettings(meleeHeroView); //Melee
            }
        }

        /// <summary>
        /// Only the gradient colour is taken from the settings object.
        /// </summary>
        private void SetViewSettings(UICharacterViewSettings setting) {
            GradientTexture.Color = setting.gradientColor;
        }

        /// <summary>
        /// Resets to the model view and proficiencies page first, so a later Show starts from a
        /// known layout. Inventory positions and skill upgrades are then saved, and every equipment
        /// handler added by Show, BringIn or ChangeCharacter is removed before the base class hides
        /// the control.
        /// </summary>
        public override void Hide() {
            currentView = LeftPanelView.Model;
            HandlefilterChanged(false,false,false);
            filterPanel.Reset();
            OutGameCharacterPreview.instance.DisableCamera(true);
            GradientTexture.Hide();
            characterArt.Hide();
            heroViewBackground.Hide();
            leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_MODEL);
            skillsPanel.Clear();
            mutuationPanel.Clear();
            proficienciesPanel.Clear();
            equipmentPanel.Clear();
            UpdateInventoryItemsPositions();
            UpdateSkillsUpgrade();
            // Removing a handler that was never added leaves the event as it was, so this is
            // harmless if Show did not run.
            hero.OnEquipemntItemAddRecieve -= OnEquipemntItemChange;
            hero.OnEquipemntItemAddRecieve -= SetUpItemSlots;
            hero.OnEquipemntItemAddSend -= SetUpEquippedItem;
            hero.OnEquipmentItemRemoveRecieve -= SetUpItemSlots;
            hero.OnEquipmentItemRemoveSend -= SetUpRemovedItem;
            hero.OnEquipmentItemRemoveRecieve -= OnEquipemntItemChange;

            base.Hide();
        }

        /// <summary>
        /// If a profile inventory exists and equipment is blocked, only a flag is set so the save
        /// can happen later. In every other case, including a missing profile or inventory,
        /// positions are saved at once.
        /// </summary>
        private void UpdateInventoryItemsPositions() {
            if (ServiceManager.OutGameUserProfile != null && ServiceManager.OutGameUserProfile.Inventory != null && ServiceManager.OutGameUserProfile.Inventory.IsEquipmentBlocked) {
                ServiceManager.OutGameUserProfile.Inventory.SaveItemsPositionQueued = true;
            } else {
                equipmentPanel.SaveItemsPosition();
            }
        }

        private void UpdateSkillsUpgrade() {
            skillsPanel.SaveSkillsUpgrades();
        }

        public void OnLeftPanelButtonClick(dfControl control, dfMouseEventArgs mouseEvent) {
            SelectNextView();
        }

        /// <summary>
        /// Cycles Model to Stats to Art and back to Model. Only the model view turns the preview
        /// camera and gradient on.
        /// </summary>
        public void SelectNextView() {
            switch (currentView) {
                case LeftPanelView.Art:
                    currentView = LeftPanelView.Model;
                    characterArt.Hide();
                    characterStatsPanel.Hide();
                    OutGameCharacterPreview.instance.EnableCamera();
					GradientTexture.Show();
                    leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_MODEL);
                    break;
                case LeftPanelView.Model:
                    currentView = LeftPanelView.Stats;
                    characterStatsPanel.Show();
                    characterArt.Hide();
                    OutGameCharacterPreview.instance.DisableCamera(false);
					GradientTexture.Hide();
                    leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_STATS);
                    break;
                case LeftPanelView.Stats:
                    currentView = LeftPanelView.Art;
                    characterStatsPanel.Hide();
                    characterArt.Show();
                    OutGameCharacterPreview.instance.DisableCamera(false);
					GradientTexture.Hide();
                    leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_ART);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Reapplies the current view without advancing it, used after a hero switch so the camera
        /// and panels match the view the user already had.
        /// </summary>
        private void RefreshView() {
            switch (currentView) {
                case LeftPanelView.Art:
                    currentView = LeftPanelView.Art;
                    characterStatsPanel.Hide();
                    characterArt.Show();
                    OutGameCharacterPreview.instance.DisableCamera(false);
                    GradientTexture.Hide();
                    leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_ART);
                    break;
                case LeftPanelView.Model:
                    currentView = LeftPanelView.Model;
                    characterArt.Hide();
                    characterStatsPanel.Hide();
                    OutGameCharacterPreview.instance.EnableCamera();
                    GradientTexture.Show();
                    leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_MODEL);
                    break;
                case LeftPanelView.Stats:
                    currentView = LeftPanelView.Stats;
                    characterStatsPanel.Show();
                    characterArt.Hide();
                    OutGameCharacterPreview.instance.DisableCamera(false);
                    GradientTexture.Hide();
                    leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_STATS);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Both arrays are sized by the number of StatisticType names and indexed by each type's
        /// integer value, so every stat type's value must be below that count or the indexing
        /// throws.
        /// </summary>
        private void InitStatsForHero() {
            internalCharacterStats = new CharacterStatsItem[System.Enum.GetNames(typeof(Assets._Common.StatisticType)).Length];
            internalCharacterStatsValues = new float[System.Enum.GetNames(typeof(Assets._Common.StatisticType)).Length];
            for (int index = 0; index < characterStats.Count; index++) {
                var characterStatsItem = characterStats[index];
                // If two list entries share a type, the later one takes the slot.
                internalCharacterStats[(int)characterStatsItem.Type] = characterStatsItem;
            }

            foreach (var stat in hero.HeroInitDataValues.BaseHeroStats.Stats) {
                internalCharacterStatsValues[(int)stat.Type] = stat.Value;
            }
            
            // Mana, Leadership, None, Life and Rage all use the mana icons and labels; Focus and
            // Stamina have their own. Any other value leaves the previous hero's icons in place.
            switch (hero.HeroInitDataValues.energyType) {
                case EnergyType.Mana:
                case EnergyType.Leadership:
                case EnergyType.None:
                case EnergyType.Life:
                case EnergyType.Rage:
                    ManaIconSprite.SpriteName = "Mana";
                    ManaLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.MANA_POINTS);
                    
                    ManaRegenIconSprite.SpriteName = "ManaRegen";
                    ManaRegenLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.MANAREGEN_POINTS);
                    break;
                case EnergyType.Focus:
                    ManaIconSprite.SpriteName = "focus";
                    ManaLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.FOCUS_POINTS);
                    
                    ManaRegenIconSprite.SpriteName = "focus-regen";
                    ManaRegenLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.FOCUSREGEN_POINTS);
                    break;
                case EnergyType.Stamina:
                    ManaIconSprite.SpriteName = "stamina";
                    ManaLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.STAMINA_POINTS);

                    ManaRegenIconSprite.SpriteName = "stamina-regen";
                    ManaRegenLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.STAMINAREGEN_POINTS);
                    break;
            }
            
            RefreshStats();
        }

        /// <summary>
        /// Matches the Item event signature; the item is ignored because RefreshStats recomputes
        /// every stat from scratch.
        /// </summary>
        private void OnEquipemntItemChange(Item obj) {
            RefreshStats();
        }


        /// <summary>
        /// Sums the bonuses of all equipped items into flat and percentage arrays in two passes,
        /// then writes each base stat with its total bonus into its row. The flat pass must finish
        /// first because every percentage is taken of base plus all flat bonuses. Example: base
        /// 100, flat +20 and a 0.1 percent stat give (100 + 20) × 0.1 = 12, so the shown bonus is
        /// 32.
        /// </summary>
        public void RefreshStats() {
            // Fixed at 1, so each multiplication by lowbound leaves the value unchanged, and the
            // level-up term below adds levelUp × 0 = 0.
            int lowbound = 1;
            var heroStats = hero.HeroInitDataValues.BaseHeroStats.Stats;
            var levelUpStats = hero.HeroInitDataValues.LevelUpHeroStats.Stats;

            float[] itemStats = new float[System.Enum.GetNames(typeof(Assets._Common.StatisticType)).Length];
            float[] itemStatsPct = new float[System.Enum.GetNames(typeof(Assets._Common.StatisticType)).Length];

            // Pass 0 adds only non-percentage values and pass 1 only percentage values; each item
            // and modifier is visited in both passes.
            for (int isPercentage = 0; isPercentage < 2; isPercentage++) {
                bool isPercentegage = isPercentage == 1;
                foreach (var equipmentItem in hero.EquippedItems) {
                    // Items above the hero's locked proficiency tier are left out of the totals
                    // entirely.
                    if (equipmentItem.ProficiencyTier > hero.LockedEquipmentProficiencyTier) {
                        continue;
                    }

                    // Only Tier2 items scale by the shared rarity multiplier; with a multiplier of
                    // 1.5, a +10 Tier2 stat adds 15, while other tiers add 10.
                    var tierRarityMultiplier = equipmentItem.ProficiencyTier == EquipmentItemProficiencyTier.Tier2
                        ? PersistentSingleton<InitDataManager>.instance.itemRarityStatsMultiplier
                        : 1;
                    foreach (var stat in equipmentItem.Statistics.Stats) {
                        if (!stat.GivesPercent && !isPercentegage) {
                            itemStats[(int)stat.Type] += stat.Value * lowbound * tierRarityMultiplier;
                        } else if (stat.GivesPercent && isPercentegage) {
                            // Example: with flat bonuses of 20 for this type, a base of 100 and a
                            // stat value of 0.05 on a Tier2 item with multiplier 2, the added
                            // percentage bonus is (20 + 100) × 0.05 × 2 = 12.
                            itemStatsPct[(int)stat.Type] += ((itemStats[(int)stat.Type] + internalCharacterStatsValues[(int)stat.Type]) * (stat.Value * lowbound)) * tierRarityMultiplier;
                        }
                    }

                    // Each prefix name is looked up; names that resolve to null are skipped. With
                    // lowbound at 1 the flat and non-flat branches add the same amount.
                    foreach (var entry in equipmentItem.PrefixName) {
                        var equipmentItemPrefix = InventoryItemTooltip.GetEquipmentItemModifier(entry);
                        if (equipmentItemPrefix != null && !equipmentItemPrefix.IsPercentageValue && !isPercentegage) {
                            var perLevelPrefixStat = equipmentItemPrefix.PerLevelStatistic;

                            if (equipmentItemPrefix.IsFlatValue) {
                                itemStats[(int)perLevelPrefixStat.Type] += perLevelPrefixStat.Value * tierRarityMultiplier;
                            } else {
                                itemStats[(int)perLevelPrefixStat.Type] += (perLevelPrefixStat.Value * lowbound) * tierRarityMultiplier;
                            }
                        } else if (equipmentItemPrefix != null && equipmentItemPrefix.IsPercentageValue && isPercentegage) {
                            var perLevelPrefixStat = equipmentItemPrefix.PerLevelStatistic;

                            if (equipmentItemPrefix.IsFlatValue) {
                                itemStatsPct[(int)perLevelPrefixStat.Type] += ((itemStats[(int)perLevelPrefixStat.Type] + internalCharacterStatsValues[(int)perLevelPrefixStat.Type]) * perLevelPrefixStat.Value) * tierRarityMultiplier;
                            } else {
                                itemStatsPct[(int)perLevelPrefixStat.Type] += (((itemStats[(int)perLevelPrefixStat.Type] + internalCharacterStatsValues[(int)perLevelPrefixStat.Type]) * (perLevelPrefixStat.Value * lowbound))) * tierRarityMultiplier;
                            }
                        }
                    }

                    // An item has a single suffix, handled like a prefix; here the flat check
                    // reads the statistic's own IsFlatValue rather than the modifier's.
                    var equipmentItemSuffix = InventoryItemTooltip.GetEquipmentItemModifier(equipmentItem.SuffixName);
                    if (equipmentItemSuffix != null && !equipmentItemSuffix.IsPercentageValue && !isPercentegage) {
                        var perLevelSuffixStat = equipmentItemSuffix.PerLevelStatistic;

                        if (perLevelSuffixStat.IsFlatValue) {
                            itemStats[(int)perLevelSuffixStat.Type] += perLevelSuffixStat.Value * tierRarityMultiplier;
                        } else {
                            itemStats[(int)perLevelSuffixStat.Type] += (perLevelSuffixStat.Value * lowbound) * tierRarityMultiplier;
                        }
                    } else if (equipmentItemSuffix != null && equipmentItemSuffix.IsPercentageValue && isPercentegage) {
                        var perLevelSuffixStat = equipmentItemSuffix.PerLevelStatistic;

                        if (perLevelSuffixStat.IsFlatValue) {
                            itemStatsPct[(int)perLevelSuffixStat.Type] += ((itemStats[(int)perLevelSuffixStat.Type] + internalCharacterStatsValues[(int)perLevelSuffixStat.Type]) * perLevelSuffixStat.Value) * tierRarityMultiplier;
                        } else {
                            itemStatsPct[(int)perLevelSuffixStat.Type] += (((itemStats[(int)perLevelSuffixStat.Type] + internalCharacterStatsValues[(int)perLevelSuffixStat.Type]) * (perLevelSuffixStat.Value * lowbound))) * tierRarityMultiplier;
                        }
                    }
                }
            }

            // Only stats present in the base stat list are displayed. The level-up stat for the
            // same type is looked up, and a missing one falls back to the plain base value.
            for (int index = 0; index < heroStats.Count; index++) {
                var stat = heroStats[index];
                var levelUpStat = levelUpStats.FirstOrDefault(s => s.Type == stat.Type);
                var statsItem = internalCharacterStats[(int)stat.Type];
                // A stat with no matching UI row is logged and skipped rather than throwing.
                if (statsItem == null) {
                    Debug.LogWarning("CharacterStatsItem null for " + stat.Type);
                    continue;
                }

                var equipmentStat = itemStats[(int)stat.Type];
                var equipmentStatPct = itemStatsPct[(int)stat.Type];

                // Flat and percentage bonuses are shown as one combined amount next to the base
                // value.
                var total = equipmentStat + equipmentStatPct;

                if (levelUpStat != null) {
                    statsItem.ValueLabel.Text = Assets._Common.Statistic.ValueToString(stat.Value + (levelUpStat.Value * (lowbound - 1)), total, stat.Type, Assets._Common.StatisticDisplayType.Base, stat.GivesPercent);
                } else {
                    statsItem.ValueLabel.Text = Assets._Common.Statistic.ValueToString(stat.Value, total, stat.Type, Assets._Common.StatisticDisplayType.Base, stat.GivesPercent);
                }
                
                
                // The ±0.001 band keeps float rounding from colouring a zero bonus: above it is
                // green, below it is red, and in between is white with the label's gradient back
                // on.
                if (total > 0.001) {
                    statsItem.ValueLabel.Color = Color.green;
                    statsItem.ValueLabel.ShowGradient = false;
                } else if (total < -0.001) {
                    statsItem.ValueLabel.Color = Color.red;
                    statsItem.ValueLabel.ShowGradient = false;
                } else {
                    statsItem.ValueLabel.Color = Color.white;
                    statsItem.ValueLabel.ShowGradient = true;
                }
            }
        }


        /// <summary>
        /// With the preview object active, the preview and gradient are turned off. Otherwise they
        /// are turned back on only in the model view.
        /// </summary>
        public void ToggleHeroModel() {
            if (_currentCharacterGameObject.activeInHierarchy) {
                OutGameCharacterPreview.instance.DisableCamera(false);
                GradientTexture.Hide();
            }
            else {
                if (currentView == LeftPanelView.Model) {
                    OutGameCharacterPreview.instance.EnableCamera();
                    GradientTexture.Show();
                }
            }
        }

        /// <summary>
        /// In the stats or art view the camera state is left as it is.
        /// </summary>
        public void ShowHeroModelIfPossible() {
            if (currentView == LeftPanelView.Model) {
                OutGameCharacterPreview.instance.EnableCamera();
                GradientTexture.Show();
            }
        }

        /// <summary>
        /// Rotation of the preview is allowed only while the model is the visible view.
        /// </summary>
        public bool CanRotateCharacter() {
            return currentView == LeftPanelView.Model;
        }

        /// <summary>
        /// Mouse-driven equip switches the left panel to the view that best shows the item: the
        /// model for armor and weapons, the stats list for the rest. Pad input and unlisted item
        /// types leave the view unchanged.
        /// </summary>
        public void PlaceItem(EquipmentItemType itemType) {
            if (InputManager.InputType == InputType.Pad) {
                return;
            }
            switch (itemType) {
                case EquipmentItemType.Armor:
                case EquipmentItemType.Weapon:
                    currentView = LeftPanelView.Model;
                    characterArt.Hide();
                    characterStatsPanel.Hide();
                    OutGameCharacterPreview.instance.EnableCamera();
                    GradientTexture.Show();
                    leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_MODEL);
                    break;
                case EquipmentItemType.Potion:
                case EquipmentItemType.Bomb:
                case EquipmentItemType.Gloves:
                case EquipmentItemType.Belt:
                case EquipmentItemType.Boots:
                    currentView = LeftPanelView.Stats;
                    characterStatsPanel.Show();
                    characterArt.Hide();
                    OutGameCharacterPreview.instance.DisableCamera(false);
                    GradientTexture.Hide();
                    leftPanelLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.CHARACTER_STATS);
                    break;
            }
        }
        /// <summary>
        /// Switches to the previous or next hero in the profile list. Already-used events and
        /// clicks during an item drag are ignored, and the event is marked used at the end so it is
        /// not handled again.
        /// </summary>
        private void OnCharacterChangeClick(dfControl control, dfMouseEventArgs args) {
            if (args.Used) return;
            if (EquipmentMenu.instance.IsDraggingItem) return;

            // The hero list is filled on demand before the index is used to read from it.
            if (UIProfileMenu.instance.AllHeroes == null) {
                UIProfileMenu.instance.GetAllHeroes();
            }
            
            // The page is read before the panels are cleared, so the new hero opens on the same
            // inventory page.
            var pageIndex = equipmentPanel.CurrentPage;
            ClearBeforeChangeCharacter();
            // Direction comes from the button GameObject's name: a name starting with "Next" moves
            // forward and any other name moves back.
            if (control.gameObject.name.StartsWith("Next")) {
                UIProfileMenu.instance.LastSelectedHeroIndex++;
            } else {
                UIProfileMenu.instance.LastSelectedHeroIndex--;
            }
            var item = UIProfileMenu.instance.ProfileCharacterListItems[UIProfileMenu.instance.LastSelectedHeroIndex];
            ChangeCharacter(item.OutGameHero);
            // Keeps the current left-panel view for the new hero instead of cycling it.
            RefreshView();
            CharacterFilterPanel.instance.UpdateCharacters();
            equipmentPanel.DisplayInventoryPage(pageIndex);
            if (equipmentPanel.IsVisible) {
                equipmentPanel.RefreshGrids();
                equipmentPanel.RefreshEquippedItems();
            }
            
            // Slot frames are rebuilt from the new hero's equipment after all panels have been
            // refreshed.
            SetUpItemSlots(null);
            args.Use();
        }

        /// <summary>
        /// Saves the outgoing hero's inventory layout and skill upgrades before hero is reassigned,
        /// since both save calls work on the panels still set up for that hero.
        /// </summary>
        private void ClearBeforeChangeCharacter() {
            equipmentPanel.Clear();
            UpdateInventoryItemsPositions();
            UpdateSkillsUpgrade();
        }

        /// <summary>
        /// Like BringIn(Hero) but without base.BringIn or resetting the inventory page, and it
        /// moves the equipment handlers from the old hero to the new one.
        /// </summary>
        private void ChangeCharacter(Hero hero) {
            isCharacterChangedFromCharacterMenu = true;
            // Detaching from the old hero stops its equipment events from refreshing a screen that
            // now shows someone else.
            if (this.hero != null) {
                this.hero.OnEquipemntItemAddRecieve -= OnEquipemntItemChange;
                this.hero.OnEquipemntItemAddRecieve -= SetUpItemSlots;
                this.hero.OnEquipemntItemAddSend -= SetUpEquippedItem;
                this.hero.OnEquipmentItemRemoveRecieve -= SetUpItemSlots;
                this.hero.OnEquipmentItemRemoveSend -= SetUpRemovedItem;
                this.hero.OnEquipmentItemRemoveRecieve -= OnEquipemntItemChange;
            }
            this.hero = hero;

            heroLevel.Text = hero.HeroDataBaseValues.Level.ToString();

            characterNameLabel.Text = hero.HeroInitDataValues.LocalizedEntityName;
            characterDescriptionLabel.Text = hero.HeroInitDataValues.LocalizedDescription;

            avatarIcon.Texture = TextureManager.instance.GetIconForEntity(hero.HeroInitDataValues.codeName);
            characterArt.Texture = TextureManager.instance.GetPortraitForEntity(hero.HeroInitDataValues.codeName);

            skillsPanel.InitWithHeroInitValues(hero);
            equipmentPanel.InitWithHeroInitValues(hero);
            mutuationPanel.InitWithHeroInitValues(hero);
            proficienciesPanel.InitWithHeroInitValues(hero);

            InitStatsForHero();

            SetHeroView(hero.HeroInitDataValues);

            // Each handler is removed before being added, so each one stays attached to the new
            // hero exactly once, even if it was already subscribed.
            hero.OnEquipemntItemAddRecieve -= OnEquipemntItemChange;
            hero.OnEquipmentItemRemoveRecieve -= OnEquipemntItemChange;
            hero.OnEquipemntItemAddRecieve -= SetUpItemSlots;
            hero.OnEquipemntItemAddSend -= SetUpEquippedItem;
            hero.OnEquipmentItemRemoveRecieve -= SetUpItemSlots;
            hero.OnEquipmentItemRemoveSend -= SetUpRemovedItem;
            hero.OnEquipemntItemAddRecieve += SetUpItemSlots;
            hero.OnEquipemntItemAddSend += SetUpEquippedItem;
            hero.OnEquipmentItemRemoveRecieve += SetUpItemSlots;
            hero.OnEquipmentItemRemoveSend += SetUpRemovedItem;
            hero.OnEquipemntItemAddRecieve += OnEquipemntItemChange;
            hero.OnEquipmentItemRemoveRecieve += OnEquipemntItemChange;
            
            LastLoadedSkinArmor = string.Empty;
            LastLoadedSkinWeapon = string.Empty;

            // Same skin lookup as in BringIn; a hero with no matching out-game entry downloads
            // with empty skin names.
            Hero _hero = PersistentSingleton<InitDataManager>.instance.OutGameHeroes.FirstOrDefault(heros => heros.HeroDefId == hero.HeroInitDataValues.entityName);
            if (_hero != null) {
                Item equippedItem = _hero.EquippedItems.FirstOrDefault(itemek => itemek.ItemType == EquipmentItemType.Armor);
                LastLoadedSkinArmor = equippedItem != null ? equippedItem.SkinName : string.Empty;

                Item equippedItem2 = _hero.EquippedItems.FirstOrDefault(itemek => itemek.ItemType == EquipmentItemType.Weapon);
                LastLoadedSkinWeapon = equippedItem2 != null ? equippedItem2.SkinName : string.Empty;
            }
            preloader.SetActive(true);
            StartCoroutine(FirstDownloadSkin());
        }
    }
}
