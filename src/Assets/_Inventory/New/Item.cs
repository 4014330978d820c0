/*
 * Extends the base item with a price, a cooldown, parent and child id lists, and one active skill.
 * Initialize runs the base passive-skill setup and then creates the active skill at level 1 at
 * once, even for a dead buyer. Use checks the cooldown against the hero's consumable inventory,
 * raises onUse and hands the skill to the attacker. Terminate destroys the active skill along with
 * the passive ones.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets._Controller.Dispatcher;
using Assets._Controllable.BasicEntity;
using Assets._Common;
using Assets._Shop;

namespace Assets._Inventory.New
{
    [System.Serializable]
    public class Item : BaseItem, IItem
    {
        [System.Obsolete("Use second constructor")]
        public Item()
        {
            ItemType = ItemType.Item;
            ParentIds = new List<Id>();
            ChildrenIds = new List<Id>();

        }

        public Item(Id id, int price, string name, string description, bool stackable, Statistics statistics, List<Id> passiveSkillsIds, Id activeSkillId) :
            base(id, name, description, stackable, statistics, passiveSkillsIds)
        {
            // This constructor does not create ParentIds and ChildrenIds, so they stay null until
            // assigned.
            ActiveSkillId = activeSkillId;
            Price = price;
            Stackable = stackable;
            ItemType = ItemType.Item;
        }

        public event System.Action<Item> onUse;

        public int Price { get; set; }
        public Id ActiveSkillId { get; set; }
        public float Cooldown { get; set; }

        public Skill ActiveSkill { get; private set; }
        public ItemColor ItemColor { get; set; }

        public List<Id> ParentIds { get; set; }
        public List<Id> ChildrenIds { get; set; }

        public new string ToString()
        {
            return Id + " skill: " + ActiveSkill.SkillName + "(" + ActiveSkillId + "), " + "sender: " + ActiveSkill.Sender + ", " +
                "trueSender: " + ActiveSkill.TrueSender;
        }

        public override void Initialize(IAttackerControllable buyer)
        {
            base.Initialize(buyer);
            InitializeActiveSkill(buyer);
        }

        private void InitializeActiveSkill(IAttackerControllable attacker)
        {
            var tempSkill = PersistentSingleton<InitDataManager>.instance.GetSkillById(ActiveSkillId);
            if (tempSkill != null)
            {
                CreateSkill(tempSkill, attacker);
            }
        }

        private void CreateSkill(SkillData tempSkill, IAttackerControllable attacker)
        {
            ActiveSkill = SkillManager.CreateSkill(tempSkill.skillName, attacker);
            ActiveSkill.Level = 1;
        }

        public void Use(IAttackerControllable attacker, SkillParams skillParams = null)
        {
            var inventory = ((Hero) attacker.LocalEntity).ConsumableInventory;

            // The guard returns only on the entity master. Any other controller goes on regardless
            // of cooldown or locks.
            if (!CanBeUsed(inventory) && attacker.Controller.IsEntityMaster)
                return;

            // onUse fires before the active-skill check, so listeners also hear about uses of
            // items that have no active skill.
            if (onUse != null)
                onUse(this);

            if (ActiveSkill == null)
                return;                                        

            attacker.UseSkill(ActiveSkill, skillParams, false);
        }

        public bool CanBeUsed(IInventory<ISlot<IBaseItem>> inventory)
        {
            // The item is usable when the inventory exists, is unlocked and the cooldown has
            // strictly passed. With last activation 10 and Cooldown 5, this is false at server
            // time 15 and true just after it.
            return inventory != null && !inventory.ItemsLocked &&
                   (inventory.GetLastActivationTime(Id) + Cooldown <
                    Singleton<NetworkManager>.instance.ServerTimeInSeconds);
        }

        public float TimeLeftToUse(IInventory<ISlot<IBaseItem>> inventory)
        {
            if (inventory == null)
                return 0;

            var lastActivationTime = inventory.GetLastActivationTime(Id);
            // The result goes negative once the cooldown has elapsed. With last activation 10 and
            // Cooldown 5, server time 12 leaves 3, while server time 16 gives -1.
            var timeLeft = lastActivationTime + Cooldown - Singleton<NetworkManager>.instance.ServerTimeInSeconds;

            return timeLeft;
        }

        public override void Terminate()
        {
            base.Terminate();
            // The base destroys the passive skills first, then this destroys the active one and
            // clears it, so a later Initialize rebuilds it.
            Singleton<SkillManager>.instance.DestroySkill(ActiveSkill);
            ActiveSkill = null;
        }

        public new IItem ShallowCopy()
        {
            return (IItem)MemberwiseClone();
        }
    }
}
