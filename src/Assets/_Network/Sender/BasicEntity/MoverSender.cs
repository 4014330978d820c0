/*
 * Adds the mover's movement, slide, fly, fall and bind state to the properties an attacker sends
 * over the network. GetAllProperties fills a Photon Hashtable keyed by EntityProperty codes after
 * the base class has written its own entries.
 */
using Assets._Controllable.BasicEntity;
using Assets._Network.Codes;
using Assets._Network.Sender.BasicEntity;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Assets._Network.Sender.BasicEntity {

    public class MoverSender : AttackerSender {

        public MoverSender(Mover entity) : base(entity){ mover = entity; }

        private readonly Mover mover;
        protected float sendPositionInterval = .15f;
        private float lastPositionUpdate;

        public override void GetAllProperties(Hashtable toSendHashtable){
            // Base runs first so its entries are present, and any key assigned below replaces a
            // base value with the same key.
            base.GetAllProperties(toSendHashtable);
            toSendHashtable[EntityProperty.MoveTargetPosition] = mover.MoveTargetPosition;
            toSendHashtable[EntityProperty.PredictedPath] = mover.PredictedPath;
            toSendHashtable[EntityProperty.TimeToStopSlide] = mover.TimeToStopSlide;
            toSendHashtable[EntityProperty.TimeToStopFly] = mover.TimeToStopFly;
            toSendHashtable[EntityProperty.FlyStartTime] = mover.FlyStartTime;
            toSendHashtable[EntityProperty.FlyOffset] = mover.FlyOffset;
            toSendHashtable[EntityProperty.IsFalling] = mover.IsFalling;
            toSendHashtable[EntityProperty.TimeToStopBind] = mover.TimeToStopBind;
            toSendHashtable[EntityProperty.SlidePosition] = mover.SlidePosition;
            toSendHashtable[EntityProperty.BindPosition] = mover.BindPosition;
        }
    }
}
