/*
 * Represents one inventory item as exchanged with the server: stored fields such as Id, DefId,
 * Tier, affixes and grid placement, plus JsonIgnore properties for display data.
 * EquipmentItemCheck finds the EquipmentItem definition with the same DefId in InitDataManager's
 * inventory items and caches it. Most derived properties call it first and return a neutral
 * default when no definition exists. The suffix is parsed from SuffixName into SuffixType and
 * localized once through LanguageManager, and static helpers map suffix names and give salvage
 * values.
 */
using Assets._Common;
using Assets._Manager;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Communication;
using Pathfinding.Serialization.JsonFx;
using System.Linq;
using UnityEngine;

namespace Galmetec.ServerEngine.Client.Model
{
    public class Item
    {
        /// <summary>
        /// Set on the first LocalizedSuffix read, so the language lookup runs at most once even
        /// when it returns empty.
        /// </summary>
        [JsonIgnore]
        private bool _triedToSuffixTier = false;
        
        [JsonIgnore]
        private string _localizedName = string.Empty;

        [JsonIgnore]
        private string _localizedSuffix = string.Empty;
        
        /// <summary>
        /// Cached definition, never refreshed once found, so a later change to DefId does not
        /// change the derived properties.
        /// </summary>
        [JsonIgnore]
        private EquipmentItem _equipmentItem;

        public readonly string Version = "1.0.0";

        public Item()
        {
            // Only PrefixName gets a default; the other reference properties start null.
            PrefixName = new System.Collections.Generic.List<string>();
        }

        public string Id { get; set; }

        public string DefId { get; set; }

        public int Tier { get; set; }

        public System.Collections.Generic.List<string> PrefixName { get; set; }
    
        public string SuffixName { get; set; }

        public string UniqueEffect { get; set; }

        public int PageNo { get; set; }

        public int PosX { get; set; }

        public int PosY { get; set; }

        public int SizeX { get; set; }

        public int SizeY { get; set; }

        public string Type { get; set; }

        public int Quantity { get; set; }


        /// <summary>
        /// Ellenőrzi  hogy a kliens klienssel a szerveren meghívott 
        /// osztály azonos-e a szerver forráskód alapaján készített osztállyal
        /// </summary>
        /// <returns></returns>
        public bool CheckVersion()
        {
            string url = "https://game-server.example:8082/system/CheckVersion";
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(url);
            string typeName = typeof(Item).AssemblyQualifiedName;

            string serializedTypeName = JsonWriter.Serialize(new { Hash = Version, Item = typeName });
            string serializedResult = communication.SendAndRecive(serializedTypeName);
            bool result = bool.Parse(serializedResult);
            return result;
        }

        [JsonIgnore]
        public Vector2 Position
        {
            get
            {
                return new Vector2(PosX, PosY);
            }
            set
            {
                // The casts truncate toward zero, so (2.7, -1.5) is stored as (2, -1).
                PosX = (int)value.x;
                PosY = (int)value.y;
            }
        }

