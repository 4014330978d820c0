/*
 * Contract for a list of class-type items whose count and indices are bytes, so each is limited to
 * 0 through 255; property data moves through byte-keyed dictionaries.
 */
using System.Collections.Generic;

namespace Assets._Network.Tools
{
    public interface ISendableList<T> where T : class
    {
        void Add(T value);
        void Clear();
        byte Count { get; }
        void RemoveAt(byte i);
        T this[byte index] { get; }

        void UpdateProperties(Dictionary<byte, object> properties);

        Dictionary<byte, object> InternalDictionary { get; }
    }
}
