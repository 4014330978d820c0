// Stand-in for the Photon client library (ExitGames.Client.Photon): Protocol, the binary form that
// operations, events and properties travel in, with the custom types registered through
// PhotonPeer.RegisterType. Written from the game's calls; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Turns values into tagged bytes and back: Write puts a one-byte type code before each value
    /// and recurses into arrays, Hashtables and byte-keyed tables, and Read mirrors that order.
    /// Custom types go through the delegates kept in two registries (by type and by code) under one
    /// lock, with a per-type lookup cache that RegisterType clears. A custom type must be
    /// registered before its values are written or read; otherwise Write throws for the unknown
    /// type and Read throws for the unknown code. When Read runs without custom types, it hands
    /// back custom values as RawData, which Write copies out unchanged.
    /// </summary>
    public delegate byte[] SerializeMethod(object customObject);

    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    /// <summary>
    /// Writes and reads values as typed binary data: null, bool, byte, short, int, long, float,
    /// double, string, Hashtable, Dictionary&lt;byte, object&gt;, arrays of any of these and the
    /// registered custom types. An enum travels as its underlying integer type.
    /// </summary>
    public static class Protocol
    {
        private const byte NullCode = (byte)'*', BoolCode = (byte)'o', ByteCode = (byte)'b', ShortCode = (byte)'k',
            IntCode = (byte)'i', LongCode = (byte)'l', FloatCode = (byte)'f', DoubleCode = (byte)'d',
            StringCode = (byte)'s', ByteArrayCode = (byte)'x', HashtableCode = (byte)'h',
            ParameterTableCode = (byte)'D', ArrayCode = (byte)'y', ObjectCode = (byte)'z', CustomCode = (byte)'c';

        private static readonly Dictionary<Type, CustomType> customTypesByType = new Dictionary<Type, CustomType>();
        private static readonly Dictionary<byte, CustomType> customTypesByCode = new Dictionary<byte, CustomType>();
        private static readonly Dictionary<Type, CustomType> foundCustomTypes = new Dictionary<Type, CustomType>();

        private class CustomType
        {
            public Type Type;
            public byte Code;
            public SerializeMethod Serialize;
            public DeserializeMethod Deserialize;
        }

        /// <summary>
        /// A custom-type value (or an array of them) as the room server holds it: its encoding from
        /// the sender, written on unchanged, so only the peers call the game's serialisers.
        /// </summary>
        internal sealed class RawData
        {
            public byte[] Bytes;
        }

        internal static bool RegisterType(Type type, byte code, SerializeMethod serialize, DeserializeMethod deserialize)
        {
            lock (customTypesByType)
            {
                if (customTypesByType.ContainsKey(type) || customTypesByCode.ContainsKey(code))
                {
                    return false;
                }
                var customType = new CustomType { Type = type, Code = code, Serialize = serialize, Deserialize = deserialize };
                customTypesByType[type] = customType;
                customTypesByCode[code] = customType;
                foundCustomTypes.Clear();
                return true;
            }
        }

        public static byte[] Serialize(object obj)
        {
            var stream = new MemoryStream();
            // BinaryWriter lays numbers out little-endian and prefixes strings with a 7-bit
            // encoded length, so these bytes differ from the Photon library's own encoding, which
            // writes numbers big-endian.
            Write(new BinaryWriter(stream), obj);
            return stream.ToArray();
        }

        public static object Deserialize(byte[] serializedData)
        {
            return Read(new BinaryReader(new MemoryStream(serializedData)), true);
        }

        internal static void Write(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write(NullCode);
                return;
            }
            var raw = value as RawData;
            if (raw != null)
            {
                writer.Write(raw.Bytes);
                return;
            }
            Type type = value.GetType();
            CustomType customType = FindCustomType(type);
            if (customType != null)
            {
                byte[] bytes = customType.Serialize(value) ?? new byte[0];
                writer.Write(CustomCode);
                writer.Write(customType.Code);
                writer.Write(bytes.Length);
                writer.Write(bytes);
                return;
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: writer.Write(BoolCode); writer.Write(Convert.ToBoolean(value)); return;
                case TypeCode.Byte: writer.Write(ByteCode); writer.Write(Convert.ToByte(value)); return;
                case TypeCode.Int16: writer.Write(ShortCode); writer.Write(Convert.ToInt16(value)); return;
                case TypeCode.Int32: writer.Write(IntCode); writer.Write(Convert.ToInt32(value)); return;
                case TypeCode.Int64: writer.Write(LongCode); writer.Write(Convert.ToInt64(value)); return;
                case TypeCode.Single: writer.Write(FloatCode); writer.Write(Convert.ToSingle(value)); return;
                case TypeCode.Double: writer.Write(DoubleCode); writer.Write(Convert.ToDouble(value)); return;
                case TypeCode.String: writer.Write(StringCode); writer.Write((string)value); return;
            }
            var bytesValue = value as byte[];
            if (bytesValue != null)
            {
                writer.Write(ByteArrayCode);
                writer.Write(bytesValue.Length);
                writer.Write(bytesValue);
                return;
            }
            var array = value as Array;
            if (array != null && array.Rank == 1)
            {
                writer.Write(ArrayCode);
                WriteElementType(writer, type.GetElementType());
                writer.Write(array.Length);
                foreach (object item in array)
                {
                    Write(writer, item);
                }
                return;
            }
            var hashtable = value as Hashtable;
            if (hashtable != null)
            {
                writer.Write(HashtableCode);
                writer.Write(hashtable.Count);
                foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)hashtable)
                {
                    Write(writer, pair.Key);
                    Write(writer, pair.Value);
                }
                return;
            }
            var parameters = value as Dictionary<byte, object>;
            if (parameters != null)
            {
                writer.Write(ParameterTableCode);
                writer.Write(parameters.Count);
                foreach (KeyValuePair<byte, object> pair in parameters)
                {
                    writer.Write(pair.Key);
                    Write(writer, pair.Value);
                }
                return;
            }
            throw new InvalidDataException("Photon cannot serialize a value of type " + type.FullName + "; register it with PhotonPeer.RegisterType.");
        }

        /// <summary>
        /// Reads one value. Without the custom serialisers (on the room server) a custom-type value,
        /// or an array of a custom type, stays RawData.
        /// </summary>
        internal static object Read(BinaryReader reader, bool useCustomTypes)
        {
            long start = reader.BaseStream.Position;
            byte code = reader.ReadByte();
            switch (code)
            {
                case NullCode: return null;
                case BoolCode: return reader.ReadBoolean();
                case ByteCode: return reader.ReadByte();
                case ShortCode: return reader.ReadInt16();
                case IntCode: return reader.ReadInt32();
                case LongCode: return reader.ReadInt64();
                case FloatCode: return reader.ReadSingle();
                case DoubleCode: return reader.ReadDouble();
                case StringCode: return reader.ReadString();
                case ByteArrayCode: return reader.ReadBytes(reader.ReadInt32());
                case HashtableCode:
                    {
                        int count = reader.ReadInt32();
                        var hashtable = new Hashtable(count);
                        for (int i = 0; i < count; i++)
                        {
                            object key = Read(reader, useCustomTypes);
                            hashtable[key] = Read(reader, useCustomTypes);
                        }
                        return hashtable;
                    }
                case ParameterTableCode:
                    {
                        int count = reader.ReadInt32();
                        var parameters = new Dictionary<byte, object>(count);
                        for (int i = 0; i < count; i++)
                        {
                            byte key = reader.ReadByte();
                            parameters[key] = Read(reader, useCustomTypes);
                        }
                        return parameters;
                    }
                case ArrayCode:
                    {
                        Type elementType = ReadElementType(reader, useCustomTypes);
                        int length = reader.ReadInt32();
                        Array array = elementType != null ? Array.CreateInstance(elementType, length) : null;
                        for (int i = 0; i < length; i++)
                        {
                            object item = Read(reader, useCustomTypes);
                            if (array != null)
                            {
                                array.SetValue(item, i);
                            }
                        }
                        return (object)array ?? RawSince(reader, start);
                    }
                case CustomCode:
                    {
                        byte customCode = reader.ReadByte();
                        byte[] bytes = reader.ReadBytes(reader.ReadInt32());
                        return useCustomTypes ? GetCustomType(customCode).Deserialize(bytes) : RawSince(reader, start);
                    }
            }
            throw new InvalidDataException("Photon data holds an unknown type code " + code + ".");
        }

        private static RawData RawSince(BinaryReader reader, long start)
        {
            long end = reader.BaseStream.Position;
            reader.BaseStream.Position = start;
            return new RawData { Bytes = reader.ReadBytes((int)(end - start)) };
        }

        private static CustomType FindCustomType(Type type)
        {
            lock (customTypesByType)
            {
                CustomType customType;
                if (foundCustomTypes.TryGetValue(type, out customType))
                {
                    return customType;
                }
                // A type registered as an interface or base class (IPlayer) also serialises the
                // classes that implement it.
                if (!customTypesByType.TryGetValue(type, out customType))
                {
                    foreach (CustomType registered in customTypesByType.Values)
                    {
                        if (registered.Type.IsAssignableFrom(type))
                        {
                            customType = registered;
                        }
                    }
                }
                foundCustomTypes[type] = customType;
                return customType;
            }
        }

        private static CustomType GetCustomType(byte code)
        {
            lock (customTypesByType)
            {
                CustomType customType;
                if (!customTypesByCode.TryGetValue(code, out customType))
                {
                    throw new InvalidDataException("Photon data holds custom type " + code + ", which is not registered.");
                }
                return customType;
            }
        }

        private static void WriteElementType(BinaryWriter writer, Type elementType)
        {
            CustomType customType = FindCustomType(elementType);
            if (customType != null)
            {
                writer.Write(CustomCode);
                writer.Write(customType.Code);
                return;
            }
            if (elementType.IsArray)
            {
                writer.Write(ArrayCode);
                WriteElementType(writer, elementType.GetElementType());
                return;
            }
            switch (Type.GetTypeCode(elementType))
            {
                case TypeCode.Boolean: writer.Write(BoolCode); return;
                case TypeCode.Byte: writer.Write(ByteCode); return;
                case TypeCode.Int16: writer.Write(ShortCode); return;
                case TypeCode.Int32: writer.Write(IntCode); return;
                case TypeCode.Int64: writer.Write(LongCode); return;
                case TypeCode.Single: writer.Write(FloatCode); return;
                case TypeCode.Double: writer.Write(DoubleCode); return;
                case TypeCode.String: writer.Write(StringCode); return;
            }
            if (elementType == typeof(Hashtable))
            {
                writer.Write(HashtableCode);
                return;
            }
            if (elementType == typeof(object))
            {
                writer.Write(ObjectCode);
                return;
            }
            throw new InvalidDataException("Photon cannot serialize an array of " + elementType.FullName + ".");
        }

        private static Type ReadElementType(BinaryReader reader, bool useCustomTypes)
        {
            byte code = reader.ReadByte();
            switch (code)
            {
                case BoolCode: return typeof(bool);
                case ByteCode: return typeof(byte);
                case ShortCode: return typeof(short);
                case IntCode: return typeof(int);
                case LongCode: return typeof(long);
                case FloatCode: return typeof(float);
                case DoubleCode: return typeof(double);
                case StringCode: return typeof(string);
                case HashtableCode: return typeof(Hashtable);
                case ObjectCode: return typeof(object);
                case ArrayCode:
                    {
                        Type elementType = ReadElementType(reader, useCustomTypes);
                        return elementType != null ? elementType.MakeArrayType() : null;
                    }
                case CustomCode:
                    {
                        byte customCode = reader.ReadByte();
                        return useCustomTypes ? GetCustomType(customCode).Type : null;
                    }
            }
            throw new InvalidDataException("Photon data holds an unknown array type code " + code + ".");
        }
    }
}
