/*
 * Network sender for an AttackingSpawn that adds the owner id, scale, commands and look-at
 * position to what the attacker sender already sends.
 */
using Assets._Network.Codes;
using ExitGames.Client.Photon;
using Assets._Network.Sender.BasicEntity;

public class AttackingSpawnSender : AttackerSender
{
    private readonly AttackingSpawn spawn;

    public AttackingSpawnSender(AttackingSpawn spawn)
        : base(spawn)
    {
        this.spawn = spawn;
        // The four spawn properties are pushed once at construction and again on every Reactivate,
        // each call passing true as the third argument.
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
        // Builds a full-state table: the base properties are written first, then the same four
        // spawn properties, which overwrite any matching keys.
        base.GetAllProperties(toSendHashtable);

        toSendHashtable[EntityProperty.OwnerID] = spawn.SpawnOwner != null ? spawn.SpawnOwner.Id : -1;//because -1 is --none-- Id

        toSendHashtable[EntityProperty.Scale] = spawn.transform.localScale;
        toSendHashtable[EntityProperty.Commands] = spawn.Commands;
        toSendHashtable[EntityProperty.LookAtPosition] = spawn.LookAtPosition;
    }
}
