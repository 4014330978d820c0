/*
 * Describes one equipment item as serialized data for the out-of-game shop and exposes it through
 * the shop item and product interfaces. The constructor gives most strings and the statistic list
 * non-null defaults, sets a one-by-one size and tier zero, and initializes a fresh Statistics. The
 * localized name and description live in JSON-ignored fields and fall back to the raw serialized
 * text. The texture and hero parameter are computed on each read rather than stored. The interface
 * getters mostly return these properties directly.
 */
using System;
using System.Collections.Generic;
using Assets._Common;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using Galmetec.ServerEngine.Client.Model;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace Assets._OutGame
{
    [Serializable]
    public class EquipmentItem : IOutGameShopItem, IOutGameShopProduct
    {
        #region Properties initialized in the constructor

        /// <summary>
        /// Excluded from JSON, so only the raw ItemName and Description are serialized; both fields
        /// stay null until their setters run.
        /// </summary>
        [JsonIgnore] private String _localizedItemName;
        [JsonIgnore] private String _localizedDescription;

        #endregion

        public EquipmentItem()
        {
            DefId = String.Empty;
            ItemType = EquipmentItemType.None;
            Size = new Vector2(1, 1);
            ProficiencyTier = EquipmentItemProficiencyTier.Tier0;
            Statistics = new Statistics();
            // Called right after construction so a default item holds an initialized Statistics
            // rather than a bare instance.
            Statistics.Initialize();
            SkillId = String.Empty;
            HeroDefId = String.Empty;
            OutGameStatistics = new List<ScriptableSkillStatistic>();
            GraphicName = String.Empty;
            ItemName = String.Empty;
            Description = String.Empty;
        }

        #region Properties

        #region Mandatory Properties

        public String DefId { get; set; }
        public String ItemName { get; set; }

        [JsonIgnore]
        public String LocalizedItemName
        {
            // While IsEmptyOrNull reports the localized name unset, the serialized ItemName is
            // returned instead, so a missing translation still shows text.
            get { return _localizedItemName.IsEmptyOrNull() ? ItemName : _localizedItemName; }
            set { _localizedItemName = value; }
        }

        /// <summary>
        /// Not set in the constructor, so unlike DefId and ItemName it is null until assigned.
        /// </summary>
        public String ProductId { get; set; }

        #endregion

        public String Description { get; set; }

        [JsonIgnore]
        public String LocalizedDescription
        {
            get { return _localizedDescription.IsEmptyOrNull() ? Description : _localizedDescription; }
            set { _localizedDescription = value; }
        }

        public EquipmentItemType ItemType { get; set; }
        public Vector2 Size { get; set; }

        public EquipmentItemProficiencyTier ProficiencyTier { get; set; }

        public Statistics Statistics { get; set; }
        public List<ScriptableSkillStatistic> OutGameStatistics { get; set; }

        public String SkillId { get; set; }

        public String HeroDefId { get; set; }

        public String GraphicName { get; set; }

        /// <summary>
        /// ItemsSetDefId, SkinName, SwapSkinName and InGameItemId are also left null by the
        /// constructor.
        /// </summary>
        public String ItemsSetDefId { get; set; }

        public String SkinName { get; set; }

        public String SwapSkinName { get; set; }
        public Boolean IsStackable { get; set; }
        public EquipmentItemRarity Rarity { get; set; }
        public EquipmentItemWeight ItemWeight { get; set; }
        public Boolean IsItemRandomized { get; set; }
        public String InGameItemId { get; set; }

        #region Ignore JSON Properties

        [JsonIgnore] 
        public Texture2D Texture
        {
            // Looked up by GraphicName on every read; nothing is cached here.
            get { return TextureManager.instance.GetTexture(GraphicName); }
        }

        [JsonIgnore] 
        public String HeroParam
        {
            get
            {
                // Armor and weapons return their SkinName; every other type, including None,
                // returns InGameItemId.
                switch (ItemType)
                {
                    case EquipmentItemType.Armor:
                    case EquipmentItemType.Weapon:
                        return SkinName;
                    default:
                        return InGameItemId;
                }
            }
        }

        [JsonIgnore]
        public String LocalizedItemType { get; set; }

        [JsonIgnore]
        public String LocalizedProficiencyTier { get; set; }

        #endregion

        #region Unused in the client

        public Boolean HideInShop { get; set; }

        #endregion

        #endregion

        #region Functions

        public Vector2 GetItemSize()
        {
            return Size;
        }

        public Texture2D GetTexture()
        {
            return Texture;
        }

        public String GetAssetName()
        {
            return SkinName;
        }

        public String GetProductDefID()
        {
            return DefId;
        }

        public String GetProductName()
        {
            return LocalizedItemName;
        }

        /// <summary>
        /// Returns an empty string regardless of Description or LocalizedDescription.
        /// </summary>
        public String GetProductDescription()
        {
            return String.Empty;
        }

        public EquipmentItemProficiencyTier GetProficiencyTier()
        {
            return ProficiencyTier;
        }

        public String GetHeroDefId()
        {
            return HeroDefId;
        }

        #endregion
    }

    [Serializable]
    public class EquipmentItemModifier
    {
        public EquipmentModifierType ModifierType;
        public String ModifierDefId;
        public String Name;
        public Statistic PerLevelStatistic;
        public Boolean IsPercentageValue;
        public Boolean IsFlatValue;
    }
}
