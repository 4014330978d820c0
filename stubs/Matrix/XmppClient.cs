// Stand-in for the client of the Matrix XMPP library (MatriX), with its presence and roster managers,
// as src/XmppClient.cs drives them. The library's licence check stays in force: LicenseManager
// accepts no key, so Open() never opens a connection and raises OnError with a LicenseException, the
// way the library reports a licence failure. Nothing is sent or received without a connection.
#pragma warning disable CS0067 // events of a connection that never opens are never raised
using System;
using Matrix.License;
using Matrix.Xmpp.Register;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.RosterItemExchange;
using Matrix.Xmpp.Sasl;

namespace Matrix.Xmpp.Client
{
    public class XmppClient
    {
        public XmppClient()
        {
            IqFilter = new IqFilter();
        }

        public string Username { get; private set; }

        public string Password { get; set; }

        public string Status { get; set; }

        public Show Show { get; set; }

        public bool Compression { get; set; }

        public bool StartTls { get; set; }

        public bool AutoReplyToPing { get; set; }

        public bool AutoRoster { get; set; }

        public bool RegisterNewAccount { get; set; }

        public IqFilter IqFilter { get; private set; }

        public event EventHandler<EventArgs> OnLogin;
        public event EventHandler<EventArgs> OnClose;
        public event EventHandler<EventArgs> OnRegister;
        public event EventHandler<EventArgs> OnRosterStart;
        public event EventHandler<EventArgs> OnRosterEnd;
        public event EventHandler<RosterEventArgs> OnRosterItem;
        public event EventHandler<PresenceEventArgs> OnPresence;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<IqEventArgs> OnIq;
        public event EventHandler<IqEventArgs> OnBindError;
        public event EventHandler<IqEventArgs> OnRegisterError;
        public event EventHandler<RegisterEventArgs> OnRegisterInformation;
        public event EventHandler<SaslEventArgs> OnAuthError;
        public event EventHandler<ExceptionEventArgs> OnError;

        public void SetUsername(string username)
        {
            Username = username;
        }

        /// <summary>
        /// Nothing to keep: the resource and domain only name a connection that never opens.
        /// </summary>
        public void SetResource(string resource)
        {
        }

        public void SetXmppDomain(string domain)
        {
        }

        /// <summary>
        /// Refused by the licence check: no key is valid, so no connection is opened and OnError is
        /// raised with the licence failure.
        /// </summary>
        public void Open()
        {
            EventHandler<ExceptionEventArgs> handler = OnError;
            if (handler != null)
            {
                handler(this, new ExceptionEventArgs(LicenseManager.Refusal()));
            }
        }

        public void Close()
        {
        }

        /// <summary>
        /// Drops the stanza: the client is never connected.
        /// </summary>
        public void Send(Message message)
        {
        }

        public void SendPresence(Show show)
        {
            Show = show;
        }
    }

    /// <summary>
    /// Sends requests and routes their answers; without a connection nothing is sent or answered.
    /// </summary>
    public class IqFilter
    {
        public void SendIq(Iq iq, EventHandler<IqEventArgs> callback)
        {
        }
    }

    /// <summary>
    /// Sends the subscription requests and answers of a client; without a connection nothing is sent
    /// and no presence arrives.
    /// </summary>
    public class PresenceManager
    {
        public PresenceManager(XmppClient client)
        {
        }

        public event EventHandler<PresenceEventArgs> OnSubscribe;
        public event EventHandler<PresenceEventArgs> OnUnavailablePresence;

        public void Subscribe(Jid to)
        {
        }

        public void ApproveSubscriptionRequest(Jid to)
        {
        }

        public void DenySubscriptionRequest(Jid to)
        {
        }
    }

    /// <summary>
    /// Edits the roster of a client; without a connection nothing is sent and no exchange arrives.
    /// </summary>
    public class RosterManager
    {
        public RosterManager(XmppClient client)
        {
        }

        public event EventHandler<RosterExchangeEventArgs> OnRosterExchange;

        public void Remove(Jid jid)
        {
        }
    }
}
