/*
 * Loads the text for one language and resolves localization keys for heroes, skills, items and UI
 * messages. LoadLangauge picks a language code, shows any cached copy from GalmetecPrefs, and
 * downloads the language list and language file through FileDownloader. The download callbacks
 * cache good replies and fall back to the cache or retry on failure. Loaded text goes to every
 * dfLanguageManager in the scene, and LanguageLoaded is raised once each of them reports back.
 * GetLocalizedString and the Localize* helpers then look text up through dfLanguageManager, with
 * hardcodedStrings or the key itself as fallback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using Assets._OutGame;
using Assets._Others.Tools;

namespace Assets._Manager
{
	/// <summary>
	/// A persistent singleton whose static members reach the live object through
	/// LanguageManager.instance. The Localize* helpers, GetFontForLanguage's updater branch and the
	/// string overload of GetLocalizedString all read instance fields, so the instance must exist
	/// before they are called.
	/// </summary>
	public class LanguageManager : PersistentSingleton<LanguageManager>
	{
		/// <summary>
		/// Appended to a language code to form the file name, which is also the cache key. For
		/// example, code PL gives PL.csv.
		/// </summary>
		public const string LanguageFileNameExt = ".csv";

		/// <summary>
		/// Set to true once language text has been handed to the GUI, from a download or the cache.
		/// It is also set at once when LoadLanguages is off. Nothing in this class sets it back to
		/// false.
		/// </summary>
		public static bool IsLanguageFileLoaded
		{
			get
			{
				return _isLanguageFileLoaded;
			}
		}

		/// <summary>
		/// Holds the full text most recently passed to LoadLocalizationDataInGUI. It stays empty
		/// until a language has been loaded.
		/// </summary>
		public string CommonLocalizationText
		{
			get
			{
				return _commonlocalizationText;
			}
		}

		/// <summary>
		/// This class only replaces these lists, in ClearLocalizationData; it never adds entries to
		/// them.
		/// </summary>
		public List<HeroTranslation> HeroTranslations = new List<HeroTranslation>();
		public List<ItemTranslation> ItemTranslations = new List<ItemTranslation>();
		/// <summary>
		/// Filled by OnAvailableLanguagesDownload with one entry per line of the downloaded or
		/// cached list. Each reply replaces the previous contents.
		/// </summary>
		public List<string> availableLanguages = new List<string>();
		/// <summary>
		/// When false, InitLanguageCode sets the code to None and LoadLangauge marks the file as
		/// loaded without downloading. The Localize* helpers then return early, and the string
		/// lookup returns keys unchanged.
		/// </summary>
		public bool LoadLanguages;
		/// <summary>
		/// Inspector switch copied into _useDummyText in Awake; changing it after Awake has no
		/// effect on lookups.
		/// </summary>
		public bool UseDummyText;

		/// <summary>
		/// Static copy read by both GetLocalizedString overloads; while it is true they return
		/// DummyText for every key.
		/// </summary>
		private static bool _useDummyText = false;

		/// <summary>
		/// When set and LoadLanguages is on, InitLanguageCode takes ForcedLanguageCode instead of
		/// the saved preference or the system language.
		/// </summary>
		public bool ForceLanguageRefresh;
		/// <summary>
		/// Name of the current language file, which also serves as the GalmetecPrefs key for its
		/// cached text. LoadLangauge and InitLanguageCode rebuild it as the code plus the
		/// extension.
		/// </summary>
		public static string LanguageFileName = string.Empty;
		public static string LanguageFolderName = "languages";
		/// <summary>
		/// Server file listing the available languages; it is fetched next to the language file in
		/// the non-forced path of LoadLangauge.
		/// </summary>
		public static string LaguagesAvailableFilename = "languagesAvailable.csv";
		/// <summary>
		/// Font set that GetFontForLanguage searches when the atlas name contains Updater.
		/// </summary>
		public List<dfFont> UpdaterFonts;

		/// <summary>
		/// Raised by OnLanguageLoadedToDfLanguageManager once every dfLanguageManager found in the
		/// latest GUI load has finished. It is a plain static delegate, so subscribers stay
		/// attached until they remove themselves.
		/// </summary>
		public static System.Action LanguageLoaded;

		/// <summary>
		/// Server-relative folder for language files; LoadLangauge puts UpdateManager.baseDataUrl
		/// in front and the file name after it.
		/// </summary>
		public static string LanguageFileServerPath
		{
			// The integer is concatenated as text, so the folder segment after DataDir reads
			// languages8/.
			get { return UpdateManager.DataDir + LanguageFolderName + 8 + "/"; }
		}

		/// <summary>
		/// Hidden in the inspector but still a serialized public field. InitLanguageCode writes the
		/// resolved code back here, so it holds the last chosen language, not only a forced one.
		/// </summary>
		[HideInInspector]
		public dfLanguageCode ForcedLanguageCode;

		public List<TextAsset> fileLanguagesToUpload;
		/// <summary>
		/// Combined with the language code into a per-language key, for example HeroesPL.
		/// </summary>
		private static string _heroLocalizationFilePrefix = "Heroes";
		
		public static string HeroLocalizationFilePrefix
		{
			get { return LanguageManager._heroLocalizationFilePrefix; }
		}

		private static string _itemsLocalizationFilePrefix = "Items";

		public static string ItemsLocalizationFilePrefix
		{
			get { return LanguageManager._itemsLocalizationFilePrefix; }
		}

		/// <summary>
		/// Joins the hero prefix with the current code, e.g. HeroesRU; with no language chosen it
		/// gives HeroesNone.
		/// </summary>
		private string HeroLocDataPlayerPrefKey
		{
			get { return LanguageManager._heroLocalizationFilePrefix + this._languageCode; }
		}

		/// <summary>
		/// Same pattern for items, read through the LanguageCode property, e.g. ItemsDE.
		/// </summary>
		private string ItemsLocDataPlayerPrefKey
		{
			get { return LanguageManager._itemsLocalizationFilePrefix + this.LanguageCode; }
		}

		private static string _playerPrefCommonLocCode = "commonLocalization.csv";

		/// <summary>
		/// Clears most localized data from GUI translations (which are handled by GUI LanguageManager).
		/// This allows to apply recalculations with new languate.
		/// </summary>
		public void ClearLocalizationData()
		{
			// New lists are assigned rather than cleared, so code still holding the old list
			// references keeps seeing the old entries.
			HeroTranslations = new List<HeroTranslation>();
			ItemTranslations = new List<ItemTranslation>();
		}

		/// <summary>
		/// Fills a hero's localized name and description from keys built from entityName, then
		/// localizes its skills.
		/// </summary>
		public static void LocalizeHeroInitValues(HeroInitValues heroInitValues)
		{
			// Each Localize* helper stops here when no language is chosen, leaving the localized
			// fields at whatever they held before.
			if (LanguageManager.instance._languageCode == dfLanguageCode.None)
				return;

			// Keys are the entity name plus a fixed suffix; for example, entityName X gives
			// XHeroName and XHeroDescription.
			heroInitValues.LocalizedEntityName = GetLocalizedString(heroInitValues.entityName + "HeroName");
			heroInitValues.LocalizedDescription = GetLocalizedString(heroInitValues.entityName + "HeroDescription");
			LocalizeHeroSkills(heroInitValues);
		}

		/// <summary>
		/// Fills four display strings of an equipment item. The name and description keys use DefId
		/// plus a suffix, while type and tier use enum member names as keys.
		/// </summary>
		public static void LocalizeOutGameItem(EquipmentItem outGameItem)
		{
			if (LanguageManager.instance._languageCode == dfLanguageCode.None)
				return;

			outGameItem.LocalizedItemName = GetLocalizedString(outGameItem.DefId + "OutGameItemName");
			outGameItem.LocalizedDescription = GetLocalizedString(outGameItem.DefId + "OutGameItemDescription");
			// ItemType and ProficiencyTier are looked up by their enum member names, so one
			// translation serves every item of that type or tier.
			outGameItem.LocalizedItemType = GetLocalizedString(outGameItem.ItemType.ToString());
			outGameItem.LocalizedProficiencyTier = GetLocalizedString(outGameItem.ProficiencyTier.ToString());
		}

		/// <summary>
		/// Overwrites the item's own Name and Description with localized text; the description key
		/// ends in InGameDescription, without Item in it.
		/// </summary>
		public static void LocalizeInGameItem(Assets._Inventory.New.Item inGameItem)
		{
			if (LanguageManager.instance._languageCode == dfLanguageCode.None)
				return;

			// Keys use the Id's Value, so Value X gives XInGameItemName.
			inGameItem.Name = GetLocalizedString(inGameItem.Id.Value + "InGameItemName");
			inGameItem.Description = GetLocalizedString(inGameItem.Id.Value + "InGameDescription");
		}

		public static void LocalizeItemsModifiers(EquipmentItemModifier modifier)
		{
			if (LanguageManager.instance._languageCode == dfLanguageCode.None)
				return;

			// The ModifierDefId itself is the key, with no suffix added.
			modifier.Name = GetLocalizedString(modifier.ModifierDefId);
		}

		/// <summary>
		/// Picks a language-specific variant of a font from the font list tied to the atlas. Any
		/// case it cannot resolve returns the base font unchanged.
		/// </summary>
		public static dfFontBase GetFontForLanguage(dfFontBase baseFont, string atlasName, dfLanguageCode language)
		{
			if (baseFont == null)
				return null;

			// When the singleton is missing or the game is not in play mode, no substitution is
			// tried and the base font is used.
			if (LanguageManager.instance == null)
				return baseFont;

			if (!Application.isPlaying)
				return baseFont;

            // The segment after the first dash identifies the font variant. Base font names need
            // at least one dash, because splits[1] is read below.
            string[] splits = baseFont.name.Split('-');

			// Every language except RU maps to the EU font family.
			string languageSubstring = "EU";
			if (language == dfLanguageCode.RU)
				languageSubstring = "RU";

			List<dfFont> aoFonts;
			// The atlas name is matched by substring in this order, so a name containing both Menu
			// and HUD uses the menu fonts.
			if (atlasName.Contains("Menu"))
			{
				aoFonts = global::_GUI._Daikon.Layout.UIMenuLayout.instance.MenuFonts;
			}
			else if (atlasName.Contains("Common"))
			{
				aoFonts = global::_GUI._Daikon.Layout.UICommonLayout.instance.CommonFonts;
			}
			else if (atlasName.Contains("HUD"))
			{
				aoFonts = global::_GUI._Daikon.Layout.UIGameLayout.instance.HUDFonts;
			}
            else if (atlasName.Contains("Updater"))
            {
                // Unlike the other branches, this list comes from this object rather than a layout
                // singleton.
                aoFonts = LanguageManager.instance.UpdaterFonts;
            }
			else
			{
				return baseFont;
			}

			// Takes the first font whose name contains the language tag and whose second dash
			// segment equals the base font's. Example: base Title-Large with candidates
			// Title-Large-EU and Title-Large-RU gives the RU variant for RU and the EU one
			// otherwise. Candidate names also need a dash.
			var font = aoFonts.FirstOrDefault(f => f.name.Contains(languageSubstring) && f.name.Split('-')[1] == splits[1]);

			// When no variant in the list matches, the base font is returned.
			if (font == null)
				return baseFont;

			return font;
		}

		/// <summary>
		/// Localizes the four skills of a hero whose isUsedInGame is true; other heroes are
		/// skipped. Each skill's name and description keys come from skillName, and each
		/// customization's description text serves as its own key.
		/// </summary>
		private static void LocalizeHeroSkills(HeroInitValues heroInitValues)
		{
			if (LanguageManager.instance._languageCode == dfLanguageCode.None)
				return;
			if (!heroInitValues.isUsedInGame)
				return;
			// The skill is looked up by the name in skill1, and the returned SkillData is written
			// to directly.
			SkillData skill1Data = InitDataManager.instance.GetSkillByName(heroInitValues.skill1);
			// For skillName X the keys are XSkillDescription for the description and XSkill for
			// the name.
			skill1Data.LocalizedDescription = GetLocalizedString(skill1Data.skillName + "SkillDescription");
			skill1Data.LocalizedSkillName = GetLocalizedString(skill1Data.skillName + "Skill");
			int customizationIndex = 0;
			foreach (SkillCustomizationData skillCustomization in skill1Data.customization)
			{
				// The description field is passed as the key, so it must hold a localization key.
				// With no translation, the lookup gives null unless the text is also a
				// LocalizationKey name.
				skillCustomization.LocalizedDescription = GetLocalizedString(skillCustomization.description);
			}


			// The same steps follow for the second, third and fourth slot. Each slot must name a
			// skill that GetSkillByName can find.
			SkillData skill2Data = InitDataManager.instance.GetSkillByName(heroInitValues.skill2);
			skill2Data.LocalizedDescription = GetLocalizedString(skill2Data.skillName + "SkillDescription");
			skill2Data.LocalizedSkillName = GetLocalizedString(skill2Data.skillName + "Skill");
			customizationIndex = 0;
			foreach (SkillCustomizationData skillCustomization in skill2Data.customization)
			{
				skillCustomization.LocalizedDescription = GetLocalizedString(skillCustomization.description);
			}

			SkillData skill3Data = InitDataManager.instance.GetSkillByName(heroInitValues.skill3);
			skill3Data.LocalizedDescription = GetLocalizedString(skill3Data.skillName + "SkillDescription");
			skill3Data.LocalizedSkillName = GetLocalizedString(skill3Data.skillName + "Skill");
			customizationIndex = 0;
			foreach (SkillCustomizationData skillCustomization in skill3Data.customization)
			{
				skillCustomization.LocalizedDescription = GetLocalizedString(skillCustomization.description);
			}

			SkillData skill4Data = InitDataManager.instance.GetSkillByName(heroInitValues.skill4);
			skill4Data.LocalizedDescription = GetLocalizedString(skill4Data.skillName + "SkillDescription");
			skill4Data.LocalizedSkillName = GetLocalizedString(skill4Data.skillName + "Skill");
			customizationIndex = 0;
			foreach (SkillCustomizationData skillCustomization in skill4Data.customization)
			{
				skillCustomization.LocalizedDescription = GetLocalizedString(skillCustomization.description);
			}
		}

		/// <summary>
		/// Resolves $-tokens in two passes: first from the hero's own Descriptions list, then
		/// through the common translation table. Start must have run first, because it builds the
		/// regexes.
		/// </summary>
		public static string ParseDescription(string description, DescriptionList heroTranslation)
		{
			// Since \w also matches digits, this pass replaces every token in the original text,
			// numeric ones included. The common pass then acts on $digit tokens that remain, such
			// as ones inside the inserted description text.
			var descShardLocalized = LocalizeDescription(description, heroTranslation);
			var descShardCommonLocalized = LocalizeCommonWords(descShardLocalized);
			return descShardCommonLocalized;
		}

		/// <summary>
		/// Replaces each $digits token with the dfLanguageManager value for its digits; for
		/// example, $12 becomes the text stored under key 12.
		/// </summary>
		private static string LocalizeCommonWords(string description)
		{
			var matches = LocalizationCommonRegex.Matches(description);
			var  newDescription = description;

			foreach (Match match in matches)
			{
				// Replace swaps every occurrence of the token text at once, so repeated tokens are
				// all handled on their first match.
				newDescription = newDescription.Replace(match.Value, dfLanguageManager.GetValue(match.Groups[commonLocKey].Value));
			}
			return newDescription;
		}

		/// <summary>
		/// Replaces each $token with the entry of heroTranslation.Descriptions at the index the
		/// token names, e.g. $2 becomes Descriptions[2]. That index must lie within the list.
		/// </summary>
		private static string LocalizeDescription(string description, DescriptionList heroTranslation)
		{
			var matches = LocalizationDescriptionsRegex.Matches(description);
			var newDescription = description;
			int descNum = -1;
			foreach (Match match in matches)
			{
				int.TryParse(match.Groups[descNumLocKey].Value, out descNum);
				if (descNum < 0)
					continue;
				newDescription = newDescription.Replace(match.Value, heroTranslation.Descriptions[descNum]);
			}
			return newDescription;
		}

		/// <summary>
		/// Returns the $-tokens of the description in the order found; for example, Deals $0 and $1
		/// gives $0 and $1. Duplicates are kept, and the description is logged on each call.
		/// </summary>
		public static List<string> SplitDescription(string description)
		{
			
			var result = new List<string>();
			// Uses the description pattern, so both word and digit tokens are returned.
			var matches = LocalizationDescriptionsRegex.Matches(description);
			Debug.Log("Try description: " + description);

			foreach (Match match in matches)
			{
				result.Add(match.Value);
			}

			return result;
		}
	

		#region private

		/// <summary>
		/// Built in Start. The named group carries the token after the dollar sign, and
		/// ExplicitCapture keeps the unnamed inner groups out of Match.Groups.
		/// </summary>
		private static Regex LocalizationDescriptionsRegex;
		private static Regex LocalizationCommonRegex;
		/// <summary>
		/// These group names appear both in the patterns in Start and where matches are read, so
		/// renaming one means changing both places.
		/// </summary>
		private static string descNumLocKey = "descNumLocKey";
		private static string commonLocKey = "commonLocKey";

		private static bool _isLanguageFileLoaded = false;
		private string _commonlocalizationText = string.Empty;
		/// <summary>
		/// None means no language has been chosen or the last download failed with nothing cached.
		/// The Localize* helpers and the string lookup treat it as localization being off.
		/// </summary>
		private dfLanguageCode _languageCode = dfLanguageCode.None;

		/// <summary>
		/// English fallback text for each LocalizationKey, used when the loaded translation lacks
		/// an entry. Some values keep {0} or {1} slots, and some begin or end with a space, such as
		/// the SHOP_X_OF_Y text. GetLocalizedString returns them exactly as stored, without
		/// formatting.
		/// </summary>
		public static Dictionary<LocalizationKey, string> hardcodedStrings = new Dictionary<LocalizationKey, string>
		{
			{LocalizationKey.POPUP_RETRIEVING_DATA, "Retrieving data..."},
			{LocalizationKey.POPUP_CONNECTING, "Connecting"},
			{LocalizationKey.POPUP_RECONNECTING_ROOM, "Reconnecting"},
			{LocalizationKey.POPUP_OFFLINE_MODE, "Connection error!\nEntering offline mode."},
			{LocalizationKey.POPUP_CANT_CONNECT, "Can't connect!"},
			{LocalizationKey.POPUP_WRONG_LOGIN_PASSWORD, "Wrong login/password!"},
			{LocalizationKey.POPUP_LOGIN_ERROR, "Couldn't connect to server.\nPlease try again."},
			{LocalizationKey.POPUP_ROOM_FULL, "This room is full!"},
			{LocalizationKey.POPUP_ROOM_ALREADY_EXISTS, "Room already exists!"},
			{LocalizationKey.POPUP_NO_AVAILABLE_SERVERS, "No available servers!"},
			{LocalizationKey.POPUP_DISCONNECTED, "Disconnected from the server.\nCheck your internet connection."},
			{LocalizationKey.POPUP_CRITICAL_SERVER_ERROR, "Can't connect to database!"},
			{LocalizationKey.POPUP_RECONNECT_REQUEST, "Reconnect to your game?"},
			{LocalizationKey.POPUP_GAME_ENDED, "Your game has ended!"},
			{LocalizationKey.POPUP_PLAYER_NAME_EXISTS, "Player name already exists!"},
			{LocalizationKey.POPUP_UPDATE_FAILED, "Downloading updates failed!\nPlease check your internet connection."},
			{LocalizationKey.POPUP_UPDATE_BY_3G, "You are not connected to WiFi.\nDownloading the update can incur charges for data usage."},
			{LocalizationKey.POPUP_NOT_ENOUGH_DISK_SPACE, "You have not enough free disk space!\nPlease remove unnecessary data."},
			{LocalizationKey.POPUP_AWAY_FROM_DEVICE, "Disconnected due to inactivity!"},
			{LocalizationKey.POPUP_CONNECTION_DISRUPTED, "Connection disrupted.. Reconnecting.."},
			{LocalizationKey.POPUP_DO_YOU_WANT_TO_PLAY_COOP, "There are not enough players at this time. Do you want to play COOP mode instead, or keep on searching?"},
			{LocalizationKey.POPUP_DO_YOU_WANT_TO_PLAY_SOLO, "There are not enough players at this time. Do you want to play Practice mode instead, or keep on searching?"},
			{LocalizationKey.POPUP_INVALID_USERNAME, "Your name contains invalid characters!"},
			{LocalizationKey.POPUP_NEW_VERSION_AVAILABLE, "Please update game to play online!"},
			{LocalizationKey.POPUP_DO_YOU_WANT_TO_QUIT, "Do you really want to quit?"},
			{LocalizationKey.POPUP_INCOMPATIBLE_DEVICE, "Your device is not compatible, sorry!"},
			{LocalizationKey.POPUP_QUALITY_CHANGE, "Quality settings for your device have been changed. Please restart the appliaction."},
			{LocalizationKey.POPUP_CANT_PLAY_OVERFLOW, "You cannot play the game with items in the overflow!"},
			{LocalizationKey.POPUP_GO_TO_WEBPAGE, "Do you want to visit the web page?"},
			{LocalizationKey.POPUP_CANT_CREATE_ACCOUNT, "Could not create a new account, please try again later."},
			{LocalizationKey.POPUP_OFFLINE_TWEAK_PROFICIENCIES, "While in offline mode, you can still tweak your proficiencies and organize inventory, but keep in mind that these settings won't be stored online."},
			{LocalizationKey.POPUP_CANT_SALVAGE, "Salvage items to receive resources. Real money purchases do not return ingredients.\nReclaim these items for free in the shop."},
			{LocalizationKey.POPUP_SALVAGE, "Tapping this button salvages the item. You will gain resources but it will be destroyed."},
			{LocalizationKey.POPUP_DROP_SALVAGE, "After dropping items onto the salvage icon, they will be destroyed and you will be awarded with a certain amount of resources."},
			{LocalizationKey.POPUP_SELECT_CHARACTER, "Tap a character to select their profile. Each character has their own level, which can be increased by playing the game with them."},
			{LocalizationKey.POPUP_SELECT_CHARACTER_PAD, "Tap a character to select their profile. Each character has their own level, which can be increased by playing the game with them."},
			{LocalizationKey.POPUP_CUSTOMIZE_SKILLS, "You can customize your skills to suit your needs in combat.\nMove the sliders left and right to change the skill effects."},
			{LocalizationKey.POPUP_CUSTOMIZE_SKILLS_PAD, "You can customize your skills to suit your needs in combat.\nMove the sliders left and right to change the skill effects."},
			{LocalizationKey.POPUP_INVENTORY, "This is your inventory, here you can customize your character's equipment. It's shared between all of your heroes.\nSimply drag your equipment onto your character to equip them.\n\nArmor and weapons change the apperance of your character.\nGloves, belts and boots change your combat effectiveness. Potions and bombs give you different combat options."},
			{LocalizationKey.POPUP_REWARD_SCREEN, "Here is some tutorial reward screen text"},
			{LocalizationKey.POPUP_INVENTORY_PAD, "This is your inventory, here you can customize your character's equipment. It's shared between all of your heroes.\nSimply drag your equipment onto your character to equip them.\n\nArmor and weapons change the apperance of your character.\nGloves, belts and boots change your combat effectiveness. Potions and bombs give you different combat options."},
			{LocalizationKey.POPUP_CP, "Blinking stone obelisk next to your character is called a ‘Conquest Point'. Stand within the octagonal area for a few seconds to capture it. You can see the capturing progress on the obelisk itself, or on the progress bar that will appear at the top of the screen."},
			{LocalizationKey.POPUP_CP_PAD, "Blinking stone obelisk next to your character is called a ‘Conquest Point'. Stand within the octagonal area for a few seconds to capture it. You can see the capturing progress on the obelisk itself, or on the progress bar that will appear at the top of the screen."},
			{LocalizationKey.POPUP_LEVELING, "As your character increases in level they gain skill points.\n\nTap the (+) symbol to level up your proficiencies.\n\nHigher item proficiency allows you to use better items.\nSkill proficiency allows you to customize your skills more."},
			{LocalizationKey.POPUP_LEVELING_PAD, "As your character increases in level they gain skill points.\n\nTap the (+) symbol to level up your proficiencies.\n\nHigher item proficiency allows you to use better items.\nSkill proficiency allows you to customize your skills more."},
			{LocalizationKey.POPUP_TAP_SCREEN, "Tap the ground to move your character. Try reaching the blinking area by tapping the ground within it!"},
			{LocalizationKey.POPUP_TAP_SCREEN_PAD, "Tap the ground to move your character. Try reaching the blinking area by tapping the ground within it!"},
			{LocalizationKey.POPUP_POTINS, "These are your potions and bombs, tap them to use them.\nRefill them at the yellow markers on the map."},
			{LocalizationKey.POPUP_POTINS_PAD, "These are your potions and bombs, <use> them to use them.\nRefill them at the yellow markers on the map."},
			{LocalizationKey.POPUP_PURCHASE_INGAME, "Welcome to the shop! You can enhance your equipment here by buying certain enhancements for it. Tap the chosen item to view its stats, tap the green price button to purchase a desired item. Try buying the sword now."},
			{LocalizationKey.POPUP_PURCHASE_INGAME_PAD, "Welcome to the shop! You can enhance your equipment here by buying certain enhancements for it. Tap the chosen item to view its stats, tap the green price button to purchase a desired item. Try buying the sword now."},
			{LocalizationKey.POPUP_UPGRADE, "Tap (+) icon to upgrade skill."},
			{LocalizationKey.POPUP_UPGRADE_PAD, "Tap (+) icon to upgrade skill."},
			{LocalizationKey.POPUP_AUTH_CHECKING, "Authorizing device..."},
			{LocalizationKey.POPUP_AUTH_FAILED, "Authorization failed. Please check your internet connection."},
			{LocalizationKey.POPUP_AUTH_NOTAUTH, "Your device UUID has not been authorized yet!"},
			{LocalizationKey.POPUP_GO_TO_SHOP, "You need to unlock characters to access them."},
			{LocalizationKey.POPUP_ID_CONFLICT, "ID conflict, you cannot use multiple devices simultaneously."},
			{LocalizationKey.POPUP_BUTTON_OK, "OK"},
			{LocalizationKey.POPUP_BUTTON_QUIT, "Quit"},
			{LocalizationKey.POPUP_BUTTON_RETRY, "Retry"},
			{LocalizationKey.POPUP_BUTTON_CANCEL, "Cancel"},
			{LocalizationKey.POPUP_BUTTON_CLOSE, "Close"},
			{LocalizationKey.POPUP_BUTTON_CHANGE_MODE, "Change Mode"},
			{LocalizationKey.POPUP_BUTTON_KEEP_SEARCHING, "Keep searching.."},
			{LocalizationKey.POPUP_BUTTON_YES, "Yes"},
			{LocalizationKey.POPUP_BUTTON_NO, "No"},
			{LocalizationKey.POPUP_BUTTON_UPDATE_PLAY_GAMES, "Play Store"},
			{LocalizationKey.POPUP_BUTTON_SHOP, "Shop"},
			{LocalizationKey.POPUP_BUTTON_OFFLINE, "Offline"},
			{LocalizationKey.HUD_CAPTURING, "Capturing..."},
			{LocalizationKey.HUD_NEUTRALISING, "Neutralising..."},
			{LocalizationKey.HUD_INTEL_STOLEN, "has stolen Intel!"},
			{LocalizationKey.HUD_INTEL_CAPTURED, "has captured Intel!"},
			{LocalizationKey.HUD_CONQUEST_CAPTURED, "has captured Control Point!"},
			{LocalizationKey.HUD_BOUNTY_HUNTING_END, "has won Bounty Hunting!"},
			{LocalizationKey.HUD_PLAYER_LEFT, "has left the game!"},
			{LocalizationKey.HUD_PLAYER_RECONNECT, "has reconnected to the game!"},
			{LocalizationKey.HUD_SELECT_TARGET, "Please select target\n(tap item icon to cancel)"},
			{LocalizationKey.HUD_SILENCED, "You are silenced or stunned!"},
			{LocalizationKey.HUD_NOT_ENOUGH_MANA, "You have not enough mana to use "},
			{LocalizationKey.HUD_NOT_ENOUGH_LEADERSHIP, "You have not enough leadership to use "},
			{LocalizationKey.HUD_NOT_ENOUGH_FOCUS, "You have not enough focus to use "},
			{LocalizationKey.HUD_NOT_ENOUGH_STAMINA, "You have not enough stamina to use "},
			{LocalizationKey.HUD_NOT_ENOUGH_RAGE, "You have not enough Rage to use "},
			{LocalizationKey.HUD_MINIONS_SPAWNING, "Minions spawning in"},
			{LocalizationKey.HUD_GAME_STARTS, "Game starts in"},
			{LocalizationKey.HUD_PAD_SELECT_TARGET, "Use (X) to autocast skill,\nor use Analog Sticks to select the skill direction,\nand execute them with [RT]"},
			{LocalizationKey.MENU_MATCHMAKING_SEARCHING, "Searching for a match..."},
			{LocalizationKey.MENU_MATCHMAKING_ETA, "ETA:"},
			{LocalizationKey.MENU_MATCHMAKING_WAITING, "You are waiting for more people to enter the game..."},
			{LocalizationKey.MENU_MATCHMAKING_WAITING_TIME, "Waiting time:"},
			{LocalizationKey.MENU_MATCHMAKING_EXTENDING, "Extending search for a match..."},
			{LocalizationKey.MENU_MATCHMAKING_SERVER_FULL, "All servers are full at the moment..."},
			{LocalizationKey.MENU_MATCHMAKING_QUEUE, "Your place in queue:"},
			{LocalizationKey.INVENTORY_WEIGHT_LIGHT, "Light"},
			{LocalizationKey.INVENTORY_WEIGHT_MEDIUM, "Medium"},
			{LocalizationKey.INVENTORY_WEIGHT_HEAVY, "Heavy"},
			{LocalizationKey.INVENTORY_WEIGHT_LIGHT_N_MEDIUM, "Light/Medium"},
			{LocalizationKey.INVENTORY_WEIGHT_MEDIUM_N_HEAVY, "Medium/Heavy"},
			{LocalizationKey.INVENTORY_TIER0, "Common"},
			{LocalizationKey.INVENTORY_TIER1, "Rare"},
			{LocalizationKey.INVENTORY_TIER2, "Epic"},
			{LocalizationKey.INVENTORY_TIER3, "Legendary"},
			{LocalizationKey.POPUP_NO_PREFS_IN_ONLINE_MODE, "An internet connection is required to activate the game.\nPlease re-start the application."},
			{LocalizationKey.POPUP_GAMECENTER_LOGIN_LEVELUP, "You just gained a level.\nDo you want to log into Game Center to gain access to additional game features?" },
			{LocalizationKey.POPUP_CONNECTING_GAMECENTER, "Connecting to Game Center..." },
			{LocalizationKey.POPUP_DOWNLOAD_FAIL, "Failed to dowanlod base game files.\nPlease connect device to internet to download them." },
			{LocalizationKey.GOOGLEPLAYSERV_LOGIN_FAIL, "Google Play Game Services login failed.\nThe game will use your local account." },
			{LocalizationKey.GOOGLEPLAYSERV_LOGIN_FAIL_TRY, "Google Play Game Services login failed.\nPlease try again later." },
			{LocalizationKey.CHARACTER_STATS, "CHARACTER STATS" },
			{LocalizationKey.CHARACTER_ART, "CHARACTER ART" },
			{LocalizationKey.POPUP_GAMESERVICES_LOGIN_LEVELUP, "You just gained a level.\nDo you want to log into Google Play Game Services to gain access to additional game features?" },
			{LocalizationKey.POPUP_CONNECTING_GAMESERVICES, "Connecting to Google Play Game Services..." },
			{LocalizationKey.POPUP_GAMESERVICES_OVERRIDE, "Creating a Google Play Game Services account will save your progress.\nLogging into an existing account will override local data.\nDo you want to continue?" },
			{LocalizationKey.CHARACTER_MODEL, "CHARACTER MODEL" },
			{LocalizationKey.SHOP_PURCHASING, "Purchasing..." },
			{LocalizationKey.SHOP_REFRESHING, "Refreshing..." },
			{LocalizationKey.SHOP_REFRESHING_FAILED, "Refreshing failed" },
			{LocalizationKey.SHOP_REFRESHING_HEROES, "Refreshing heroes..." },
			{LocalizationKey.SHOP_REFRESHING_ITEMS, "Refreshing items..." },
			{LocalizationKey.SHOP_X_OF_Y, " of " },
			{LocalizationKey.SHOP_TRANSACTION_SUCCESS, "Transaction Success!" },
			{LocalizationKey.SHOP_TRANSACTION_FAILED, "Transaction Failed!\n" },
			{LocalizationKey.SHOP_NOT_ENOUGH_REAGENTS, "You don't have enough reagents!" },
			{LocalizationKey.SHOP_NOT_ENOUGH_REAGENTS_CASH, "You don't have enough reagents!\nDo You want to buy it real money?" },
			{LocalizationKey.SHOP_PURCHASE, "Purchase" },
			{LocalizationKey.SHOP_FOR, "for:" },
			{LocalizationKey.STATS_VISIBILITY_RANGE, "Visibility Range"},
			{LocalizationKey.SHOP_OUTDATED_PLAY_GAMES, "You need to be logged to updated Google Play Games app before making any purchases."},
			{LocalizationKey.STATS_CHANCE_TO_BE_SEEN, "Chance to be seen"},
			{LocalizationKey.TeamEast, "Team East" },
			{LocalizationKey.TeamWest, "Team West" },
			{LocalizationKey.EMPTY_SLOT, "(EMPTY)" },
			{LocalizationKey.Medium, "Medium" },
			{LocalizationKey.Hard, "Hard" },
			{LocalizationKey.PER_LEVEL, " per level" },
			{LocalizationKey.INVENTORY_EXPANDER, "Inventory Expander!" },
			{LocalizationKey.TRANSACTION_START_FAILED, "Transaction start failed." },
			{LocalizationKey.PURCHASE_WAS_INTERRUPTED, "Purchase was interrupted. Try again." },
			{LocalizationKey.PRODUCT_TYPE_IS_INCORRECT, "Product type is incorrect." },
			{LocalizationKey.TRANSACTION_FAILED_WRONG_USER, "Transaction faild. Wrong user." },
			{LocalizationKey.NOT_ENOUGH_SPACE_INVENTORY, "You don't have enough space in the inventory." },
			{LocalizationKey.ALREADY_OWN_THIS_PRODUCT, "You already own this product." },
			{LocalizationKey.YOU_HAVE_REACHED_MAX_INV, "You have reached maximum inventory size." },
			{LocalizationKey.UNEXPECTED_ERROR, "Unexpected error occurred." },
			{LocalizationKey.CANT_CONNECT_TO_DB, "Can't connect to the database.\nPlease check your internet connection and try again." },
			{LocalizationKey.UNIFNISHED_TRANSACTION_ON_OTHER_DEVICE, "You have an unfinished transaction on another device. To finish the pending transaction login to the device you started it on. If you think this is an error please contact support - support@studio.example." },
			{LocalizationKey.YOU_DONT_OWN, "You don't own " },
			{LocalizationKey.STILL_WANT_TO_CONTINUE, "Do you still want to continue?" },
			{LocalizationKey.BUY_INVENTORY_EXPANDER, "Buy an inventory expander or rearange your inventory." },
			{LocalizationKey.RESTORING, "Restoring..." },
			{LocalizationKey.RESTORED, "Restored " },
			{LocalizationKey.RESTORE_SUCCESS, "Restore success!" },
			{LocalizationKey.RESTORE_FAILED, "Restore failed!" },
			{LocalizationKey.ERROR_WHEN_PURCHASING, "Error when purchasing" },
			{LocalizationKey.RESTORE_TRANSACTION, "Do you want to restore your transactions?" },
			{LocalizationKey.NO_TRANSACTIONS_TO_RESTORE, "No transactions to restore" },
			{LocalizationKey.EQUIPMENT_PAGE, "Equipment Page" },
			{LocalizationKey.SKILLS, "Skills" },
			{LocalizationKey.PASSIVE, "Passive" },
			{LocalizationKey.REAGENTS, "Reagents" },
			{LocalizationKey.POPUP_CONNECTING_GC, "Connecting to Game Center..." },
			{LocalizationKey.POPUP_GAMECENTER_OVERRIDE, "Creating a Game Center account will save your progress.\nLogging into an existing account will override local data.\nDo you want to continue?" },
			{LocalizationKey.SHOP_COULDNT_COMPLETE_PURCHASE, "Couldn't complete purchase. Please try again." },
			{LocalizationKey.UNFINISHED_TRANSACTION_POPUP, "You have an unfinished transaction on another device, please finish the pending transaction on your other device. Alternatively please contact support - support@studio.example." },
			{LocalizationKey.POPUP_SESSION_EXPIRED, "You have been disconnected!" },
			{LocalizationKey.UNFINISHED_TRANSACTION_REOPEN_APP_POPUP,"You have an unfinished transaction, please reopen the application to redeem the product. Alternatively please contact support - support@studio.example."},
			{LocalizationKey.TRANSACTION_AWAITING_CONFIRMATION,"Transaction is awaiting confirmation from iTunes Store."},
			{LocalizationKey.ERROR_FINISHING_TRANSACTION, "Something went wrong with finishing your transaction.\nPlease contact support - support@studio.example."},
			{LocalizationKey.TRANSACTION_IS_PENDING ,"Transaction is pending."},
			{LocalizationKey.TRANSACTION_CANCELED , "Transaction cancelled."},
			{LocalizationKey.ERROR_WHEN_RESTORING_ITEMS , "Error when adding restored items. \nPlease try again or contact with support - support@studio.example."},
			{LocalizationKey.NOT_SUPPORTED_PLATFORM , "Not Supported platform!"},
			{LocalizationKey.NOT_IMPLEMENTED_PLATFORM , "Not Implemented platform!"},
			{LocalizationKey.NO_ONE_IS_TARGETED,"No one is targeted!"},
			{LocalizationKey.YOU_CANNOT_TARGET_ENEMY,"You cannot target your enemy!"},
			{LocalizationKey.YOU_CANNOT_TARGET_ALLY,"You cannot target your ally!"},
			{LocalizationKey.YOU_HAVE_TO_DRAW_LINE_FIRST,"You have to draw line first!"},
			{LocalizationKey.YOU_HAVE_NOT_ENOUGH_MANA,"You have not enough mana points"},
			{LocalizationKey.YOU_HAVE_NOT_ENOUGH_LEADERSHIP, "You have not enough leadership points"},
			{LocalizationKey.YOU_HAVE_NOT_ENOUGH_FOCUS, "You have not enough focus points"},
			{LocalizationKey.YOU_HAVE_NOT_ENOUGH_STAMINA, "You have not enough stamina points"},
			{LocalizationKey.LAST_SALVAGE_NOT_RECIEVED, "Salvaging last item, please wait."},
			{LocalizationKey.RECIEVED_BACK_LAST_ITEM, "Couldn't salvage the item. It has been placed back in the inventory."},
			{LocalizationKey.POPUP_BUTTON_RECONNECT, "Reconnect"},
            {LocalizationKey.POPUP_ASSETS_REDOWNLOAD, "Switching to this quality will result in assets redownload.\nDo you want to proceed?"},
            {LocalizationKey.POPUP_LOADING, "Loading..."},
            {LocalizationKey.WAITING_FOR, "Waiting for"},
            {LocalizationKey.PLAYER, "player"},
            {LocalizationKey.PLAYERS, "players"},
            {LocalizationKey.PAYMENT_VERIFICATION_FAILED, "Payment verification failed. Please restart application to retry transaction."},
            {LocalizationKey.TRANSACTION_RECOVERY_FAILED, "Some of the transactions did not recover properly, please restart the game"},
            {LocalizationKey.TRANSACTION_FAILED, "Purchase failed. Please try again."},
            {LocalizationKey.AUTHORIZATING_CODE, "Authorizing code..."},
            {LocalizationKey.REEDEM_CODE_SUCCESS, "Redeeming code success"},
            {LocalizationKey.REEDEM_CODE_FAILED, "Redeeming code failed!"},
            {LocalizationKey.POPUP_LOBBY_SELECT_HERO, "Please select your hero and then press start to confirm your selection"},
            {LocalizationKey.REEDEM_CODE_INVALID, "Code is invalid"},
            {LocalizationKey.REEDEM_CODE_EXPIRED, "Code expired"},
            {LocalizationKey.REEDEM_CODE_USED, "Code used"},
            {LocalizationKey.REEDEM_CODE_SOME_ITEMS_ALREADY_USED, "Some items already used"},
            {LocalizationKey.POPUP_USERNAME_NULL_OR_EMPTY, "Your name is empty!"},
            {LocalizationKey.POPUP_USERNAME_TOO_LONG, "Your name is too long!"},
            {LocalizationKey.POPUP_USERNAME_TOO_SHORT, "Your name is too short!"},
            {LocalizationKey.POPUP_GAMECENTER_ACCOUNT_CONFLICT, "You are logged in to a new Game Center profile.\nDo you want to create a new game account\nor switch to your current one?" },
            {LocalizationKey.POPUP_GAMESERVICES_ACCOUNT_CONFLICT, "You are logged in to a new Game Services profile.\nDo you want to create a new game account\nor switch to your current one?" },
            {LocalizationKey.TUTORIAL_ADRESS, "http://youtube.com/watch?v=8TJwD0wg720"},
            {LocalizationKey.ONLINE, "ONLINE"},
            {LocalizationKey.OFFLINE, "OFFLINE"},
            {LocalizationKey.INGAME, "IN GAME"},
            {LocalizationKey.MANA_POINTS, "Mana Points"},
            {LocalizationKey.STAMINA_POINTS, "Stamina Points"},
            {LocalizationKey.FOCUS_POINTS, "Focus Points"},
            {LocalizationKey.MANAREGEN_POINTS, "Mana Regen/sec"},
            {LocalizationKey.STAMINAREGEN_POINTS, "Stamina Regen/sec"},
            {LocalizationKey.FOCUSREGEN_POINTS, "Focus Regen/sec"},
            {LocalizationKey.PARTY_CANCELED, "Party has been canceled"},
            {LocalizationKey.POPUP_WELCOME, "Welcome to The Witcher Battle Arena gameplay tutorial! These instructions will get you through the game basics, teaching you how to play the game. Hone the skills learned here and you'll become a master of the arena in no time!"},
            {LocalizationKey.POPUP_WELCOME_PAD, "Welcome to The Witcher Battle Arena gameplay tutorial! These instructions will get you through the game basics, teaching you how to play the game. Hone the skills learned here and you'll become a master of the arena in no time!"},
            {LocalizationKey.POPUP_GAME_GOAL, "To win the game you need to deplete enemy team's points pool. Every captured conquest point will decrease it's amount every few seconds. The more conquest points you control, the more points they will lose. Just remember that it works the same for enemy team as well! Try following your teammates now, time to clash with the other team!"},
            {LocalizationKey.POPUP_GAME_GOAL_PAD, "To win the game you need to deplete enemy team's points pool. Every captured conquest point will decrease it's amount every few seconds. The more conquest points you control, the more points they will lose. Just remember that it works the same for enemy team as well! Try following your teammates now, time to clash with the other team!"},
            {LocalizationKey.POPUP_FIRST_EXPERIENCE, "Nice fight. This was your first combat experience. If you're out of your consumables remember that you can refill them in certain points on the arena, they are marked on the map. With that, you just got everything covered to play the game. Good luck!"},
            {LocalizationKey.POPUP_FIRST_EXPERIENCE_PAD, "Nice fight. This was your first combat experience. If you're out of your consumables remember that you can refill them in certain points on the arena, they are marked on the map. With that, you just got everything covered to play the game. Good luck!"},
            {LocalizationKey.POPUP_LEVELUP_SKILL, "Tap the blinking plus icon, to level up your skill. Throughout the game you will be able to select those every time you gain a level. Remember to keep the track of any unspent points!"},
            {LocalizationKey.POPUP_LEVELUP_SKILL_PAD, "Tap the blinking plus icon, to level up your skill. Throughout the game you will be able to select those every time you gain a level. Remember to keep the track of any unspent points!"},
            {LocalizationKey.POPUP_ENEMY_NEAR, "Look out, the enemy draws near! Whenever you want to attack them, just tap them and your character will follow, and strike them on their own! For now though, try using your skills and consumables to gain advantage in combat."},
            {LocalizationKey.POPUP_ENEMY_NEAR_PAD, "Look out, the enemy draws near! Whenever you want to attack them, just tap them and your character will follow, and strike them on their own! For now though, try using your skills and consumables to gain advantage in combat."},
            {LocalizationKey.POPUP_HOLD_SKILL, "Now that you've obtained a skill, you can learn how does it work by reading it's tooltip.  Touch and hold a skill icon to read it's description."},
            {LocalizationKey.POPUP_HOLD_SKILL_PAD, "Now that you've obtained a skill, you can learn how does it work by reading it's tooltip.  Touch and hold a skill icon to read it's description."},
            {LocalizationKey.POPUP_UNLOCKED_CAMERA, "If you prefer to, you can play with unlocked camera. It gives you a better grasp of the situation. Tap the button to unlock the camera, tap it again to lock it back."},
            {LocalizationKey.POPUP_UNLOCKED_CAMERA_PAD, "If you prefer to, you can play with unlocked camera. It gives you a better grasp of the situation. Tap the button to unlock the camera, tap it again to lock it back."},
            {LocalizationKey.POPUP_LOOK_AT_MAP, "Take a look at the map. It shows the placement of your enemies and various points of interests, like spawn and conquest points."},
            {LocalizationKey.POPUP_LOOK_AT_MAP_PAD, "Take a look at the map. It shows the placement of your enemies and various points of interests, like spawn and conquest points."},
            {LocalizationKey.POPUP_ON_DEATH, "You were bested. Now you need to wait for a few seconds until you'll get resurrected. You've got nothing to do anyway, so check out the shop in the meantime. Remember that you can access the shop whenever you're dead or on your fountain."},
			{LocalizationKey.POPUP_ON_DEATH_LIGHTNING, "How unfortunate! You were just struck by lightning and you died! It totally wasn’t schemed. Now you need to wait for a few seconds until you’ll get resurrected. You’ve got nothing to do anyway, so check out the shop in the meantime. Remember that you can access the shop whenever you’re dead or on your fountain."},
            {LocalizationKey.NO_FRIENDS_ONLINE, "No friends online"},
            {LocalizationKey.HUD_CAMERA_LOCKED, "Camera is now in a locked mode"},
            {LocalizationKey.HUD_CAMERA_FREE, "Camera is now in a free mode\nYou can move it around with you finger"},
            {LocalizationKey.NO_FRIENDS_IN_PARTY, "No friends in party"},
            {LocalizationKey.NO_FRIENDS_IN_GAME, "No friends in game"},
            {LocalizationKey.MUST_WAIT_BEFORE_NEW_GAME, "You must wait few seconds before starting new game."},
            {LocalizationKey.POPUP_DO_YOU_WANT_TO_REMOVE_FRIEND, "Do you want to remove friend:" },
            {LocalizationKey.SEARCH_FOR_PLAYERS, "SEARCH FOR PLAYERS"},
            {LocalizationKey.POPUP_CANT_CHANGE_LANGUAGE_OFFLINE, "You can't switch to this language in offline mode."},
            {LocalizationKey.HUD_PING, "Tap a target to ping"},
            {LocalizationKey.SEARCH_FOR_FRIEND, "Search for friend"},
            {LocalizationKey.COULDNT_FIND_PLAYER, "Couldn't find any matching players"},
            {LocalizationKey.FRIENDS_LIST_IS_EMPTY, "Your friends list is empty"},
            {LocalizationKey.NO_PENDING_INVITES, "No pending invites"},
            {LocalizationKey.ADD_TO_FRIENDS_LIST, "Add to friends list"},
            {LocalizationKey.INVITE_PENDING, "INVITE PENDING"},
            {LocalizationKey.START_PVP_GAME, "START PVP GAME"},
            {LocalizationKey.START_COOP_GAME, "START COOP GAME"},
            {LocalizationKey.CAN_INVITE_ONLY_2_PLAYERS, "You can invite only two players to party"},
            {LocalizationKey.CANNOT_HAVE_MORE_CONTACTS, "You cannot have more than"},
            {LocalizationKey.CONTACTS, "contacts"},
            {LocalizationKey.INVITES, "invites"},
            {LocalizationKey.LOADING_FIRENDS, "Loading friends list"},
            {LocalizationKey.SHARING, "Sharing..."},
            {LocalizationKey.REWARDS_SHARED, "Your rewards have been shared!"},
            {LocalizationKey.SEE_MY_REWARDS, "See my rewards!"},
            {LocalizationKey.DO_YOU_LIKE_GAME, "Do you like this game?"},
            {LocalizationKey.PLEASE_REVIEW, "Please review the game if you do!"},
            {LocalizationKey.ERROR_TRYAGAIN, "An error occured. Please try again later."},
            {LocalizationKey.SCORES_SHARED, "Your scores have been shared!"},
            {LocalizationKey.FRIENDS_INVITED, "Your friends have been invited!"},
            {LocalizationKey.FACEBOOK_INVITE_TITLE, "Invite your friends!"},
            {LocalizationKey.FACEBOOK_INVITE_MESSAGE, "Play with me!"},
            {LocalizationKey.POPUP_TUTORIAL_WIN_GAME, "You’ve just won your first match. In few seconds you’ll see the summary screen and rewards interface. Check the CHARACTERS menu to spend the proficiency points to customize your character and equip items you’ve obtained!"},
            {LocalizationKey.ACCOUNT_STATS_ACCOUNT_CREATED, "Account Created"},
            {LocalizationKey.ACCOUNT_STATS_TIME_PLAYED, "Time Played"},
            {LocalizationKey.ACCOUNT_STATS_TIME_PLAYED_VALUE, "{0}h {1}m"},
            {LocalizationKey.ACCOUNT_STATS_FAVORITE_CHARACTER, "Favorite Character"},
            {LocalizationKey.ACCOUNT_STATS_FAVORITE_CLASS, "Favorite Class"},
            {LocalizationKey.ACCOUNT_STATS_TOTAL_MATCHES_IN_MAP, "Total Matches in {0}"}, //map name: {0}
            {LocalizationKey.ACCOUNT_STATS_MATCHES_AS_CHARACTER, "Matches as {0}"}, //character name: {0}
            {LocalizationKey.ACCOUNT_STATS_KILLS_AS_CHARACTER, "Kills as {0}"},
            {LocalizationKey.ACCOUNT_STATS_DEATHS_AS_CHARACTER, "Deaths as {0}"},
            {LocalizationKey.ACCOUNT_STATS_WINS_AS_CHARACTER, "Wins as {0}"},
            {LocalizationKey.ACCOUNT_STATS_LOSES_AS_CHARACTER, "Loses as {0}"},
            {LocalizationKey.ACCOUNT_STATS_TOTAL_MATCHES, "Total Matches"},
            {LocalizationKey.ACCOUNT_STATS_TOTAL_KILLS, "Total Kills"},
            {LocalizationKey.ACCOUNT_STATS_TOTAL_DEATHS, "Total Deaths"},
            {LocalizationKey.ACCOUNT_STATS_TOTAL_WINS, "Total Wins"},
            {LocalizationKey.ACCOUNT_STATS_TOTAL_LOSES, "Total Loses"},
            {LocalizationKey.ACCOUNT_STATS_TOTAL_EXPERIENCE, "Total Experience"},
            {LocalizationKey.ACCOUNT_STATS_TOTAL_CROWNS_EARNED, "Total Crowns earned"},
            {LocalizationKey.ACCOUNT_STATS_TOTAL_CROWNS_SPENT, "Total Crowns spent"},
            {LocalizationKey.ACCOUNT_TITLE_SUMMARY, "Summary"},
            {LocalizationKey.ACCOUNT_TITLE_MATCH_HISTORY, "Match history"},
            {LocalizationKey.ACCOUNT_TITLE_AVATARS, "Avatars"},
            {LocalizationKey.ACCOUNT_TITLE_COLLECTIONS, "Collections"},
            {LocalizationKey.ACCOUNT_AVATRA_RANK_ANY, "Any rank"},
			{LocalizationKey.ACCOUNT_AVATRA_RANK_LVL, "Season {0} Rank {1}"},
			{LocalizationKey.ACCOUNT_AVATRA_RANK_LVL_SPECIAL, "End Season with Rank {0}"},
            {LocalizationKey.ACCOUNT_AVATRA_REQUIREMENTS, "Requirements" },
            {LocalizationKey.ACCOUNT_AVATRA_UNAVAILABLE, "(Unavailable)" },
            {LocalizationKey.DAILY_DAY1, "Day 1"},
            {LocalizationKey.DAILY_DAY2, "Day 2"},
            {LocalizationKey.DAILY_DAY3, "Day 3"},
            {LocalizationKey.DAILY_DAY4, "Day 4"},
            {LocalizationKey.DAILY_DAY5, "Day 5"},
            {LocalizationKey.DAILY_DAY6, "Day 6"},
            {LocalizationKey.DAILY_DAY7, "Day 7+"},
            {LocalizationKey.SEE_MY_SCORES, "See my scores!"},
            {LocalizationKey.NOTIFICATION_DAILY, "Log in and claim your daily reward! Get free {0} crowns and {1} more rewards for the first win of the day!"}, // {0} - number, {1} - number
            {LocalizationKey.NOTIFICATION_WEEKLY, "Miss the arena? Log in and join the fight once more!"},
            {LocalizationKey.SEE_MY_PROFILE, "See my profile!"},
            {LocalizationKey.PROFILE_SHARED, "Your profile has been shared!"},
            {LocalizationKey.POPUP_POWERUP, "Noticed this shiny thing on the ground? It's one of the animal spirits. Walk through them to obtain a buff that will help you in battle for a short time!"},
            {LocalizationKey.POPUP_POWERUP_PAD, "Noticed this shiny thing on the ground? It's one of the animal spirits. Walk through them to obtain a buff that will help you in battle for a short time!"},
            {LocalizationKey.ACCOUNT_COllECTION_PROGRESS, "Collection progress"},
            {LocalizationKey.COULDNT_FIND_USER, "Could not find user"},
            {LocalizationKey.RANK_UP, "You've just earned a rank up! Tap your profile icon to open up account summary, where you can change your avatar, view match history and go through your statistics."},
            {LocalizationKey.POPUP_DISCONNECT_DUE_TO_INACTIVITY, "You will be disconnected due to inactivity in {0} seconds"},
            {LocalizationKey.RANKED_GAME, "Ranked"},
            {LocalizationKey.NON_RANKED_GAME, "PVP"},
            {LocalizationKey.PRACTICE_GAME, "Practice"},
            {LocalizationKey.COULDNT_FIND_PLAYERS_WITH_RANK, "Couldn't find players with selected rank"},
            {LocalizationKey.FIRST_TO_ACHIEVE_RANK , "First to achieve rank "},
            {LocalizationKey.POPUP_WELCOME_DEATHMATCH , "This game mode is slightly different than usual conquest mode. The only thing you’ll need to focus on is to stay alive and kill as many enemies as possible. First team to reach the 20 kills count will win!" },
            {LocalizationKey.YOUR_RANK_WITH_FRIENDS , "Your rank compared to your friends" },
            {LocalizationKey.PVP_UNRANKED_GAME , "PvP Unranked" },
            {LocalizationKey.Easy , "Easy" },
            {LocalizationKey.COOP , "COOP" },
            {LocalizationKey.ACCOUNT_MOST_PLAYED , "MOST PLAYED" },
            {LocalizationKey.ACCOUNT_OVERVIEW, "MOST PLAYED" },
            {LocalizationKey.SHOP_ITEMS, "MOST PLAYED" },
            {LocalizationKey.YOU_WILL_LOOSE_RANK_FOR_QUIT, "You will loose rank point for leaving room lobby. Do you want to continue?" },
            {LocalizationKey.SALVAGE_BY_DRAGGING_ITEM, "Drag an item you would like to salvage, and drop it on this flag to receive some Nilfgaardian crowns!" },
            {LocalizationKey.LEGENDARY_RANK, "Legendary" },
            {LocalizationKey.CAN_TARGET_ONLY_LIVING, "You can target only living units!" },
            {LocalizationKey.CANNOT_SEND_NEXT_BANSHEE, "You cannot send next Sister to the same target!" },
            {LocalizationKey.OMNI_SLASH_INFO, "Tap Omni skill to switch between targets, Tap Slash to damage them" }, 
            {LocalizationKey.KAYRAN_IS_LURED, "Kayran is already lured" }, 
            {LocalizationKey.NO_KAYRAN_POINT, "Theres no Kayran's summon point near you" },  
            {LocalizationKey.CANNOT_SUMMON_KAYRAN_NOW, "You cannot summon kayran faster than in 5 minutes, left: {0} s" },  
            {LocalizationKey.NO_TARGET_NEAR_POINT, "Theres no target near selected point" },  
            {LocalizationKey.CANNOT_TARGET_UNIT, "You cannot target this unit" },  
            {LocalizationKey.CAN_TARGET_ONLY_TOWERS_AND_HEROES, "You can target only towers and heroes" },  
            {LocalizationKey.SWIPE_TO_HIT, "Swipe to hit enemies in cage" },  
            {LocalizationKey.LEGENDARY_TEAM_RANK, "Team legendary" },  
            {LocalizationKey.FIRST_TO_ACHIEVE_TEAM_RANK, "First to achieve team rank" },  
            {LocalizationKey.CHARACTER_WIN_RANK, "The most wins as" },  
            {LocalizationKey.CHARACTER_KILL_RANK, "The most kills as" },  
            {LocalizationKey.FINISH_SEASON, "Finish season" },  
            {LocalizationKey.KILLS_RANK, "in character kills rank" },  
            {LocalizationKey.WINS_RANK, "in character wins rank" },  
            {LocalizationKey.TOP25, "Finish season 2nd to 25th" },  
            {LocalizationKey.FIRST, "first" }, 
            {LocalizationKey.RANK, "Rank" },
            {LocalizationKey.TEAM_RANK, "Team rank" },
            {LocalizationKey.LOADING_WAIT_SERVER, "Waiting for server" },
            {LocalizationKey.LOADING_SCREEN_READY, "Ready" },
            {LocalizationKey.IN_GAME_JOINING, "Joining" }
		};

		/// <summary>
		/// Returned for every key while dummy text mode is on.
		/// </summary>
		public static readonly string DummyText = "Dummy text";

		/// <summary>
		/// Maps each LocalizationKey to its member name, which is the key looked up in
		/// dfLanguageManager. It is built once, in the static constructor.
		/// </summary>
		public static Dictionary<LocalizationKey, string> keysStrings;

		static LanguageManager()
		{
			keysStrings = new Dictionary<LocalizationKey, string>();
			// Enum.GetValues lists every member, so each key gets an entry, including keys with no
			// hardcoded fallback.
			foreach (LocalizationKey localizationKey in Enum.GetValues(typeof(LocalizationKey)))
			{
				keysStrings.Add(localizationKey, localizationKey.ToString());
			}
		}

		/// <summary>
		/// Resolves an enum key: the translation under the member name first, then the hardcoded
		/// English text, then the member name itself. Example: POPUP_BUTTON_OK with no loaded
		/// translation gives OK, and a key absent from both gives its own name. Unlike the string
		/// overload, it does not return early when no language is chosen.
		/// </summary>
		public static string GetLocalizedString(LocalizationKey key)
		{
			// Dummy mode takes precedence over everything, including the hardcoded fallback.
			if (_useDummyText)
			{
				return DummyText;
			}
			// keysStrings holds every enum member, so this indexer always finds the key.
			string text = dfLanguageManager.GetValue(keysStrings[key]);
			if (text.IsEmptyOrNull())
			{
				// Check if it's hardcoded
				string hardcoded;
				if (hardcodedStrings.TryGetValue(key, out hardcoded))
				{
					text = hardcoded;
				}
				else
				{
					text = key.ToString();
				}
			}
			return text;
		}

		/// <summary>
		/// Resolves a raw string key. With no language chosen it returns the key unchanged;
		/// otherwise it tries the translation, then treats the key as a LocalizationKey name to
		/// reach the hardcoded text. Example: POPUP_BUTTON_OK with no translation gives OK, while
		/// an unknown key with no translation gives null, so callers must handle null.
		/// </summary>
		public static string GetLocalizedString(string key)
		{
			if (_useDummyText) { return DummyText; }
			// This branch needs the singleton instance, because the language code is an instance
			// field.
			if (LanguageManager.instance._languageCode == dfLanguageCode.None)
			{
				return key;
			}
			else
			{
				string text = dfLanguageManager.GetValue(key);
				// A found translation takes precedence over the hardcoded English text.
				if (!text.IsEmptyOrNull())
				{
					return text;
				}
                // Reverse lookup by enum name. When no name matches, FirstOrDefault yields a
                // default pair, whose Key names another string, so the names are compared.
                LocalizationKey lKey = keysStrings.FirstOrDefault(s => s.Value == key).Key;
				// A key that names no enum member ends here with null.
				if (keysStrings[lKey] != key)
				{
					return null;
				}
				// The enum key must also have a hardcoded entry, because the dictionary indexer
				// throws when one is missing.
				text = hardcodedStrings[lKey];
				if (text.IsEmptyOrNull())
				{
					return key;
				}
				return text;
			}
		}

		/// <summary>
		/// Runs the base singleton setup first, then publishes the inspector flag to the static
		/// field that the lookups read.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			_useDummyText = UseDummyText;
		}

		/// <summary>
		/// Builds the two token patterns; until this runs, ParseDescription and SplitDescription
		/// have no regex to use.
		/// </summary>
		public void Start()
		{
			RegexOptions regexOptions = RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant;
			// Matches a dollar sign followed by word characters, e.g. $3 or $abc, and captures the
			// part after the dollar.
			LocalizationDescriptionsRegex = new Regex(@"\$(?<descNumLocKey>(\w)+)", regexOptions);
			// Matches a dollar sign followed by digits only, e.g. $12, and captures the digits.
			LocalizationCommonRegex = new Regex(@"\$(?<commonLocKey>(\d)+)", regexOptions);
		}

		/// <summary>
		/// Chooses and loads a language. With forceLoad, code is taken as given and loaded from the
		/// cache when offline, or downloaded otherwise. Without it, InitLanguage picks the code,
		/// cached text is shown at once, and fresh copies of the language list and file are
		/// requested. The arguments are stored so the download callbacks can retry with them.
		/// </summary>
		public void LoadLangauge(bool forceLoad = false, dfLanguageCode code = dfLanguageCode.EN)
		{
			currentForceLoad = forceLoad;
			currentLanguageCode = code;

			if (forceLoad)
			{
				// For example, code DE gives DE.csv, used both as the server file name and as the
				// cache key.
				LanguageFileName = code + LanguageFileNameExt;
				_languageCode = code;
				// Offline, only a cached copy can be used; with nothing cached, nothing is loaded
				// and no flag changes.
				if (NetworkManager.isOfflineMode)
				{
					if (GalmetecPrefs.HasKey(LanguageFileName, false))
					{
						string data = GalmetecPrefs.GetString(LanguageFileName);
						if (!data.IsEmptyOrNull())
						{
							// The loaded flag is set only when non-empty cached text exists.
							_isLanguageFileLoaded = true;
							LoadLocalizationDataInGUI(data);
							// InitDataManager refreshes its own localized data after the GUI text
							// is in place. The choice is saved under ForcedLanguage so
							// InitLanguageCode picks it on the next start.
							PersistentSingleton<InitDataManager>.instance.LoadLocalizationData();
							UnityEngine.PlayerPrefs.SetString("ForcedLanguage", code.ToString());
							UnityEngine.PlayerPrefs.Save();
						}
					}
				}
				else
				{
					// OnForceLocalizationDownload checks and caches the reply; the last argument
					// is passed to FileDownloader as given.
					FileDownloader.instance.DownloadFile(UpdateManager.baseDataUrl + LanguageFileServerPath + LanguageFileName, OnForceLocalizationDownload, 3);
				}
			}
			else
			{
				// Sets _languageCode and LanguageFileName before the cache key and URLs below are
				// built from them.
				InitLanguage();
				if (LoadLanguages)
				{
					// Cached text is applied before the downloads so the GUI shows a language
					// straight away; OnCommonLocalizationDownload applies the fresh copy later.
					if (GalmetecPrefs.HasKey(LanguageFileName, false))
					{
						string data = GalmetecPrefs.GetString(LanguageFileName);
						if (!data.IsEmptyOrNull())
						{
							LoadLocalizationDataInGUI(data);
						}
					}
					// Two separate requests, each with its own callback: one for the language list
					// and one for the language file.
					FileDownloader.instance.DownloadFile(UpdateManager.baseDataUrl + LanguageFileServerPath + LaguagesAvailableFilename, OnAvailableLanguagesDownload, 3);
					FileDownloader.instance.DownloadFile(UpdateManager.baseDataUrl + LanguageFileServerPath + LanguageFileName, OnCommonLocalizationDownload, 3);
				}
				else
				{
					// With loading disabled the file counts as loaded at once, and no
					// dfLanguageManager is given text, so LanguageLoaded is not raised on this
					// path.
					_isLanguageFileLoaded = true;
				}
			}
		}

		/// <summary>
		/// Stores the text and pushes it to every dfLanguageManager present in the scene at this
		/// moment. Each one subscribes OnLanguageLoadedToDfLanguageManager first, so its completion
		/// is counted.
		/// </summary>
		private void LoadLocalizationDataInGUI(string data)
		{
			_commonlocalizationText = data;
			// The list is replaced on each call, and its Count is what
			// OnLanguageLoadedToDfLanguageManager compares against.
			_localDFLanguageManagers = FindObjectsOfType<dfLanguageManager>().ToList();
			foreach (var localDFLanguageManager in _localDFLanguageManagers)
			{
				localDFLanguageManager.OnLanguageLoaded += OnLanguageLoadedToDfLanguageManager;
				// Uses the current LanguageCode, so _languageCode must already match the text
				// being passed.
				localDFLanguageManager.LoadLanguage(LanguageCode, _commonlocalizationText);
			}
		}

		/// <summary>
		/// Handles the reply for the language list. A good reply is cached under LanguagesAvailable
		/// and an error falls back to that cache. With no cache, it starts a forced load through
		/// LoadLangauge(true), whose code parameter defaults to EN.
		/// </summary>
		private void OnAvailableLanguagesDownload(string url, WWW www)
		{
			string data = string.Empty;
			// Find out if download was successful or there was an error
			if (www.error.IsEmptyOrNull())
			{
				// Save data (download was successful)
				data = www.text;
				// Stored in the Prefs container so a later failed download can fall back to it.
				GalmetecPrefs.SetString("LanguagesAvailable", data, ContainerType.Prefs);
				GalmetecPrefs.Save();
			}
			else
			{
				if (GalmetecPrefs.HasKey("LanguagesAvailable", false))
				{
					data = GalmetecPrefs.GetString("LanguagesAvailable");
					Debug.LogError("Couldn't download available translations, loading from cache.");
				}
				else
				{
					// This only starts the forced English load; availableLanguages is still
					// rebuilt below from the empty data.
					LoadLangauge(true);
					Debug.LogError("Couldn't download available translations, trying to get EN language.");
				}
			}
			// Splitting on newline gives one entry per line, so empty data leaves a single empty
			// entry and a trailing newline adds an empty last entry. Carriage returns stay inside
			// the entries.
			availableLanguages.Clear();
			availableLanguages.AddRange(data.Split('\n'));
		}

		/// <summary>
		/// Handles the language file from the non-forced path. On success OnFileDownload has cached
		/// the reply, which is then logged and applied. On failure it has either applied the cache
		/// or set the code to None, and only the second case repeats the load.
		/// </summary>
		private void OnCommonLocalizationDownload(string url, WWW www)
		{
			if (OnFileDownload(url, www, LanguageFileName))
			{
				if (www.text != null)
				{
					// Long files are logged as their first and last 100 characters joined by
					// [...], which is 205 characters after the heading.
					if (www.text.Length > 300)
					{
						Debug.LogWarning("Downloaded common localization file:\n" + www.text.Substring(0, 100) + "[...]" + www.text.Substring(www.text.Length - 100));
					}
					else
					{
						Debug.LogWarning("Downloaded common localization file:\n" + www.text);
					}
					_isLanguageFileLoaded = true;
					// The fresh text is applied even when a cached copy was shown earlier. The
					// dfLanguageManagers then load twice, and LanguageLoaded can be raised for
					// each load.
					LoadLocalizationDataInGUI(www.text);
				}
			}
			else if (_languageCode == dfLanguageCode.None)
			{
				// Retries with the arguments stored by the most recent LoadLangauge call.
				LoadLangauge(currentForceLoad, currentLanguageCode);
			}
		}

		/// <summary>
		/// Handles the file from a forced load. A reply is applied only when longer than 90000
		/// characters; a shorter one, already cached by OnFileDownload, starts the same load again.
		/// On download failure with a cache, that cache was already applied and InitDataManager is
		/// refreshed. With no cache the load is repeated.
		/// </summary>
		private void OnForceLocalizationDownload(string url, WWW www)
		{
			if (OnFileDownload(url, www, LanguageFileName))
			{
				if (www.text != null && www.text.Length > 90000)//to avoid reading error data
				{
					if (www.text.Length > 300)
					{
						Debug.LogWarning("Downloaded common localization file:\n" + www.text.Substring(0, 100) + "[...]" + www.text.Substring(www.text.Length - 100));
					}
					else
					{
						Debug.LogWarning("Downloaded common localization file:\n" + www.text);
					}
					_isLanguageFileLoaded = true;
					LoadLocalizationDataInGUI(www.text);
					PersistentSingleton<InitDataManager>.instance.LoadLocalizationData();
					// Saves the code requested in the forced call, so InitLanguageCode restores it
					// on the next start.
					UnityEngine.PlayerPrefs.SetString("ForcedLanguage", currentLanguageCode.ToString());
					UnityEngine.PlayerPrefs.Save();
				}
				else
				{
					Debug.LogWarning("Language file is corrupted! Redownloading...");
					LoadLangauge(currentForceLoad, currentLanguageCode);
				}
			}
			else if (GalmetecPrefs.HasKey(LanguageFileName, false))
			{
				// The cached text was applied inside OnFileDownload. This only brings
				// InitDataManager in line, without saving the ForcedLanguage preference.
				PersistentSingleton<InitDataManager>.instance.LoadLocalizationData();
			}
			else if (_languageCode == dfLanguageCode.None)
			{
				//Redownload language
				LoadLangauge(currentForceLoad, currentLanguageCode);
			}
		}

		/// <summary>
		/// Counts the dfLanguageManagers that have reported since LanguageLoaded last fired; it is
		/// reset when the event fires.
		/// </summary>
		private int _dfLangManagerCount = 0;
		private List<dfLanguageManager> _localDFLanguageManagers = new List<dfLanguageManager>();
		/// <summary>
		/// Arguments of the latest LoadLangauge call, kept so the download callbacks can retry it.
		/// </summary>
		private bool currentForceLoad;
		private dfLanguageCode currentLanguageCode;

		/// <summary>
		/// Runs once per subscription and unsubscribes itself, so each manager is counted once per
		/// load. When the count reaches the number found by the last LoadLocalizationDataInGUI, it
		/// raises LanguageLoaded. Example: with three managers, the third callback raises the event
		/// and resets the count to 0.
		/// </summary>
		private void OnLanguageLoadedToDfLanguageManager(dfLanguageCode languageCode, dfLanguageManager languageManager)
		{
			languageManager.OnLanguageLoaded -= OnLanguageLoadedToDfLanguageManager;
			_dfLangManagerCount++;
			// Uses >= so the event still fires when more callbacks arrive than the current list
			// holds.
			if (_dfLangManagerCount >= _localDFLanguageManagers.Count)
			{
				_dfLangManagerCount = 0;
				if (LanguageLoaded != null)
					LanguageLoaded();
			}
		}

		/// <summary>
		/// Shared download check. On success it caches the reply under prefKey and returns true. On
		/// error it returns false after either applying the cached text or, with nothing cached,
		/// setting the code to None, which the callers read to decide whether to retry.
		/// </summary>
		private bool OnFileDownload(string url, WWW www, string prefKey)
		{
			// Find out if download was successful or there was an error
			if (www.error.IsEmptyOrNull())
			{
				// The text is cached before any caller validates it, so the next cache read
				// returns this reply.
				GalmetecPrefs.SetString(prefKey, www.text, ContainerType.Prefs);
				GalmetecPrefs.Save();
				return true;
			}
			else if (GalmetecPrefs.HasKey(LanguageFileName, false))
			{
				// The fallback reads the cache under LanguageFileName, not prefKey; both callers
				// pass LanguageFileName, so the two agree.
				Debug.LogWarning("Can't download language " + _languageCode + " from www, loading from cache!");
				string data = GalmetecPrefs.GetString(LanguageFileName);
				_isLanguageFileLoaded = true;
				LoadLocalizationDataInGUI(data);
			}
			else
			{
				Debug.LogError("Can't download language " + _languageCode + " from www!");
				// None is the retry signal for both download callbacks. It also turns the
				// Localize* helpers off until a later load sets a code.
				_languageCode = dfLanguageCode.None;
			}
			return false;
		}

		private void InitLanguage()
		{
			InitLanguageCode();
		}

		/// <summary>
		/// Resolves the code in priority order: None when loading is off, then ForcedLanguageCode
		/// when ForceLanguageRefresh is set, then the saved ForcedLanguage preference, then the
		/// device language if it is supported, else EN. The result drives LanguageFileName; for
		/// example, PL gives PL.csv.
		/// </summary>
		private void InitLanguageCode()
		{
			if (!LoadLanguages)
			{
				_languageCode = dfLanguageCode.None;
			}
			else if (ForceLanguageRefresh)
			{
				// ForcedLanguageCode comes from the serialized field, so whatever value it holds
				// decides the language, including None.
				_languageCode = ForcedLanguageCode;
			}
			else if (PlayerPrefs.HasKey("ForcedLanguage"))
			{
				string forcedLanguage = PlayerPrefs.GetString("ForcedLanguage");
				// An empty preference or AUTO falls back to EN. Any other value must be the exact,
				// case-sensitive name of a dfLanguageCode member, or Enum.Parse throws.
				if (forcedLanguage.IsEmptyOrNull() || forcedLanguage == "AUTO")
					forcedLanguage = "EN";
                dfLanguageCode code = (dfLanguageCode)Enum.Parse(typeof(dfLanguageCode), forcedLanguage);
                _languageCode = code;
			}
			else
			{
				// dfLanguageManager converts the device language, which is replaced by EN when it
				// is not among the supported codes.
				_languageCode = dfLanguageManager.SystemLanguageToLanguageCode(Application.systemLanguage);
				if (!IsLanguageSupported(_languageCode))
				{
					_languageCode = dfLanguageCode.EN;
				}
			}
			// Writing the code back makes ForcedLanguageCode hold the resolved code even when it
			// came from the preference or the system language.
			ForcedLanguageCode = _languageCode;
			LanguageFileName = _languageCode + LanguageFileNameExt;
		}

		/// <summary>
		/// Lists the eight codes accepted for the automatic system-language choice; forced codes
		/// and saved preferences are not checked against it.
		/// </summary>
		private bool IsLanguageSupported(dfLanguageCode languageCode)
		{
			return languageCode == dfLanguageCode.EN ||
						languageCode == dfLanguageCode.PL ||
						languageCode == dfLanguageCode.RU ||
						languageCode == dfLanguageCode.PT ||
						languageCode == dfLanguageCode.DE ||
						languageCode == dfLanguageCode.FR ||
						languageCode == dfLanguageCode.ES ||
						languageCode == dfLanguageCode.IT;
		}

		/// <summary>
		/// Setting the code reloads no text. It only changes the code that
		/// LoadLocalizationDataInGUI, the per-language keys and the Localize* checks read.
		/// </summary>
		public dfLanguageCode LanguageCode
		{
			get { return _languageCode; }
			set { _languageCode = value; }
		}

		/// <summary>
		/// Gives the code's member name, e.g. FR, or None when no language is set.
		/// </summary>
		private string CommonLocDataPlayerPrefKey
		{
			get { return this._languageCode.ToString(); }
		}

		#endregion private
	}
}
