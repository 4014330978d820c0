/*
 * Declares a handler with the same shape as System.EventHandler, but it is a distinct delegate
 * type and not interchangeable with it.
 */
using System;

namespace Assets._Network.Delegates
{
    public delegate void CommandDelegate(object oSender, EventArgs oEventArgs);
}
