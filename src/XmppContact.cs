/*
 * One chat contact with a numeric ID, name, presence status and last activity time. The
 * constructor parses the ID, and the JID is built from it and XmppClient.server on first read.
 * Last activity counts only after LastActivity has been assigned once. From then on, a status
 * change to Offline stamps the current UTC time, and LastActivityString renders the gap as coarse
 * text.
 */
using Galmetec.ServerEngine.Client.Model;
using Matrix;
using UnityEngine;

public class XmppContact
{
    private string name;
    private int id;
    private XmppStatus status;
    private string jid;
    private System.DateTime lastActivity;

    public XmppContact(string id)
    {
        // A non-numeric ID leaves id at 0 and only logs an error.
        if (!int.TryParse(id, out this.id))
            Debug.LogError("fuckup with ID ");
    }

    public UserProfileDTO UserProfileDTO { get; set; }

    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    public int ID
    {
        get { return id; }
        set { id = value; }
    }

    public XmppStatus Status
    {
        get { return status; }
        set 
        {
            if (LastActivitySet &&  status != value && value == XmppStatus.Offline)
            {
                lastActivity = System.DateTime.UtcNow; 
            }
            status = value; 
        }
    }

    public string JID
    {
        get
        {
            if (jid == null)
            {
                // Cached after the first read, so later ID changes do not change the JID.
                this.jid = (string)GetJID(id);
            }
            return jid;
        }
    }

    public bool LastActivitySet { get; private set; }

    public System.DateTime LastActivity
    {
        get
        {
            return lastActivity;
        }
        set
        {
            LastActivitySet = true;
            lastActivity = value;
        }
    }

    public string LastActivityString
    {
        get
        {
            if (!LastActivitySet)
            {
                return "...";
            }
            // Reports only the largest non-zero unit. 1 day 5 hours gives "1 Days ago", 90 seconds
            // gives "1 Minutes ago", and under one second gives "Online".
            var spanTime = (System.DateTime.UtcNow - lastActivity);
            if (spanTime.Days > 0)
            {
                return spanTime.Days + " Days ago";
            }
            if (spanTime.Hours > 0)
            {
                return spanTime.Hours + " Hours ago";
            }
            if (spanTime.Minutes > 0)
            {
                return spanTime.Minutes + " Minutes ago";
            }
            if (spanTime.Seconds > 0)
            {
                return spanTime.Seconds + " Seconds ago";
            }
            return "Online";
        }
    }

    public override string ToString()
    {
        return Name + " " + Status + " " + LastActivityString;
    }

    public static Jid GetJID(string id)
    {
        return id + "@" + XmppClient.server;
    }

    public static Jid GetJID(int id)
    {
        return id + "@" + XmppClient.server;
    }
}
