// Stand-in for the Matrix XMPP library (MatriX): the stanzas, enums and event arguments that
// src/XmppClient.cs reads. No stanza ever arrives, as the client never connects (see XmppClient.cs).
using System;
using Matrix.Xml;

namespace Matrix.Xmpp
{
    public enum Show
    {
        NONE,
        chat,
        dnd,
    }

    public enum IqType
    {
        get,
        result,
    }

    public enum MessageType
    {
        NONE,
    }
}

namespace Matrix.Xmpp.Client
{
    public class Message
    {
        public Message(Jid to, MessageType type, string body)
        {
            To = to;
            Type = type;
            Body = body;
        }

        public Jid From { get; set; }

        public Jid To { get; set; }

        public MessageType Type { get; set; }

        public string Body { get; set; }

        /// <summary>
        /// Set on a message the server stored while the receiver was offline.
        /// </summary>
        public Delay Delay { get; set; }
    }

    public class Delay
    {
        public DateTime Stamp { get; set; }
    }

    public class Presence
    {
        public Jid From { get; set; }

        public Show Show { get; set; }
    }

    public class Iq
    {
        public Jid From { get; set; }

        public Jid To { get; set; }

        public IqType Type { get; set; }

        public XmppXElement Query { get; set; }

        public XmppXElement Error { get; set; }
    }

    /// <summary>
    /// Asks for the time since a user's last activity.
    /// </summary>
    public class LastIq : Iq
    {
    }

    public class IqEventArgs : EventArgs
    {
        public Iq Iq { get; set; }

        public object State { get; set; }
    }

    public class MessageEventArgs : EventArgs
    {
        public Message Message { get; set; }
    }

    public class PresenceEventArgs : EventArgs
    {
        public Presence Presence { get; set; }
    }
}

namespace Matrix.Xmpp.Roster
{
    public enum Subscription
    {
        none,
        to,
        from,
        both,
        remove,
    }

    public enum Ask
    {
        NONE,
        subscribe,
    }

    public class RosterItem
    {
        public Jid Jid { get; set; }

        public Subscription Subscription { get; set; }

        public Ask Ask { get; set; }
    }

    public class RosterEventArgs : EventArgs
    {
        public RosterItem RosterItem { get; set; }
    }
}

namespace Matrix.Xmpp.RosterItemExchange
{
    public class RosterExchangeEventArgs : EventArgs
    {
        public XmppXElement Exchange { get; set; }
    }
}

namespace Matrix.Xmpp.Register
{
    /// <summary>
    /// The account fields of an in-band registration form.
    /// </summary>
    public class Register
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }

    public class RegisterEventArgs : EventArgs
    {
        public Register Register { get; set; }
    }
}

namespace Matrix.Xmpp.Sasl
{
    public class SaslEventArgs : EventArgs
    {
    }
}