        [JsonIgnore]
        public string LocalizedItemType
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? string.Empty : _equipmentItem.LocalizedItemType;
            }
        }

        [JsonIgnore]
        public string LocalizedProficiencyTier
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? string.Empty : _equipmentItem.LocalizedProficiencyTier;
            }
        }

        [JsonIgnore]
        public string LocalizedSuffixKey
        {
            get
            {
                return SuffixType.ToString();
            }
        }

        [JsonIgnore]
        public string LocalizedSuffix
        {
            get
            {
                // Looks up only on the first read; a later change to SuffixName does not refresh
                // the cached text.
                if (!_triedToSuffixTier && _localizedSuffix.IsEmptyOrNull())
                {
                    _triedToSuffixTier = true;
                    _localizedSuffix = LanguageManager.GetLocalizedString(LocalizedSuffixKey);
                }
                return _localizedSuffix;
            }
        }

        [JsonIgnore]
        public string HeroParam
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? string.Empty : _equipmentItem.HeroParam;
            }
        }

        [JsonIgnore]
        public bool IsInOverflow
        {
            get
            {
                // Matches by Id against the profile's overflow list with a linear scan on every
                // read.
                foreach (var item in ServiceManager.OutGameUserProfile.Inventory.OverflowItems)
                {
                    if (item.Id == Id)
                        return true;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool IsRandom
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? false : _equipmentItem.IsItemRandomized;
            }
        }

        private void EquipmentItemCheck()
        {
            // While no definition is found, the search and the error log repeat on every property
            // access because the cache stays null.
            if (_equipmentItem == null)
            {
                _equipmentItem = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems.FirstOrDefault(item => item.DefId == DefId);
                if (_equipmentItem == null)
                    Debug.LogError("Could not find item with id: " + DefId + " in initData! Possible mismatch item defs with DataBase defs!");
            }
        }

        [JsonIgnore]
        public string ItemName
        {
            get
            {
                EquipmentItemCheck();
                // Prefers the localized name and falls back to the raw definition name when the
                // localized one is null or empty; Description follows the same rule.
                return _equipmentItem == null 
                    ? string.Empty 
                    : !_equipmentItem.LocalizedItemName.IsEmptyOrNull() 
                        ? _equipmentItem.LocalizedItemName
                        : _equipmentItem.ItemName;
            }
        }

        [JsonIgnore]
        public string Description
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null
                    ? string.Empty
                    : !_equipmentItem.LocalizedDescription.IsEmptyOrNull()
                        ? _equipmentItem.LocalizedDescription
                        : _equipmentItem.Description;
            }
        }

        [JsonIgnore]
        public EquipmentItemType ItemType
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? EquipmentItemType.None : _equipmentItem.ItemType;
            }
        }

        [JsonIgnore]
        public Vector2 Size
        {
            get
            {
                EquipmentItemCheck();
                // Without a definition the item is treated as size 1 by 1.
                return _equipmentItem == null ? new Vector2(1, 1) : _equipmentItem.Size;
            }
        }

        [JsonIgnore]
        public EquipmentItemProficiencyTier ProficiencyTier
        {
            get
            {
                EquipmentItemCheck();
                // Missing definitions report Tier0, and ItemType reports None in the same case.
                return _equipmentItem == null ? EquipmentItemProficiencyTier.Tier0 : _equipmentItem.ProficiencyTier;
            }
        }

        [JsonIgnore]
        public Statistics Statistics
        {
            get
            {
                EquipmentItemCheck();
                // Each read without a definition builds a new initialized Statistics rather than a
                // shared one.
                return _equipmentItem == null ? new Statistics().Initialize() : _equipmentItem.Statistics;
            }
        }

        [JsonIgnore]
        public string SkillId
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? string.Empty : _equipmentItem.SkillId;
            }
        }

        [JsonIgnore]
        public string HeroDefId
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? string.Empty : _equipmentItem.HeroDefId;
            }
        }

        [JsonIgnore]
        public string ItemGraphicName
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? string.Empty : _equipmentItem.GraphicName;
            }
        }

        [JsonIgnore]
        public string SkinName
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? string.Empty : _equipmentItem.SkinName;
            }
        }

        [JsonIgnore]
        public Texture2D Texture
        {
            get
            {
                EquipmentItemCheck();
                // Creates a new 100 by 100 texture on each read when the definition is missing.
                return _equipmentItem == null ? new Texture2D(100, 100) : _equipmentItem.Texture;
            }
        }

        [JsonIgnore]
        public EquipmentItemWeight ItemWeight
        {
            get
            {
                EquipmentItemCheck();
                return _equipmentItem == null ? EquipmentItemWeight.Light : _equipmentItem.ItemWeight;
            }
        }

        public SuffixType SuffixType
        {
            get
            {
                // Recomputed from SuffixName on every read through StringToSuffixType.
                return StringToSuffixType(SuffixName);
            }
        }


        //csak classikus item (nem cusotm) esetén hívjuk meg ezt a metódust!
        public static SuffixType StringToSuffixType(string stringType)
        {
            var types = (SuffixType[])System.Enum.GetValues(typeof(SuffixType));

            for (int i = 0; i < types.Length; i++)
            {
                // Exact, case-sensitive comparison against each enum name.
                if (types[i].ToString() == stringType)
                    return types[i];
            }

            // An unmatched or null name returns the first value from Enum.GetValues.
            return types[0];
        }

        //refund
        public static int SalvagePrive(int itemTier, EquipmentItemType itemType)
        {
            // Weapons and armor always give 0. Other types pay by tier, so a tier 2 item gives 9
            // and tiers outside 0 to 3 give 0.
            if (itemType == EquipmentItemType.Weapon || itemType == EquipmentItemType.Armor)
                return 0;

            switch (itemTier)
            {
                case 0:
                    return 4;
                case 1:
                    return 6;
                case 2:
                    return 9;
                case 3:
                    return 16;
                default:
                    return 0;
            }
        }
    }
}
