using System;
using Assets._Network.Photon.LoadbalancingApi;

namespace Assets._Network.Delegates
{
    /// <summary>
    /// Delegates which listens to room methods like CreateRoom and JoinRoom
    /// Shaped like System.EventHandler, so any sender-plus-EventArgs method can be attached here.
    /// </summary>
    public delegate void RoomDelegate(object oSender, EventArgs oEventArgs);

    /// <summary>
    /// ReturnCode is compared against ErrorCode values, with Ok meaning success. Both fields are
    /// fixed at construction.
    /// </summary>
    public class RoomArgs : EventArgs
    {
        public RoomArgs(short returnCode, Room room)
        {
            ReturnCode = returnCode;
            Room = room;
        }

        public short ReturnCode { get; private set; }
        public Room Room { get; private set; }
    }
}
