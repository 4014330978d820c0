/// <summary>
/// Player slots of one team in the room lobby.
/// </summary>
public enum Slots
{
    MaxCount = 3
}
