/*
 * Fixed entity id offsets. A hero's id is HeroesStart plus the player id, so player 3 gets 13.
 */
using UnityEngine;

namespace Assets._Network.Codes
{
    class EntityIDRange
    {
        public const int HeroesStart = 10;
        public const int StaticStart = 100;
        public const int DynamicPartStart = 10;


        public static int GetHeroID(int playerID)
        {
            return HeroesStart + playerID;
        }

    }
}
