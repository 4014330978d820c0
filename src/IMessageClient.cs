/*
 * Messaging contract with a user name and ID, a send call, and a two-string received event.
 */
using System;

public interface IMessageClient
{
    event Action<string, string> OnMessageReceived;
    string UserName { get; }
    string UserID { get; }
    void SendMessage(string user, string msg);
}
