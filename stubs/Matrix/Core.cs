// Stand-in for the Matrix XMPP library (MatriX): the address, event-argument and XML element types
// that src/XmppClient.cs and src/XmppContact.cs use. See XmppClient.cs here for the client.
using System;
using System.Xml.Linq;

namespace Matrix
{
    /// <summary>
    /// An XMPP address "user@server/resource", kept as its string.
    /// </summary>
    public class Jid
    {
        private readonly string value;

        public Jid(string value)
        {
            this.value = value ?? string.Empty;
        }

        /// <summary>
        /// The part before '@', or empty when the address names only a server.
        /// </summary>
        public string User
        {
            get
            {
                int at = value.IndexOf('@');
                return at < 0 ? string.Empty : value.Substring(0, at);
            }
        }

        public static implicit operator Jid(string value)
        {
            return value == null ? null : new Jid(value);
        }

        public static implicit operator string(Jid jid)
        {
            return jid == null ? null : jid.value;
        }

        public override string ToString()
        {
            return value;
        }
    }

    public class EventArgs : System.EventArgs
    {
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}

namespace Matrix.Xml
{
    /// <summary>
    /// An XML element of a stanza, with the attribute helpers the scripts call.
    /// </summary>
    public class XmppXElement : XElement
    {
        public XmppXElement(string name) : base(name)
        {
        }

        public bool HasAttribute(string name)
        {
            return Attribute(name) != null;
        }

        public string GetAttribute(string name)
        {
            return (string)Attribute(name);
        }
    }
}
