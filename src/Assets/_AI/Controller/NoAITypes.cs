/*
 * Keeps a fixed list of entity types and answers whether a given type is in it.
 */
using Assets._Controllable.BasicEntity;

namespace Assets._AI.Controller
{
    public static class NoAITypes
    {
        public static EType[] types =
            new [] {
                EType.Base,
                EType.BridgeSupport,
                EType.HealingTower,
                EType.ConquestPoint,
                EType.Vendor,
                EType.Chest
            };

        /// <summary>
        /// Scans the array in order and returns at the first match, so an empty array gives false.
        /// </summary>
        public static bool Contains(EType type)
        {
            for (int i = 0; i < types.Length; i++)
            {
                if (types[i] == type)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
