/*
 * Models a purchasable item that grants passive skills to its buyer. Initialize creates one
 * level-1 skill for each id in PassiveSkillsIds that has skill data. If the buyer is dead, it
 * instead waits for the buyer's respawn and creates them then, for heroes only. Terminate undoes
 * either path by dropping a pending respawn subscription and destroying every created skill.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Common;
using Assets._Shop;
using Pathfinding.Serialization.JsonFx;

namespace Assets._Inventory.New
{
    [System.Serializable]
    public abstract class BaseItem : IBaseItem
    {
        [System.Obsolete("Use second constructor")]
        protected BaseItem()
        {
            ItemType = ItemType.Item;
            PassiveSkills = new List<Skill>();
        }

        protected BaseItem(Id id, string name, string description, bool stackable, Statistics statistics, List<Id> passiveSkillIds)
        {
            Id = id;
            Name = name;
            Description = description;
            Statistics = statistics;
            Stackable = stackable;
            PassiveSkillsIds = passiveSkillIds;
            ItemType = ItemType.Item;
            PassiveSkills = new List<Skill>();
        }

        #region Properties
        
        public Id Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string IconName { get; set; }
        public ItemTier ItemTier { get; set; }

        [JsonIgnore]
        public Texture2D Icon { get { return Singleton<TextureManager>.instance.GetTexture(IconName); } }

        public Statistics Statistics { get; set; }
        public ItemType ItemType { get; set; }
        public ShopCategory ShopCategory { get; set; }
        public bool Stackable { get; set; }
        public List<Id> PassiveSkillsIds { get; set; }

        protected List<Skill> PassiveSkills { get; set; }

        [System.NonSerialized]
        private IAttackerControllable pendingRespawnBuyer;

        #endregion

        #region Methods

        /// <summary>
        /// This hides object.ToString rather than overriding it, so it runs only when called
        /// through a BaseItem-typed reference.
        /// </summary>
        public new string ToString()
        {

            return Id.ToString();
        }

        public IBaseItem ShallowCopy()
        {
            // MemberwiseClone copies fields, so the copy shares the same list instances and
            // pending buyer as the original.
            return (IBaseItem)MemberwiseClone();
        }

        public virtual void Initialize(IAttackerControllable buyer)
        {
            if (buyer.IsAlive)
            {
                CreatePassiveSkills(buyer);
            }
            else
            {
                pendingRespawnBuyer = buyer;
                buyer.LocalEntity.onRespawn += CreatePassiveSkillsOnRespawn;
            }
        }

        private void CreatePassiveSkillsOnRespawn(IEntityControllable entity)
        {
            // It unsubscribes first so creation happens on one respawn only, and it clears the
            // pending buyer so Terminate has nothing left to undo for it.
            entity.LocalEntity.onRespawn -= CreatePassiveSkillsOnRespawn;
            pendingRespawnBuyer = null;

            if (entity.EntityType == EType.Hero)
            {
                CreatePassiveSkills((IAttackerControllable) entity);
            }
        }

        private void CreatePassiveSkills(IAttackerControllable buyer)
        {
            // Ids whose skill data is missing are skipped. Each skill that is found starts at
            // level 1 and is kept in PassiveSkills for Terminate.
            foreach (Id itemPassiveSkillId in PassiveSkillsIds)
            {
                var tempSkill = PersistentSingleton<InitDataManager>.instance.GetSkillById(itemPassiveSkillId);
                if (tempSkill != null)
                {
                    Skill passiveSkill = SkillManager.CreateSkill(tempSkill.skillName, buyer);
                    passiveSkill.Level = 1;
                    PassiveSkills.Add(passiveSkill);
                }
            }
        }

        public virtual void Terminate()
        {
            if (pendingRespawnBuyer != null)
            {
                pendingRespawnBuyer.LocalEntity.onRespawn -= CreatePassiveSkillsOnRespawn;
                pendingRespawnBuyer = null;
            }

            foreach (Skill passiveSkill in PassiveSkills)
            {
                Singleton<SkillManager>.instance.DestroySkill(passiveSkill);
            }

            // A fresh list lets a later Initialize start with no skills.
            PassiveSkills = new List<Skill>();
        }

        #endregion
    }
}
