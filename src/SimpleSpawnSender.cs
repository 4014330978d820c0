/*
 * Network sender for a SimpleSpawn that adds the owner id, scale, commands and look-at position to
 * what the base entity sender sends.
 */
using Assets._Network.Codes;
using ExitGames.Client.Photon;

using Assets._Network.Sender.BasicEntity;

public class SimpleSpawnSender : EntitySender
{
    private readonly SimpleSpawn spawn;

    public SimpleSpawnSender(SimpleSpawn spawn)
        : base(spawn, 0.3f)
    {
        this.spawn = spawn;
        // The four spawn properties are sent once here and again on every Reactivate.
        SendInitValues();
    }

    private void SendInitValues()
    {
        OnPropertyChanged(EntityProperty.OwnerID, spawn.SpawnOwner != null ? spawn.SpawnOwner.Id : -1, true);//because -1 is --none-- Id

        OnPropertyChanged(EntityProperty.Scale, spawn.transform.localScale, true);
        OnPropertyChanged(EntityProperty.Commands, spawn.Commands, true);
        OnPropertyChanged(EntityProperty.LookAtPosition, spawn.LookAtPosition, true);
    }

    public override void Reactivate()
    {
        base.Reactivate();

        SendInitValues();
    }

    public override void GetAllProperties(Hashtable toSendHashtable)
    {
        // Builds a full-state snapshot: the base entity properties first, then the four spawn
        // properties, which overwrite any matching keys.
        base.GetAllProperties(toSendHashtable);

        toSendHashtable[EntityProperty.OwnerID] = spawn.SpawnOwner != null ? spawn.SpawnOwner.Id : -1;//because -1 is --none-- Id

        toSendHashtable[EntityProperty.Scale] = spawn.transform.localScale;
        toSendHashtable[EntityProperty.Commands] = spawn.Commands;
        toSendHashtable[EntityProperty.LookAtPosition] = spawn.LookAtPosition;
    }
}
