/*
 * Extends the base item with a price, an active skill id with cooldown and use checks, a colour,
 * and parent and child item id lists.
 */
using System.Collections.Generic;
using Assets._Common;
using Assets._Controller.Dispatcher;

namespace Assets._Inventory.New
{
    public interface IItem : IBaseItem
    {
        int Price { get; set; }
        Id ActiveSkillId { get; set; }

        float Cooldown { get; }

        Assets._Shop.ItemColor ItemColor { get; }

        /// <summary>
        /// Use, means use item ACTIVE SKILL !!!!
        /// </summary>
        void Use(Assets._Controllable.BasicEntity.IAttackerControllable attacker, SkillParams skillParams = null);

        /// <summary>
        /// Hides IBaseItem.ShallowCopy because only the return type differs, so a class
        /// implementing IItem needs both, at least one of them implemented explicitly.
        /// </summary>
        IItem ShallowCopy();

        bool CanBeUsed(IInventory<ISlot<IBaseItem>> inventory);

        List<Id> ParentIds { get; set; }
        List<Id> ChildrenIds { get; set; }
    }
}
