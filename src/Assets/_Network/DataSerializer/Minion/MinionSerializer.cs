/*
 * Declares MinionSerializer under MoverSerializer, the same as HeroSerializer, with an empty body.
 */
using System;

using Assets._Manager;
using Assets._Network.DataSerializer.Entity;

using ExitGames.Client.Photon;

using ExitGamesHashtable = ExitGames.Client.Photon.Hashtable;
using ValueType = System.ValueType;

namespace Assets._Network.DataSerializer.Minion
{
    class MinionSerializer : MoverSerializer
    {
    }
}
