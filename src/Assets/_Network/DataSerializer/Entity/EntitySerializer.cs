/*
 * Sets up the serializer chain: AttackerSerializer extends EntitySerializer, and MoverSerializer
 * extends AttackerSerializer. All three are abstract and have no members.
 */
using System;

using Assets._Controllable.BasicEntity;
using Assets._Manager;

using ExitGames.Client.Photon;

using ExitGamesHashtable = ExitGames.Client.Photon.Hashtable;
using Object = System.Object;

namespace Assets._Network.DataSerializer.Entity
{
    abstract class EntitySerializer
    {
    }

    abstract class AttackerSerializer : EntitySerializer
    {
    }

    abstract class MoverSerializer : AttackerSerializer
    {
    }
}
