/*
 * Declares BaseSerializer as an EntitySerializer subtype with no members of its own.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Network.DataSerializer.Entity;
using ExitGames.Client.Photon;
using UnityEngine;
using Object = System.Object;

namespace Assets._Network.DataSerializer.Base
{
    class BaseSerializer : EntitySerializer
    {
    }
}
