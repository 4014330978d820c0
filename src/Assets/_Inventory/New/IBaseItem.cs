/*
 * Base contract for items: identity and display data, statistics, type, tier, shop category,
 * stackability and passive skill ids, plus Initialize and Terminate hooks.
 */
using System.Collections.Generic;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Shop;

namespace Assets._Inventory.New
{
    public interface IBaseItem
    {
        Id Id { get; }
        string Name { get; }
        string Description { get; }
        string IconName { get; }
        UnityEngine.Texture2D Icon { get; }
        Statistics Statistics { get; }
        ItemType ItemType { get; }
        ItemTier ItemTier { get; }
        ShopCategory ShopCategory { get; }
        bool Stackable { get; }
        List<Id> PassiveSkillsIds { get; }
        /// <summary>
        /// Takes the buying controllable, while its counterpart Terminate takes no argument.
        /// </summary>
        void Initialize(IAttackerControllable buyer);
        void Terminate();
        /// <summary>
        /// Every object already has a public ToString, so this member adds no work for
        /// implementers.
        /// </summary>
        string ToString();
        IBaseItem ShallowCopy();
    }
}
