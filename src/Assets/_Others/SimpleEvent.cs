/*
 * Handler signature taking a sender object and EventArgs, returning nothing.
 */
using System;

namespace Assets._Others
{
    public delegate void SimpleEvent(object oSender, EventArgs oEventArgs);
}
