using System;

namespace Assets._Network.Delegates
{
    /// <summary>
    /// Shaped like System.EventHandler, so any sender-plus-EventArgs method can be attached here.
    /// </summary>
    public delegate void RoomDelegate(object oSender, EventArgs oEventArgs);
}
