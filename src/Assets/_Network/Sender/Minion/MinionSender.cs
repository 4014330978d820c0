/*
 * Adds a minion's lane and current waypoint to what the mover sender transmits. The lane is pushed
 * once at construction, and both values go into every full snapshot.
 */
using Assets._Network.Codes;
using Assets._Network.Sender.BasicEntity;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Assets._Network.Sender.Minion
{
    class MinionSender : MoverSender
    {
        private readonly global::Minion minion;

        public MinionSender(global::Minion entity) : base(entity)
        {
            //This is done because lane doesnt change and we want reliable sending
            minion = entity;
            OnPropertyChanged(EntityProperty.Lane, minion.MinionLane, false);
        }

        public override void GetAllProperties(Hashtable toSendHashtable)
        {
            base.GetAllProperties(toSendHashtable);
            // These keys are written after the base snapshot, so they replace any values the base
            // stored under the same keys.
            toSendHashtable[EntityProperty.Lane] = minion.MinionLane;
            toSendHashtable[EntityProperty.Waypoint] = minion.CurrentWaypoint;
        }
    }
}
