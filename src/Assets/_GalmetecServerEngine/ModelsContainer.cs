/*
 * Plain data holder with no logic: game data lists, single init-value objects and a few numeric
 * limits, all exposed as settable properties. Nothing here fills them, so whichever code builds a
 * container must assign each property before it is read.
 */
using System.Collections.Generic;
using Assets._OutGame;
using Assets._Inventory.New;

namespace Assets._GalmetecServerEngine
{
   public class ModelsContainer
    {
       /// <summary>
       /// The constructor assigns nothing, so every list and object property starts as null and
       /// every number as zero until a caller sets it.
       /// </summary>
       public ModelsContainer()
       {
       }

       /// <summary>
       /// Each list may be null rather than empty if never assigned, so readers should check before
       /// iterating.
       /// </summary>
       public List<EquipmentItem> OutGameItems { get; set; }
       public List<SkillData> SkillsData { get; set; }

       public List<Item> InGameItems { get; set; }

       public List<HeroInitValues> HeroesInitValues { get; set; }
       public EntityInitValues BaseBuildingValues { get; set; }
       public List<AttackerInitValues> TowersValues { get; set; }
       public AttackerInitValues HealingTowerValues { get; set; }
       public AttackerInitValues ConquestPointValues { get; set; }
       public AttackerInitValues SiegeValues { get; set; }
       public MoveAttackerInitValues CommanderEastValues { get; set; }
       public MoveAttackerInitValues CommanderWestValues { get; set; }
       public EntityInitValues VendorValues {get; set;}
       public EntityInitValues ChestValues { get; set; }
       public MoveAttackerInitValues MinionRangeValues { get; set; }
       public MoveAttackerInitValues MinionMeleeValues { get; set; }
       public List<SpawnInitValues> SpawnsValues { get; set; }
       public List<MonsterInitValues> MonstersValues { get; set; }
       public List<AttackerInitValues> EntityActivatorsValues { get; set; }

       public List<InGameSettings> InGameSettings { get; set; }

       public List<_OutGame.Hero> OutGameHeroes { get; set; }

       public List<EquipmentItemModifier> OutGameEquipmentItemModifiers { get; set; }

       public List<HUDPreset> HUDPresets { get; set; }

       public List<RankData> RankData { get; set; }

       public AvatarData AvatarData { get; set; }

       public float RarityItemsMultiplier { get; set; }

        public int MaxNumberOfContacts { get; set; }

        public int MaxNumberOfInvites { get; set; }

        public int MaxPageNumber { get; set; }
    }
}
