/*
 * Network sender for a MovingSpawn that adds the owner id, scale, commands and look-at position to
 * what the mover sender sends.
 */
using Assets._Controllable.BasicEntity;

using Assets._Network.Sender.BasicEntity;
using Assets._Network.Codes;
using ExitGames.Client.Photon;

public class MovingSpawnSender : MoverSender
{
    private readonly MovingSpawn spawn;

    public MovingSpawnSender(MovingSpawn spawn)
        : base(spawn)
    {
        this.spawn = spawn;
        // The four spawn properties are pushed at construction and again on every Reactivate, each
        // passing true as the third argument.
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
        // Builds a full-state snapshot: the base properties first, then the four spawn properties,
        // which overwrite any matching keys.
        base.GetAllProperties(toSendHashtable);

        toSendHashtable[EntityProperty.OwnerID] = spawn.SpawnOwner != null ? spawn.SpawnOwner.Id : -1;//because -1 is --none-- Id

        toSendHashtable[EntityProperty.Scale] = spawn.transform.localScale;
        toSendHashtable[EntityProperty.Commands] = spawn.Commands;
        toSendHashtable[EntityProperty.LookAtPosition] = spawn.LookAtPosition;
    }
}
