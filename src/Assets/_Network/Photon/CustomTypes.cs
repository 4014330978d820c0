/*
 * Registers Photon custom-type serializer pairs, each under a one-byte type code that both peers
 * must use. Each serializer turns a value into a byte array, and its paired deserializer reads the
 * same fields back in the same order at the same offsets. Any change to a layout must therefore be
 * made on both sides. Most pairs use BinaryWriter or BitConverter. Transform and the nested
 * HeroParams go through Protocol.Serialize. Register has to run before any of these types is sent
 * or received.
 */
using System;
using System.IO;
using System.Text;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Skins;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Assets._Network.Photon
{
    public static class CustomTypes
    {
        public static void Register()
        {
            // Unity Extensions:
            PhotonPeer.RegisterType(typeof (Vector3), 7, SerializeVector3, DeserializeVector3);
            PhotonPeer.RegisterType(typeof (Vector2), 9, SerializeVector2, DeserializeVector2);

            // DamageRedirectInfo goes over the wire as a target entity id plus two numbers. The
            // receiver turns the id back into a local entity.
            PhotonPeer.RegisterType(typeof (DamageRedirectInfo), 62, SerializeDamageRedirectList,
                DeserializeDamageRedirectList);

            // A Transform is sent as position and euler angles. The receiving side gets whatever
            // Protocol.Deserialize makes of that data, not a Transform.
            PhotonPeer.RegisterType(typeof (Transform), 10, SerializeTransform, DeserializeTransform);
            PhotonPeer.RegisterType(typeof (Quaternion), 11, SerializeQuaternion, DeserializeQuaternion);

            // Registering custom game types with PhotonTypes:
            PhotonPeer.RegisterType(typeof(Score), 25, SerializeScore, DeserializeScore);
            // HeroParams and SkillCustomization provide their own static serializer pairs.
            PhotonPeer.RegisterType(typeof (HeroParams), 31, HeroParams.Serialize, HeroParams.Deserialize);
            PhotonPeer.RegisterType(typeof (SkillCustomization), 70, SkillCustomization.Serialize,
                SkillCustomization.Deserialize);

            PhotonPeer.RegisterType(typeof (CommanderTeamData), 49, SerializeTeamData, DeserializeTeamData);
            PhotonPeer.RegisterType(typeof (IPlayer), 65, SerializeIPlayer, DeSerializeIPlayer);

            PhotonPeer.RegisterType(typeof (ChestVendor.ChestVendorData), 60, SerializeChestData,
                DeSerializeChestData);
        }

        /// <summary>
        /// Layout: target Id, or -1 when target is null, then dmgFactor and manaCost. The reader
        /// takes these back as Int32, Single and Single.
        /// </summary>
        private static byte[] SerializeDamageRedirectList(object customobject)
        {
            var value = (DamageRedirectInfo)customobject;

            var m = new MemoryStream();
            var writer = new BinaryWriter(m, Encoding.Unicode);

            writer.Write(value.target != null ? value.target.Id : -1);
            writer.Write(value.dmgFactor);
            writer.Write(value.manaCost);

            return m.ToArray();
        }

        private static object DeserializeDamageRedirectList(byte[] bytes)
        {
            var readStream = new BinaryReader(new MemoryStream(bytes), Encoding.Unicode);

            int id = readStream.ReadInt32();

            // If GetEntity finds no entity for the id, the target is set to null instead of
            // failing.
            Entity ret = EntityManager.instance.GetEntity(id);

            // Object initializer members run in the order they are written, so dmgFactor is read
            // before manaCost, matching the write order.
            var output = new DamageRedirectInfo
            {
                target = ret != null ? ret.IEntity : null,
                dmgFactor = readStream.ReadSingle(),
                manaCost = readStream.ReadSingle()
            };

            return output;
        }

        /// <summary>
        /// Layout: isOpened as one byte from BinaryWriter, then openTime. DeSerializeChestData
        /// reads openTime as an Int32.
        /// </summary>
        private static byte[] SerializeChestData(object customobject)
        {
            var value = (ChestVendor.ChestVendorData)customobject;

            var m = new MemoryStream();
            var writer = new BinaryWriter(m, Encoding.Unicode);

            writer.Write(value.isOpened);
            writer.Write(value.openTime);

            return m.ToArray();
        }

        private static object DeSerializeChestData(byte[] bytes)
        {
            var readStream = new BinaryReader(new MemoryStream(bytes), Encoding.Unicode);

            var data = new ChestVendor.ChestVendorData
            {
                isOpened = readStream.ReadBoolean(),
                openTime = readStream.ReadInt32()
            };

            return data;
        }

        private static byte[] SerializeScore(object customobject)
        {
            // Anything that is not a Score is sent as a default Score, so a null argument does not
            // throw here.
            Score custom = customobject as Score ?? new Score();
            // The four counters fill a fixed 16-byte array at offsets 0, 4, 8 and 12, in the
            // machine's byte order as BitConverter produces it.
            byte[] bytes = new byte[16];
            int index = 0;

            Buffer.BlockCopy(BitConverter.GetBytes(custom.Kills), 0, bytes, index, 4);
            index += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(custom.MinionKills), 0, bytes, index, 4);
            index += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(custom.Assists), 0, bytes, index, 4);
            index += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(custom.Deaths), 0, bytes, index, 4);
            return bytes;
        }

        private static object DeserializeScore(byte[] bytes)
        {
            // Each offset maps to a field: 0 to heroKills, 4 to minionKills, 8 to heroKillAssists
            // and 12 to deaths. This follows the write order Kills, MinionKills, Assists, Deaths.
            Score custom = new Score
            {
                heroKills = BitConverter.ToInt32(bytes, 0),
                minionKills = BitConverter.ToInt32(bytes, 4),
                heroKillAssists = BitConverter.ToInt32(bytes, 8),
                deaths = BitConverter.ToInt32(bytes, 12)
            };
            return custom;
        }

        private static byte[] SerializeTransform(object customobject)
        {
            Transform T = (Transform)customobject;
            // The array holds position first, then eulerAngles.
            var dataToSerialize = new[]
            {
                T.position, T.eulerAngles
            };

            return Protocol.Serialize(dataToSerialize);
        }

        private static object DeserializeTransform(byte[] serializedcustomobject)
        {
            // The result is returned as-is, so callers receive the deserialized array, not a
            // Transform.
            object obj = Protocol.Deserialize(serializedcustomobject);

            return obj;
        }

        /// <summary>
        /// Writes x, y and z as three 4-byte floats, 12 bytes in all. DeserializeVector3 reads them
        /// at offsets 0, 4 and 8.
        /// </summary>
        public static byte[] SerializeVector3(object customobject)
        {
            Vector3 vo = (Vector3)customobject;
            var m = new MemoryStream(12);
            m.Write(BitConverter.GetBytes(vo.x), 0, 4);
            m.Write(BitConverter.GetBytes(vo.y), 0, 4);
            m.Write(BitConverter.GetBytes(vo.z), 0, 4);
            return m.ToArray();
        }

        public static object DeserializeVector3(byte[] bytes)
        {
            var vo = new Vector3();
            vo.x = BitConverter.ToSingle(bytes, 0);
            vo.y = BitConverter.ToSingle(bytes, 4);
            vo.z = BitConverter.ToSingle(bytes, 8);
            return vo;
        }

        /// <summary>
        /// Writes x and y as two 4-byte floats, 8 bytes in all. DeserializeVector2 reads them at
        /// offsets 0 and 4.
        /// </summary>
        public static byte[] SerializeVector2(object customobject)
        {
            var vo = (Vector2)customobject;
            var m = new MemoryStream(8);
            m.Write(BitConverter.GetBytes(vo.x), 0, 4);
            m.Write(BitConverter.GetBytes(vo.y), 0, 4);
            return m.ToArray();
        }

        public static object DeserializeVector2(byte[] bytes)
        {
            var vo = new Vector2();
            vo.x = BitConverter.ToSingle(bytes, 0);
            vo.y = BitConverter.ToSingle(bytes, 4);
            return vo;
        }

        /// <summary>
        /// The components are written w first, so offsets 0, 4, 8 and 12 hold w, x, y and z.
        /// DeserializeQuaternion reads them in that same order.
        /// </summary>
        public static byte[] SerializeQuaternion(object obj)
        {
            var o = (Quaternion)obj;
            var m = new MemoryStream(16);

            m.Write(BitConverter.GetBytes(o.w), 0, 4);
            m.Write(BitConverter.GetBytes(o.x), 0, 4);
            m.Write(BitConverter.GetBytes(o.y), 0, 4);
            m.Write(BitConverter.GetBytes(o.z), 0, 4);

            return m.ToArray();
        }

        public static object DeserializeQuaternion(byte[] bytes)
        {
            var o = new Quaternion();

            o.w = BitConverter.ToSingle(bytes, 0);
            o.x = BitConverter.ToSingle(bytes, 4);
            o.y = BitConverter.ToSingle(bytes, 8);
            o.z = BitConverter.ToSingle(bytes, 12);

            return o;
        }

        /// <summary>
        /// Keeps only the yaw, eulerAngles.y, in 4 bytes. DeserializeRotation rebuilds a rotation
        /// about the Y axis alone, so pitch and roll are lost. For example, Euler(30, 90, 0) comes
        /// back as Euler(0, 90, 0).
        /// </summary>
        public static byte[] SerializeRotation(object obj)
        {
            var o = (Quaternion)obj;
            var m = new MemoryStream(4);

            m.Write(BitConverter.GetBytes(o.eulerAngles.y), 0, 4);

            return m.ToArray();
        }

        public static object DeserializeRotation(byte[] bytes)
        {
            float yaw = BitConverter.ToSingle(bytes, 0);

            return Quaternion.Euler(0, yaw, 0);
        }

        /// <summary>
        /// Sends an empty byte array. The receiver gets a freshly constructed CommanderTeamData, so
        /// no field values travel.
        /// </summary>
        public static byte[] SerializeTeamData(object obj)
        {
            var value = (CommanderTeamData)obj;
            var m = new MemoryStream(0);
            return m.ToArray();
        }

        public static object DeserializeTeamData(byte[] bytes)
        {
            var value = new CommanderTeamData();
            return value;
        }

        // IPlayer full serialisation
        private static byte[] SerializeIPlayer(object player)
        {
            var m = new MemoryStream();
            var writer = new BinaryWriter(m, Encoding.Unicode);

            // The value is treated as a PlayerInfo. Strings are written with UTF-16, so
            // DeSerializeIPlayer must read with the same encoding.
            SerializePlayerInfo(player as PlayerInfo, writer);

            return m.ToArray();
        }

        private static object DeSerializeIPlayer(byte[] bytes)
        {
            var readStream = new BinaryReader(new MemoryStream(bytes), Encoding.Unicode);
            return DeserializePlayerInfo(readStream);
        }

        private static void SerializePlayerInfo(PlayerInfo info, BinaryWriter bw)
        {
            // BinaryWriter length-prefixes each string. CharacterName, ClientVersion, Avatar and
            // Name must not be null, because BinaryWriter.Write(string) rejects null. The order of
            // the writes below is the wire format.
            bw.Write(info.CharacterName);
            bw.Write(info.ClientVersion);
            bw.Write(info.HeroID);
            bw.Write(info.ID);
            bw.Write(info.IsReady);
            bw.Write(info.Avatar);
            bw.Write(info.Name);
            bw.Write(info.SlotNumber);
            // HeroParams is nested through Protocol.Serialize and written after its byte length,
            // so the reader can take exactly that many bytes before moving on to Team.
            var heroParams = Protocol.Serialize(info.HeroParams);
            bw.Write(heroParams.Length);
            bw.Write(heroParams);
            // Team is narrowed to a single byte, so its values must fit in 0 to 255 to survive the
            // round trip.
            bw.Write((byte)info.Team);
            bw.Write(info.IsBot);
            bw.Write(info.Level);
        }

        private static PlayerInfo DeserializePlayerInfo(BinaryReader sr)
        {
            // The initializer's reads run top to bottom, mirroring SerializePlayerInfo. The
            // HeroParams entry reads its Int32 length first and then that many bytes.
            var info = new PlayerInfo
            {
                CharacterName = sr.ReadString(),
                ClientVersion = sr.ReadString(),
                HeroID = sr.ReadInt32(),
                ID = sr.ReadInt32(),
                IsReady = sr.ReadBoolean(),
                Avatar = sr.ReadString(),
                Name = sr.ReadString(),
                SlotNumber = sr.ReadInt32(),
                HeroParams = (HeroParams)Protocol.Deserialize(sr.ReadBytes(sr.ReadInt32())),
                Team = (Team)sr.ReadByte(),
                IsBot = sr.ReadBoolean(),
                Level = sr.ReadSingle()
            };

            return info;
        }
    }
}
