/*
 * Creates entities either locally from a prefab or from network data in a Photon Hashtable, each
 * at a given position and rotation. It also derives init values for an entity that has been
 * created.
 */
using System.Collections;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;

namespace Assets._Manager
{
    public interface IInitializesEntity
    {
        Entity NewLocalEntity(Entity prefab, Vector3 position, Quaternion rotation);
        Entity NewNetworkEntity(Hashtable data, Vector3 position, Quaternion rotation);
        EntityInitValues GetInitValues(Entity newEntity);
    }
}
