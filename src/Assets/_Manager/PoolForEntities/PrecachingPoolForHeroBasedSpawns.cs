/*
 * Works out how many spawns to pre-create from the players in the room at match start. The count
 * is noPrecachedEntities for each starting player whose CharacterName matches heroName, and the
 * spawns are then created one per frame. It takes the place of the base class's fixed-size
 * precache.
 */
using System;
using System.Collections;
using System.Linq;
using Assets._Client;
using UnityEngine;

namespace Assets._Manager.PoolForEntities
{
    internal class PrecachingPoolForHeroBasedSpawns : PrecachingSimplePoolForOneType
    {
        [Header(
            "Total number of precached spawns is noPrecachedEntities multiplied by number of according heroes.")]
        [ContextMenuItem("Show stack", "LogStack")]
        public string heroName;

        protected override void PutSpawnsOnStack()
        {
            int howManySpawnsShouldBePrepared = HowManySpawnsShouldBePrepared();

            StartCoroutine(PutSpawnsOnStackCoroutine(howManySpawnsShouldBePrepared));
        }

        private IEnumerator PutSpawnsOnStackCoroutine(int howManySpawns)
        {
            for (int i = 0; i < howManySpawns; i++)
            {
                PrecacheSpawn();
                // Yielding after each instance spreads the instantiation and prewarm cost over
                // frames. Unlike the base coroutine, this one has no random delay before it
                // starts.
                yield return null;
            }
        }

        private int HowManySpawnsShouldBePrepared()
        {
            // The names are compared with Utilities.Contains using
            // StringComparison.OrdinalIgnoreCase, so letter case does not affect whether a player
            // counts.
            int numberOfPlayers = PlayerManager.instance.PlayersInRoomOnStart.Count(p => Utilities.Contains(p.CharacterName, heroName, StringComparison.OrdinalIgnoreCase));

            // Example: 2 matching players with noPrecachedEntities at its default of 2 give 4
            // spawns. No matching player gives 0, and then the coroutine creates nothing.
            return numberOfPlayers * noPrecachedEntities;
        }
    }
}
