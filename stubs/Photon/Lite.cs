// Stand-in for the Photon client library (ExitGames.Client.Photon.Lite): who receives a raised
// event and whether the room server keeps it for players who join later. See README.md.
namespace ExitGames.Client.Photon.Lite
{
    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    /// <summary>
    /// ReplaceCache keeps the event (one per sender and event code) for the players who join the
    /// room later, until its sender leaves.
    /// </summary>
    public enum EventCaching : byte
    {
        DoNotCache = 0,
        ReplaceCache = 2
    }
}
