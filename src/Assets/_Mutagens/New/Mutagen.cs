/*
 * A mutagen item: a BaseItem with a color and a tier, whose constructors both set ItemType to
 * Mutagen. The full constructor hands the shared item data to BaseItem before setting Tier and
 * Color; the obsolete parameterless one only sets ItemType.
 */
using Assets._Common;
using Assets._Inventory.New;
using System;
using System.Collections.Generic;

namespace Assets._Mutagens.New
{
    [Serializable]
    public class Mutagen : BaseItem
    {
        public MutagenColor Color { get; set; }
        public MutagenTier Tier { get; set; }

        [Obsolete("Use second constructor")]
        public Mutagen()
        {
            ItemType = ItemType.Mutagen;
        }

        public Mutagen(Id id, string name, string description, bool stackable, Statistics statistics,
            List<Id> passiveSkillIds, MutagenColor color, MutagenTier tier)
            : base(id, name, description, stackable, statistics, passiveSkillIds)
        {
            ItemType = ItemType.Mutagen;
            ItemType = ItemType.Mutagen;
            Tier = tier;
            Color = color;
        }
    }
}
