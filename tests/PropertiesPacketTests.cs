using System.Linq;
using Assets._Network;
using Assets._Network.Codes;
using ExitGames.Client.Photon;
using Xunit;

/// <summary>
/// Entity properties packed as NetworkManager packs them, sent through Photon's serialisation and
/// read back as PhotonGame reads an EntityProperty event, in the form the slave controllers queue.
/// </summary>
public class PropertiesPacketTests
{
    [Fact]
    public void PacketTravelsWithEveryEntityMergedAndStampedWithItsTime()
    {
        var packet = new PropertiesPacket();
        Assert.False(packet.SomethingToSend);
        packet.AddData(new Hashtable { { EntityProperty.ID, 5 }, { (byte)EntityProperty.LostLife, 10f } });
        packet.AddData(new Hashtable { { EntityProperty.ID, 5 }, { (byte)EntityProperty.Experience, 3 } }, true);
        packet.AddData(new Hashtable { { EntityProperty.ID, 6 }, { EntityProperty.Name, "tower" } });
        packet.ContainsAllEntities = true;
        Assert.True(packet.SomethingToSend);
        Assert.True(packet.Reliable);

        var received = new PropertiesPacket((Hashtable)Protocol.Deserialize(Protocol.Serialize(packet.GetAllData(1200))));
        packet.Clear();
        Assert.False(packet.SomethingToSend);

        Assert.True(received.ContainsAllEntities);
        Assert.Equal(1200, received.ServerTime);
        received.ServerTime += 300;
        Hashtable[] entities = received.ToArray();
        Assert.Equal(2, entities.Length);
        Assert.Equal(5, entities[0][(byte)EntityProperty.ID]);
        Assert.Equal(10f, entities[0][(byte)EntityProperty.LostLife]);
        Assert.Equal(3, entities[0][(byte)EntityProperty.Experience]);
        Assert.Equal(true, entities[0][(byte)EntityProperty.Reliable]);
        Assert.Equal(1500, entities[0][(byte)EntityProperty.Time]);
        Assert.Equal("tower", entities[1][(byte)EntityProperty.Name]);
        Assert.Null(entities[1][(byte)EntityProperty.Reliable]);
        Assert.Equal(1500, entities[1][(byte)EntityProperty.Time]);
    }
}
