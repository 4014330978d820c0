/*
 * Loads the game's initial data into one static ModelsContainer and exposes its parts through
 * properties. Start waits for LanguageManager's language file, then downloads a compressed file
 * from a versioned URL. A successful download is cached in GalmetecPrefs under "init_data"; a
 * failed one falls back to that cache, or retries after five seconds when there is none. Every
 * load path passes the text to XMLDataParser, then RefreshJsonData copies container values into
 * the inspector-visible mirror fields, and localization of heroes, items and modifiers can follow.
 * Lookup helpers search the loaded skills, heroes, items and ranks, and ApplyChanges and
 * ExportInitToDB write the data back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._Common;
using Assets._GalmetecServerEngine;
using Assets._Inventory.New;
using Assets._Manager;
using Assets._OutGame;
using Assets._Others.Tools;
using Assets._Shop;
using UnityEngine;
using System.IO;
using System.Linq;
using Galmetec.ServerEngine.Client.Threading;

/// <summary>
/// ModelsContainer and dataLoaded are static, so every instance reads and writes the same loaded
/// data.
/// </summary>
public class InitDataManager : PersistentSingleton<InitDataManager> 
{
    /// <summary>
    /// The same relative name is used for the local file in the working directory
    /// (LoadDataFromJson, ApplyChanges) and as the last segment of the download URL.
    /// </summary>
    public static string InitDataJsonFileName = "initData.json";

    /// <summary>
    /// Most properties below dereference this container without a null check, so Start must have
    /// created it before they are read; only the three Max* properties guard against null.
    /// </summary>
    public static ModelsContainer ModelsContainer;
    /// <summary>
    /// When set, the downloaded text is logged with all spaces and newlines removed.
    /// </summary>
    public bool printInitData;

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public SkillData[] skills;

    /// <summary>
    /// Each read builds a new array from the container list. The setter stores a copied list in the
    /// container and also mirrors the array into the obsolete field. The properties down to
    /// InGameSettings follow this same pattern.
    /// </summary>
    public SkillData[] Skills
    {
        get
        {
            return ModelsContainer.SkillsData.ToArray();
        }
        set
        {
            ModelsContainer.SkillsData = value.ToList();
            skills = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public HeroInitValues[] heroes;

    public HeroInitValues[] Heroes
    {
        get
        {
            return ModelsContainer.HeroesInitValues.ToArray();
        }
        set
        {
            ModelsContainer.HeroesInitValues = value.ToList();
            heroes = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public EntityInitValues baseBuilding;

    public EntityInitValues BaseBuilding
    {
        get
        {
            return ModelsContainer.BaseBuildingValues;
        }
        set
        {
            ModelsContainer.BaseBuildingValues = value;
            baseBuilding = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public MoveAttackerInitValues commanderEast;

    public MoveAttackerInitValues CommanderEast
    {
        get
        {
            return ModelsContainer.CommanderEastValues;
        }
        set
        {
            ModelsContainer.CommanderEastValues = value;
            commanderEast = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public MoveAttackerInitValues commanderWest;

    public MoveAttackerInitValues CommanderWest
    {
        get
        {
            return ModelsContainer.CommanderWestValues;
        }
        set
        {
            ModelsContainer.CommanderWestValues = value;
            commanderWest = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public AttackerInitValues healingTower;

    public AttackerInitValues HealingTower
    {
        get
        {
            return ModelsContainer.HealingTowerValues;
        }
        set
        {
            ModelsContainer.HealingTowerValues = value;
            healingTower = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public AttackerInitValues conquestPoint;

    public AttackerInitValues ConquestPoint
    {
        get
        {
            return ModelsContainer.ConquestPointValues;
        }
        set
        {
            ModelsContainer.ConquestPointValues = value;
            conquestPoint = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public AttackerInitValues[] towers;

    public AttackerInitValues[] Towers
    {
        get
        {
            return ModelsContainer.TowersValues.ToArray();
        }
        set
        {
            ModelsContainer.TowersValues = value.ToList();
            towers = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public AttackerInitValues siege;

    public AttackerInitValues Siege
    {
        get
        {
            return ModelsContainer.SiegeValues;
        }
        set
        {
            ModelsContainer.SiegeValues = value;
            siege = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public EntityInitValues vendor;

    public EntityInitValues Vendor
    {
        get
        {
            return ModelsContainer.VendorValues;
        }
        set
        {
            ModelsContainer.VendorValues = value;
            vendor = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public EntityInitValues chest;

    public EntityInitValues Chest
    {
        get
        {
            return ModelsContainer.ChestValues;
        }
        set
        {
            ModelsContainer.ChestValues = value;
            chest = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public MoveAttackerInitValues minionRange;

    public MoveAttackerInitValues MinionRange
    {
        get
        {
            return ModelsContainer.MinionRangeValues;
        }
        set
        {
            ModelsContainer.MinionRangeValues = value;
            minionRange = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public MoveAttackerInitValues minionMelee;

    public MoveAttackerInitValues MinionMelee
    {
        get
        {
            return ModelsContainer.MinionMeleeValues;
        }
        set
        {
            ModelsContainer.MinionMeleeValues = value;
            minionMelee = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public SpawnInitValues[] spawns;

    public SpawnInitValues[] Spawns
    {
        get
        {
            return ModelsContainer.SpawnsValues.ToArray();
        }
        set
        {
            ModelsContainer.SpawnsValues = value.ToList();
            spawns = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public MonsterInitValues[] monsters;

    public MonsterInitValues[] Monsters
    {
        get
        {
            return ModelsContainer.MonstersValues.ToArray();
        }
        set
        {
            ModelsContainer.MonstersValues = value.ToList();
            monsters = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public AttackerInitValues[] entityActivators;

    public AttackerInitValues[] EntityActivators
    {
        get
        {
            return ModelsContainer.EntityActivatorsValues.ToArray();
        }
        set
        {
            ModelsContainer.EntityActivatorsValues = value.ToList();
            entityActivators = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData. Do not use this you little...!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData. Do not use this you little...!")]
    public InGameSettings[] inGameSettings;

    public InGameSettings[] InGameSettings
    {
        get
        {
            // With no settings in the container, this returns a one-element array holding the
            // type's default value instead of an empty array.
            return ModelsContainer.InGameSettings == null ? new InGameSettings[1] : ModelsContainer.InGameSettings.ToArray();
        }
        set
        {
            ModelsContainer.InGameSettings = value.ToList();
            inGameSettings = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to skillData!
    /// </summary>
    [Obsolete("Only temproray for adding data to skillData!")]
    public List<RankData> rankData;

    /// <summary>
    /// Unlike the properties above, RankData and AvatarData are backed only by their own fields.
    /// RefreshJsonData copies the container's values in only when they are present, so otherwise
    /// the serialized values stay.
    /// </summary>
    public List<RankData> RankData
    {
        get
        {
            return rankData;
        }
        set
        {
            rankData = value;
        }
    }

    /// <summary>
    /// Only temproray for adding data to avatarData!
    /// </summary>
    [Obsolete("Only temproray for adding data to avatarData!")]
    public AvatarData avatarData;

    public AvatarData AvatarData
    {
        get
        {
            return avatarData;
        }
        set
        {
            avatarData = value;
        }
    }

    private List<BaseItem> allItems = new List<BaseItem>();

    public List<HUDPreset> HudPresets
    {
        get
        {
            // When the container has no presets, a new empty list is returned and not stored, so
            // items added to it never reach the container.
            return ModelsContainer.HUDPresets ?? new List<HUDPreset>();
        }
        set
        {
            ModelsContainer.HUDPresets = value;
        }
    }

    /// <summary>
    /// These three limits fall back to 50, 50 and 20 while no container exists, and their setters
    /// do nothing in that case.
    /// </summary>
    public static int MaxNumberOfContacts
    {
        get { return ModelsContainer == null ? 50 : ModelsContainer.MaxNumberOfContacts; }
        set { if (ModelsContainer != null) ModelsContainer.MaxNumberOfContacts = value; }
    }

    public static int MaxNumberOfInvites
    {
        get { return ModelsContainer == null ? 50 : ModelsContainer.MaxNumberOfInvites; }
        set { if (ModelsContainer != null) ModelsContainer.MaxNumberOfInvites = value; }
    }

    public static int MaxPageNumber
    {
        get { return ModelsContainer == null ? 20 : ModelsContainer.MaxPageNumber; }
        set { if (ModelsContainer != null) ModelsContainer.MaxPageNumber = value; }
    }

    public List<EquipmentItem> OutGameInventoryItems
    {
        get
        {
            // Returns the container's list itself, with no lazy creation, so it may be null before
            // data is loaded.
            return ModelsContainer.OutGameItems;
        }
    }

    public List<Assets._OutGame.Hero> OutGameHeroes
    {
        get
        {
            // Created on first read and stored, so later callers share the same list.
            if (ModelsContainer.OutGameHeroes == null)
            {
                ModelsContainer.OutGameHeroes = new List<Assets._OutGame.Hero>();
            }

            return ModelsContainer.OutGameHeroes;
        }
        set { ModelsContainer.OutGameHeroes = value; }
    }

    public List<EquipmentItemModifier> OutGameEquipmentItemModifiers
    {
        get
        {
            if (ModelsContainer.OutGameEquipmentItemModifiers == null)
                ModelsContainer.OutGameEquipmentItemModifiers = new List<EquipmentItemModifier>();
            return ModelsContainer.OutGameEquipmentItemModifiers;
        }
    }

    /// <summary>
    /// RefreshJsonData overwrites this with the container's RarityItemsMultiplier, so 1.25 holds
    /// only until data is loaded.
    /// </summary>
    [SerializeField]
    public float itemRarityStatsMultiplier = 1.25f;

    public List<Item> Items
    {
        get
        {
            return ModelsContainer.InGameItems;
        }
        set
        {
            ModelsContainer.InGameItems = value;
        }
    }

    /// <summary>
    /// Start also runs again from TryLoadDataAgainAfter. An existing container is kept, and the
    /// static dataLoaded flag stops a second load once any load has finished.
    /// </summary>
    void Start()
    {
        if (ModelsContainer == null)
        {
            ModelsContainer = new ModelsContainer();
        }

        if (!dataLoaded)
            StartCoroutine(LoadData());
    }

    IEnumerator LoadData()
    {
        // Polls once per frame until the language file is ready, because the later localization
        // step depends on it.
        while (!LanguageManager.IsLanguageFileLoaded)
            yield return new WaitForEndOfFrame();
        DownloadDataFromWWW(LoadInitDataType.JsonWWW);
    }

    private void LoadHeroLocalizationData()
    {
        foreach (var hero in this.Heroes)
        {
			LanguageManager.LocalizeHeroInitValues(hero);
        }
    }

    /// <summary>
    /// In offline mode with a cached copy, the data loads straight from prefs and no request is
    /// made. Otherwise only JsonWWW starts a download, and other types do nothing. A custom
    /// callback replaces OnDataDownload, so caching and loading are then left to the caller.
    /// </summary>
    public void DownloadDataFromWWW(LoadInitDataType loadDataType, FileDownloader.OnFileDownload catchFileDownloadFun = null)
    {
        if (NetworkManager.isOfflineMode && GalmetecPrefs.HasKey("init_data"))
        {
            string dataGathering = GalmetecPrefs.GetString("init_data");
            // An empty cached string stops the load before decompression, and dataLoaded stays
            // false.
            if (dataGathering.IsEmptyOrNull())
            {
                Debug.LogError("Error retrieving XML init data FROM PREFS!");
                return;
            }

            LoadDataModelsContainer(CompressionHelper.Decompress(dataGathering), true, LoadInitDataType.JsonWWW);
            RefreshJsonData();
            if (PersistentSingleton<LanguageManager>.instance.LoadLanguages)
            {
                LoadLocalizationData();
            }
            return;
        }

        string filename;

        switch (loadDataType)
        {
            case LoadInitDataType.JsonWWW:
                // The parts are joined with no separator except before the file name, so
                // baseDataUrl and DataDir must carry their own trailing slashes. For example,
                // DataDir "data/" and version "7" end in "data/7/initData.json".
                filename = UpdateManager.baseDataUrl + UpdateManager.DataDir  + UpdateManager.instance.WorkingVersion + "/" + InitDataJsonFileName;
                Singleton<FileDownloader>.instance.DownloadFile(filename, catchFileDownloadFun == null ? OnDataDownload : catchFileDownloadFun, 3);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Reads plain uncompressed text from the working directory and returns silently when the file
    /// is missing. Unlike the download paths, it skips CompressionHelper.Decompress.
    /// </summary>
    public void LoadDataFromJson()
    {
        if (!File.Exists(InitDataJsonFileName))
            return;
        string json = string.Empty;
        using (StreamReader reader = new StreamReader(InitDataJsonFileName))
        {
            json = reader.ReadToEnd();
        }
        LoadDataModelsContainer(json, true, LoadInitDataType.LocalJson);
        RefreshJsonData();
        if (PersistentSingleton<LanguageManager>.instance.LoadLanguages)
        {
            LoadLocalizationData();
        }
    }

    /// <summary>
    /// Must run after LoadDataModelsContainer. Each assignment goes through a property setter, so
    /// the container lists are replaced by copies of themselves and the obsolete mirror fields are
    /// updated to match.
    /// </summary>
    private void RefreshJsonData()
    {
        Skills = ModelsContainer.SkillsData.ToArray();
        Heroes = ModelsContainer.HeroesInitValues.ToArray();
        BaseBuilding = ModelsContainer.BaseBuildingValues;
        CommanderEast = ModelsContainer.CommanderEastValues;
        CommanderWest = ModelsContainer.CommanderWestValues;
        HealingTower = ModelsContainer.HealingTowerValues;
        ConquestPoint = ModelsContainer.ConquestPointValues;
        Towers = ModelsContainer.TowersValues.ToArray();
        Siege = ModelsContainer.SiegeValues;
        Vendor = ModelsContainer.VendorValues;
        Chest = ModelsContainer.ChestValues;
        MinionRange = ModelsContainer.MinionRangeValues;
        MinionMelee = ModelsContainer.MinionMeleeValues;
        Spawns = ModelsContainer.SpawnsValues.ToArray();
        Monsters = ModelsContainer.MonstersValues.ToArray();
        EntityActivators = ModelsContainer.EntityActivatorsValues.ToArray();
        InGameSettings = ModelsContainer.InGameSettings.ToArray();
        HudPresets = ModelsContainer.HUDPresets;
        // An empty or missing rank list keeps the previously held RankData instead of clearing it.
        if (ModelsContainer.RankData != null && ModelsContainer.RankData.Count > 0)
        {
            RankData = ModelsContainer.RankData;
        }
        if (ModelsContainer.AvatarData != null)
        {
            AvatarData = ModelsContainer.AvatarData;
        }
        itemRarityStatsMultiplier = ModelsContainer.RarityItemsMultiplier;
    }

    /// <summary>
    /// Exceptions from parsing or item cleanup are logged and swallowed. dataLoaded is still set to
    /// true afterwards, so a failed parse is not retried by Start.
    /// </summary>
    void LoadDataModelsContainer(string data, bool b, LoadInitDataType loadDataType)
    {
        try
        {
            // load initial data
            XMLDataParser parser = new XMLDataParser(data, loadDataType);

            if (ModelsContainer != null && ModelsContainer.OutGameItems != null)
            {
                // Out-game items with a null or empty DefId are dropped after parsing.
                ClearOutGameItemsWithNoId(ModelsContainer.OutGameItems);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        
        dataLoaded = true;
    }

    private void ClearOutGameItemsWithNoId(List<EquipmentItem> outGameItems)
    {
        // Walks backwards so RemoveAt never shifts an unvisited entry. For [A, "", B], index 2
        // keeps B, index 1 is removed, and index 0 keeps A.
        for (int index = outGameItems.Count - 1; index >= 0; index--)
        {
            if (outGameItems[index].DefId.IsEmptyOrNull())
                outGameItems.RemoveAt(index);
        }
    }

    /// <summary>
    /// Download callback. It picks the text from the response or from the cache, then loads,
    /// refreshes and localizes it the same way as the offline path.
    /// </summary>
    void OnDataDownload(string url, WWW www)
    {
        // On a failed request packedData starts as null and is replaced from the cache below.
        string packedData = www.error == null ? www.text : null;
        Debug.Log("Data downloaded: " + url);
        if (printInitData)
            Debug.LogWarning(packedData.Replace(" ", string.Empty).Replace("\n", string.Empty));

        if(www.error != null)
        {
            Debug.LogError(www.error);
            if (GalmetecPrefs.HasKey("init_data"))
            {
                packedData = GalmetecPrefs.GetString("init_data");
            }
            else
            {
                // With no cache, this retries every five seconds with no limit until a download
                // succeeds.
                StartCoroutine(TryLoadDataAgainAfter(5f));
                return;
            }
        }
        else
        {
            // Only a successful download overwrites the cache, stored as an encrypted file
            // container.
            GalmetecPrefs.SetString("init_data", packedData, ContainerType.FileEncrypted);
            GalmetecPrefs.Save();
        }

        // Keeps the text as received, before decompression, for ImportedInitText.
        importedInitText = packedData;
        LoadDataModelsContainer(CompressionHelper.Decompress(packedData), true, LoadInitDataType.JsonWWW);
        RefreshJsonData();
        if (PersistentSingleton<LanguageManager>.instance.LoadLanguages)
        {
            LoadLocalizationData();
        }
    }

    private IEnumerator TryLoadDataAgainAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // Going through Start instead of LoadData re-checks dataLoaded and waits for the language
        // file again.
        Start();
    }

    public void LoadLocalizationData()
    {
        LoadHeroLocalizationData();
        LoadItemLocalizationData();
        LoadOutGameItemLocalizationData();
        LoadModifiersLocalizationData();
        // Called only after all four localization passes.
        PersistentSingleton<LanguageManager>.instance.ClearLocalizationData();
    }

    private void LoadOutGameItemLocalizationData()
    {
        foreach (var item in OutGameInventoryItems)
        {
            LanguageManager.LocalizeOutGameItem(item);
        }
    }

    private void LoadItemLocalizationData()
    {
        foreach (var item in Items)
        {
            LanguageManager.LocalizeInGameItem(item);
        }
    }

    private void LoadModifiersLocalizationData()
    {
        foreach (var item in OutGameEquipmentItemModifiers)
        {
            LanguageManager.LocalizeItemsModifiers(item);
        }
    }

    /// <summary>
    /// Replaces the local file that LoadDataFromJson reads with the exporter's output.
    /// </summary>
    public void ApplyChanges()
    {
        var json = XMLDataParser.ExportAllInitDataToModelsContainer();

        if (File.Exists(InitDataJsonFileName))
        {
            File.Delete(InitDataJsonFileName);
        }

        StreamWriter writer = File.CreateText(InitDataJsonFileName);
        writer.Write(json);
        writer.Close();
    }

    /// <summary>
    /// Returns every hero, including those with isUsedInGame false.
    /// </summary>
    public HeroInitValues[] GetAviableHeroes()
    {
        return Heroes;
    }

    /// <summary>
    /// Static, so it stays set across instances and is what Start and TryLoadDataAgainAfter check.
    /// </summary>
    private static bool dataLoaded = false;
    public bool DataLoaded
    {
        get { return dataLoaded; }
    }

    private static List<Assets._OutGame.Hero> _outGameHeroData;

    public static List<Assets._OutGame.Hero> OutGameHeroData
    {
        get
        {
            return new List<Assets._OutGame.Hero>();
        }
        set { _outGameHeroData = value; }
    }

    /// <summary>
    /// Returns skills in slot order, taking the first name match for each slot and skipping names
    /// with no match. For slots "A", "X", "A", "B" with skills A and B loaded, the result is [A, A,
    /// B]. Each read of Skills builds a new array.
    /// </summary>
    public List<SkillData> GetHeroSkills(HeroInitValues heroValues)
    {
        var skills = new[] { heroValues.skill1, heroValues.skill2, heroValues.skill3, heroValues.skill4 };
        var result = new List<SkillData>();

        for (var i = 0; i < skills.Length; i++)
            for (var j = 0; j < Skills.Length; j++)
                if (skills[i].Equals(Skills[j].skillName))
                {
                    result.Add(Skills[j]);
                    break;
                }

        return result;
    }

    /// <summary>
    /// Returns null when no skill has that exact, case-sensitive name.
    /// </summary>
    public SkillData GetSkillByName(string skillName)
    {
        return Skills.FirstOrDefault(skillData => skillData.skillName.Equals(skillName));
    }

    public HeroInitValues GetHeroInitValuesByName(string heroName)
    {
        return Heroes.FirstOrDefault(heroInitValuese => heroName.Equals(heroInitValuese.entityName));
    }

    public IBaseItem GetRandomItem(int seed)
    {
        // The same seed over the same Items list always gives the same item. The upper bound is
        // exclusive, so with 4 items the index is 0 to 3. An empty list makes the indexer throw.
        System.Random random = new System.Random(seed);
        return Items[random.Next(0, Items.Count)];
    }

    /// <summary>
    /// GetSkill and GetSkillById run the same lookup, matching skillName against id.Value.
    /// </summary>
    public SkillData GetSkill(Id id)
    {
        return Skills.FirstOrDefault(skill => skill.skillName.Equals(id.Value));
    }

    public SkillData GetSkillById(Id passiveSkillsId)
    {
        return Skills.FirstOrDefault(skill => skill.skillName.Equals(passiveSkillsId.Value));
    }

    public SkillData GetSkillDataById(Id skillId)
    {
        // Guards a null id or a null value and returns null before the search.
        if (skillId == null || skillId.Value == null)
        {
            return null;
        }

        return Skills.FirstOrDefault(skillData => skillData.skillName.Equals(skillId.Value));
    }

    public IBaseItem GetItemById(Id id)
    {
        // Matches using Id's == operator and returns null when nothing matches.
        return Items.FirstOrDefault(item => item.Id == id);
    }

    public IBaseItem GetItemCopyById(Id id)
    {
        // Looks the item up twice and returns a shallow copy when it is an Item. It returns null
        // when the id is not found.
        return GetItemById(id) as Item == null ? null : ((Item)GetItemById(id)).ShallowCopy();

    }

    public List<Item> GetItems(ShopCategory shopCategory, ItemTier itemTier)
    {
         // Both category and tier must match, and the result is a new list.
         return Items.Where(item => (item.ShopCategory == shopCategory && item.ItemTier == itemTier)).ToList();
    }

    /// <summary>
    /// Does nothing when the JSON archive service is null. Otherwise it sends the same export that
    /// ApplyChanges writes to disk.
    /// </summary>
    public void ExportInitToDB()
    {
        if (PersistentSingleton<ServiceManager>.instance.JsonArchiveService != null)
        {
            var json = XMLDataParser.ExportAllInitDataToModelsContainer();
            PersistentSingleton<ServiceManager>.instance.UpdateInitDataToDB(json, OnJsonExportRecieve);
        }
    }

    private void OnJsonExportRecieve(object obj, AsyncTask task)
    {
        // A null result is treated as failure, and any other value is cast to bool for the log.
        if (obj == null)
        {
            Debug.LogError("Error while updating json to db");
            return;
        }

        Debug.Log("Exported json to db: " + (bool) obj);
    }

    private string importedInitText = String.Empty;
    public string ImportedInitText
    {
        get { return importedInitText; }
    }

    public string DefaulHeroPotion
    {
        // A fixed item name, not read from the loaded data.
        get { return "GreenHealingPotionNormal"; }
    }

    public void EnableCharacter(string name)
    {
        // Matches case-insensitively by substring, so "ar" enables every hero whose name contains
        // "ar". No match changes nothing.
        name = name.ToLower();
        foreach (var heroInitValuese in Heroes)
        {
            if (heroInitValuese.entityName.ToLower().Contains(name))
            {
                heroInitValuese.isUsedInGame = true;
                Debug.Log("Enabled " + heroInitValuese.entityName);
            }
        }
    }

    public RankType GetCurrentRankType()
    {
        var rankDataT = RankData.FirstOrDefault(data => data.Rank == ServiceManager.OutGameUserProfile.Rank);

        // Picks the first rank entry whose Rank equals the user's profile rank, and falls back to
        // Bronze when none does.
        return rankDataT == null ? RankType.Bronze : rankDataT.RankType;
    }

}
