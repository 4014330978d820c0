/*
 * Holds a hero's equipment look and skill customization values and turns them into a byte array
 * and back. UpdateParams fills the fields from a HeroUserData's item slots and skill upgrades.
 * Serialize writes them with a BinaryWriter in a fixed order, and Deserialize reads them in that
 * same order, so the two must always change together. Strings are written length-prefixed using
 * Encoding.Unicode, and on any read error Deserialize returns a fresh default instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Galmetec.ServerEngine.Client.Model;
using EquipmentItemProficiencyTier = Galmetec.ServerEngine.Client.Model.EquipmentItemProficiencyTier;
using UnityMock;

namespace Assets._Skins
{
    [Serializable]
    public class HeroParams
    {
        /// <summary>
        /// Starts as empty so Serialize can write armor without a null check; weapon, potion and
        /// bomb are null-coalesced there instead.
        /// </summary>
        public string armor = string.Empty;
        public string weapon;
        public string potion;
        public string bomb;
        public StatItem gloves;
        public StatItem belt;
        public StatItem boots;
        /// <summary>
        /// Always three entries, one per skill; UpdateParams, Serialize and Deserialize all index 0
        /// to 2 directly.
        /// </summary>
        public SkillCustomization[] skillCustomizations = new SkillCustomization[]
                                                              {
                                                                  new SkillCustomization(),
                                                                  new SkillCustomization(),
                                                                  new SkillCustomization(),
                                                              };

        public void UpdateParams(HeroUserData character)
        {
            // Only armor is filtered by proficiency: an armor item counts only when its
            // ProficiencyTier as an int is at most the points of the first proficiency. List.Find
            // returns the first match, so if two slots hold matching items, the earlier one wins.
            var armorSlot = character.ItemSlots.Find(
                wItem => wItem.BindedItem != null &&
                         wItem.BindedItem.ItemType == EquipmentItemType.Armor
                         && (int)wItem.BindedItem.ProficiencyTier <= character.Proficiencies[0].Points);
            var weaponSlot = character.ItemSlots.Find(wItem => wItem.BindedItem != null && wItem.BindedItem.ItemType == EquipmentItemType.Weapon);
            var beltSlot = character.ItemSlots.Find(wItem => wItem.BindedItem != null && wItem.BindedItem.ItemType == EquipmentItemType.Belt);
            var glovesSlot = character.ItemSlots.Find(wItem => wItem.BindedItem != null && wItem.BindedItem.ItemType == EquipmentItemType.Gloves);
            var bootsSlot = character.ItemSlots.Find(wItem => wItem.BindedItem != null && wItem.BindedItem.ItemType == EquipmentItemType.Boots);
            var bombSlot = character.ItemSlots.Find(wItem => wItem.BindedItem != null && wItem.BindedItem.ItemType == EquipmentItemType.Bomb);
            var potionSlot = character.ItemSlots.Find(wItem => wItem.BindedItem != null && wItem.BindedItem.ItemType == EquipmentItemType.Potion);

            // A missing slot gives an empty string, while a missing stat slot gives a StatItem
            // with unset fields rather than null.
            armor = armorSlot != null ? armorSlot.BindedItem.HeroParam : string.Empty;
            weapon = weaponSlot != null ? weaponSlot.BindedItem.HeroParam : string.Empty;
            potion = potionSlot != null ? potionSlot.BindedItem.HeroParam : string.Empty;
            bomb = bombSlot != null ? bombSlot.BindedItem.HeroParam : string.Empty;
            belt = new StatItem(beltSlot != null ? beltSlot.BindedItem : null);
            gloves = new StatItem(glovesSlot != null ? glovesSlot.BindedItem : null);
            boots = new StatItem(bootsSlot != null ? bootsSlot.BindedItem : null);

            //customizations
            for (int i = 0; i < 3; i++)
            {
                // When upgrade data exists, the first three Values of each of the first three
                // upgrades are cast to byte as the three customization values.
                if (character.SkillUpgrades != null)
                {
                    skillCustomizations[i].first = (byte)character.SkillUpgrades[i].Values[0];
                    skillCustomizations[i].second = (byte)character.SkillUpgrades[i].Values[1];
                    skillCustomizations[i].third = (byte)character.SkillUpgrades[i].Values[2];
                }
                else
                {
                    // Without upgrade data, every customization value defaults to 2.
                    skillCustomizations[i].first = 2;
                    skillCustomizations[i].second = 2;
                    skillCustomizations[i].third = 2;
                }
            }
        }

        public static byte[] Serialize(object o)
        {
            // The argument must be a HeroParams; any other type throws InvalidCastException.
            var t = (HeroParams)o;
            var m = new MemoryStream();
            // Encoding.Unicode here must match the reader in Deserialize, or strings will decode
            // wrongly.
            var bw = new BinaryWriter(m, Encoding.Unicode);
            bw.Write(t.armor);
            bw.Write(t.weapon ?? string.Empty);
            bw.Write(t.potion ?? string.Empty);
            bw.Write(t.bomb ?? string.Empty);
            // Stat items go out in the order gloves, belt, boots, four strings each; isLegendary
            // is not written, so it is false after a round trip.
            StatItem.AddToBinaryWriter(bw, t.gloves);
            StatItem.AddToBinaryWriter(bw, t.belt);
            StatItem.AddToBinaryWriter(bw, t.boots);
            //customizations
            bw.Write(t.skillCustomizations[0].GetBytes());
            bw.Write(t.skillCustomizations[1].GetBytes());
            bw.Write(t.skillCustomizations[2].GetBytes());
            return m.ToArray();
        }

        public static object Deserialize(byte[] bytes)
        {
            try
            {
                var r = new BinaryReader(new MemoryStream(bytes), Encoding.Unicode);
                // Object initializer members run in textual order, so the reads follow the write
                // order: four strings, then gloves, belt and boots.
                var result = new HeroParams
                                 {
                                     armor = r.ReadString(),
                                     weapon = r.ReadString(),
                                     potion = r.ReadString(),
                                     bomb = r.ReadString(),
                                     gloves = StatItem.LoadFromBinearyReader(r),
                                     belt = StatItem.LoadFromBinearyReader(r),
                                     boots = StatItem.LoadFromBinearyReader(r),
                                 };
                // customizations
                result.skillCustomizations[0] = SkillCustomization.DeserializeBytes(r.ReadBytes(3));
                result.skillCustomizations[1] = SkillCustomization.DeserializeBytes(r.ReadBytes(3));
                result.skillCustomizations[2] = SkillCustomization.DeserializeBytes(r.ReadBytes(3));
                return result;
            }
            catch (Exception e)
            {
                // Any failure, including truncated data that makes BinaryReader throw
                // EndOfStreamException, returns a default HeroParams instead of passing the
                // exception on.
                Debug.LogError("Exception in deserializing HeroParams, using empty. \n" + e);
                return new HeroParams();
            }
        }

        public override string ToString()
        {
            return "[SkinSet] armor: " + armor + ", weapon: " + weapon + " (..)";
        }

        /// <summary>
        /// Stat-bearing equipment piece: item id, up to two prefix names and a suffix name.
        /// </summary>
        public class StatItem
        {
            public string item;
            /// <summary>
            /// Two slots; AddToBinaryWriter reads only indexes 0 and 1.
            /// </summary>
            public string[] prefixes = new string[2];
            public string suffix;
            public bool isLegendary;

            public StatItem() { }

            public StatItem(Item it)
            {
                if (it != null)
                {
                    item = it.DefId;
                    // ElementAtOrDefault gives null when the item has fewer prefixes, so an item
                    // with one prefix leaves prefixes[1] null, and AddToBinaryWriter later writes
                    // that as empty.
                    prefixes[0] = it.PrefixName.ElementAtOrDefault(0);
                    prefixes[1] = it.PrefixName.ElementAtOrDefault(1);
                    suffix = it.SuffixName;
                    // Legendary means proficiency tier Tier2.
                    isLegendary = it.ProficiencyTier == EquipmentItemProficiencyTier.Tier2;
                }
            }
            
            public static void AddToBinaryWriter(BinaryWriter bw, StatItem it)
            {
                // A null item is still written as four empty strings, so the reader finds the same
                // field count; it reads back as a StatItem holding empty strings, not null.
                if (it == null)
                {
                    for (int i = 0; i < 4; i++)
                        bw.Write(string.Empty);
                    return;
                }
                bw.Write(it.item ?? string.Empty);
                bw.Write(it.prefixes != null ? it.prefixes[0] ?? string.Empty : string.Empty);
                bw.Write(it.prefixes != null ? it.prefixes[1] ?? string.Empty : string.Empty);
                bw.Write(it.suffix ?? string.Empty);
            }

            /// <summary>
            /// Reads the four strings in write order; isLegendary stays false.
            /// </summary>
            public static StatItem LoadFromBinearyReader(BinaryReader br)
            {
                return new StatItem
                           {
                               item = br.ReadString(),
                               prefixes = new[] { br.ReadString(), br.ReadString() },
                               suffix = br.ReadString()
                           };
            }
        }

    }
}
