using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace Assets._AI
{
    /// <summary>
    /// What the bots look for on the map, by kind: the entities come from the EntityManager's lists.
    /// </summary>
    public class BotsCache : MonoBehaviour
    {
        public BotsCache Initialize()
        {
            return this;
        }

        /// <summary>
        /// The entities of a kind; the fountain is the healing tower, the intel vendors are the
        /// chest vendors and the power-ups the activators.
        /// </summary>
        public ICollection<Entity> GetEntities(BotCache kind)
        {
            return Singleton<EntityManager>.instance.GetEntitiesOfType(ToEntityType(kind));
        }

        private static EType ToEntityType(BotCache kind)
        {
            switch (kind)
            {
                case BotCache.Heroes: return EType.Hero;
                case BotCache.Towers: return EType.Tower;
                case BotCache.Commander: return EType.Commander;
                case BotCache.Fountain: return EType.HealingTower;
                case BotCache.ConquestPoints: return EType.ConquestPoint;
                case BotCache.IntelVendors: return EType.ChestVendor;
                case BotCache.Chests: return EType.Chest;
                case BotCache.Vendors: return EType.Vendor;
                case BotCache.PowerUps: return EType.Activator;
                default: return EType.None;
            }
        }
    }
}
