/*
 * Stores three one-byte choices, one per skill slot, and converts them to and from a three-byte
 * array in the order first, second, third. Serialize and Deserialize wrap GetBytes and
 * DeserializeBytes behind object-typed signatures.
 */
using System;

namespace Assets._Skins
{
    public class SkillCustomization
    {
        /// <summary>
        /// 0 --> color
        /// 1 --> body
        /// 2 --> effect
        /// A 3-as (Q,W,E) sorrendje alapján. Default: 2. color
        /// </summary>
        public Byte first = 2;
        public Byte second = 2;
        public Byte third = 2;


        public static Byte[] Serialize(Object o)
        {
            // Throws InvalidCastException when o is not a SkillCustomization.
            var scus = (SkillCustomization)o;
            return scus.GetBytes();
        }

        public static Object Deserialize(Byte[] bytes)
        {
            return DeserializeBytes(bytes);
        }

        public Byte[] GetBytes()
        {
            Byte[] data = new Byte[3];
            data[0] = first;
            data[1] = second;
            data[2] = third;
            return data;
        }

        /// <summary>
        /// Reads only the first three bytes, so extra bytes are ignored and an array shorter than
        /// three throws IndexOutOfRangeException.
        /// </summary>
        public static SkillCustomization DeserializeBytes(Byte[] bytes)
        {
            var result = new SkillCustomization();
            result.first = bytes[0];
            result.second = bytes[1];
            result.third = bytes[2];
            return result;
        }
    }
}
