using System;

/// <summary>
/// A chat message XmppClient queues for the main thread: the sender, the text, and for a message
/// kept while the player was offline, when it was sent.
/// </summary>
public class XmppMessage
{
    public XmppMessage(string from, string message)
    {
        From = from;
        Message = message;
    }

    public string From { get; private set; }

    public string Message { get; private set; }

    public DateTime? Stamp { get; set; }
}
